/*
 * Lists Windows releases, each with a distinct integer value.
 */
namespace AlbeLix.Tools.Windows
{
    /// <summary>
    /// Enumeration of the different versions of Windows.
    /// </summary>
    public enum WindowsVersion
    {
        unknownVersion = 0,
        /// <summary>
        /// Win98 through Win81 count up implicitly from zero, so Win81 equals 10.
        /// </summary>
        Win98,
        WinME,
        Win2000,
        WinNT,
        WinServer2003,
        WinXP,
        WinVista,
        Win7,
        Win8,
        Win81,
        /// <summary>
        /// The remaining members set explicit values, and none repeats another.
        /// </summary>
        WinServer2008 = 111,
        Win10 = 1000,
        WinServer1012 = 1001,
        WinNT4 = 401,
        WinNT4Server = 402,
        Win95 = 95,
        WinServer2012 = 96,
    };
}
