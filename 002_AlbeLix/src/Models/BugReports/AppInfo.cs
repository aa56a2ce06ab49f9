namespace AlbeLix.Models.BugReports
{
    /// <summary>
    /// The application part of a bug report, filled from the app settings.
    /// </summary>
    public class AppInfo
    {
        public string Affiliate { get; set; }
        public string Name { get; set; }
        public string LicenseType { get; set; }
        public string Language { get; set; }
        public string VersionNumber { get; set; }
        public string BuildId { get; set; }
        public string BuildNumber { get; set; }
        public string Log { get; set; }

        public override string ToString()
        {
            return "App: " + Name + " " + VersionNumber + " (build " + BuildNumber + ", " + BuildId + "), licence " + LicenseType +
                   ", affiliate " + Affiliate + ", language " + Language + System.Environment.NewLine + Log;
        }
    }
}
