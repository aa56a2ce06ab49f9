using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AlbeLix.Models.BugReports
{
    /// <summary>
    /// The exception part of a bug report: type, message and stack trace of the exception and its
    /// inner exceptions, plus the comment the user may add.
    /// </summary>
    public class ExceptionInfo
    {
        /// <summary>
        /// Exceptions that come from the machine or the user, not from the program. A report whose
        /// text holds one of these is not sent.
        /// </summary>
        private static readonly List<string> GloballyIgnored = new List<string>
        {
            "There is not enough space on the disk",
            "The operation was canceled by the user",
            "System.Threading.ThreadAbortException",
            "System.OutOfMemoryException"
        };

        public ExceptionInfo()
        { }

        public ExceptionInfo(Exception ex)
        {
            ExceptionType = ex.GetType().FullName;
            Message = ex.Message;
            StackTrace = ex.StackTrace;
            for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                InnerExceptions += inner.GetType().FullName + ": " + inner.Message + Environment.NewLine + inner.StackTrace + Environment.NewLine;
            }
        }

        public string ExceptionType { get; set; }

        public string Message { get; set; }

        public string StackTrace { get; set; }

        public string InnerExceptions { get; set; }

        public string UserComment { get; set; }

        /// <summary>
        /// A font file that WPF cannot read shows up as a FileFormatException thrown from its font
        /// code. fontName is the font file named in the message, or empty when none is named.
        /// </summary>
        public bool IsFontError(out string fontName)
        {
            fontName = null;
            var text = ExceptionType + " " + Message + " " + StackTrace + " " + InnerExceptions;
            if (!text.Contains("FileFormatException") || text.IndexOf("Font", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }
            var match = Regex.Match(text, @"[^/\\\s'""]+\.(ttf|otf|ttc|fon)", RegexOptions.IgnoreCase);
            fontName = match.Success ? match.Value : string.Empty;
            return true;
        }

        public bool ShouldExceptionBeIgnoredGlobally()
        {
            var text = ExceptionType + " " + Message + " " + InnerExceptions;
            return GloballyIgnored.Any(text.Contains);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(ExceptionType + ": " + Message);
            sb.AppendLine(StackTrace);
            if (!string.IsNullOrEmpty(InnerExceptions)) sb.AppendLine(InnerExceptions);
            if (!string.IsNullOrEmpty(UserComment)) sb.AppendLine("Comment: " + UserComment);
            return sb.ToString();
        }
    }
}
