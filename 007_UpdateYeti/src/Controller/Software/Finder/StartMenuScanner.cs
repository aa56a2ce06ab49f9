/*
 * Finds applications through Start Menu shortcuts and uses their executables' version resources to
 * fill in missing version strings on the shared installed-software list.
 * ScanStartMenuForApplication gathers .lnk files from the per-user Start Menu and the all-users
 * Programs folder. GetLinkInfos resolves each one to an existing .exe target, and ExcludeLinks
 * drops system executables and uninstallers. CopyExeFileInfoToLinkInfo then reads product name,
 * company and version, and ModifyApplication writes a version only into matching entries that have
 * none. Entries of InstalledSoftwareListManager.ApplicationModelList are changed in place, so the
 * scan has an effect only once that list holds entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using IWshRuntimeLibrary;
using static AlbeLix.Tools.Application.Static;
using UpdateYeti.Controller.Software.Finder.lnk;
using UpdateYeti.Model;
using UpdateYeti.Model.Software;
using UpdateYeti.Utils.Helpers;

namespace UpdateYeti.Controller.Software.Finder
{
    static class StartMenuScanner
    {
        internal static void ScanStartMenuForApplication()
        {
            List<LinkInfo> linkInfos = new List<LinkInfo>();
            // This is the per-user Start Menu; this folder and the all-users folder below must
            // both exist for the scan to reach the version step.
            string startMenuDir = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            if (!Directory.Exists(startMenuDir)) { return; }
            IEnumerable<string> linkFiles = FileSearcher.FindAllLinkFiles(startMenuDir);
            linkInfos.AddRange(GetLinkInfos(linkFiles));
            string commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // All-users shortcuts live in the Start Menu Programs folder under the common
            // application data folder.
            string startMenuAllUsers = Path.Combine(commonApplicationData, @"Microsoft\Windows\Start Menu\Programs");
            if (!Directory.Exists(startMenuAllUsers)) { return; }
            linkFiles = FileSearcher.FindAllLinkFiles(startMenuAllUsers);
            linkInfos.AddRange(GetLinkInfos(linkFiles));
            // Exclusion runs before version resources are read, so no file version is loaded for
            // system tools or uninstallers.
            ExcludeLinks(linkInfos);
            foreach (var linkInfo in linkInfos)
            {
                CopyExeFileInfoToLinkInfo(linkInfo);
            }
            var applicationsModel = InstalledSoftwareListManager.ApplicationModelList;
            foreach (var info in linkInfos)
            {
                // Executables without a product name or version resource are skipped, since they
                // give neither a name to match nor a version to store.
                if (!string.IsNullOrEmpty(info.ProductName) && !string.IsNullOrEmpty(info.ApplicationVersion))
                {
                    // Each remaining link is compared against every model entry, so one link may
                    // fill several entries.
                    ModifyApplication(info.ProductName, info.CompanyName, info.ApplicationVersion, info.ExePath, applicationsModel);
                }
            }
        }

        private static IEnumerable<LinkInfo> GetLinkInfos(IEnumerable<string> list)
        {
            List<LinkInfo> infoList = new List<LinkInfo>();
            foreach (var path in list)
            {
                // The per-link try/catch logs a shortcut the shell object cannot load and skips it
                // without stopping the rest.
                try
                {
                    string exePath = GetExeFilePathFromLink(path);
                    // An unreadable link yields "", and missing targets and folders also fail this
                    // check; the extension test below ignores case, so ".EXE" passes.
                    if (!File.Exists(exePath)) { continue; }
                    FileInfo fileInfo = new FileInfo(exePath);
                    if (!fileInfo.Extension.Equals(".exe", StringComparison.CurrentCultureIgnoreCase)) { continue; }
                    LinkInfo linkInfo = new LinkInfo { ExePath = exePath, LinkTitle = GetTitleFromLink(path) };
                    infoList.Add(linkInfo);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            }
            return infoList;
        }
        /// <summary>
        /// Loading an existing .lnk through WshShell.CreateShortcut returns its stored TargetPath;
        /// a missing link file gives "", which the caller's File.Exists check rejects.
        /// </summary>
        private static string GetExeFilePathFromLink(string path)
        {
            if (!File.Exists(path)) { return ""; }
            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(path);
            return shortcut.TargetPath;
        }

        /// <summary>
        /// The title is the shortcut's file name with its extension, trimmed, e.g. "Editor.lnk".
        /// </summary>
        private static string GetTitleFromLink(string path)
        {
            if (!File.Exists(path)) { return ""; }
            FileInfo fileInfo = new FileInfo(path);
            string name = fileInfo.Name;
            return name.Trim();
        }

        /// <summary>
        /// Matches are collected first and removed after both passes, because removing from the
        /// collection inside its own foreach would break the enumeration; the Contains checks keep
        /// a link that matches both rules from being queued twice.
        /// </summary>
        private static void ExcludeLinks(ICollection<LinkInfo> list)
        {
            string rootDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // Removing "\system32" turns, e.g., C:\Windows\system32 into C:\Windows, so
            // executables anywhere under the Windows folder are excluded too.
            string rootDirAlternative = rootDir.Replace(@"\system32", "");
            List<string> excludePaths = new List<string> { rootDir, rootDirAlternative };
            List<LinkInfo> excludedList = new List<LinkInfo>();
            foreach (var info in list)
            {
                foreach (var excludePath in excludePaths)
                {
                    if (info.ExePath.StartsWith(excludePath))
                    {
                        if (excludedList.Contains(info)) { break; }
                        excludedList.Add(info);
                        break;
                    }
                }
            }

            // The patterns are unanchored and case-insensitive, so they match anywhere in the file
            // name: "Uninstall.exe" and "BackgroundRemover.exe" are both excluded.
            List<Regex> uninstallerRegexList = new List<Regex>
            {
                new Regex(@"uninst.*", RegexOptions.IgnoreCase),
                new Regex(@"unwise.*", RegexOptions.IgnoreCase),
                new Regex(@"remove.*", RegexOptions.IgnoreCase)
            };
            foreach (var info in list)
            {
                var fileInfo = new FileInfo(info.ExePath);
                string filename = fileInfo.Name;
                foreach (var uninstallerRegex in uninstallerRegexList)
                {
                    if (uninstallerRegex.IsMatch(filename))
                    {
                        if (excludedList.Contains(info)) { break; }
                        excludedList.Add(info);
                        break;
                    }
                }
            }

            foreach (var info in excludedList)
            {
                list.Remove(info);
            }
        }

        private static void CopyExeFileInfoToLinkInfo(LinkInfo info)
        {
            string exePath = info.ExePath;
            // If the file has vanished since the link was resolved, the fields stay unset and the
            // caller skips this link.
            if (!File.Exists(exePath)) { return; }
            FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(exePath);
            info.ApplicationVersion = fileInfo.ProductVersion;
            info.ProductName = fileInfo.ProductName;
            info.CompanyName = fileInfo.CompanyName;
        }

        /// <summary>
        /// An entry gets the version only when CalculateWordDistance with the company name returns
        /// more than 60, CalculateDistance returns less than 20, and the entry has no version yet.
        /// Existing versions are never overwritten, so when several links match one entry the first
        /// in scan order wins.
        /// </summary>
        private static void ModifyApplication(string name, string companyName, string version, string path, ApplicationModel[] applicationsModel)
        {
            for (int i = 0; i < applicationsModel.Length; i++)
            {
                ApplicationModel entry = applicationsModel[i];
                if (entry == null) { continue; }
                int wordDistance = StringHelper.CalculateWordDistance(name, entry.ApplicationName, companyName);
                if (wordDistance <= 60) { continue; }
                int distance = StringHelper.CalculateDistance(name, entry.ApplicationName);
                if (distance >= 20) { continue; }
                if (!string.IsNullOrEmpty(entry.ApplicationVersionString)) { continue; }
                if (string.IsNullOrEmpty(version)) { continue; }
                entry.ApplicationVersionString = version;
            }
        }
    }

}
