using System;
using System.IO;
using AlbeLix.Properties;
using AlbeLix.Tools.Application;
using PelbeLio.Factories;
using ZenviRio;
using ZenviRio.Managers;

namespace UpdateYeti.Tests
{
    /// <summary>
    /// Gives each test run its own home folder, so the stores and files the code writes under the
    /// user's (local) app data land in a temporary folder, and starts the Static services as the
    /// program does.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "UpdateYetiTests", Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(Path.Combine(Root, "local"));
            Directory.CreateDirectory(Path.Combine(Root, "roaming"));
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "roaming"));
            Settings.Default.AppName = "UpdateYetiTest";
            Settings.Default.Version = "1.0.0";
            // Nothing listens on the discard port: no test reaches an outside server by accident.
            Settings.Default.GarmeToUrl = "http://127.0.0.1:9/api/";
            Settings.Default.BugReportUrl = "http://127.0.0.1:9/bugreporter/reportJson";
            // The registry store needs Windows: an XML store is set first, which Defaults keeps.
            Static.PersistentStore = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, "UpdateYetiTests");
            Defaults.DefaultStaticInitialization();
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
