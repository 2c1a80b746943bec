// Stand-in for XamarinFastEntry.Behaviors (not served here): an Entry behaviour that masks what is
// typed. In Mask, '#' takes the next digit typed and any other character is put in as it stands;
// MaxLength cuts the text.
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace XamarinFastEntrySample.FastEntry
{
    public class XamarinFastEntryBehaviour : Behavior<Entry>
    {
        public string Mask { get; set; }
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var text = e.NewTextValue ?? "";
            if (!string.IsNullOrEmpty(Mask))
                text = Apply(Mask, text);
            if (MaxLength > 0 && text.Length > MaxLength)
                text = text.Substring(0, MaxLength);
            if (text != (e.NewTextValue ?? ""))
                entry.Text = text;
        }

        private static string Apply(string mask, string typed)
        {
            var digits = new string(typed.Where(char.IsDigit).ToArray());
            var result = new StringBuilder();
            var next = 0;
            foreach (var m in mask)
            {
                if (next >= digits.Length)
                    break;
                if (m == '#')
                    result.Append(digits[next++]);
                else
                    result.Append(m);
            }
            return result.ToString();
        }
    }
}
