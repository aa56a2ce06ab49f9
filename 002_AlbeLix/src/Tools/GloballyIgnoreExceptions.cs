using AlbeLix.Models.BugReports;

namespace AlbeLix.Tools
{
    public static class GloballyIgnoreExceptions
    {
        public static bool ShouldExceptionBeIgnoredGlobally(ExceptionInfo exceptionInfo)
        {
            return exceptionInfo.ShouldExceptionBeIgnoredGlobally();
        }
    }
}
