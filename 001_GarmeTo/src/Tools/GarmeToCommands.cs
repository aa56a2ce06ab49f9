namespace GarmeTo.Tools
{
    /// <summary>
    /// Element names of the commands the API server sends as children of the &lt;xml&gt; root.
    /// </summary>
    public static class GarmeToCommands
    {
        public const string Promotions = "promotions";
        public const string TextMessage = "textmessage";
        public const string DownloadInfoFileFrom = "downloadinfofilefrom";
        public const string AnalyticsSaved = "analyticssaved";
        public const string MaintainanceMode = "maintainancemode";
        public const string DownloadFileFrom = "downloadfilefrom";
        public const string DownloadFromAndStartFile = "downloadfromandstartfile";
        public const string UpdateAfterAskingUser = "updateafteraskinguser";
        public const string UpdateAvailableAt = "updateavailableat";
        public const string LangDownloadFrom = "langdownloadfrom";
    }
}
