/*
 * Finds a cached icon file for an application in a per-user folder under the roaming application
 * data directory, and records it on the application model. ApplyApplicationIcon asks
 * GetApplicationIconFilename for a path. That method builds the folder, creating it if needed,
 * normalizes the application name and probes for a matching file. It returns an empty string when
 * the name, the folder or the normalized name is missing. It returns the NOFILE sentinel when the
 * folder is usable but no file matches. Only in the sentinel case does ApplyApplicationIcon try
 * the server icon URL and then look up again.
 */
using System;
using UpdateYeti.Controller.Net;
using System.Drawing.Imaging;
using System.IO;
using UpdateYeti.Model;
using UpdateYeti.Model.Software;
using UpdateYeti.Utils;
using UpdateYeti.Utils.Helpers;

namespace UpdateYeti.Controller.Software.Icons
{
    internal static class IconManager
    {
        /// <summary>
        /// Sentinel that tells "folder usable, no icon cached" apart from the empty string, which
        /// means the lookup could not run at all.
        /// </summary>
        public const string NoAppIconFileFound = "NOFILE";

        

        /// <summary>
        /// Returns the icon cache folder, or an empty string when it does not exist and cannot be
        /// created; every caller treats empty as "no lookup possible".
        /// </summary>
        private static String GetLocalApplicationIconDatabasePath()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string iconDatabasePath = Path.Combine(dir, @"Obrotia\UpdateYeti\AppIcons");

            if (!Directory.Exists(iconDatabasePath))
            {
                try
                {
                    Directory.CreateDirectory(iconDatabasePath);
                }
                catch (Exception ex)
                {
                    AlbeLix.Tools.Application.Static.Logger.Log(ex);
                }
            }

            // Checked again after the create attempt, so a failure that was only logged still ends
            // in the empty-string result rather than a path that is not there.
            if (!Directory.Exists(iconDatabasePath))
            {
                AlbeLix.Tools.Application.Static.Logger.Log("Cannot create directory : " + iconDatabasePath);
                return "";
            }

            return iconDatabasePath;
        }
        
        public static void ApplyApplicationIcon(ApplicationModel applicationModel)
        {
            String iconFilename = GetApplicationIconFilename(applicationModel.ApplicationName);

            // Empty means the lookup could not run; the model is left untouched, and no server
            // fallback is tried.
            if (String.IsNullOrEmpty(iconFilename))
                return;

            if (iconFilename.Equals(NoAppIconFileFound))
            {
                if (String.IsNullOrEmpty(applicationModel.IconUrlFromServer))
                    return;

                bool isDownloaded = GetIconFileFromServer(applicationModel.ApplicationName, applicationModel.IconUrlFromServer);

                if (!isDownloaded)
                    return;
                        
                iconFilename = GetApplicationIconFilename(applicationModel.ApplicationName);
            }

            // Reached when the first lookup found a file, or after a download reported success and
            // the lookup was repeated.
            applicationModel.UseDownloadedIcon = true;
            applicationModel.DisplayIconPath = iconFilename;
        }

        static bool GetIconFileFromServer(string name, string fileUrl)
        {
            AlbeLix.Tools.Application.Static.Logger.Log("LEFT OUT DOWNLOADING ICON");
            return false;
        }
        

        private static string NormalizeFilename(string name)
        {

            return StringHelper.GetNormalizedString(name);
        }
        
        private static String GetFilenameExtensionFromUrl(string url)
        {
            url = url.TrimEnd();

            if (url.EndsWith(".ico", StringComparison.CurrentCultureIgnoreCase))
                return "ico";

            if (url.EndsWith(".png", StringComparison.CurrentCultureIgnoreCase))
                return "png";

            if (url.EndsWith(".gif", StringComparison.CurrentCultureIgnoreCase))
                return "gif";

            if (url.EndsWith(".jpg", StringComparison.CurrentCultureIgnoreCase))
                return "jpg";

            if (url.EndsWith(".jpeg", StringComparison.CurrentCultureIgnoreCase))
                return "jpg";

            return "";
        }

        #region Public Methods

        /// <summary>
        /// Probes the extensions .ico, .png, .gif and .jpg in that order, and the first existing
        /// file wins, so an .ico shadows a .png with the same normalized name. Files ending in
        /// .jpeg are never probed.
        /// </summary>
        public static String GetApplicationIconFilename(string name)
        {
            if (String.IsNullOrEmpty(name))
                return "";

            String iconDatabasePath = GetLocalApplicationIconDatabasePath();

            if (String.IsNullOrEmpty(iconDatabasePath))
                return "";

            string normalizedName = NormalizeFilename(name);

            if (String.IsNullOrEmpty(normalizedName))
                return "";
            

           
            String icoFile = Path.Combine(iconDatabasePath, normalizedName + ".ico");

            if (File.Exists(icoFile) == true)
                return icoFile;


            icoFile = Path.Combine(iconDatabasePath, normalizedName + ".png");

            if (File.Exists(icoFile) == true)
                return icoFile;

            
            icoFile = Path.Combine(iconDatabasePath, normalizedName + ".gif");

            if (File.Exists(icoFile) == true)
                return icoFile;


            icoFile = Path.Combine(iconDatabasePath, normalizedName + ".jpg");

            if (File.Exists(icoFile) == true)
                return icoFile;



            return NoAppIconFileFound;
        }

        #endregion
    }
}
