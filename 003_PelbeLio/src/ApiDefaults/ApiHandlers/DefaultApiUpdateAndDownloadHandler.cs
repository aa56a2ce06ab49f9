using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using AlbeLix.Properties;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Internet;
using GarmeTo;
using GarmeTo.Tools;
using PritaNix;
using PritaNix.Commands;
using PritaNix.Controls.NotifyIcon;
using PritaNix.NotifyIcon;
using static AlbeLix.Tools.Application.Static;

namespace PelbeLio.ApiDefaults.ApiHandlers
{
    /// <summary>
    /// Downloads the files the server names, and updates the program: an update command carries the
    /// setup's address as its text and its version in the "version" attribute (and may name a
    /// "year"). A version counts when it is above the running one and not a new major version as
    /// the settings' UpdateVersionDefinedBy defines it, since a new major version is a new purchase.
    /// </summary>
    public class DefaultApiUpdateAndDownloadHandler
    {
        private readonly GarmeToRequestSettings _settings;

        public DefaultApiUpdateAndDownloadHandler(GarmeToRequestSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Saves the file into local app data under its own name.
        /// </summary>
        public void HandleDownloadFrom(object sender, XElement xml)
        {
            Download(xml.Value, ApplicationTools.GetLocalAppDataPath());
        }

        public void HandleDownloadFromAndStartFile(object sender, XElement xml)
        {
            var path = Download(xml.Value, Path.GetTempPath());
            if (path != null)
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// ForceUpdate installs at once; otherwise the user is asked, and may ignore this version
        /// unless the check was started by hand.
        /// </summary>
        public void HandleUpdateAfterAskingUser(object sender, XElement xml)
        {
            double version;
            if (!IsUpdate(xml, out version) || !InternetTools.IsValidUrl(xml.Value)) return;
            if (_settings.ForceUpdate)
            {
                InstallUpdate(xml.Value);
            }
            else if (_settings.UiNotifications)
            {
                AskUser(xml.Value, version);
            }
        }

        public void HandleElementUpdateAvailableAt(object sender, XElement xml)
        {
            double version;
            if (IsUpdate(xml, out version) && _settings.UiNotifications && InternetTools.IsValidUrl(xml.Value))
            {
                ShowUpdateAvailable(xml.Value, version);
            }
        }

        public bool IsUpdate(XElement xml, out double version)
        {
            if (!ApiHelper.ExtractVersionFromXml(xml, out version)) return false;
            var running = RunningVersion();
            if (version <= running) return false;
            var newMajorNumber = Math.Floor(version) > Math.Floor(running);
            var newYear = xml.Attribute("year") != null && string.CompareOrdinal(xml.Attribute("year").Value, Settings.Default.Year) > 0;
            switch (_settings.UpdateVersionDefinedBy)
            {
                case NewMajorVersionDefinedBy.HigherMajorVersionNumber:
                    return !newMajorNumber;
                case NewMajorVersionDefinedBy.HigherAppYear:
                    return !newYear;
                default:
                    return !newMajorNumber && !newYear;
            }
        }

        /// <summary>
        /// The first two numbers of the running version, e.g. 2.1 for "2.1.3".
        /// </summary>
        private static double RunningVersion()
        {
            var match = Regex.Match(Settings.Default.Version ?? string.Empty, @"^\d+(\.\d+)?");
            return match.Success ? double.Parse(match.Value, CultureInfo.InvariantCulture) : 0;
        }

        private static string Download(string url, string folder)
        {
            if (!InternetTools.IsValidUrl(url)) return null;
            try
            {
                var path = Path.Combine(folder, Path.GetFileName(new Uri(url).LocalPath));
                using (var client = new WebClientGzip())
                {
                    client.DownloadFile(url, path);
                }
                return path;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                return null;
            }
        }

        private void InstallUpdate(string url)
        {
            var setup = Download(url, Path.GetTempPath());
            if (setup == null) return;
            Process.Start(new ProcessStartInfo(setup, _settings.UpdateSetupStartParameter) { UseShellExecute = true });
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => Application.Current.Shutdown()));
        }

        private void AskUser(string url, double version)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                var model = new BalloonModel
                {
                    Text = LanguageStrings.Instance.HardUpdate,
                    IgnoreText = LanguageStrings.Instance.HardUpdateIgnore,
                    ButtonText = LanguageStrings.Instance.Yes,
                    UniqueIgnoreKey = _settings.IsManualUpdateCheck ? null : GarmeToConstants.KEY_IGNOREHARDUPDATE + version.ToString(CultureInfo.InvariantCulture)
                };
                model.ButtonCommand = new DelegateCommand(param =>
                {
                    NotificationScheduler.Instance.CloseBalloon();
                    ThreadPool.QueueUserWorkItem(state => InstallUpdate(url));
                });
                NotificationScheduler.Instance.Balloon(new DefaultNotificationPopup { DataContext = model }, 0, System.Windows.Controls.Primitives.PopupAnimation.Slide, true);
            }));
        }

        private static void ShowUpdateAvailable(string url, double version)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                var model = new BalloonModel
                {
                    Text = LanguageStrings.Instance.UpdateAvailableFull + " " + version.ToString(CultureInfo.InvariantCulture),
                    ButtonText = LanguageStrings.Instance.UpdateAvailable,
                    UniqueIgnoreKey = "UpdateAvailable." + version.ToString(CultureInfo.InvariantCulture)
                };
                model.ButtonCommand = new DelegateCommand(param =>
                {
                    NotificationScheduler.Instance.CloseBalloon();
                    InternetTools.OpenURL(url);
                });
                NotificationScheduler.Instance.Balloon(new DefaultNotificationPopup { DataContext = model }, 20000);
            }));
        }
    }
}
