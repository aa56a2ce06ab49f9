/*
 * Drives the detail view of one installed program: whether it is linked to a server entry, and, if
 * not, a list of candidate server entries. The first read of FilteredDownloadedList queues a
 * background Search call. Its first result fills FullServerList, and setting that property
 * re-raises FilteredDownloadedList. The next read then filters the list through
 * ServerSideListFilter, sorts it with Sorter, caps it, removes duplicates and stores the result.
 * Updating and FirstUpdateFinished gate the progress, empty-result and search-box flags. The
 * commands record votes and local link states and clear the list so that it is searched again.
 */
namespace UpdateYeti.Model.Software
{
    using AlbeLix.Models.Bases;
    using AlbeLix.Tools.Internet;
    using PritaNix.Commands;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using UpdateYeti.Api;
    using UpdateYeti.Model.Commands;
    using UpdateYeti.Model.Comparing;

    public partial class ApplicationDetailViewModel : ViewModelBase
    {
        private bool _voted;
        /// <summary>
        /// This program's server list: the results of its own search, or the whole catalogue when
        /// that search found nothing.
        /// </summary>
        private List<ServersideSoftwareInfoViewModel> _fullList;
        private bool _firstUpdateFinished;
        private ServerSideSoftwareSorter _sorter;
        private List<ServersideSoftwareInfoViewModel> _filteredDownloadedList;
        private AppInfoViewModel _appInfoViewModel;
        private string _filterText;
        /// <summary>
        /// Created on the first read of ServerSideListFilter from the FullServerList of that
        /// moment. Setting FullServerList later does not rebuild it.
        /// </summary>
        public BigServerSideListFilter _serverSideListFilter = null;

        /// <summary>
        /// Link, paid and auto flags are computed and have no setters. Raising their names makes
        /// bound views read them again.
        /// </summary>
        public void InvokeUpdateAllProperties()
        {
            InvokePropertyChanged("IsLinked");
            InvokePropertyChanged("IsLocallyLinked");
            InvokePropertyChanged("IsLocallyUnlinked");
            InvokePropertyChanged("LinkedLocallyWith");
            InvokePropertyChanged("LinkedLocallyWith");
            InvokePropertyChanged("IsStatePaid");
            InvokePropertyChanged("IsStateNotPaid");
            InvokePropertyChanged("IsAutoState");
            InvokePropertyChanged("IsNotAutoState");
        }

        /// <summary>
        /// IsLinked and IsSearchBoxVisible are raised as well, so views re-evaluate the link state
        /// together with the vote.
        /// </summary>
        public bool Voted
        {
            get { return _voted; }
            set {
                _voted = value;
                InvokePropertyChanged("Voted");
                InvokePropertyChanged("IsLinked");
                InvokePropertyChanged("IsSearchBoxVisible");
            }
        }

        public List<ServersideSoftwareInfoViewModel> FullList
        {
            get { return _fullList; }
            set { _fullList = value; }
        }

        /// <summary>
        /// The same list as FullList. Setting it ends the pending update and re-raises
        /// FilteredDownloadedList. While that backing field is still null, the next read of it
        /// starts another search.
        /// </summary>
        public List<ServersideSoftwareInfoViewModel> FullServerList
        {
            get { return _fullList; }
            set
            {
                FullList = value;
                // Clearing Updating lets the search queued by the next FilteredDownloadedList read
                // pass its Updating check. Because FullServerList is now set, that search takes
                // the filtering branch.
                Updating = false;
                InvokePropertyChanged("FilteredDownloadedList");
                InvokePropertyChanged("FullServerList");
                InvokePropertyChanged("IsProgressAnimationVisible");
            }
        }

        public bool IsShowAllPossibilitesSet { get; set; }

        public bool IsProgressAnimationVisible
        {
            // The spinner shows during any update, and also before the first search ends for an
            // unlinked program.
            get { return Updating || (! IsLinked && ! FirstUpdateFinished); }
        }

        public bool FirstUpdateFinished
        {
            get { return _firstUpdateFinished; }
            set
            {
                _firstUpdateFinished = value;
                InvokePropertyChanged("FirstUpdateFinished");
                InvokePropertyChanged("IsLinked");
                InvokePropertyChanged("IsSearchBoxVisible");
                InvokePropertyChanged("NothingFound");
            }
        }

        public ServerSideSoftwareSorter Sorter
        {
            get
            {
                // The sorter is built from AppInfoViewModel on first use. A later AppInfoViewModel
                // does not rebuild it.
                if (_sorter == null)
                {
                    _sorter = new ServerSideSoftwareSorter(AppInfoViewModel);
                }
                return _sorter;
            }
            set
            {
                _sorter = value;
                InvokePropertyChanged("Sorter");
            }
        }

        public bool HasWebsite
        {
            get
            {
                // An empty URL string still counts as a website, because only null is tested.
                if (AppInfoViewModel.AboutInfoUrl == null && AppInfoViewModel.UpdateInfoUrl == null) return false;
                return true;
            }
        }

        public bool IsLinked
        {
            get { return AppInfoViewModel != null && AppInfoViewModel.LinkedServerInfo != null; }
        }

        public bool IsLocallyLinked
        {
            get
            {
                // The value stored under LINK_LOC__ plus the name counts as a link only if it
                // contains " - " and does not contain UNLINKED. UNLINKEDREINITDETAILVIEW therefore
                // gives false.
                var unlinkedKeyword = "UNLINKED";
                var link = AlbeLix.Tools.Application.Static.PersistentStore.Get<string>("LINK_LOC__" + AppInfoViewModel.ApplicationName, string.Empty);
                if (!string.IsNullOrWhiteSpace(link) && link.Contains(unlinkedKeyword))
                {
                    return false;
                }
                string value =
                    AlbeLix.Tools.Application.Static.PersistentStore.Get<string>(
                        "LINK_LOC__" + AppInfoViewModel.ApplicationName,
                        string.Empty);
                if (string.IsNullOrWhiteSpace(value)) return false;
                return value.Contains(" - ");
            }
        }

        public bool IsLocallyLinkAffirmed
        {
            get
            {
                var affirmedKeyword = "__affirmedlinking__";
                string value = 
                    AlbeLix.Tools.Application.Static.PersistentStore.Get<string>("VOTED_" + AppInfoViewModel.ApplicationName, 
                    string.Empty);
                // The VOTED_ entry affirms the link if it holds either __affirmedlinking__ or
                // Vote-Connection anywhere in the text.
                if (value != null && (value.Contains(affirmedKeyword) || value.Contains("Vote-Connection")))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsStatePaid
        {
            get
            {
                // Paid, like auto below, is only reported for a linked program, so every unlinked
                // one is not paid and not auto.
                return AppInfoViewModel != null && AppInfoViewModel.LinkedServerInfo != null &&
                        AppInfoViewModel.IsPaidUpdate;
            }
        }

        public bool IsStateNotPaid
        {
            get { return !IsStatePaid; }
        }

        public bool IsAutoState
        {
            get
            {
                return AppInfoViewModel != null && AppInfoViewModel.LinkedServerInfo != null &&
                        AppInfoViewModel.IsSelfAutoupdating;
            }
        }

        public bool IsNotAutoState
        {
            get { return !IsAutoState; }
        }

        public List<ServersideSoftwareInfoViewModel> FilteredDownloadedList
        {
            get
            {
                // Each read while the list is null queues one more background search. A linked
                // program only clears Updating. Otherwise the list stays null until the UI-thread
                // callback sets it, so this read returns null.
                if (_filteredDownloadedList == null)
                {
                    ThreadPool.QueueUserWorkItem(a =>
                    {
                        if (Updating) return;
                        if (IsLinked)
                        {
                            Updating = false;
                            return;
                        }
                        Updating = true;
                        var api = new UpdateYetiApiCall();
                        api.Settings.Command = "Search";
                        // The first call sends only this program's data with the Search command.
                        api.AttachSoftwareDataToCall(new List<AppInfo> { AppInfoViewModel });
                        api.ApiCallFinished +=
                            (o, call) =>
                            {
                                AlbeLix.Tools.Application.Static.Logger.Log(api.Settings.Command + " finished");
                                // The result handling is posted to the UI thread, because the
                                // filter branch sets bound properties.
                                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
                                {
                                    // First round: FullServerList is still empty. It is filled
                                    // from the search results, or, when those are null or empty,
                                    // from a second Search call with no program data attached.
                                    if (FullServerList == null)
                                    {
                                        ThreadPool.QueueUserWorkItem(state =>
                                        {
                                            var searchResults = api.UyResponseExecution.GetServerSideSoftwareInfoList(null);
                                            if (searchResults == null || searchResults.Count == 0)
                                            {
                                                api = new UpdateYetiApiCall();
                                                api.Settings.Command = "Search";
                                                api.AttachSoftwareDataToCall(new List<AppInfo>());
                                                api.ApiCallFinished +=
                                                    (sender, fallbackCall) =>
                                                    {
                                                        // Catalogue entries are de-duplicated by Url, and
                                                        // the first entry with a given Url wins. A null
                                                        // catalogue yields an empty FullServerList, which
                                                        // still ends the update.
                                                        var dict = new Dictionary<string, ServersideSoftwareInfoViewModel>();
                                                        var catalogue = api.UyResponseExecution.GetServerSideSoftwareInfoList(null);
                                                        foreach (var info in catalogue ?? new List<ServersideSoftwareInfoViewModel>())
                                                        {
                                                            if (!dict.ContainsKey(info.Url)) dict.Add(info.Url, info);
                                                        }
                                                        FullServerList = dict.Values.ToList();
                                                    };
                                                api.Settings.UiNotifications = false;
                                                api.Call();
                                            }
                                            else
                                            {
                                                FullServerList = searchResults;
                                            }
                                        });
                                    }
                                    else
                                    {
                                        List<ServersideSoftwareInfoViewModel> candidates;
                                        // Later rounds: the candidates come from the filter built
                                        // over FullServerList, in Sorter order.
                                        candidates = ServerSideListFilter.FilterServerSideList(false);
                                        var sorted =
                                            candidates.OrderBy(id => id, Sorter)
                                                .ToList();
                                        // With a cap of 10 and 25 sorted candidates, the 15
                                        // entries from index 10 onward are removed.
                                        if (sorted.Count > C.MaxNumberOfServerSideSoftwareInfosShown)
                                        {
                                            sorted.RemoveRange(C.MaxNumberOfServerSideSoftwareInfosShown, sorted.Count - C.MaxNumberOfServerSideSoftwareInfosShown);
                                        }
                                        // Only the first, best-sorted entry for each Updated value
                                        // is kept. The list is then sorted again, because
                                        // Dictionary.Values gives no order guarantee.
                                        var dict = new Dictionary<int, ServersideSoftwareInfoViewModel>();
                                        foreach (var vm in sorted)
                                        {
                                            if (!dict.ContainsKey(vm.Updated)) dict.Add(vm.Updated, vm);
                                        }
                                        candidates = dict.Values.ToList();
                                        FilteredDownloadedList = candidates.OrderBy(
                                                id => id, Sorter)
                                                .ToList();
                                        Updating = false;
                                    }
                                }));
                                // This runs right after the UI work is posted, so
                                // FirstUpdateFinished can be true before any list is set.
                                FirstUpdateFinished = true;
                            };
                        api.Settings.UiNotifications = false;
                        api.Call();
                    });
                }
                return _filteredDownloadedList;
            }
            set {
                // Setting null here clears the cached list, so the next read starts a new search.
                _filteredDownloadedList = value;
                InvokePropertyChanged("FilteredDownloadedList");
                InvokePropertyChanged("Updating");
                InvokePropertyChanged("NothingFound");
                InvokePropertyChanged("IsScrollViewerVisible");
                InvokePropertyChanged("FullServerList");
                InvokePropertyChanged("IsProgressAnimationVisible");
            }
        }

        public BigServerSideListFilter ServerSideListFilter
        {
            get
            {
                if (_serverSideListFilter == null) _serverSideListFilter = new BigServerSideListFilter(AppInfoViewModel, FullServerList);
                return _serverSideListFilter;
            }
            set { _serverSideListFilter = value; }
        }

        public bool NothingFound
        {
            get
            {
                // While updating, this is always false. Afterwards it is true only for an unlinked
                // program whose list is null or empty.
                if (Updating) return !Updating;
                return !IsLinked && (_filteredDownloadedList == null || _filteredDownloadedList.Count == 0);
            }
        }

        private bool _updating = false;
        public bool Updating
        {
            get { return _updating; }
            set
            {
                _updating = value; InvokePropertyChanged("Updating");
                InvokePropertyChanged("IsSearchBoxVisible");
                InvokePropertyChanged("NothingFound");
                InvokePropertyChanged("IsProgressAnimationVisible");
            }
        }

        public ServersideSoftwareInfo LinkedApplicationServerInfo
        {
            get { return _appInfoViewModel.LinkedServerInfo; }
        }

        public AppInfoViewModel AppInfoViewModel
        {
            get { return _appInfoViewModel; }
            set
            {
                _appInfoViewModel = value;
                InvokePropertyChanged("AppInfoViewModel");
                InvokePropertyChanged("IsLinked");
                InvokePropertyChanged("VoteConnection");
                InvokePropertyChanged("LinkedApplicationServerInfo");
                InvokePropertyChanged("IsSearchBoxVisible");
            }
        }

        public string FilterText
        {
            get { return _filterText; }
            set { _filterText = value; InvokePropertyChanged("FilterText"); }
        }

        public bool IsSearchBoxVisible
        {
            // The search box is offered only while no server entry is linked.
            get { return !IsLinked; }
        }

        public bool HasUpdate
        {
            get
            {
                return AppInfoViewModel != null && AppInfoViewModel.HasUpdate;
            }
        }

        public VoteConnectionCommand VoteConnection
        {
            // Each read returns a new command bound to this view model.
            get { return new VoteConnectionCommand(this); }
        }

        public DelegateCommand BetaFeedbackCommand
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    // UNLINKED is stored as the local link, and the program is marked ignored.
                    // Clearing the list makes the next read search again.
                    new LinkLocallyCommand(this).Execute("UNLINKED");
                    AppInfoViewModel.IsLocallyIgnored = true;
                    FilteredDownloadedList = null;
                });
            }
        }

        public DelegateCommand IgnoreCommand
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    // Each run flips the ignored flag, so two runs restore the original state.
                    AppInfoViewModel.IsLocallyIgnored = !AppInfoViewModel.IsLocallyIgnored;
                });
            }
        }

        public VoteWrongLinkCommand VoteWrongLink
        {
            get { return new VoteWrongLinkCommand(this, "Vote-WrongConnection", null); }
        }

        public DelegateCommand FilterCommand
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    // The list is cleared before the text is checked. With empty text, the only
                    // effect is that the next read runs the default search.
                    FilteredDownloadedList = null;
                    if (string.IsNullOrWhiteSpace(FilterText)) return;
                    var api = new UpdateYetiApiCall();
                    try
                    {
                        // A string that parses as an absolute URI goes out as UserSearchUrl;
                        // anything else goes out as UserSearch. An absolute Windows path also
                        // parses, as a file URI.
                        new Uri(FilterText);
                        api.UserSearchCommand = FilterText;
                        api.Settings.Command = "UserSearchUrl";
                    }
                    catch (Exception)
                    {
                        api.Settings.Command = "UserSearch";
                        api.UserSearchCommand = FilterText;
                    }
                    Updating = true;
                    // Updating is set before the call is queued, so the spinner shows at once.
                    api.Limit(50);
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        api.Settings.UiNotifications = false;
                        api.Call();
                        // The response is read on the UI thread after Call returns, and a null
                        // list counts as empty.
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            var list = api.UyResponseExecution.GetServerSideSoftwareInfoList(null);
                            var found = new List<ServersideSoftwareInfoViewModel>();
                            foreach (var info in list ?? new List<ServersideSoftwareInfoViewModel>())
                            {
                                // Only results that carry both an Id and a ServersideID are shown.
                                if (info.Id != null && info.ServersideID != null) found.Add(info);
                            }
                            FilteredDownloadedList = found;
                            Updating = false;
                        }));
                    });
                });
            }
        }

        public DelegateCommand VoteWrongLinkAndUnlink
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    // The same keyword is passed to both the local unlink and the wrong-link vote,
                    // and the list is then cleared for a new search.
                    new LinkLocallyCommand(this).Execute("UNLINKEDREINITDETAILVIEW");
                    new VoteWrongLinkCommand(this, "Vote-WrongConnection", null).Execute("UNLINKEDREINITDETAILVIEW");
                    FilteredDownloadedList = null;
                });
            }
        }

        public DelegateCommand VotePaidUpgradeAndUnlink
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    new VoteWrongLinkCommand(this, "Vote-PaidUpgrade", null).Execute(null);
                    new LinkLocallyCommand(this).Execute("__paid__");
                });
            }
        }

        public DelegateCommand VoteNoPaidUpgradeAndUnignore
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    // Only the vote is sent here; the local link value stays unchanged.
                    new VoteWrongLinkCommand(this, "Vote-NoPaidUpgrade", null).Execute(null);
                });
            }
        }

        public DelegateCommand VoteAutoupdateAndUnlink
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    new VoteWrongLinkCommand(this, "Vote-SelfUpdate", null).Execute(null);
                    new LinkLocallyCommand(this).Execute("__auto__");
                });
            }
        }

        public DelegateCommand VoteNoAutoupdateAndUnignore
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    new VoteWrongLinkCommand(this, "Vote-NoSelfUpdate", null).Execute(null);
                    // __auto__ and __notauto__ are the local link values written by the two
                    // self-update votes.
                    new LinkLocallyCommand(this).Execute("__notauto__");
                });
            }
        }

        public DelegateCommand ClickUpdateCommand
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    try
                    {
                        // The Uri constructor throws on a null or non-absolute URL. The catch then
                        // skips both opening the URL and the counter, and any failure in them is
                        // swallowed too.
                        new Uri(AppInfoViewModel.LinkedServerInfo.Url);
                        InternetTools.OpenURL(AppInfoViewModel.LinkedServerInfo.Url + Properties.Settings.Default.TrackingLink + C.FirstInstallDateTimeFormatted);
                        PelbeLio.ApiDefaults.Model.Analytics.Increment("DownloadButtonClick", 1);
                    }
                    catch
                    {
                    }
                });
            }
        }

        public bool IsScrollViewerVisible
        {
            // Always true, whatever the list state.
            get { return true; }
        }
    }
}
