namespace UpdateYeti.Controller.Software.Finder.lnk
{
    /// <summary>
    /// A start-menu shortcut and what the version resource of its program says.
    /// </summary>
    public class LinkInfo
    {
        public string ExePath { get; set; }
        public string LinkTitle { get; set; }
        public string ApplicationVersion { get; set; }
        public string ProductName { get; set; }
        public string CompanyName { get; set; }
    }
}
