using System;
using System.IO;
using System.Collections.Generic;
using AlbeLix.Interfaces;
using AlbeLix.Properties;
using AlbeLix.Tools.Application;

namespace UpdateYeti.Tests
{
    /// <summary>
    /// Gives each test run its own home folder, so the stores and files the code writes under the
    /// user's (local) app data land in a temporary folder.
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
            Static.Logger = new ConsoleLog();
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// Until PelbeLio's DefaultLogger is in the build, the store's error paths log here.
    /// </summary>
    internal class ConsoleLog : ILog
    {
        public Queue<string> LogHistory { get; set; } = new Queue<string>();
        public void Log(string str) { LogHistory.Enqueue(str); }
        public void LogFormat(string format, params string[] parameters) { Log(string.Format(format, parameters)); }
        public void Log(Exception ex) { Log(ex.ToString()); }
    }
}
