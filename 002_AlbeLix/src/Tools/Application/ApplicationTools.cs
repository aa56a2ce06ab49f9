using System;
using System.IO;
using AlbeLix.Properties;

namespace AlbeLix.Tools.Application
{
    /// <summary>
    /// Where the application keeps its files, and when this version and the first version were
    /// installed.
    /// </summary>
    public class ApplicationTools
    {
        public const string CompanyFolder = "Obrotia";
        private const string KeyInstalledVersion = "AlbeLix.InstalledVersion";
        private const string KeyVersionInstallDate = "AlbeLix.VersionInstallDate";
        private const string KeyFirstInstallDate = "AlbeLix.FirstInstallDate";

        /// <summary>
        /// A portable copy carries a file named "portable" beside the program and keeps its data
        /// there.
        /// </summary>
        public static bool IsPortable
        {
            get { return File.Exists(Path.Combine(GetAppDirectory(), "portable")); }
        }

        public static string GetAppDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string GetAppDataPath()
        {
            if (IsPortable)
            {
                return GetAppDirectory();
            }
            return WithSeparator(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyFolder, Settings.Default.AppName ?? string.Empty));
        }

        /// <summary>
        /// Ends with a separator, so a file name can be appended directly.
        /// </summary>
        public static string GetLocalAppDataPath()
        {
            if (IsPortable)
            {
                return GetAppDataPath();
            }
            return WithSeparator(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyFolder, Settings.Default.AppName ?? string.Empty));
        }

        public static string GetLocalAppDataLangPath()
        {
            return WithSeparator(GetLocalAppDataPath() + "lang");
        }

        public static DateTime GetVersionInstallDate()
        {
            return Static.PersistentStore.Get(KeyVersionInstallDate, DateTime.Now);
        }

        public static DateTime FirstInstallDateTime
        {
            get { return Static.PersistentStore.Get(KeyFirstInstallDate, DateTime.Now); }
        }

        /// <summary>
        /// Notes the first start of each version: its date becomes the version's install date, and
        /// the very first start is kept as the first install date.
        /// </summary>
        public static void CheckIfNewVersion()
        {
            var store = Static.PersistentStore;
            var now = DateTime.Now;
            if (store.Get(KeyFirstInstallDate, DateTime.MinValue) == DateTime.MinValue)
            {
                store.Set(KeyFirstInstallDate, now);
            }
            if (store.Get(KeyInstalledVersion, string.Empty) != Settings.Default.Version)
            {
                store.Set(KeyInstalledVersion, Settings.Default.Version ?? string.Empty);
                store.Set(KeyVersionInstallDate, now);
            }
        }

        private static string WithSeparator(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }
    }
}
