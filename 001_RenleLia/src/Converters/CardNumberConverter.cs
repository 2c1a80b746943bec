using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace RenleLia.Converters
{
    /// <summary>
    /// Turns a card number, as typed (dashes and spaces are skipped), into the value configured for
    /// its brand, found by the number's first digits. An empty or unknown number gives NotRecognized.
    /// </summary>
    public abstract class CardNumberConverter<T> : IValueConverter
    {
        public T Amex { get; set; }
        public T Dinners { get; set; }
        public T Discover { get; set; }
        public T JCB { get; set; }
        public T MasterCard { get; set; }
        public T Visa { get; set; }
        public T NotRecognized { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var number = new string((value as string ?? "").Where(char.IsDigit).ToArray());

            if (StartsWithin(number, 2, 34, 34) || StartsWithin(number, 2, 37, 37))
                return Amex;
            if (StartsWithin(number, 3, 300, 305) || StartsWithin(number, 2, 36, 36) || StartsWithin(number, 2, 38, 38))
                return Dinners;
            if (StartsWithin(number, 4, 6011, 6011) || StartsWithin(number, 2, 65, 65))
                return Discover;
            if (StartsWithin(number, 2, 35, 35))
                return JCB;
            if (StartsWithin(number, 2, 51, 55) || StartsWithin(number, 4, 2221, 2720))
                return MasterCard;
            if (StartsWithin(number, 1, 4, 4))
                return Visa;
            return NotRecognized;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static bool StartsWithin(string number, int digits, int from, int to)
        {
            if (number.Length < digits)
                return false;
            var prefix = int.Parse(number.Substring(0, digits));
            return prefix >= from && prefix <= to;
        }
    }

    /// <summary>
    /// The card brand's image name.
    /// </summary>
    public class CardNumberToImageConverter : CardNumberConverter<string>
    {
    }

    /// <summary>
    /// The card brand's colour.
    /// </summary>
    public class CardNumberToColorConverter : CardNumberConverter<Color>
    {
    }
}
