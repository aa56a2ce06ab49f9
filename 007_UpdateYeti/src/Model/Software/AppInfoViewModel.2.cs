using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using PritaNix.Commands;
using UpdateYeti.Utils.Helpers;
using UpdateYeti.Model.Comparing;
using AlbeLix.Tools.Internet;
using AlbeLix.Tools.Application;
using UpdateYeti.Properties;
using AlbeLix.Interfaces;

namespace UpdateYeti.Model.Software
{
    public class AppInfoViewModel : AppInfo, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged(string propertyName)
        {
            // The handler is copied to a local so a subscriber removed after the null check cannot
            // cause a null call.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        //control the visibility of the whole ui controls of this 
        public bool IsUiVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ApplicationName);
            }
        }

        public bool IsGoodUpdate
        {
            get
            {
                if (LinkedServerInfo == null)
                {
                    return false;
                }

                // A linked app counts as a good update only when it is neither self-updating nor
                // paid. This does not check HasUpdate.
                if (false == IsSelfAutoupdating && false == IsPaidUpdate)
                {
                    return true;
                }

                return false;
            }
        }

        //general Override option if a user cick on the icon on the left to mark 
        public bool? _overrideIsSelfAutoupdating = null;
        public bool? OverrideIsSelfUpdating 
        { 
            get
            {
                if (_overrideIsSelfAutoupdating == null)
                {
                    // Reads the per-app attribute string, which is shared with the paid and ignore
                    // flags. If neither token is stored, the field stays null and the store is
                    // read again on every access. If both are present, "__notauto__" wins because
                    // it is checked last.
                    var oldAttribs = AlbeLix.Tools.Application.Static.PersistentStore.Get<string>(AttribsKey, "");
                    if (oldAttribs.Contains("__auto__"))
                        _overrideIsSelfAutoupdating = true;
                    if (oldAttribs.Contains("__notauto__"))
                        _overrideIsSelfAutoupdating = false;
                }
                return _overrideIsSelfAutoupdating;
            }
            set
            {
                if (value != _overrideIsSelfAutoupdating)
                {
                    _overrideIsSelfAutoupdating = value;

                    var oldAttribs = AlbeLix.Tools.Application.Static.PersistentStore.Get<string>(AttribsKey, "");
                    // Both tokens are stripped before one is appended, so the stored string holds
                    // at most one of the pair and keeps the other flags.
                    oldAttribs = oldAttribs.Replace("__auto__", string.Empty);
                    oldAttribs = oldAttribs.Replace("__notauto__", string.Empty);
                    if (_overrideIsSelfAutoupdating == true)
                        AlbeLix.Tools.Application.Static.PersistentStore.Set(AttribsKey, oldAttribs + "__auto__");
                    else
                        AlbeLix.Tools.Application.Static.PersistentStore.Set(AttribsKey, oldAttribs + "__notauto__");
                    InvokePropertyChanged("OverrideIsSelfUpdating");
                    InvokePropertyChanged("IsSelfAutoupdating");
                }
            }
        }

        public bool IsSelfAutoupdating
        {
            get
            {
                if (OverrideIsSelfUpdating != null)
                    return OverrideIsSelfUpdating.Value;

                // This sets only the in-memory override, not the store. It is not returned on this
                // call; it takes effect from the next read through OverrideIsSelfUpdating.
                if (this.Publisher != null && this.Publisher.Trim() == "Obrotia")
                {
                    _overrideIsSelfAutoupdating = true;
                }

                if (LinkedServerInfo == null)
                {
                    return false;
                }

                // Both comparisons are strict. With 5 self-update votes and 5 paid votes, neither
                // IsSelfAutoupdating nor IsPaidUpdate is true.
                if (LinkedServerInfo.VoteSelfUpdate > C.ThresholdSelfUpdateVotes && LinkedServerInfo.VoteSelfUpdate > LinkedServerInfo.VotePaidUpgrade)
                {
                    return true;
                }

                return false;
            }
        }

        

        //general Override option if a user cick on the icon on the left to mark 
        public bool? _overrideIsPaidUpdate = null;
        public bool? OverrideIsPaidUpdate
        {
            get
            {
                if (_overrideIsPaidUpdate == null)
                {
                    var oldAttribs = AlbeLix.Tools.Application.Static.PersistentStore.Get<string>(AttribsKey, "");
                    // Same lookup rules as the self-update override: "__notpaid__" wins if both
                    // tokens are stored.
                    if (oldAttribs.Contains("__paid__"))
                        _overrideIsPaidUpdate = true;
                    if (oldAttribs.Contains("__notpaid__"))
                        _overrideIsPaidUpdate = false;
                }
                return _overrideIsPaidUpdate;
            }
            set
            {
                if (value != _overrideIsPaidUpdate)
                {
                    _overrideIsPaidUpdate = value;

                    var oldAttribs = AlbeLix.Tools.Application.Static.PersistentStore.Get<string>(AttribsKey, "");
                    oldAttribs = oldAttribs.Replace("__paid__", string.Empty);
                    oldAttribs = oldAttribs.Replace("__notpaid__", string.Empty);
                    if (_overrideIsPaidUpdate == true)
                        AlbeLix.Tools.Application.Static.PersistentStore.Set(AttribsKey, oldAttribs + "__paid__");
                    else
                        AlbeLix.Tools.Application.Static.PersistentStore.Set(AttribsKey, oldAttribs + "__notpaid__");
                    InvokePropertyChanged("OverrideIsPaidUpdate");
                    InvokePropertyChanged("IsPaidUpdate");
                }
            }
        }

        public bool IsPaidUpdate
        {
            get {
                if (OverrideIsPaidUpdate != null) 
                    return OverrideIsPaidUpdate.Value;

                if (LinkedServerInfo == null)
                {
                    return false;
                }

                if (LinkedServerInfo.VotePaidUpgrade > C.ThresholdPaidUpdateVotes && LinkedServerInfo.VoteSelfUpdate < LinkedServerInfo.VotePaidUpgrade)
                {
                    return true;
                }

                return false;
            }
        }

        public string _attribsKey = null;
        public string AttribsKey
        {
            get
            {
                if (_attribsKey == null)
                {
                    // The key is built once from ApplicationName and cached. Renaming the app
                    // later does not move its stored flags, so the name should be cleaned before
                    // the first read.
                    _attribsKey = "LINKED_LOCALLY_" + this.ApplicationName + "___attribs";
                }
                return _attribsKey;
            }
            set
            {
                if (value != _attribsKey)
                {
                    _attribsKey = value;
                    InvokePropertyChanged("AttribsKey");
                }
            }
        }

        public bool IsLocallyIgnored
        {
            get
            {
                var oldAttribs = AlbeLix.Tools.Application.Static.PersistentStore.Get<string>(AttribsKey, string.Empty);
                return oldAttribs.Contains("__ignore__");
            }
            set
            {
                if (value != IsLocallyIgnored)
                {
                    var oldAttribs = AlbeLix.Tools.Application.Static.PersistentStore.Get<string>(AttribsKey, string.Empty);
                    if (value)
                    {
                        // Removing before appending keeps a single "__ignore__" token however
                        // often the flag is set.
                        oldAttribs = oldAttribs.Replace("__ignore__", string.Empty);
                        AlbeLix.Tools.Application.Static.PersistentStore.Set(AttribsKey, oldAttribs + "__ignore__");
                    }
                    else
                    {
                        oldAttribs = oldAttribs.Replace("__ignore__", string.Empty);
                        AlbeLix.Tools.Application.Static.PersistentStore.Set(AttribsKey, oldAttribs);
                    }
                    InvokePropertyChanged("IsLocallyIgnored");
                }
            }
        }

        public AppInfoViewModel()
        {
        }

        public AppInfoViewModel(ApplicationModel am)
            : base(am)
        {
            Icon = am.Icon;
            this.DisplayIconPath = am.DisplayIconPath;

            //check if your version inside DisplayName is newer
            if (!string.IsNullOrWhiteSpace(am.ApplicationVersionString))
            {
                var newVersionString = StringHelper.ExtractVersionNumber(am.ApplicationName);
                // A positive result means the version found in the display name is newer than the
                // registered one. Only then is it adopted and stripped from the name.
                if (_versionNumberComparer.Compare(newVersionString, am.ApplicationVersionString) > 0)
                {
                    this.ApplicationVersionString = newVersionString;
                    this.ApplicationName = Regex.Replace(ApplicationName, StringHelper.patternVersionCharacters, string.Empty);
                    this.ApplicationName = this.ApplicationName.Trim().Replace("  ", " ");
                }
            }

            //check if we have to extract the version number from the application name
            if (string.IsNullOrWhiteSpace(am.ApplicationVersionString))
            {
                this.ApplicationVersionString = StringHelper.ExtractVersionNumber(am.ApplicationName);
                if (!string.IsNullOrWhiteSpace(this.ApplicationVersionString))
                {
                    this.ApplicationName = Regex.Replace(ApplicationName, StringHelper.patternVersionCharacters, string.Empty);
                    // Drops a "v" or "V" left dangling after the number is removed, e.g. "Tool
                    // v2.1" becomes "Tool".
                    this.ApplicationName = this.ApplicationName.Trim().TrimEnd('v', 'V').Trim().Replace("  ", " ");
                }
            }

            if (ApplicationName.Contains("("))
            {
                int i = ApplicationName.IndexOf("(");
                // Cuts everything from the first "(" onward, e.g. "Foo (x64)" becomes "Foo ".
                ApplicationName = ApplicationName.Remove(i);
            }

            //remove trailing years in appname ("1999 - 2015")
            var m = StringHelper.regexRemoveYears.Match(ApplicationName);
            if (m.Success)
            {
                this.ApplicationName = this.ApplicationName.Replace(m.Groups[1].Value, string.Empty);
                this.ApplicationName = this.ApplicationName.TrimEnd();
            }

            //remove invalid characters from ApplicationName
            this.ApplicationName = this.ApplicationName.Trim(TrimSymbolsApplicationNames);

            //remove IgnoredVersionSubStrings
            foreach (var st in IgnoredVersionSubStrings)
            {
                // Entries are matched against the lowercased name, so only lowercase entries can
                // match. Only the first occurrence of each entry is removed.
                if (this.ApplicationName.ToLowerInvariant().Contains(st))
                {
                    var i = this.ApplicationName.ToLowerInvariant().IndexOf(st);
                    this.ApplicationName = this.ApplicationName.Remove(i, st.Length);
                    this.ApplicationName = this.ApplicationName.Trim(TrimSymbolsApplicationNames);
                }
            }

            //remove version number inside app name
            {
                // A final pass removes any version number still left after the earlier trimming
                // steps.
                var newVersionString = StringHelper.ExtractVersionNumber(this.ApplicationName);
                if (!string.IsNullOrWhiteSpace(newVersionString))
                {
                    this.ApplicationName = Regex.Replace(ApplicationName, StringHelper.patternVersionCharacters, string.Empty);
                    this.ApplicationName = this.ApplicationName.Trim().TrimEnd('v', 'V').Trim().Replace("  ", " ");
                }

                // The static event keeps a reference to every constructed view model, one
                // subscription per instance.
                Static.LanguageManager.CurrentLanguageChanged += delegate { InvokePropertyChanged("DetailTooltipText"); };
            }
        }

        public List<string> IgnoredVersionSubStrings 
        {
            get
            {
                // These lists come from the provider on every access; nothing is cached here.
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

        static VersionNumberComparer _versionNumberComparer = new VersionNumberComparer();
        #region -----------------------------------------------------Bindings

        public ImageSource Icon { get; set; }

        public bool HasUpdate
        {
            get
            {
                // Once set to false, this cache short-circuits all later reads, even if
                // LinkedServerInfo changes.
                if (_overrideHasUpdate.HasValue)
                    return _overrideHasUpdate.Value;

                if (_linkedServerInfo == null || _linkedServerInfo.Version == null) 
                    return false;

                var linkedVersion = _linkedServerInfo.Version.ToLowerInvariant();
                // Entries are matched against the lowercased server version, so only lowercase
                // entries can match. IsBeta is set only inside this loop, so it stays unchanged
                // when the list is empty.
                foreach(var st in IgnoredUpdatesIf)
                {
                    if (linkedVersion.Contains(st))
                        _overrideHasUpdate = false;

                    if(linkedVersion.Contains("beta") || linkedVersion.Contains("alpha") )
                    {
                        this.IsBeta = true;
                    }
                }

                if (_overrideHasUpdate == false) 
                {
                    // The button's visibility depends on this getter, so bindings are told to
                    // re-read it when the result is forced to false.
                    InvokePropertyChanged("IsUpdateButtonVisible");
                    return false;
                }

                return !string.IsNullOrWhiteSpace(_linkedServerInfo.Version) &&
                       !string.IsNullOrWhiteSpace(ApplicationVersionString) &&
                       _versionNumberComparer.Compare(_linkedServerInfo.Version, ApplicationVersionString) > 0;
            }
        }

        bool _isBeta;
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

        bool _is64Bit;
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

        ServersideSoftwareInfoViewModel _linkedServerInfo;
        public ServersideSoftwareInfoViewModel LinkedServerInfo
        {
            get
            {
                return _linkedServerInfo;
            }
            set
            {
                // Raises change notifications for the properties computed from the linked info, so
                // bindings refresh.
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
                return LinkedServerInfo != null && HasUpdate;
            }
        }

        public bool IsDetailsButtonVisible
        {
            get
            {
                // The download and details buttons are exclusive; download takes precedence.
                if (IsDownloadButtonVisible) return false;

                return LinkedServerInfo != null && !string.IsNullOrWhiteSpace(ApplicationName);
            }
        }

        string _detailTooltipText = null;
        public string DetailTooltipText
        {
            get
            {
                // The first visible button decides the text. If none is visible, the last value
                // (or the set value) is kept.
                if (IsStopButtonVisible)
                {
                    _detailTooltipText = C.L.StopTooltipText;
                }
                else if (IsLinkButtonVisible)
                {
                    _detailTooltipText = C.L.LinkTooltipText;
                }
                else if (IsDetailsButtonVisible)
                {
                    _detailTooltipText = C.L.DetailsTooltipText;
                }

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

        long _fileSize;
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
                // This makes the stop button show only when linked and the details button is
                // hidden, i.e. when an update is offered or the name is blank.
                if (IsDetailsButtonVisible) return false;

                return LinkedServerInfo != null;
            }
        }

        public bool IsLinkButtonVisible
        {
            get
            {
                return LinkedServerInfo == null && !string.IsNullOrWhiteSpace(ApplicationName);
            }
        }

        public bool IsUpdateButtonVisible
        {
            get
            {
                return HasUpdate && IsUiVisible;
            }
        }


        public bool IsWeblinkButtonVisible
        {
            get
            {
                return !HasUpdate && IsUiVisible;
            }
        }

        public System.Nullable<bool> _overrideHasUpdate = null;

        public DelegateCommand ClickUpdateCommand
        {
            get
            {
                // A new command instance is created on every read.
                return new DelegateCommand((o) =>
                {
                    if (LinkedServerInfo != null && LinkedServerInfo.Url != null)
                    {
                        try
                        {
                            // Constructing the Uri rejects a malformed URL by throwing. That
                            // exception is caught and logged below, and no page is opened.
                            var uri = new Uri(LinkedServerInfo.Url);
                            // The tracking suffix is appended to the raw URL string, not to the
                            // parsed Uri.
                            InternetTools.OpenURL(LinkedServerInfo.Url + Settings.Default.TrackingLink + C.FirstInstallDateTimeFormatted);
                            // The click is counted only if opening the URL did not throw.
                            PelbeLio.ApiDefaults.Model.Analytics.Increment("DownloadButtonClick", 1);
                        }
                        catch(Exception e)
                        {
                            Static.Logger.Log(e);
                        }
                    }
                });
            }
        }
        #endregion
        

        public override string ToString()
        {
            // Name plus uninstall key tells apart entries that share the same cleaned name.
            return this.ApplicationName + " - " + this.UninstallKey;
        }

    }
}
