/*
 * Describes one installed application: its uninstall registry key, name, version, publisher, icon,
 * and the update flags and ids that come from the server. Each instance takes a sequential Id
 * under a static lock and subscribes to SoftwareSecurityStateManager's saved event, so a security
 * level saved for a name and version reaches every matching instance. SoftwareSecurityStateManager
 * persists these levels in PersistentStore under a key built from the name and version, storing
 * only non-default levels. Setters raise EntryChanged or SecurityLevelChanged so that listeners
 * can refresh.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlbeLix.Tools.Application.Static;
using AlbeLix.Tools.ProcessTools;
using Microsoft.Win32;
using UpdateYeti.Model.Delegates;
using UpdateYeti.Utils;

namespace UpdateYeti.Model.Software
{
    public class ApplicationModel
    {
        /// <summary>
        /// Starts as an empty string rather than null until the server's id is assigned.
        /// </summary>
        private string _serverSoftwareId = "";

        internal ApplicationModel(string applicationName, string publisher, string applicationVersionString,
                                  RegistryKey uninstallKey, string displayIconPath, string uninstallStringPath,
                                  ApplicationSecurityLevel securityLevel, string updateInfoUrl, string aboutInfoUrl)
        {
            _publisher = publisher;
            _applicationName = applicationName;
            _uninstallKey = uninstallKey;
            _applicationVersionString = applicationVersionString;
            // IconIsMissing is fixed from the path given here; later changes to DisplayIconPath do
            // not update it.
            _iconIsMissing = string.IsNullOrEmpty(displayIconPath);
            _displayIconPath = displayIconPath;
            _uninstallStringPath = uninstallStringPath;
            _applicationSecurityLevel = securityLevel;
            _updateInfoUrl = updateInfoUrl;
            _aboutInfoUrl = aboutInfoUrl;
            // The static event holds a reference to this instance for as long as the subscription
            // exists.
            SoftwareSecurityStateManager.SoftwareSecurityStateSettingSaved += SoftwareSecurityStateSettingSaved;
            // The lock makes reading and incrementing the counter one step, so concurrent
            // constructions get distinct ids; the first instance gets Id 0.
            lock (SyncLock)
            {
                _id = _applicationId;
                _applicationId++;
            }
        }

        private string _aboutInfoUrl;

        public string AboutInfoUrl
        {
            get { return _aboutInfoUrl; }
            set { _aboutInfoUrl = value; }
        }

        private string _updateInfoUrl;

        public string UpdateInfoUrl
        {
            get { return _updateInfoUrl; }
            set { _updateInfoUrl = value; }
        }

        private bool _updatingSecurityLevel;

        private void SoftwareSecurityStateSettingSaved(string applicationName, string applicationVersion,
                                                       ApplicationSecurityLevel securityStateSetting)
        {
            // Names must match exactly, including case. Versions are compared only when both are
            // non-empty, so a setting saved as ("App", "") applies to instances of App with
            // version 1.0 and with 2.0.
            if (string.IsNullOrEmpty(applicationName)) { return; }
            if (!ApplicationName.Equals(applicationName)) { return; }
            if (!string.IsNullOrEmpty(ApplicationVersionString) && !string.IsNullOrEmpty(applicationVersion) &&
                !ApplicationVersionString.Equals(applicationVersion)) { return; }
            // The flag stops the setter from saving again, which would re-raise the saved event
            // for a level that has just been saved.
            _updatingSecurityLevel = true;
            ApplicationSecurityLevel = securityStateSetting;
            _updatingSecurityLevel = false;
        }

        private readonly RegistryKey _uninstallKey;

        public RegistryKey UninstallKey => _uninstallKey;

        private static double _applicationId = 0;
        private readonly double _id;
        private static readonly object SyncLock = new object();

        private ApplicationSecurityLevel _applicationSecurityLevel;

        public ApplicationSecurityLevel ApplicationSecurityLevel
        {
            get { return _applicationSecurityLevel; }
            private set
            {
                // Only a real change stores the value, saves it (unless it came from the saved
                // event) and raises SecurityLevelChanged.
                if (value != _applicationSecurityLevel)
                {
                    _applicationSecurityLevel = value;
                    if (!_updatingSecurityLevel) { SoftwareSecurityStateManager.SaveApplicationSecurityLevel(ApplicationName, ApplicationVersionString, _applicationSecurityLevel); }
                    InvokeSecurityLevelChanged(this);
                }
            }
        }

        internal event ApplicationModelEntryChanged EntryChanged;
        internal event ApplicationModelEntrySecurityStateChanged SecurityLevelChanged;

        private void InvokeSecurityLevelChanged(ApplicationModel deletedApplicationModelEnry)
        {
            ApplicationModelEntrySecurityStateChanged handler = SecurityLevelChanged;
            handler?.Invoke(deletedApplicationModelEnry);
        }

        private void InvokeEntryChanged(ApplicationModel changedApplicationModelEnry)
        {
            ApplicationModelEntryChanged handler = EntryChanged;
            handler?.Invoke(changedApplicationModelEnry);
        }

        private string _displayIconPath;

        public string DisplayIconPath
        {
            get { return _displayIconPath; }
            set
            {
                _displayIconPath = value;
                InvokeEntryChanged(this);
            }
        }

        /// <summary>
        /// This is the cache behind Icon; because it is public, outside code can set or clear it
        /// directly.
        /// </summary>
        public ImageSource _icon;

        public ImageSource Icon
        {
            get
            {
                // In the designer a new placeholder image is returned on every get.
                if (ProcessHelper.IsInDesignMode)
                {
                    BitmapImage imgsource = new BitmapImage(new Uri("../Images/Software-32.1.png", UriKind.Relative));
                    return imgsource;
                }
                // The icon is loaded on the first get and cached. If extraction returns null it is
                // retried on the next get. Changing DisplayIconPath does not clear the cache, so a
                // new path takes effect only if no icon has been loaded yet.
                if (_icon == null)
                {
                    if (!string.IsNullOrWhiteSpace(DisplayIconPath))
                    {
                        var exeimage = Extensions.PathOfExeToImageSource(DisplayIconPath);
                        if (exeimage != null)
                        {
                            _icon = exeimage;
                        }
                    }
                }
                return _icon;
            }
        }

        public string IconUrlFromServer;

        private readonly string _uninstallStringPath;

        public string UninstallStringPath => _uninstallStringPath;

        private readonly string _applicationName;

        public string ApplicationName => _applicationName;

        internal double Id => _id;

        private string _applicationVersionString;

        public string ApplicationVersionString
        {
            get { return _applicationVersionString; }
            set
            {
                if (!string.IsNullOrWhiteSpace(ApplicationName))
                {
                    if (ApplicationName.Contains("Chrome"))
                        Console.Write("trrr");
                }
                _applicationVersionString = value;
                InvokeEntryChanged(this);
            }
        }

        private bool _minorUpdateAvailable;

        public bool MinorUpdateAvailable
        {
            get { return _minorUpdateAvailable; }
            set
            {
                // The flag becomes true only when the level is SendAndUpdate, the value is true
                // and minor-update checking is enabled. For example, SendAndNoUpdate with true
                // stores false. EntryChanged fires only when the stored flag changes.
                var val = (_applicationSecurityLevel == ApplicationSecurityLevel.SendAndUpdate) && (value != false) &&
                          Extensions.CheckForMinorUpdates;
                if (val == _minorUpdateAvailable)
                { return; }
                _minorUpdateAvailable = val;
                InvokeEntryChanged(this);
            }
        }

        private bool _majorUpdateAvailable;

        public bool MajorUpdateAvailable
        {
            get { return _majorUpdateAvailable; }
            set
            {
                // Works like MinorUpdateAvailable, but uses the CheckForMajorUpdates switch.
                var val = (_applicationSecurityLevel == ApplicationSecurityLevel.SendAndUpdate) && (value != false) &&
                          Extensions.CheckForMajorUpdates;

                if (val == _majorUpdateAvailable)
                { return; }
                _majorUpdateAvailable = val;
                InvokeEntryChanged(this);
            }
        }

        public string ServerSoftwareId
        {
            get { return _serverSoftwareId; }
            set { _serverSoftwareId = value; }
        }

        private readonly bool _iconIsMissing;

        public bool IconIsMissing => _iconIsMissing;

        public bool UseDownloadedIcon { get; set; }


        private string _size;

        public string Size
        {
            get { return _size; }
            set { _size = value; }
        }

        private string _publisher;

        public string Publisher
        {
            get { return _publisher; }
            set
            {
                // A null or empty value keeps the old publisher, yet EntryChanged still fires.
                if (!string.IsNullOrEmpty(value))
                    _publisher = value;
                InvokeEntryChanged(this);
            }
        }

        private string _serverSoftwareVersion;

        public string ServerSoftwareVersion
        {
            get { return _serverSoftwareVersion; }
            set
            {
                _serverSoftwareVersion = value;
                InvokeEntryChanged(this);
            }
        }
    }

    internal static class SoftwareSecurityStateManager
    {
        internal static event SoftwareSecurityStateSettingSaved SoftwareSecurityStateSettingSaved;
        private static void InvokeSoftwareSecurityStateSettingSaved(string applicationName,
            string applicationVersion, ApplicationSecurityLevel securityStateSetting)
        {
            SoftwareSecurityStateSettingSaved handler = SoftwareSecurityStateSettingSaved;
            handler?.Invoke(applicationName, applicationVersion, securityStateSetting);
        }


        internal static void SaveApplicationSecurityLevel(string applicationName, string applicationVersion,
                                                          ApplicationSecurityLevel applicationSecurityLevel)
        {
            var key = GetApplicationSecuritySettingKey(applicationName, applicationVersion);
            // Without a key nothing is stored and no event is raised.
            if (string.IsNullOrEmpty(key)) { return; }
            // SendAndUpdate is the default and is stored by removing the entry. If no entry
            // existed the method returns early and raises no event. Any other level is stored as
            // its enum name.
            if (applicationSecurityLevel == ApplicationSecurityLevel.SendAndUpdate)
            {
                string tmpval = PersistentStore.Get(key, string.Empty);
                if (tmpval == string.Empty) { return; }

                PersistentStore.RemoveEntry(key);
            }
            else
            {
                PersistentStore.Set(key, applicationSecurityLevel.ToString());
            }
            InvokeSoftwareSecurityStateSettingSaved(applicationName, applicationVersion, applicationSecurityLevel);
        }

        internal static ApplicationSecurityLevel LoadApplicationSecurityLevel(string applicationName,
                                                                              string applicationVersion)
        {
            // A missing key or value, or a value that matches no enum name (compared without
            // regard to case), gives SendAndUpdate.
            var key = GetApplicationSecuritySettingKey(applicationName, applicationVersion);
            if (string.IsNullOrEmpty(key))
            {
                return ApplicationSecurityLevel.SendAndUpdate;
            }
            string tmpval = PersistentStore.Get(key, string.Empty);
            if (tmpval == string.Empty) { return ApplicationSecurityLevel.SendAndUpdate; }
            if (tmpval.Equals(ApplicationSecurityLevel.NoSendingAndNoUpdate.ToString(),
                              StringComparison.CurrentCultureIgnoreCase))
                return ApplicationSecurityLevel.NoSendingAndNoUpdate;
            if (tmpval.Equals(ApplicationSecurityLevel.SendAndNoUpdate.ToString(),
                              StringComparison.CurrentCultureIgnoreCase))
                return ApplicationSecurityLevel.SendAndNoUpdate;
            if (tmpval.Equals(ApplicationSecurityLevel.SendAndUpdate.ToString(),
                              StringComparison.CurrentCultureIgnoreCase)) return ApplicationSecurityLevel.SendAndUpdate;
            return ApplicationSecurityLevel.SendAndUpdate;
        }

        private static string GetApplicationSecuritySettingKey(string name, string version)
        {
            // An empty name always yields "", whatever the version. For example, ("App", "1.2")
            // gives "App1.2_SECURITYLEVEL" and ("App", null) gives "App_SECURITYLEVEL".
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(version))
            {
                return "";
            }

            var key = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(name)) { key.Append(name); } else { return ""; }
            if (!string.IsNullOrEmpty(version)) { key.Append(version); }
            key.Append("_SECURITYLEVEL");
            return key.ToString();
        }
    }
}
