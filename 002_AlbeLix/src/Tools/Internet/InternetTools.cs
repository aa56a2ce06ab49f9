using System;
using System.Diagnostics;

namespace AlbeLix.Tools.Internet
{
    public static class InternetTools
    {
        /// <summary>
        /// True for an absolute http or https address.
        /// </summary>
        public static bool IsValidUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Opens the address in the user's browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
