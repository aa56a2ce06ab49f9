using System.Collections.Generic;
using AlbeLix.Interfaces;

namespace AlbeLix.Tools.Application
{
    /// <summary>
    /// The application-wide services. The program sets them once at start; PelbeLio's
    /// Defaults.DefaultStaticInitialization fills each one that is still null.
    /// </summary>
    public static class Static
    {
        private static Dictionary<string, object> _dictionary = new Dictionary<string, object>();

        public static ILog Logger { get; set; }

        public static IKeyValueStore PersistentStore { get; set; }

        public static ILanguageManager LanguageManager { get; set; }

        public static IBugReporter BugReporter { get; set; }

        public static IZipHelper ZipHelper { get; set; }

        public static EventManager EventManager { get; set; }

        /// <summary>
        /// App settings the Settings class has no property for, and values such as "LicenseType".
        /// </summary>
        public static Dictionary<string, object> Dictionary
        {
            get { return _dictionary; }
            set { _dictionary = value; }
        }
    }
}
