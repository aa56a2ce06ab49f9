/*
 * A flat record of an installed application's details, built from an ApplicationModel with the
 * version removed from the name and the icon path normalized.
 */
using System;
using System.IO;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Software
{
    public class AppInfo
    {
        public string UninstallPath { get; set; }
        public string UninstallKey { get; set; }

        public string ApplicationName { get; set; }
        public string ApplicationVersionString { get; set; }
        public string AboutInfoUrl { get; set; }
        public string UpdateInfoUrl { get; set; }
        public string Publisher { get; set; }
        public string DisplayIconPath { get; set; }
        public FileSystemApplication FileSystemInfos { get; set; }

        public AppInfo() { }

        public AppInfo(ApplicationModel am)
        {
            UninstallKey = am.UninstallKey.ToString();
            Publisher = am.Publisher;
            ApplicationVersionString = am.ApplicationVersionString;
            // The checks run in this order so that a "V" or "v" prefix is removed along with the
            // version: "Tool V1.2" with version "1.2" becomes "Tool", whereas removing only "1.2"
            // would leave "Tool V". Replace removes every occurrence.
            if (!string.IsNullOrWhiteSpace(am.ApplicationVersionString) && am.ApplicationName.Contains("V" + am.ApplicationVersionString))
            {
                ApplicationName = am.ApplicationName.Replace("V" + am.ApplicationVersionString, "").Trim();
            }
            else if (!string.IsNullOrWhiteSpace(am.ApplicationVersionString) && am.ApplicationName.Contains("v" + am.ApplicationVersionString))
            {
                ApplicationName = am.ApplicationName.Replace("v" + am.ApplicationVersionString, "").Trim();
            }
            else if (!string.IsNullOrWhiteSpace(am.ApplicationVersionString) && am.ApplicationName.Contains(am.ApplicationVersionString))
            {
                ApplicationName = am.ApplicationName.Replace(am.ApplicationVersionString, "").Trim();
            }
            else
            {
                ApplicationName = am.ApplicationName;
            }
            UpdateInfoUrl = am.UpdateInfoUrl;
            AboutInfoUrl = am.AboutInfoUrl;
            UninstallPath = am.UninstallStringPath;
            // Doubled backslashes are collapsed and the path is made absolute through FileInfo,
            // with relative paths resolved against the current directory; a blank source path
            // leaves DisplayIconPath null.
            if (!string.IsNullOrWhiteSpace(am.DisplayIconPath))
            {
                var iconpathWithoutDoubleslashes = am.DisplayIconPath.Replace(@"\\", @"\");
                var iconfile = new FileInfo(iconpathWithoutDoubleslashes);
                DisplayIconPath = iconfile.FullName;
            }
        }

        /// <summary>
        /// The copy shares the same FileSystemInfos object with the original; strings are
        /// immutable, so the other properties can change independently.
        /// </summary>
        public AppInfo ShallowCopy()
        {
            return (AppInfo) MemberwiseClone();
        }
    }
}
