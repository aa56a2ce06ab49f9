/*
 * Holds the lookup and display data of one installed program, built from an ApplicationModel. The
 * constructor copies the model's fields, strips the version from the name, makes the icon path
 * absolute and cuts configured prefixes off the version string.
 */
namespace UpdateYeti.Model.Software
{
    using static AlbeLix.Tools.Application.Static;
    using System;
    using System.IO;

    public class AppInfo
    {
        public string UninstallPath { get; set; }
        public string UninstallKey { get; set; }
        // ApplicationName
        public string ApplicationName { get; set; }
        // ApplicationVersion
        public string ApplicationVersionString { get; set; }
        // AboutInfoUrl
        public string AboutInfoUrl { get; set; }
        // UpdateInfoUrl
        public string UpdateInfoUrl { get; set; }
        // Publisher
        public string Publisher { get; set; }
        public string DisplayIconPath { get; set; }
        public FileSystemApplication FileSystemInfos { get; set; }

        public AppInfo()
        {
            ;
        }

        public AppInfo(ApplicationModel am)
        {
            UninstallKey = am.UninstallKey.ToString();
            Publisher = am.Publisher;

            ApplicationVersionString = am.ApplicationVersionString;

            // The checks run in order V+version, then v+version, then the bare version, so a
            // leading letter is removed along with the version: Tool V1.2 with version 1.2 gives
            // Tool. Replace drops every occurrence, and Trim removes the leftover spaces.
            if (!string.IsNullOrWhiteSpace(am.ApplicationVersionString)
                && am.ApplicationName.Contains("V" + am.ApplicationVersionString))
                ApplicationName = am.ApplicationName.Replace("V" + am.ApplicationVersionString, "").Trim();
            else if (!string.IsNullOrWhiteSpace(am.ApplicationVersionString) && am.ApplicationName.Contains("v" + am.ApplicationVersionString))
                ApplicationName = am.ApplicationName.Replace("v" + am.ApplicationVersionString, "").Trim();
            else if (!string.IsNullOrWhiteSpace(am.ApplicationVersionString) && am.ApplicationName.Contains(am.ApplicationVersionString))
                ApplicationName = am.ApplicationName.Replace(am.ApplicationVersionString, "").Trim();
            else
                ApplicationName = am.ApplicationName;
            UpdateInfoUrl = am.UpdateInfoUrl;
            AboutInfoUrl = am.AboutInfoUrl;
            UninstallPath = am.UninstallStringPath;
            if (!string.IsNullOrWhiteSpace(am.DisplayIconPath))
            {
                // Doubled backslashes become single ones. FullName then resolves a relative path
                // against the current directory, and FileInfo throws on a path it cannot parse.
                var st = am.DisplayIconPath.Replace("\\\\", "\\");
                var fi = new FileInfo(st);
                DisplayIconPath = fi.FullName;
            }
            // For each entry found in the version, everything up to and including its first
            // occurrence is cut off: with entry b, version 1.0b42 becomes 42. Entries apply in
            // list order to the already shortened string.
            foreach (var rem in C.U.GetListOfStrings("IgnoredVersionSubStrings"))
            {
                if (ApplicationVersionString != null && ApplicationVersionString.Contains(rem))
                {
                    int ind = ApplicationVersionString.IndexOf(rem);
                    ApplicationVersionString = ApplicationVersionString.Remove(0, ind + rem.Length);
                }
            }
        }

        public AppInfo ShallowCopy()
        {
            // Both objects share the same FileSystemApplication reference.
            return (AppInfo)this.MemberwiseClone();
        }
    }
}
