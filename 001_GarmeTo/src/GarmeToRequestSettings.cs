using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Xml.Linq;
using GarmeTo.Tools;

namespace GarmeTo
{

    /// <summary>
    /// Used to set options for the api-connection
    /// </summary>
    public class GarmeToRequestSettings
    {

        private string ApplicationName;
        protected string _apiUrl;

        /// <summary>
        /// Defines if a user should be notified about the update. Set this to false, if you don't want a dialog and you'll code your own user interaction.
        /// </summary>
        public bool UiNotifications = true;

        /// <summary>
        /// Defines which update check algorithm should be used to update
        /// </summary>
        public NewMajorVersionDefinedBy UpdateVersionDefinedBy = NewMajorVersionDefinedBy.HigherAppYearAndMajorVersionNumber;

        private IComparer<XElement> _commandSorter = new CommandComparator<XElement>();
        private string _session = Guid.NewGuid().ToString();

        public NameValueCollection data = new NameValueCollection();
        private int _analyticsSendInterval = -1;
        private string _updateSetupStartParameter = "/SILENT";

        /// <summary>
        /// Default settings for GarmeTo
        /// </summary>
        public GarmeToRequestSettings(string appName)
        {
            // A blank name would build an API URL with no application segment, so it is rejected
            // here.
            if (string.IsNullOrWhiteSpace(appName))
                throw new ApplicationException("AppName is necessary to call the URL + appName + api.php script");

            ApplicationName = appName;
        }

        /// <summary>
        /// If this is set, something like this AssignGarmeToSettings has no effect. I know, that doesnt sound nice, but
        /// is very useful with polymorphism!
        /// </summary>
        public static GarmeToRequestSettings AlwaysUseTheseSettings { get; set; }

        public bool IsManualUpdateCheck { get; set; }

        /// <summary>
        /// Should the update be forced ?
        /// </summary>
        public bool ForceUpdate { get; set; }

        public bool RetryIfNoConnection { get; set; }

        public string UserEmailToSet
        {
            // Decrypts with the same Pass and IV used in the setter. Changing either constant
            // leaves values encrypted under the old ones unreadable.
            get { return AlbeLix.Tools.Encryption.SimpleCrypter.DecryptIt(data.Get("more"), GarmeToConstants.Pass, GarmeToConstants.IV); }

            set
            {
                // Null or empty input is ignored, so an earlier value stays in place.
                if (!String.IsNullOrEmpty(value))
                {
                    string encryptedValue = AlbeLix.Tools.Encryption.SimpleCrypter.EncryptIt(value, GarmeToConstants.Pass, GarmeToConstants.IV);
                    if (!String.IsNullOrEmpty(encryptedValue))
                    {
                        // Set replaces an earlier value, so Get decrypts just this one.
                        data.Set("more", encryptedValue);
                    }
                }
            }
        }

        public string UserEmailToHash
        {
            get { return data.Get("bcem"); }

            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    // Only the hash is stored under "bcem", never the plain address.
                    data.Set("bcem", AlbeLix.Tools.Encryption.SimpleCrypter.SimpleBcryptHash(value, 4, "YOUR_BCRYPT_SALT_HERE_"));
                }
            }
        }

        public string UserUUIDToSet
        {
            get { return data.Get("guid"); }

            set
            {
                // Empty values are skipped.
                if (!string.IsNullOrEmpty(value))
                {
                    data.Set("guid", value);
                }
            }
        }


        /// <summary>
        /// User specific command to extend the garmeTo
        /// </summary>
        public string Command
        {
            get { return data.Get("command"); }
            set
            {
                // Set replaces any earlier value, so only one command is sent.
                data.Set("command", value);
            }
        }

        /// <summary>
        /// Commands which are executed can produce just one return. You can order the commands by this value.
        /// By default it sorts by the "order" flag in the xml file
        /// </summary>
        public IComparer<XElement> CommandSorter
        {
            get { return _commandSorter; }
            // A null sorter is stored as is.
            set { _commandSorter = value; }
        }

        public string ProductKey
        {
            get { return data.Get("productkey"); }
            set { data.Set("productkey", value); }
        }

        public bool ProxyOff { get; set; }

        /// <summary>
        /// A run of a program or a unique application
        /// </summary>
        public string Session
        {
            get { return _session; }
            // Defaults to a new GUID per settings instance, so each instance counts as a separate
            // run unless this is overwritten.
            set { _session = value; }
        }

        /// <summary>
        /// Sometimes a soft-update can break the application and the update is only possible, if you do a hard update.
        /// This option will disable all other actions when you need a hard update, because the soft update will result in an error.
        /// Use this only if your application will work after an hard-updatecheck.
        /// </summary>
        public bool BreakOtherActionsOnHardUpdate { get; set; }

        /// <summary>
        /// The application url to call the api.php script. Default is the GarmeToUrl setting (else GarmeToConstants.GarmeToUrl) + ApplicationName (lower case) + "/api.php"
        /// Don't forget to add a secure port like 11443 or make it https!!!
        /// If you want to use a test-server please add your port in ApiUrl.
        /// </summary>
        public string ApiUrl
        {
            get
            {
                // Built lazily from ApplicationName in lower case. Assigning null brings the
                // default back on the next read.
                if (_apiUrl == null)
                {
                    _apiUrl = (AlbeLix.Properties.Settings.Default.GarmeToUrl ?? GarmeToConstants.GarmeToUrl) + ApplicationName.ToLower() + "/api.php";
                }
                return _apiUrl;
            }
            set { _apiUrl = value; }
        }


        /// <summary>
        /// How many times per day the analytics data is sent. By default this value is DefaultSendInterval.
        /// Set this value to 0 to deactivate autosending. You can send the analyticsdata manually by calling SendAnalyticsDataAsPermitted
        /// </summary>
        public int AnalyticsSendInterval
        {
            get
            {
                // Any negative value, including the initial -1, means "use DefaultSendInterval".
                // Zero is returned as is and turns autosending off.
                if (_analyticsSendInterval < 0) { return DefaultSendInterval; }
                else { return _analyticsSendInterval; }
            }
            set { _analyticsSendInterval = value; }
        }

        /// <summary>
        /// /SILENT /SP- /SUPPRESSMSGBOXES /NOCANCEL
        /// </summary>
        public string UpdateSetupStartParameter
        {
            get { return _updateSetupStartParameter; }
            set { _updateSetupStartParameter = value; }
        }

        public string AdditionallyRequested
        {
            get { return data.Get("additionallyRequested"); }
            set { data.Set("additionallyRequested", value); }
        }

        /// <summary>
        /// DefaultSendInterval
        /// </summary>
        public static int DefaultSendInterval = 1;   // day
    }
}
