using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace AlbeLix.Tools
{
    public static class ExceptionTools
    {
        /// <summary>
        /// The vendor's repair tool for broken font files and WPF's font cache.
        /// </summary>
        public const string FontFixUrl = "https://downloads.example/fontfix.exe";

        public static event EventHandler FinishedDownloadingAndExecutingFont;

        /// <summary>
        /// Downloads the font repair tool with this client, so its progress events report the
        /// download, then runs it elevated and raises FinishedDownloadingAndExecutingFont.
        /// </summary>
        public static void HandleFontError(this WebClient client)
        {
            var path = Path.Combine(Path.GetTempPath(), "fontfix.exe");
            client.DownloadFileCompleted += (sender, e) =>
            {
                if (e.Error == null && !e.Cancelled)
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, Verb = "runas" }).WaitForExit();
                    }
                    catch (Win32Exception)
                    {
                        // The user refused the elevation.
                    }
                }
                var handler = FinishedDownloadingAndExecutingFont;
                if (handler != null) handler(client, EventArgs.Empty);
            };
            client.DownloadFileAsync(new Uri(FontFixUrl), path);
        }
    }
}
