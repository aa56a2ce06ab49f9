namespace AlbeLix.Properties
{
    /// <summary>
    /// The application's name, version and edition as the libraries read them. The program copies
    /// its own settings of the same names in at start (UpdateYeti's StaticInitializer).
    /// </summary>
    public sealed class Settings
    {
        private static readonly Settings defaultInstance = new Settings();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        public string AppName { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public string Year { get; set; }
        public string BuildNumber { get; set; }
        public string BuildId { get; set; }
        public string Affiliate { get; set; }

        /// <summary>
        /// Base address of the vendor's API server; GarmeTo's own constant when the program sets none.
        /// </summary>
        public string GarmeToUrl { get; set; }

        /// <summary>
        /// Where bug reports are posted; the bug reporter's own address when the program sets none.
        /// </summary>
        public string BugReportUrl { get; set; }
    }
}
