/*
 * Resolves a locally cached icon file for an application and attaches it to that application's
 * model. Icons sit in a per-user folder under roaming application data and are named after the
 * normalized application name. GetApplicationIconFilename probes that folder. ApplyApplicationIcon
 * sets the model's display path when a file is found; otherwise it tries the model's server URL
 * and probes again.
 */
using System;
using System.IO;
using System.Net.Cache;
using Logger = AlbeLix.Tools.Application.Static.Logger;
using UpdateYeti.Controller.Net;
using UpdateYeti.Model;
using UpdateYeti.Model.Software;
using UpdateYeti.Utils.Helpers;

namespace UpdateYeti.Controller.Software.Icons
{
    static class IconManager
    {
        /// <summary>
        /// Sentinel returned when the cache folder is usable but holds no icon for the name; ""
        /// instead means no lookup was possible.
        /// </summary>
        public const string NoAppIconFileFound = "NOFILE";

        /// <summary>
        /// The folder is created on demand at every call. The second existence check catches a
        /// failed creation, whose exception is already logged, and "" then tells callers that no
        /// cache is available.
        /// </summary>
        private static string GetLocalApplicationIconDatabasePath()
        {
            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string appIconDatabaseDir = Path.Combine(appDataDir, @"Obrotia\UpdateYeti\AppIcons");
            if (!Directory.Exists(appIconDatabaseDir))
            {
                try
                {
                    Directory.CreateDirectory(appIconDatabaseDir);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            }
            if (!Directory.Exists(appIconDatabaseDir))
            {
                Logger.Log("Cannot create directory : " + appIconDatabaseDir);
                return "";
            }
            return appIconDatabaseDir;
        }

        public static void ApplyApplicationIcon(ApplicationModel applicationModel)
        {
            string filename = GetApplicationIconFilename(applicationModel.ApplicationName);
            // Empty means no name or no cache folder, and the model is left untouched.
            if (string.IsNullOrEmpty(filename)) { return; }
            if (filename.Equals(NoAppIconFileFound))
            {
                // With no cached file and no server URL there is nothing to try.
                if (string.IsNullOrEmpty(applicationModel.IconUrlFromServer))
                {
                    return;
                }
                bool success = GetIconFileFromServer(applicationModel.ApplicationName, applicationModel.IconUrlFromServer);
                if (!success) { return; }
                // The lookup is repeated so that a freshly stored file is found by the same
                // extension probe.
                filename = GetApplicationIconFilename(applicationModel.ApplicationName);
            }
            // Reached either with a cached path or after a download and a second lookup.
            applicationModel.UseDownloadedIcon = true;
            applicationModel.DisplayIconPath = filename;
        }

        private static bool GetIconFileFromServer(string name, string fileUrl)
        {
            Logger.Log("LEFT OUT DOWNLOADING ICON");
            return false;
        }


        private static string NormalizeFilename(string name)
        {
            return StringHelper.GetNormalizedString(name);
        }

        /// <summary>
        /// Trailing whitespace is trimmed and case is ignored, so a URL ending in "Logo.PNG " gives
        /// "png". ".jpeg" maps to "jpg" so the stored file matches the .jpg probe, and any other
        /// ending gives "".
        /// </summary>
        private static string GetFilenameExtensionFromUrl(string url)
        {
            url = url.TrimEnd();
            if (url.EndsWith(".ico", StringComparison.CurrentCultureIgnoreCase)) return "ico";
            if (url.EndsWith(".png", StringComparison.CurrentCultureIgnoreCase)) return "png";
            if (url.EndsWith(".gif", StringComparison.CurrentCultureIgnoreCase)) return "gif";
            if (url.EndsWith(".jpg", StringComparison.CurrentCultureIgnoreCase)) return "jpg";
            if (url.EndsWith(".jpeg", StringComparison.CurrentCultureIgnoreCase)) return "jpg";
            return "";
        }

        /// <summary>
        /// Probes ico, then png, gif and jpg, returning the first full path that exists; e.g. a
        /// name normalizing to "editor" with both editor.png and editor.jpg cached returns
        /// editor.png.
        /// </summary>
        public static string GetApplicationIconFilename(string name)
        {
            if (string.IsNullOrEmpty(name)) { return ""; }
            string directory = GetLocalApplicationIconDatabasePath();
            if (string.IsNullOrEmpty(directory)) { return ""; }
            string normalizedName = NormalizeFilename(name);
            if (string.IsNullOrEmpty(normalizedName)) { return ""; }
            string icoFilePath = Path.Combine(directory, normalizedName + ".ico");
            if (File.Exists(icoFilePath)) { return icoFilePath; }
            string pngFilePath = Path.Combine(directory, normalizedName + ".png");
            if (File.Exists(pngFilePath)) { return pngFilePath; }
            string gifFilePath = Path.Combine(directory, normalizedName + ".gif");
            if (File.Exists(gifFilePath)) { return gifFilePath; }
            string jpgFilePath = Path.Combine(directory, normalizedName + ".jpg");
            if (File.Exists(jpgFilePath)) { return jpgFilePath; }
            return NoAppIconFileFound;
        }
    }
}
