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
using UpdateYeti.Model;

namespace UpdateYeti
{
    public partial class C : ViewModelBase
    {
        public const string PrefixLink = "LINKED_LOCALLY_";

        public static bool flagAutostartAutoSet = false;
    }
    internal static class Constants
    {
        public class Regkeys
        {
            public const string MozillaFirefox86 = "MozillaFirefox86Fixed";
        }
        public const string CHIPHtmlBaseUrl = @"http://www.vendor.example/api/uy_chip/";
        public const string CHIPHtmlUrlDebug = @"http://www.vendor.example/api/uy_chip/debug_index.html?refreshToken=";
        public const string CHIPHtmlUrl = @"http://www.vendor.example/api/uy_chip/index.html?refreshToken=";
        public const string DownloadButtonClick = "DownloadButtonClick";
        public const string AdClick = "AdClick";
        public const string StartedNormally = "StartedNormally";
        public const string Background_PopupNotShown = "Background_PopupNotShown";
        public const string Background_StartedUI = "Background_StartedUi";
        public const string Background_ShowPopup = "Background_ShowPopup";

        public const string DefaultResponseDataLimit = "30";
        public const string Whitespace = " ";
        public const string DoubleWhitespace = Whitespace + Whitespace;
        public const string Comma = ",";
        public const string Colon = ":";
        public const string Semicolon = ";";
        /// <summary>
        /// Resolves to " - ".
        /// </summary>
        public const string Seperator = Whitespace + "-" + Whitespace;
        public const string LocalAppData = "%localappdata%";

        public const string KeyVeryFirstTimeInstallDate = "SettingKeyVeryFirstTimeInstallDate";
        public const string KeyFirstTimeInstallDate = "SettingKeyFirstTimeInstallDate";
        public const string KeyIsFirstTimeInstall = "SettingKeyIsFirstTimeInstall";
        public const string KeyIsVeryFirstTimeInstall = "SettingKeyIsVeryFirstTimeInstall";
        public const string KeyThisMajorVersion = "SettingKeyThisMajorVersion";
        public const string KeyLastTimeVersionYear = "SettingKeyLastTimeVersionYear";
        public const string KeyIgnoreAutomaticUpdatesTillVersion = "SettingKeyIgnoreAutoUpdatesUptoVersion";
        public const string AdditionalFolderKey = "AdditionalFolder_";
    }
}
