using System.Collections.Generic;
using System.Linq;

namespace RenleLia.Custom
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text without any of the given characters, e.g. "@joe" without '@' is "joe".
        /// </summary>
        public static string FilterAtSymbol(this string text, List<char> characters)
        {
            return new string(text.Where(c => !characters.Contains(c)).ToArray());
        }
    }
}
