/*
 * Supplies default implementations for the shared Static services and installs them.
 * DefaultStaticInitialization fills each service slot only while it is still null, so anything
 * assigned earlier is kept. It then checks for a new version and logs.
 */
using AlbeLix.Interfaces;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Language;
using PelbeLio.Factories;
using ZenviRio;
using ZenviRio.Managers;
using System.Collections.Generic;
using AlbeLix.Properties;
using AbSharpZip;

namespace PelbeLio.Factories
{
    public class Defaults
    {
        /// <summary>
        /// The registry manager under the app name; a portable copy keeps its settings file in the
        /// application directory instead.
        /// </summary>
        public static IKeyValueStore DefaultKeyValueStore() 
        {
            if(ApplicationTools.IsPortable) 
            {
                return new SettingsKeeper(ManagerType.MANAGER_TYPE_INI, Settings.Default.AppName, ApplicationTools.GetAppDirectory());
            }
            return new SettingsKeeper(ManagerType.MANAGER_TYPE_REGISTRY, Settings.Default.AppName, true);
        }

        public static ILanguageManager DefaultLanguageManager()
        {
            // Language files are loaded from the local app data language path.
            return new AbFlexTrans(ApplicationTools.GetLocalAppDataLangPath());
        }

        public static void DefaultStaticInitialization() 
        {
            var oldDictionary = new Dictionary<string, object>();
            if(Static.Dictionary != null) 
            { 
                foreach(var kv in Static.Dictionary) 
                { 
                    oldDictionary.Add(kv.Key, kv.Value);
                }
            }
            // Each check tests only for null, so a second call creates nothing new.
            if (Static.ZipHelper == null)
            {
                Static.ZipHelper = new SharpZipLibHelper();
            }
            if (Static.BugReporter == null)
            { 
                Static.BugReporter = new DefaultBugReporter();
            }
            // The logger is created after the bug reporter but before the store and language
            // manager, and the final Log call depends on Static.Logger being set here.
            if (Static.Logger == null)
            {
                Static.Logger = new DefaultLogger();
            }
            if (Static.PersistentStore == null)
            {
                Static.PersistentStore = DefaultKeyValueStore();
            }
            if (Static.LanguageManager == null)
            {
                Static.LanguageManager = DefaultLanguageManager();
            }
            if (Static.EventManager == null)
            {
                Static.EventManager = new EventManager();
            }
            // Runs only after every service slot is filled.
            ApplicationTools.CheckIfNewVersion();
            Static.Logger.Log("Initializaed");
        }
    }
}
