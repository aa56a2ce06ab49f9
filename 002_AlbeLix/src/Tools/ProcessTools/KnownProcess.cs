using AlbeLix.Extensions.EnumSupport.Attributes;

// ReSharper disable InconsistentNaming

namespace AlbeLix.Tools.ProcessTools
{
    /// <summary>
    /// This represent well Known processes. One entry can map into more than one process, but represent single application.
    /// </summary>
    public enum KnownProcess
    {
        /// <summary>
        /// The attribute text is the process name for this entry. Safari alone is capitalised, so
        /// case-sensitive comparisons see that exact spelling.
        /// </summary>
        [StringValue("firefox")]
        Firefox,

        [StringValue("opera")]
        Opera,

        [StringValue("iexplore")]
        InternetExplorer,

        [StringValue("chrome")]
        Chrome,

        [StringValue("Safari")]
        Safari,

        [StringValue("navigator")]
        Navigator,
    }
}
