namespace AlbeLix.Tools.Application
{
    public static class StringTools
    {
        /// <summary>
        /// text without any occurrence of part.
        /// </summary>
        public static string Remove(string text, string part)
        {
            return (text ?? string.Empty).Replace(part, string.Empty);
        }

        /// <summary>
        /// Appends part, after the separator when text is not empty, unless text holds it already.
        /// </summary>
        public static string AddOnce(string text, string part, string separator)
        {
            text = text ?? string.Empty;
            if (text.Contains(part)) return text;
            return text.Length == 0 ? part : text + separator + part;
        }
    }
}
