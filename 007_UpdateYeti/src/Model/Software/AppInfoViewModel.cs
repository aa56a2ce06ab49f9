/*
 * Wraps an installed-application model as a bindable view model that decides whether an update is
 * available and which action buttons to show. The constructor cleans up the application name by
 * removing version numbers, bracketed suffixes, years, configured substrings and trim symbols. A
 * version number found in the name is moved into ApplicationVersionString when it is higher than
 * the stored one. Assigning LinkedServerInfo links the entry to a server-side record, and
 * HasUpdate and the visibility properties are derived from that link. User overrides for paid,
 * self-updating and ignored states are kept as marker substrings inside one persistent-store
 * string whose key comes from the cleaned name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using UpdateYeti.Model.Comparing;
using System.IO;
using Environment = System.Environment;
using AlbeLix.Tools.Internet;
using UpdateYeti.Model;
using Microsoft.Win32;
using System.Windows.Controls;
using PritaNix;
using PritaNix.Commands;
using UpdateYeti.Utils.Helpers;
using Application = AlbeLix.Tools.Application;
using System.Windows.Media;
using System.Windows;
using PelbeLio;
using System.Text.RegularExpressions;
using AlbeLix.Tools.Application;

namespace UpdateYeti.Model.Software
{
    public partial class AppInfoViewModel : AppInfo, INotifyPropertyChanged
    {

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        public void InvokePropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null reference.
            var ch = PropertyChanged;
            if (ch != null) ch(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises notifications for properties whose getters read the persistent store or the
        /// override fields. Bindings re-read them even though no setter of their own has fired.
        /// </summary>
        public void InvokeUpdateAllProperties()
        {
            InvokePropertyChanged("IsLinked");
            InvokePropertyChanged("IsLocallyLinked");
            InvokePropertyChanged("IsLocallyUnlinked");
            InvokePropertyChanged("LinkedLocallyWith");
            InvokePropertyChanged("LinkedLocallyWith");
            InvokePropertyChanged("OverrideIsPaidUpdate");
            InvokePropertyChanged("OverrideIsSelfUpdating");
            InvokePropertyChanged("IsPaidUpdate");
            InvokePropertyChanged("IsSelfAutoupdating");
            InvokePropertyChanged("IsNotSelfAutoupdating");

        }
        #endregion



        /// <summary>
        /// When set, HasUpdate returns this value at once without comparing versions. HasUpdate
        /// itself only ever sets it to false, when the server version contains an ignored
        /// substring.
        /// </summary>
        public bool? _overrideHasUpdate;


        private bool _isBeta;
        private bool _is64Bit;
        private int _colorGroup = 0;

        /// <summary>
        /// Leaves the name as it is and does not subscribe to language changes.
        /// </summary>
        public AppInfoViewModel()
        {
        }


        public AppInfoViewModel(ApplicationModel am)
            : base(am)
        {
            Icon = am.Icon;
            DisplayIconPath = am.DisplayIconPath;

            // The version embedded in the name wins only when it compares higher. For example, if
            // the name yields 5.2 and the stored version is 5.1, the comparer returns a positive
            // value, so 5.2 is used and the version text is stripped from the name.
            if (!string.IsNullOrWhiteSpace(am.ApplicationVersionString))
            {
                string nameVersion = StringHelper.ExtractVersionNumber(am.ApplicationName);
                if (_versionNumberComparer.Compare(nameVersion, am.ApplicationVersionString) > 0)
                {
                    ApplicationVersionString = nameVersion;
                    // The single Replace pass merges each double space left by the removal into
                    // one space.
                    ApplicationName = Regex.Replace(ApplicationName, StringHelper.patternVersionCharacters, string.Empty).Trim().Replace("  ", " ");
                }
            }

            // This tests the model's version and not ApplicationVersionString, so it runs only
            // when the model had no version at all. In that case the name is the only source of a
            // version.
            if (string.IsNullOrWhiteSpace(am.ApplicationVersionString))
            {
                ApplicationVersionString = StringHelper.ExtractVersionNumber(am.ApplicationName);
                if (!string.IsNullOrWhiteSpace(ApplicationVersionString))
                {
                    // remove version string from application name
                    ApplicationName = Regex.Replace(ApplicationName, StringHelper.patternVersionCharacters, string.Empty).Trim().TrimEnd(new char[] { 'v', 'V'}).Trim().Replace("  ", " ");
                }
            }

            // Everything from the first opening bracket onward is cut, so "App (x64)" becomes "App
            // ". The trim further down removes the trailing space.
            if (ApplicationName.Contains("("))
            {
                int bracketindex = ApplicationName.IndexOf("(");
                ApplicationName = ApplicationName.Remove(bracketindex);
            }

            // remove more years
            var m = StringHelper.regexRemoveYears.Match(ApplicationName);
            if (m.Success)
            {
                // Replace removes every occurrence of the matched year text, not only the matched
                // position.
                ApplicationName = ApplicationName.Replace(m.Groups[1].Value, string.Empty);
                ApplicationName = ApplicationName.TrimEnd();
            }

            ApplicationName = ApplicationName.Trim(TrimSymbolsApplicationNames);


            // Matching is case-insensitive on the name side only, so configured substrings must be
            // lower case to match. Only the first occurrence of each substring is removed, and the
            // name is trimmed again after each removal.
            foreach (var sub in IgnoredVersionSubStrings)
            {
                if (ApplicationName.ToLowerInvariant().Contains(sub))
                {
                    int pos = ApplicationName.ToLowerInvariant().IndexOf(sub);
                    ApplicationName = ApplicationName.Remove(pos, sub.Length);
                    ApplicationName = ApplicationName.Trim(TrimSymbolsApplicationNames);
                }
            }


            // A final pass catches version text that the earlier removals may have exposed.
            string verstring = StringHelper.ExtractVersionNumber(ApplicationName);
            if (!string.IsNullOrWhiteSpace(verstring))
            {
                // named version inside application name so remove it
                ApplicationName = Regex.Replace(ApplicationName, StringHelper.patternVersionCharacters, string.Empty).Trim().TrimEnd(new char[] { 'v', 'V' }).Trim().Replace("  ", " ");
            }

           

            // The handler holds this instance only weakly, so the models of earlier scans can be
            // collected; the handler of a collected one removes itself at the next language
            // change. The parameterless constructor does not subscribe.
            var weakThis = new WeakReference<AppInfoViewModel>(this);
            // The variable is declared as null first so that the lambda can refer to itself when
            // it unsubscribes.
            EventHandler languageChanged = null;
            languageChanged = (a,c) =>
            {
                 AppInfoViewModel self;
                 if (weakThis.TryGetTarget(out self)) self.InvokePropertyChanged("DetailTooltipText");
                 else Application.Static.LanguageManager.CurrentLanguageChanged -= languageChanged;
            };
            Application.Static.LanguageManager.CurrentLanguageChanged += languageChanged;
        }

        /// <summary>
        /// Each read fetches a fresh list from the provider; nothing is cached here.
        /// </summary>
        public List<string> IgnoredVersionSubStrings
        {
            get
            {
                return UpdateableInfoProvider.Instance.GetListOfStrings("IgnoredVersionSubStrings");
            }
        }


        public List<string> IgnoredUpdatesIf
        {
            get
            {
                return UpdateableInfoProvider.Instance.GetListOfStrings("IgnoredUpdatesIf");
            }
        }

        public char[] TrimSymbolsApplicationNames
        {
            get
            {
                return UpdateableInfoProvider.Instance.GetArrayOfChar("TrimSymbolsApplicationNames");
            }
        }

        public ImageSource Icon { get; set; }

        /// <summary>
        /// The steps run in this order: the cached override, a missing link, a missing server
        /// version, the ignore list, and then the version comparison. Reading the property has side
        /// effects. It can latch _overrideHasUpdate to false and set IsBeta, but only while
        /// IgnoredUpdatesIf has at least one entry.
        /// </summary>
        public bool HasUpdate
        {
            get
            {
                if (_overrideHasUpdate.HasValue) return _overrideHasUpdate.Value;
                if (LinkedServerInfo == null) return false;
                if (LinkedServerInfo.Version == null) return false;
                var lowerCase = LinkedServerInfo.Version.ToLowerInvariant();

                foreach(var s in IgnoredUpdatesIf)
                {
                    if (lowerCase.Contains(s)) _overrideHasUpdate = false;
                    if (lowerCase.Contains("beta") || lowerCase.Contains("alpha")) IsBeta = true;
                }

                // After the latch, later reads return false from the first line and no longer
                // raise IsUpdateButtonVisible.
                if (_overrideHasUpdate == false)
                {
                    InvokePropertyChanged("IsUpdateButtonVisible");

                    return false;
                }

                if (!string.IsNullOrWhiteSpace(LinkedServerInfo.Version)
                    && !string.IsNullOrWhiteSpace(ApplicationVersionString))
                {
                    // A server version of 2.0 against a local 1.9 gives a positive result, so the
                    // property is true. Equal versions give zero, so it is false.
                    return _versionNumberComparer.Compare(LinkedServerInfo.Version, ApplicationVersionString) > 0;
                }
                else
                {
                    return false;
                }
            }
        }


        public int ColorGroup
        {
            get
            {
                return _colorGroup;
            }
            set
            {
                // Like the other setters here, it notifies only on an actual change.
                if (value != _colorGroup)
                {
                    _colorGroup = value;
                    InvokePropertyChanged("ColorGroup");
                }
            }
        }

        public bool IsBeta
        {
            get
            {
                return _isBeta;
            }
            set
            {
                if (value != _isBeta)
                {
                    _isBeta = value;
                    InvokePropertyChanged("IsBeta");
                }
            }
        }

        public bool Is64bit
        {
            get
            {
                return _is64Bit;
            }
            set
            {
                if (value != _is64Bit)
                {
                    _is64Bit = value;
                    InvokePropertyChanged("Is64bit");
                }
            }
        }

        public bool IsLocallyLinked
        {
            get
            {
                // The key is built from the current name on each read. The value UNLINKED counts
                // as not linked, and IsLocallyUnlinked reports that case instead.
                string r = Application.Static.PersistentStore.Get<string>("LINK_LOC__" + ApplicationName, string.Empty);
                return !string.IsNullOrWhiteSpace(r) && r != "UNLINKED";
            }
        }

        public string LinkedLocallyWith
        {
            get
            {
                // Returns the raw stored value, which can be empty or the UNLINKED sentinel.
                return Application.Static.PersistentStore.Get<string>("LINK_LOC__" + ApplicationName, string.Empty);
            }
        }

        public bool IsLocallyUnlinked
        {
            get
            {
                string ur = Application.Static.PersistentStore.Get<string>("LINK_LOC__" + ApplicationName, string.Empty);
                if (ur == "UNLINKED") return true;
                return false;
            }
        }

        ServersideSoftwareInfoViewModel _linkedServerInfo;

        public ServersideSoftwareInfoViewModel LinkedServerInfo
        {
            get
            {
                return _linkedServerInfo;
            }
            // There is no equality check, so every assignment raises all of these notifications,
            // including the one for HasUpdate.
            set
            {
                _linkedServerInfo = value;
                InvokePropertyChanged("LinkedServerInfo");
                InvokePropertyChanged("HasUpdate");
                InvokePropertyChanged("IsStopButtonVisible");
                InvokePropertyChanged("IsLinked");
                InvokePropertyChanged("IsPaidUpdate");
                InvokePropertyChanged("IsSelfAutoupdating");
                InvokePropertyChanged("IsGoodUpdate");
            }
        }


        public bool IsLinked
        {
            get
            {
                return LinkedServerInfo != null;
            }
        }


        public bool IsDownloadButtonVisible
        {
            get
            {
                return LinkedServerInfo != null
                    && HasUpdate;
            }
        }


        /// <summary>
        /// These checks chain with IsStopButtonVisible. A linked entry with an update shows
        /// Download and Stop. A linked entry without an update and with a name shows only Details.
        /// A linked entry with an empty name shows only Stop.
        /// </summary>
        public bool IsDetailsButtonVisible
        {
            get
            {
                if (IsDownloadButtonVisible) return false;
                return LinkedServerInfo != null
                    && !string.IsNullOrWhiteSpace(ApplicationName) 
                    ;
            }
        }

        string _detailTooltipText;
        public string DetailTooltipText
        {
            // The text is chosen by priority: stop, then link, then details. If none of them
            // apply, the last stored value is returned. The language-change handler raises this
            // property so that the localized text is read again.
            get
            {
                if (IsStopButtonVisible) _detailTooltipText = C.L.StopTooltipText;
                else if (IsLinkButtonVisible) _detailTooltipText = C.L.LinkTooltipText;
                else if (IsDetailsButtonVisible) _detailTooltipText = C.L.DetailsTooltipText;
                return _detailTooltipText;
            }
            set
            {
                if (value != _detailTooltipText)
                {
                    _detailTooltipText = value;
                    InvokePropertyChanged("DetailTooltipText");
                }
            }
        }

        long _fileSize = 0;

        public long FileSize
        {
            get
            {
                return _fileSize;
            }
            set
            {
                if (value != _fileSize)
                {
                    _fileSize = value;
                    InvokePropertyChanged("FileSize");
                }
            }
        }

        public bool IsStopButtonVisible
        {
            get
            {
                if (IsDetailsButtonVisible) return false;
                return LinkedServerInfo != null;
            }
        }

        public bool IsLinkButtonVisible
        {
            get
            {
                // Shown only for unlinked entries that kept a non-empty name after cleanup.
                return LinkedServerInfo == null && !string.IsNullOrWhiteSpace(ApplicationName); 
            }
        }

        public bool IsWeblinkButtonVisible
        {
            get
            {
                return (!HasUpdate && IsUiVisible);
            }
        }


        public DelegateCommand ClickUpdateCommand
        {
            get
            {
                // Each read builds a new command instance. A missing link or URL makes the click
                // do nothing.
                return new DelegateCommand((a) =>
                {
                    if (LinkedServerInfo == null) return;
                    if (LinkedServerInfo.Url == null) return;

                    try
                    {
                        // Constructing the Uri checks that the URL parses. A UriFormatException
                        // goes to the catch, so nothing is opened and the analytics counter is not
                        // incremented.
                        new Uri(LinkedServerInfo.Url);

                        // The tracking suffix and the formatted install date are appended to the
                        // server URL as plain text.
                        InternetTools.OpenURL(LinkedServerInfo.Url + Properties.Settings.Default.TrackingLink + C.FirstInstallDateTimeFormatted);
                        PelbeLio.ApiDefaults.Model.Analytics.Increment("DownloadButtonClick", 1);
                    }
                    catch (Exception ex)
                    {
                        Application.Static.Logger.Log(ex);
                    }
                });
            }
        }

        public DelegateCommand ClickAppWebsiteCommand
        {
            get
            {
                return new DelegateCommand(new Action<object>((a) =>
                {
                    // The candidates are tried in order: UpdateInfoUrl, then AboutInfoUrl, then
                    // the server URL. The first one that is non-empty, parses and opens ends the
                    // chain.
                    if (OpenIfNotEmpty(UpdateInfoUrl)) return;
                    if (OpenIfNotEmpty(AboutInfoUrl)) return;

                    if (LinkedServerInfo != null && LinkedServerInfo.Url != null)
                        OpenIfNotEmpty(LinkedServerInfo.Url);
                    return;
                }));
            }
        }


        /// <summary>
        /// Returns true only when a URL was actually opened. A parse or open exception yields
        /// false, so the caller moves on to the next candidate.
        /// </summary>
        private bool OpenIfNotEmpty(string url)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(url))
                {
                    new Uri(url);

                    InternetTools.OpenURL(url);
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return false;
        }

        public bool IsUiVisible
        {
            get
            {
                return !(string.IsNullOrWhiteSpace(ApplicationName));
            }
        }

        /// <summary>
        /// True only for a linked entry with an update that is neither self-updating nor paid.
        /// </summary>
        public bool IsGoodUpdate
        {
            get
            {
                if (LinkedServerInfo == null) return false;
                if (HasUpdate && !IsSelfAutoupdating && !IsPaidUpdate) return true;
                return false;
            }
        }

        public bool? _overrideIsSelfAutoupdating;

        /// <summary>
        /// The value is loaded lazily from the stored markers. When both markers are present,
        /// __notauto__ wins because it is checked second. With neither marker the field stays null
        /// and the store is read again on each access.
        /// </summary>
        public bool? OverrideIsSelfUpdating
        {
            get
            {
                if (!_overrideIsSelfAutoupdating.HasValue)
                {
                    var persistent = Application.Static.PersistentStore.Get<string>(AttribsKey, "");
                    if (persistent.Contains("__auto__")) _overrideIsSelfAutoupdating = true;
                    if (persistent.Contains("__notauto__")) _overrideIsSelfAutoupdating = false;
                }

                return _overrideIsSelfAutoupdating;
            }
            set
            {
                if (value != _overrideIsSelfAutoupdating)
                {
                    _overrideIsSelfAutoupdating = value;

                    // Both markers are stripped before one is appended, so the stored string holds
                    // at most one of them and keeps any other markers.
                    var s = Application.Static.PersistentStore.Get<string>(AttribsKey, "");
                    s = s.Replace("__auto__", string.Empty);
                    s = s.Replace("__notauto__", string.Empty);

                    if (_overrideIsSelfAutoupdating == true)
                    {
                        Application.Static.PersistentStore.Set<string>(AttribsKey, s + "__auto__");
                    }
                    else
                    {
                        Application.Static.PersistentStore.Set<string>(AttribsKey, s + "__notauto__");
                    }

                    InvokePropertyChanged("OverrideIsSelfUpdating");
                    InvokePropertyChanged("IsSelfAutoupdating");
                }
            }
        }

        /// <summary>
        /// -2 means not yet determined, and -1 means no id could be found.
        /// </summary>
        public int _obrotiaAppId = -2;

        /// <summary>
        /// Together with the next two properties, this splits the entry by the self-updating state
        /// and HasUpdate. The combination "not self-updating with an update" has no property of its
        /// own.
        /// </summary>
        public bool HasAutoupdate
        {
            get
            {
                return IsSelfAutoupdating && HasUpdate;
            }
        }

        public bool HasAutoButNoUpdate
        {
            get
            {
                if (IsSelfAutoupdating && !HasUpdate) return true;
                return false;
            }
        }

        public bool HasNoAutoAndNoUpdate {
            get
            {
                if (!IsSelfAutoupdating && !HasUpdate) return true;
                return false;
            }
            }

        public bool IsObrotia
        {
            get
            {
                // This publisher test is case-insensitive and matches a substring. The forced
                // override in IsSelfAutoupdating needs the exact trimmed name instead.
                if (Publisher != null && Publisher.Trim().ToLower().Contains("obrotia"))
                {
                    return true;
                }
                return false;
            }
        }

        public bool HasObrotiaConfigFile
        {
            get
            {
                return false;
            }
        }

        public int ObrotiaAppId
        {
            get
            {
                // Only the -1 result is stored in the field; a parsed id is read from disk again
                // on each access.
                if (_obrotiaAppId > -2) return _obrotiaAppId;


                try
                {
                    var fsi = FileSystemInfos;
                    string fileName = fsi.Exe;
                    var directory = Path.GetDirectoryName(fileName);
                    // The first place looked at is a file named config in the folder that holds
                    // the executable.
                    var configFileName = directory + "\\config";

                    string cfgcontent = null;
                    if (File.Exists(configFileName))
                    {
                        cfgcontent = File.ReadAllText(configFileName);
                    }
                    else if (fileName.EndsWith("AbLauncher.exe"))
                    {
                        configFileName = directory + "\\Launcher.cfg";
                        cfgcontent = File.ReadAllText(configFileName);
                        string subFolderTag = "SubFolder>";

                        // The subfolder text runs from the end of the first tag to two characters
                        // before the next occurrence of the tag, which skips the closing "</". For
                        // example, "<SubFolder>Games\X</SubFolder>" yields "Games\X".
                        int subFolderStart = cfgcontent.IndexOf(subFolderTag);
                        subFolderStart += subFolderTag.Length;

                        int subFolderEnd = cfgcontent.IndexOf(subFolderTag, subFolderStart) - 2;
                        string subfolder = cfgcontent.Substring(subFolderStart, subFolderEnd - subFolderStart);


                        var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        directory = Path.Combine(commonAppData, subfolder);
                        // The config is then read from CommonApplicationData, then the subfolder,
                        // then Program, then config.
                        configFileName = directory + "\\" + "Program" + "\\" + "config";
                        if (File.Exists(configFileName))
                        {
                            cfgcontent = File.ReadAllText(configFileName);
                        }
                        else
                        {
                            _obrotiaAppId = -1;
                            return -1;
                        }
                    }


                    // Reached when no config exists beside an executable that is not the launcher.
                    if (cfgcontent == null)
                    {
                        _obrotiaAppId = -1;
                        return -1;
                    }

                    string head = "AppId\":";

                    // The id is the text after the AppId key up to the next quote, with trailing
                    // commas removed. For example, `"AppId":123,"Name"` yields "123," and then
                    // 123. A longer value is cut to three characters, so 4567 becomes 456.
                    int index1 = cfgcontent.IndexOf(head);
                    index1 += head.Length;

                    int index2 = cfgcontent.IndexOf("\"", index1);
                    var appId = cfgcontent.Substring(index1, index2 - index1);
                    appId = appId.TrimEnd(new char[] { ',' });

                    if (appId.Length > 3)
                    {
                        appId = appId.Substring(0, 3);
                        appId = appId.TrimEnd(new char[] { ',' });
                    }

                    return int.Parse(appId);
                }
                catch (Exception e)
                {
                    _obrotiaAppId = -1;
                    return -1;
                }

            }
        }


        /// <summary>
        /// A publisher of exactly "Obrotia" forces the in-memory override to true on every read.
        /// Because the field is then non-null, a stored __notauto__ marker is never loaded for it.
        /// </summary>
        public bool IsSelfAutoupdating
        {
            get
            {
                if (Publisher != null && Publisher.Trim() == "Obrotia")
                {
                    _overrideIsSelfAutoupdating = true;
                }

                // Without an override, an unlinked entry counts as self-updating only through
                // IsObrotia.
                if (OverrideIsSelfUpdating != null) return OverrideIsSelfUpdating.Value;

                if (LinkedServerInfo == null)
                {
                    if (IsObrotia) return true;
                    return false;
                }

                // The self-update votes must exceed both the threshold and the paid votes. For
                // example, with a threshold of 5, 10 self votes against 4 paid votes gives true,
                // and 10 against 10 gives false.
                if (LinkedServerInfo.VoteSelfUpdate > C.ThresholdSelfUpdateVotes
                  && LinkedServerInfo.VoteSelfUpdate > LinkedServerInfo.VotePaidUpgrade) return true;

                return false;
            }
        }

        public bool? _overrideIsPaidUpdate;

        /// <summary>
        /// Follows the same lazy load and marker handling as OverrideIsSelfUpdating, with
        /// __notpaid__ winning when both markers are present.
        /// </summary>
        public bool? OverrideIsPaidUpdate
        {
            get
            {
                if (!_overrideIsPaidUpdate.HasValue)
                {
                    var persistent = Application.Static.PersistentStore.Get<string>(AttribsKey, "");
                    if (persistent.Contains("__paid__")) _overrideIsPaidUpdate = true;
                    if (persistent.Contains("__notpaid__")) _overrideIsPaidUpdate = false;
                }
                return _overrideIsPaidUpdate;
            }
            set
            {
                if (value != _overrideIsPaidUpdate)
                {
                    _overrideIsPaidUpdate = value;

                    var s = Application.Static.PersistentStore.Get<string>(AttribsKey, "");
                    s = s.Replace("__paid__", string.Empty);
                    s = s.Replace("__notpaid__", string.Empty);

                    if (_overrideIsPaidUpdate == true)
                    {
                        Application.Static.PersistentStore.Set<string>(AttribsKey, s + "__paid__");
                    }
                    else
                    {
                        Application.Static.PersistentStore.Set<string>(AttribsKey, s + "__notpaid__");
                    }
                    InvokePropertyChanged("OverrideIsPaidUpdate");
                    InvokePropertyChanged("IsPaidUpdate");
                }
            }
        }

        public bool IsPaidUpdate
        {
            get
            {
                if (OverrideIsPaidUpdate != null) return OverrideIsPaidUpdate.Value;

                if (LinkedServerInfo == null) return false;
                // The paid votes must exceed the threshold and be strictly greater than the
                // self-update votes, so a tie counts as not paid.
                if (LinkedServerInfo.VotePaidUpgrade > C.ThresholdPaidUpdateVotes &&
                    LinkedServerInfo.VoteSelfUpdate < LinkedServerInfo.VotePaidUpgrade)
                    return true;

                return  false ;
            }
        }

        public bool ShowIsPaidUpdate
        {
            get
            {
                if (LinkedServerInfo == null) return false;
                // Paid status is shown only when an update exists and the entry is not
                // self-updating.
                return IsPaidUpdate && HasUpdate && !IsSelfAutoupdating;
            }
        }

        /// <summary>
        /// A single comparer is shared by every instance. The constructor also uses it.
        /// </summary>
        static readonly VersionNumberComparer _versionNumberComparer = new VersionNumberComparer();


        string _attribsKey = null;
        public string AttribsKey
        {
            get
            {
                // The key is built from the name current at the first read and then cached. Later
                // renames do not change it unless the setter assigns a new key.
                if (_attribsKey == null) _attribsKey = "LINK_LOC__" + ApplicationName + "___attribs";
                return _attribsKey;
            }
            set
            {
                if (value != _attribsKey) { _attribsKey = value; InvokePropertyChanged("AttribsKey"); }
            }
        }


        public bool IsLocallyIgnored
        {
            get
            {
                // The marker is kept in the same attribute string as the paid and self-update
                // markers.
                var persistent = Application.Static.PersistentStore.Get(AttribsKey, string.Empty);
                return persistent.Contains("__ignore__");
            }
            set
            {
                // The comparison is against the stored state, not a field. Removing the marker
                // before appending keeps exactly one __ignore__ in the string.
                if (value != IsLocallyIgnored)
                {
                    var persistent = Application.Static.PersistentStore.Get(AttribsKey, string.Empty);
                    if (value)
                    {
                        persistent = persistent.Replace("__ignore__", string.Empty);
                        Application.Static.PersistentStore.Set(AttribsKey, persistent + "__ignore__");
                    }
                    else
                    {
                        persistent = persistent.Replace("__ignore__", string.Empty);
                        Application.Static.PersistentStore.Set(AttribsKey, persistent);
                    }
                    InvokePropertyChanged("IsLocallyIgnored");
                }
            }
        }


        public override string ToString()
        {
            // Combines the cleaned name with the uninstall key.
            return this.ApplicationName + " - " + this.UninstallKey;
        }
    }
}
