using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using UpdateYeti.Model;

namespace UpdateYeti.Controller.Software.Finder
{
    /// <summary>
    /// Reads the programs installed for the machine and for the user, in the 64 and 32 bit views of
    /// the registry, from their uninstall entries into InstalledSoftwareListManager.
    /// </summary>
    internal static class RegistrySearcher
    {
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public static void FindSoftwareFromUninstallEntries()
        {
            var views = Environment.Is64BitOperatingSystem ? new[] { RegistryView.Registry64, RegistryView.Registry32 } : new[] { RegistryView.Default };
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                foreach (var view in views)
                {
                    using (var uninstall = RegistryKey.OpenBaseKey(hive, view).OpenSubKey(UninstallPath))
                    {
                        if (uninstall == null) continue;
                        foreach (var name in uninstall.GetSubKeyNames())
                        {
                            // The key stays open: the entry keeps it as its UninstallKey.
                            var key = uninstall.OpenSubKey(name);
                            var displayName = key == null ? null : key.GetValue("DisplayName") as string;
                            // Entries without a name, and system components, are hidden from the user by Windows too.
                            if (string.IsNullOrWhiteSpace(displayName) || Equals(key.GetValue("SystemComponent"), 1)) continue;
                            AddOrRefresh(displayName, key);
                        }
                    }
                }
            }
        }

        private static void AddOrRefresh(string displayName, RegistryKey key)
        {
            var publisher = key.GetValue("Publisher") as string;
            var version = key.GetValue("DisplayVersion") as string;
            // Windows stores the icon as "C:\path\app.exe",0 or C:\path\app.exe,0: the path alone is handed on.
            var icon = key.GetValue("DisplayIcon") as string;
            if (icon != null) icon = Regex.Replace(icon, @",\s*-?\d+\s*$", string.Empty).Trim().Trim('"');
            var uninstallString = key.GetValue("UninstallString") as string;
            var updateInfoUrl = key.GetValue("URLUpdateInfo") as string;
            var aboutInfoUrl = key.GetValue("URLInfoAbout") as string;
            if (InstalledSoftwareListManager.ApplicationModelList.Any(am => am.UninstallKey != null && am.UninstallKey.ToString() == key.ToString()))
            {
                InstalledSoftwareListManager.Refresh(displayName, publisher, version, key, icon, uninstallString, updateInfoUrl, aboutInfoUrl);
            }
            else
            {
                InstalledSoftwareListManager.Add(displayName, publisher, version, key, icon, uninstallString, updateInfoUrl, aboutInfoUrl);
            }
        }
    }
}
