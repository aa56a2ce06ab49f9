using System.Text.RegularExpressions;

namespace AlbeLix.Tools.Internet
{
    public static class HTMLTools
    {
        /// <summary>
        /// The first element of that tag (any case): the opening tag alone for a tag without
        /// content such as IMG, else through its closing tag. Empty when there is none.
        /// </summary>
        public static string GetTagAndContentsFromHtml(string tag, string html, bool tagWithoutContent)
        {
            var pattern = tagWithoutContent
                ? "<" + tag + @"\b[^>]*>"
                : "<" + tag + @"\b[^>]*>.*?</" + tag + @"\s*>";
            return Regex.Match(html ?? string.Empty, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline).Value;
        }

        /// <summary>
        /// The value of the attribute in the (first) tag, quoted or not; null when it is absent.
        /// </summary>
        public static string GetAttributeValueFromTag(string tag, string attribute)
        {
            var match = Regex.Match(tag ?? string.Empty, @"\b" + attribute + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
            if (!match.Success) return null;
            return match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value;
        }
    }
}
