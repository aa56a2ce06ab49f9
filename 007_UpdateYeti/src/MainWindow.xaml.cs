/*
 * The window makes itself the static Instance and builds its components. It then gives the title
 * bar a back-reference, wraps the content host in a FormSwitcher and passes the hidden browser to
 * the shared MainModel. Each time that browser finishes loading, the model's reload-ad command
 * runs, and clicking the ad counts an analytics event before opening the model's ad link. Beside
 * the window, a partial C view model holds a link prefix and an autostart flag. Constants gathers
 * analytics event names, endpoint addresses, separator strings and setting keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlbeLix.Models;
using AlbeLix.Models.Bases;
using AlbeLix.Models.BugReports;
using AlbeLix.Models.Enums;
using AlbeLix.Tools;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Collections;
using AlbeLix.Tools.Language;
using AlbeLix.Tools.Windows;
using PritaNix.Commands;
using PritaNix.Controls.NotifyIcon;
using PritaNix.NotifyIcon;
using AbStartManager;
using AlbeLix.Tools.Internet;
using PelbeLio.ApiDefaults.Model;
using PritaNix;
using System.Windows.Navigation;
using UpdateYeti.Model;

namespace UpdateYeti
{
    /// <summary>
    /// The program's window: title bar, header with the commands, the screens in a FormSwitcher,
    /// the update figures, the status line and the partner ad (read from a hidden browser).
    /// </summary>
    public partial class MainWindow : ShadowedWindow, INotifyPropertyChanged
    {
        public MainWindow()
        {
            // Instance is assigned before InitializeComponent, so it is already non-null while the
            // components are being built.
            Instance = this;
            InitializeComponent();
            // m_title and m_content exist only after InitializeComponent, so these assignments
            // must come after it.
            m_title.MainWindow = this;
            FormSwitcher = new FormSwitcher(m_content);
            // The model keeps the browser statically, and the ad reload triggered by
            // Browser_LoadCompleted works through the model.
            MainModel.Browser = m_browser;
        }

        /// <summary>
        /// Holds the most recently constructed window, and a second construction would overwrite
        /// it.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        public FormSwitcher FormSwitcher { get; private set; }

        /// <summary>
        /// Set when a second start woke this background run: the list is then refreshed.
        /// </summary>
        public bool FlagRefreshFromBackground { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void FadeInWindow()
        {
            Activate();
            // The opacity always animates from 0 to 1 over 400 ms, whatever it was before, after
            // the window is brought to the front.
            BeginAnimation(OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(400)));
        }

        private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Runs after every completed navigation, passing a null command parameter.
            MainModel.reloadAd.Execute(null);
        }

        private void Ad_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The click is counted before the link opens, so it is recorded even if opening the
            // link fails.
            Analytics.Increment(Constants.AdClick);
            InternetTools.OpenURL(MainModel.Instance.AdHyperLink);
        }
    }

    public partial class C : ViewModelBase
    {
        public const string PrefixLink = "LINKED_LOCALLY_";

        /// <summary>
        /// Static, so all instances share this flag, and it starts as false.
        /// </summary>
        public static bool flagAutostartAutoSet = false;
    }
    internal static class Constants
    {
        public class Regkeys
        {
            public const string MozillaFirefox86 = "MozillaFirefox86Fixed";
        }
        public const string CHIPHtmlBaseUrl = @"http://www.vendor.example/api/uy_chip/";
        /// <summary>
        /// The debug and release addresses share one base and both end in an empty refreshToken
        /// parameter, so a token value is appended to them.
        /// </summary>
        public const string CHIPHtmlUrlDebug = @"http://www.vendor.example/api/uy_chip/debug_index.html?refreshToken=";
        public const string CHIPHtmlUrl = @"http://www.vendor.example/api/uy_chip/index.html?refreshToken=";
        public const string DownloadButtonClick = "DownloadButtonClick";
        public const string AdClick = "AdClick";
        public const string StartedNormally = "StartedNormally";
        public const string Background_PopupNotShown = "Background_PopupNotShown";
        public const string Background_StartedUI = "Background_StartedUi";
        public const string Background_ShowPopup = "Background_ShowPopup";

        /// <summary>
        /// The default limit is kept as the string "30", not as a number.
        /// </summary>
        public const string DefaultResponseDataLimit = "30";
        public const string Whitespace = " ";
        public const string DoubleWhitespace = Whitespace + Whitespace;
        public const string Comma = ",";
        public const string Colon = ":";
        public const string Semicolon = ";";
        /// <summary>
        /// These concatenations give a separator of a space, a hyphen and a space.
        /// </summary>
        public const string Seperator = Whitespace + "-" + Whitespace;
        /// <summary>
        /// A literal in environment-variable form, not a resolved path.
        /// </summary>
        public const string LocalAppData = "%localappdata%";

        public const string KeyVeryFirstTimeInstallDate = "SettingKeyVeryFirstTimeInstallDate";
        public const string KeyFirstTimeInstallDate = "SettingKeyFirstTimeInstallDate";
        public const string KeyIsFirstTimeInstall = "SettingKeyIsFirstTimeInstall";
        public const string KeyIsVeryFirstTimeInstall = "SettingKeyIsVeryFirstTimeInstall";
        public const string KeyThisMajorVersion = "SettingKeyThisMajorVersion";
        public const string KeyLastTimeVersionYear = "SettingKeyLastTimeVersionYear";
        public const string KeyIgnoreAutomaticUpdatesTillVersion = "SettingKeyIgnoreAutoUpdatesUptoVersion";
        /// <summary>
        /// Ends in an underscore, so it serves as a prefix for fuller key names.
        /// </summary>
        public const string AdditionalFolderKey = "AdditionalFolder_";
    }
}
