using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace UpdateYeti.Utils.Helpers
{
    /// <summary>
    /// Compares program names and takes version numbers and years out of them.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// A version inside a name: numbers joined by dots, e.g. "19.00" in "7-Zip 19.00 (x64)".
        /// </summary>
        public static string patternVersionCharacters = @"\b\d+(?:\.\d+)+\b";

        /// <summary>
        /// A year inside a name, e.g. "2016" in "Office 2016"; group 1 is the year.
        /// </summary>
        public static Regex regexRemoveYears = new Regex(@"\b((?:19|20)\d{2})\b");

        /// <summary>
        /// The edit distance (Levenshtein) of the two names, ignoring case.
        /// </summary>
        public static int CalculateDistance(string first, string second)
        {
            first = (first ?? string.Empty).ToLowerInvariant();
            second = (second ?? string.Empty).ToLowerInvariant();
            var previous = Enumerable.Range(0, second.Length + 1).ToArray();
            for (var i = 1; i <= first.Length; i++)
            {
                var current = new int[second.Length + 1];
                current[0] = i;
                for (var j = 1; j <= second.Length; j++)
                {
                    var cost = first[i - 1] == second[j - 1] ? 0 : 1;
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }
                previous = current;
            }
            return previous[second.Length];
        }

        /// <summary>
        /// How many of the name's words, in percent, the other name holds too. The company's words
        /// are left out of the name when other words remain, so "Mozilla Firefox" by "Mozilla"
        /// against "Firefox (x86)" scores 100.
        /// </summary>
        public static int CalculateWordDistance(string name, string other, string company)
        {
            var words = Words(name);
            var companyWords = Words(company);
            var ownWords = words.Where(word => !companyWords.Contains(word)).ToArray();
            if (ownWords.Length > 0) words = ownWords;
            if (words.Length == 0) return 0;
            var otherWords = Words(other);
            return 100 * words.Count(otherWords.Contains) / words.Length;
        }

        /// <summary>
        /// Lower-case letters and digits only, e.g. for file names made from program names.
        /// </summary>
        public static string GetNormalizedString(string text)
        {
            return Regex.Replace((text ?? string.Empty).ToLowerInvariant(), "[^a-z0-9]", string.Empty);
        }

        /// <summary>
        /// The first version inside the text, empty when it holds none.
        /// </summary>
        public static string ExtractVersionNumber(string text)
        {
            return Regex.Match(text ?? string.Empty, patternVersionCharacters).Value;
        }

        private static string[] Words(string text)
        {
            return Regex.Split((text ?? string.Empty).ToLowerInvariant(), "[^a-z0-9]+").Where(word => word.Length > 0).ToArray();
        }
    }
}
