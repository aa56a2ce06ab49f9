namespace UpdateYeti.Model.Recommender
{
    /// <summary>
    /// A program a recommendation can name, as the server's program lists send it; two are the same
    /// when name and uninstall key are.
    /// </summary>
    public class ApplicationBaseInfo
    {
        public string ApplicationName { get; set; }

        public string ApplicationUninstallKey { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ApplicationBaseInfo;
            return other != null && other.ApplicationName == ApplicationName && other.ApplicationUninstallKey == ApplicationUninstallKey;
        }

        public override int GetHashCode()
        {
            return (ApplicationName + "|" + ApplicationUninstallKey).GetHashCode();
        }

        public override string ToString()
        {
            return ApplicationName;
        }
    }
}
