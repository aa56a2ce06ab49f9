/*
 * Models one installed application read from an uninstall registry entry. It holds the
 * application's name, version, icon path, publisher and server-side update data, and most of its
 * setters raise EntryChanged so listeners can refresh. The security level gates the update flags:
 * MinorUpdateAvailable and MajorUpdateAvailable can only become true under SendAndUpdate with the
 * matching C check enabled. Each instance subscribes to SoftwareSecurityStateManager's saved event
 * in its constructor, so a level saved for the same name and version is applied here without being
 * saved a second time. Ids come from a static counter advanced under a lock.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlbeLix.Tools;
using AlbeLix.Tools.ProcessTools;
using UpdateYeti.Model.Delegates;

namespace UpdateYeti.Model.Software
{
    public class ApplicationModel
    {
        /// <summary>
        /// Counter shared by all instances, starting at 0; the constructor reads and advances it
        /// under SyncLock, so instances created in turn get ids 0, 1, 2 and so on.
        /// </summary>
        private static double _applicationId = 0D;

        #region Private member variables

        /// <summary>
        /// This default is always overwritten by the constructor's securityLevel argument.
        /// </summary>
        private ApplicationSecurityLevel _applicationSecurityLevel =
            ApplicationSecurityLevel.SendAndUpdate;

        private string _displayIconPath;


        public ImageSource _icon = null;
        private readonly string _uninstallStringPath;
        private readonly string _applicationName;
        private string _applicationVersionString;
        private readonly Microsoft.Win32.RegistryKey _uninstallKey;
        private readonly double _id;
        private bool _majorUpdateAvailable;
        private bool _minorUpdateAvailable;
        private string _serverSoftwareId = "";
        /// <summary>
        /// True only while SoftwareSecurityStateSettingSaved applies a level that the manager has
        /// just saved, so the setter doesn't save it again.
        /// </summary>
        private bool _updatingSecurityLevel;
        /// <summary>
        /// Computed once in the constructor from the initial displayIconPath; later DisplayIconPath
        /// assignments leave it unchanged.
        /// </summary>
        private bool _iconIsMissing;
        private string _publisher;
        private string _updateInfoUrl;

        #endregion Private member variables

        public string IconUrlFromServer;

        #region Uninstall Registry Key

        public Microsoft.Win32.RegistryKey UninstallKey
        {
            get { return _uninstallKey; }
        }

        #endregion Uninstall Registry Key

        #region Security settings

        public ApplicationSecurityLevel ApplicationSecurityLevel
        {
            get { return _applicationSecurityLevel; }
            // Nothing happens when the value is unchanged. SecurityLevelChanged fires for every
            // real change, including ones applied from the manager's event, but the save is
            // skipped for those.
            private set
            {
                if (value != _applicationSecurityLevel)
                {
                    _applicationSecurityLevel = value;
                    if (!_updatingSecurityLevel)
                        SoftwareSecurityStateManager.SaveApplicationSecurityLevel(ApplicationName, ApplicationVersionString,
                            _applicationSecurityLevel);
                    InvokeSecurityLevelChanged(this);
                }
            }
        }

        #endregion Security settings

        #region Notifications

        internal event ApplicationModelEntryChanged EntryChanged;
        internal event ApplicationModelEntrySecurityStateChanged SecurityLevelChanged;

        private void InvokeSecurityLevelChanged(ApplicationModel changedApplicationModelEntry)
        {
            // The handler list is copied to a local so the null check and the call see the same
            // delegate, even if a subscriber detaches in between.
            ApplicationModelEntrySecurityStateChanged temp = SecurityLevelChanged;
            if (temp != null) temp(changedApplicationModelEntry);
        }

        private void InvokeEntryChanged(ApplicationModel changedApplicationModelEntry)
        {
            ApplicationModelEntryChanged temp = EntryChanged;
            if (temp != null) temp(changedApplicationModelEntry);
        }

        #endregion Notifications

        #region Properties

        #region Icon

        public string DisplayIconPath
        {
            get { return _displayIconPath; }
            // The cached _icon is not cleared here, so a new path only takes effect in Icon while
            // no image has been loaded yet.
            set
            {
                _displayIconPath = value;
                InvokeEntryChanged(this);
            }
        }

        public ImageSource Icon
        {
            get
            {
                // In the designer, a fixed relative image is returned instead of reading the real
                // executable's icon.
                if (ProcessHelper.IsInDesignMode)
                {
                    return new BitmapImage(new Uri("../Images/Software-32.1.png", UriKind.Relative));
                }
                // The icon is loaded lazily on first access. If conversion yields null, _icon
                // stays null and the conversion is tried again on the next get.
                if (_icon == null)
                {
                    if (!string.IsNullOrWhiteSpace(DisplayIconPath))
                    {
                        ImageSource temp = C.PathOfExeToImageSource(DisplayIconPath);
                        if (temp != null) _icon = temp;
                    }
                }
                return _icon;
            }
        }

        #endregion Icon

        #region ApplicationName

        public string UninstallStringPath
        {
            get { return _uninstallStringPath; }
        }

        public string ApplicationName
        {
            get { return _applicationName; }
        }

        #endregion ApplicationName

        internal double Id
        {
            get { return _id; }
        }

        #region Version

        public string ApplicationVersionString
        {
            get { return _applicationVersionString; }
            set
            {
                if (!string.IsNullOrWhiteSpace(ApplicationName) && ApplicationName.Contains("Chrome"))
                    Console.Write("trrr");
                _applicationVersionString = value;
                InvokeEntryChanged(this);
            }
        }

        #endregion Version

        #region Updates

        public bool MinorUpdateAvailable
        {
            get { return _minorUpdateAvailable; }
            set
            {
                // Example: level SendAndUpdate, value true, but C.CheckForMinorUpdates false gives
                // newValue false. If the flag was already false, no event is raised. Under any
                // other level, the flag can only be cleared.
                bool newValue = (_applicationSecurityLevel == ApplicationSecurityLevel.SendAndUpdate) && value &&
                                C.CheckForMinorUpdates;
                if (newValue != _minorUpdateAvailable)
                {
                    _minorUpdateAvailable = newValue;
                    InvokeEntryChanged(this);
                }
            }
        }


        public bool MajorUpdateAvailable
        {
            get { return _majorUpdateAvailable; }
            set
            {
                // Same gating as MinorUpdateAvailable, but checked against C.CheckForMajorUpdates.
                bool newValue = (_applicationSecurityLevel == ApplicationSecurityLevel.SendAndUpdate) && value &&
                                C.CheckForMajorUpdates;
                if (newValue != _majorUpdateAvailable)
                {
                    _majorUpdateAvailable = newValue;
                    InvokeEntryChanged(this);
                }
            }
        }

        /// <summary>
        /// Unlike most setters here, this one raises no EntryChanged.
        /// </summary>
        public string ServerSoftwareId
        {
            get { return _serverSoftwareId; }
            set { _serverSoftwareId = value; }
        }

        public bool IconIsMissing
        {
            get { return _iconIsMissing; }
        }

        public bool UseDownloadedIcon { get; set; }
        #endregion Updates

        #region Size

        private string _size;

        public string Size
        {
            get { return _size; }
            set
            {
                _size = value;
            }
        }

        #endregion Size

        #region Publisher

        public string Publisher
        {
            get { return _publisher; }
            set
            {
                // A null or empty value leaves the old publisher in place, yet EntryChanged is
                // still raised.
                if (!string.IsNullOrEmpty(value))
                    _publisher = value;
                InvokeEntryChanged(this);
            }
        }

        #endregion Publisher

        #region ServerSoftwareVersion

        public string ServerSoftwareVersion
        {
            get { return _serverSoftwareVersion; }
            set
            {
                _serverSoftwareVersion = value;
                InvokeEntryChanged(this);
            }
        }

        private string _serverSoftwareVersion;

        #endregion ServerSoftwareVersion

        #endregion Properties

        #region Constructors

        internal ApplicationModel(string applicationName, string publisher, string applicationVersionString,
            Microsoft.Win32.RegistryKey uninstallKey, string displayIconPath, string uninstallStringPath,
            ApplicationSecurityLevel securityLevel, string updateInfoUrl, string aboutInfoUrl)
        {
            _publisher = publisher;
            _applicationName = applicationName;
            _uninstallKey = uninstallKey;
            _applicationVersionString = applicationVersionString;
            // An empty or null initial path marks the icon as missing.
            _iconIsMissing = string.IsNullOrEmpty(displayIconPath);
            _displayIconPath = displayIconPath;
            _uninstallStringPath = uninstallStringPath;
            _applicationSecurityLevel = securityLevel;
            _updateInfoUrl = updateInfoUrl;
            _aboutInfoUrl = aboutInfoUrl;
            // Subscribes to a static event, so this instance's handler runs for every save made
            // through the manager, for any application.
            SoftwareSecurityStateManager.SoftwareSecurityStateSettingSaved += SoftwareSecurityStateSettingSaved;
            // The lock keeps the read and increment of the shared counter together, so two
            // concurrent constructions can't get the same id.
            lock (SyncLock)
            {
                double next = _applicationId;
                _applicationId = _applicationId + 1D;
                _id = next;
            }
        }

        #endregion Constructors

        #region Methods

        public string AboutInfoUrl
        {
            get { return _aboutInfoUrl; }
            set { _aboutInfoUrl = value; }
        }


        private string _aboutInfoUrl;

        public string UpdateInfoUrl
        {
            get { return _updateInfoUrl; }
            set { _updateInfoUrl = value; }
        }


        #endregion Methods

        #region Security state handling

        /// <summary>
        /// The incoming save is applied only when the names match exactly (case-sensitive).
        /// Versions are compared only when both are non-empty. Example: a save for name "X" with an
        /// empty version updates every "X" instance, while one with version "2.0" skips an instance
        /// whose version is "1.0".
        /// </summary>
        private void SoftwareSecurityStateSettingSaved(string applicationName, string applicationVersion,
            ApplicationSecurityLevel securityStateSetting)
        {
            if (string.IsNullOrEmpty(applicationName)) return;
            if (!ApplicationName.Equals(applicationName)) return;
            if (!string.IsNullOrEmpty(ApplicationVersionString) &&
                !string.IsNullOrEmpty(applicationVersion))
            {
                if (!ApplicationVersionString.Equals(applicationVersion)) return;
            }
            // The flag surrounds the property assignment so the setter raises SecurityLevelChanged
            // but does not write the level back to the manager, which just saved it.
            _updatingSecurityLevel = true;
            ApplicationSecurityLevel = securityStateSetting;
            _updatingSecurityLevel = false;
        }

        /// <summary>
        /// This object guards only the static id counter in the constructor.
        /// </summary>
        private static readonly object SyncLock = new object();

        #endregion Security state handling
    }
}
