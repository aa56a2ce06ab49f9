namespace AlbeLix.Models
{
    /// <summary>
    /// What the application tells about itself; filled from the app settings at start and exported
    /// as the JSON config file beside the program.
    /// </summary>
    public class AppInformation
    {
        public string AppName { get; set; }
    }
}
