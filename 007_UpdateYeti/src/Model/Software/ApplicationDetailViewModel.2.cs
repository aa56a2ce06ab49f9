using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using GarmeTo.GarmeToResponseExecution;
using AlbeLix.Models.Bases;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Internet;
using PritaNix.Commands;
using UpdateYeti.Api;
using UpdateYeti.Model.Commands;
using UpdateYeti.Model.Comparing;
using UpdateYeti.Properties;

namespace UpdateYeti.Model.Software
{
    /// <summary>
    /// View model behind the detail view of one installed program: it searches the catalogue for
    /// candidate entries, filters and sorts them, and exposes the link, vote and download commands.
    /// </summary>
    public class ApplicationDetailViewModel : ViewModelBase
    {
        private ServersideSoftwareInfoViewModel _manuallyLinkedServerSideViewModel;
        private bool _voted;
        private List<ServersideSoftwareInfoViewModel> _fullServerList;
        private bool _firstUpdateFinished;
        private ServerSideSoftwareSorter _sorter;
        private List<ServersideSoftwareInfoViewModel> _filteredDownloadedList;
        public BigServerSideListFilter _serverSideListFilter;
        private bool _updating;

        private AppInfoViewModel _appInfoViewModel;
        private string _filterText;

        public ServersideSoftwareInfoViewModel ManuallyLinkedServerSideViewModel
        {
            get { return _manuallyLinkedServerSideViewModel; }
            set
            {
                _manuallyLinkedServerSideViewModel = value;

                // Not linked yet: a local link command is handed to CurrentAction, followed by a
                // connection vote.
                if(AppInfoViewModel.LinkedServerInfo==null)
                {
                    MainModel.Instance.CurrentAction = new LinkLocallyCommand(this);
                    MainModel.Instance.CurrentAction = new VoteConnectionCommand(this);
                }
                else if(_manuallyLinkedServerSideViewModel!=AppInfoViewModel.LinkedServerInfo)
                {
                    // Already linked to a different entry: relink locally and vote the old link as
                    // wrong.
                    MainModel.Instance.CurrentAction = new LinkLocallyCommand(this);

                    // Wrong link
                    MainModel.Instance.CurrentAction = new VoteWrongLinkCommand(this, "Vote-WrongConnection");
                    // Stores the previous entry's ChipID with the suffix "linkedid-1" under the
                    // application name. This branch is only reached when LinkedServerInfo is
                    // non-null, so the read is guarded.
                    Static.PersistentStore.Set(AppInfoViewModel.ApplicationName, AppInfoViewModel.LinkedServerInfo.ChipID+"linkedid-1");

                }
                // if ==: same, nothing happens

                InvokePropertyChanged(nameof(ManuallyLinkedServerSideViewModel));
                InvokePropertyChanged(nameof(IsLinked));
                InvokePropertyChanged(nameof(LinkedApplicationServerInfo));
                InvokePropertyChanged(nameof(IsSearchBoxVisible));
            }
        }

        public bool Voted
        {
            get { return _voted; }
            set
            {
                _voted = value;
                InvokePropertyChanged(nameof(Voted));
                InvokePropertyChanged(nameof(IsLinked));
                InvokePropertyChanged(nameof(IsSearchBoxVisible));
            }
        }

        public List<ServersideSoftwareInfoViewModel> FullServerList
        {
            get { return _fullServerList; }
            set  {
                _fullServerList = value;
            
                // A fresh full list ends the running fetch. Raising FilteredDownloadedList makes
                // bindings re-read its getter, which now takes the filtering path because
                // FullServerList is set.
                Updating = false;

                InvokePropertyChanged(nameof(FilteredDownloadedList));
                InvokePropertyChanged(nameof(FullServerList));
                InvokePropertyChanged(nameof(IsProgressAnimationVisible));
            }
        }
        public bool IsShowAllPossibilitesSet { get; set; }
        public bool IsProgressAnimationVisible
        {
            // Shown while a fetch runs, and also for an unlinked program until its first search
            // has returned.
            get { return Updating || (!IsLinked && !FirstUpdateFinished); }
        }

        public bool FirstUpdateFinished
        {
            set
            {
                _firstUpdateFinished = value;
                InvokePropertyChanged(nameof(FirstUpdateFinished));
                InvokePropertyChanged(nameof(IsLinked));
                InvokePropertyChanged(nameof(IsSearchBoxVisible));
                InvokePropertyChanged(nameof(NothingFound));
            }
            get { return _firstUpdateFinished; }
        }

        public ServerSideSoftwareSorter Sorter
        {
            get
            {
                // Built from AppInfoViewModel at first access. A later AppInfoViewModel assignment
                // does not rebuild it.
                if (_sorter == null)
                {
                    _sorter = new ServerSideSoftwareSorter(AppInfoViewModel);
                }
                return _sorter;
            }

            set {
                _sorter = value;
                InvokePropertyChanged(nameof(Sorter));
            }
        }


        public bool IsLinked
        {
          get
          {
            return AppInfoViewModel != null && AppInfoViewModel.LinkedServerInfo != null;
          }
        }

		public List<ServersideSoftwareInfoViewModel> FilteredDownloadedList
		{
            get
            {
                if (_filteredDownloadedList == null) // Updating is not enaugh, maybe another arrived
                {
                    // The getter returns the current value (possibly null) at once and fills the
                    // list in the background. Results arrive through the setter.
                    ThreadPool.QueueUserWorkItem(delegate
                                                      {
                                                          if (Updating)
                                                              return;
                                                          // A linked program shows its link instead of
                                                          // candidates, so no search is made.
                                                          if(IsLinked)
                                                          {
                                                                Updating = false;
                                                              return;
                                                          }
                                                          Updating = true;
                                                          UpdateYetiApiCall api = new UpdateYetiApiCall();
                                                          api.Settings.Command = "Search";
                                                          api.AttachSoftwareDataToCall(new List<AppInfo> {AppInfoViewModel});
                                                          // Runs when the Search call finishes.
                                                          // FirstUpdateFinished is set right after
                                                          // BeginInvoke, usually before the dispatched block
                                                          // has run.
                                                          api.ApiCallFinished += delegate
                                                                                     {
                                                                                         Static.Logger.Log(api.Settings.Command + " finished");
                                                                                         Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
                                                                                                  {
                                                                                                      // First round: only the full list is loaded here and
                                                                                                      // the method returns. Setting FullServerList
                                                                                                      // re-triggers this getter, and that second pass does
                                                                                                      // the filtering below.
                                                                                                      if (FullServerList == null)
                                                                                                      {
                                                                                                          ThreadPool.QueueUserWorkItem(delegate
                                                                                                              {
                                                                                                                var l = api.UyResponseExecution.GetServerSideSoftwareInfoList();
                                                                                                                // The program-specific search found nothing, so a
                                                                                                                // second Search with no software attached supplies
                                                                                                                // the list instead.
                                                                                                                if(l.Count==0)  {
                                                                                                                    // Reassigning the captured api makes the handler
                                                                                                                    // below read this second call's response.
                                                                                                                    api = new UpdateYetiApiCall();
                                                                                                                    api.Settings.Command = "Search";
                                                                                                                    api.AttachSoftwareDataToCall(new List<AppInfo>());
                                                                                                                    api.ApiCallFinished += delegate{
                                                                                                                        FullServerList = api.UyResponseExecution.GetServerSideSoftwareInfoList();};
                                                                                                                    api.Settings.UiNotifications = false;
                                                                                                                    api.Call();
                                                                                                                }
                                                                                                                else FullServerList = l;

                                                                                                            });
                                                                                                          // Updating stays true here; the FullServerList
                                                                                                          // setter clears it.
                                                                                                          return;
                                                                                                      }
                                                                                                      // Reached only with FullServerList non-null, so a
                                                                                                      // filter created lazily here captures the loaded
                                                                                                      // list.
                                                                                                      var q = ServerSideListFilter.FilterServerSideList(false);
                                                                                                      var orderedList = q.OrderBy(a => a, Sorter).ToList();
                                                                                                      // Keeps the first
                                                                                                      // C.MaxNumberOfServerSideSoftwareInfosShown entries
                                                                                                      // after sorting. For example, with a limit of 20 and
                                                                                                      // 35 results, 15 are removed.
                                                                                                      if (orderedList.Count > C.MaxNumberOfServerSideSoftwareInfosShown)
                                                                                                          orderedList.RemoveRange(C.MaxNumberOfServerSideSoftwareInfosShown,orderedList.Count-C.MaxNumberOfServerSideSoftwareInfosShown);
                                                                                                      FilteredDownloadedList = orderedList;
                                                                                                      Updating = false;
                                                                                                  }));
                                                                                         FirstUpdateFinished = true;

                                                                                     };
                                                          api.Settings.UiNotifications = false;
                                                          api.Call();
                                                      });
                }

                if (_filteredDownloadedList != null && _filteredDownloadedList.Count > 6)  { List<ServersideSoftwareInfoViewModel> l = _filteredDownloadedList; l.Add(new ServersideSoftwareInfoViewModel()); return l;}
                return _filteredDownloadedList;
            }

			set
			{
				_filteredDownloadedList = value;
				InvokePropertyChanged(nameof(FilteredDownloadedList));
				InvokePropertyChanged(nameof(Updating));
				InvokePropertyChanged(nameof(NothingFound));
				InvokePropertyChanged(nameof(IsScrollViewerVisible));
				InvokePropertyChanged(nameof(FullServerList)); // It could be, that the number here is higher because often found software is at the top of the list (first page)
                InvokePropertyChanged(nameof(IsProgressAnimationVisible));
			}
		}

        public BigServerSideListFilter ServerSideListFilter
        {
            get {
                if (_serverSideListFilter == null)
                {
                    // Captures AppInfoViewModel and the FullServerList reference as they are at
                    // first access. Later replacements of either are not passed to this filter.
                    _serverSideListFilter = new BigServerSideListFilter(AppInfoViewModel, FullServerList);
                }
                return _serverSideListFilter;
            }
            set { _serverSideListFilter = value; }
        }

        public bool NothingFound
        {
            get
            {
                if (Updating) // If Updating, then "Nothing Found" should not be visible (and it should fill fullserverlist in a background process
                    return !Updating;
                return !IsLinked && (_filteredDownloadedList == null || _filteredDownloadedList.Count == 0);
            }
        }

        public bool Updating
        {
            set
            {
                _updating = value;
                InvokePropertyChanged(nameof(Updating));
                InvokePropertyChanged(nameof(IsSearchBoxVisible));
            }
            get
            {

                return _updating;
            }
        }

        /// <summary>
        /// Needs AppInfoViewModel to be set, unlike IsLinked and HasUpdate, which tolerate null.
        /// </summary>
        public ServersideSoftwareInfo LinkedApplicationServerInfo { get { return _appInfoViewModel.LinkedServerInfo; } }

        public AppInfoViewModel AppInfoViewModel
        {
          get { return _appInfoViewModel; }
          set {
              _appInfoViewModel = value;
              InvokePropertyChanged(nameof(AppInfoViewModel));
              InvokePropertyChanged(nameof(IsLinked));
              InvokePropertyChanged(nameof(VoteConnection));
                InvokePropertyChanged(nameof(LinkedApplicationServerInfo));
                InvokePropertyChanged(nameof(IsSearchBoxVisible));
          }
        }

        public string FilterText
        {
            get
            {
                return _filterText;
            }
            set
            {
                _filterText = value;
                InvokePropertyChanged(nameof(FilterText));
            }
        }

        public bool IsSearchBoxVisible
        {
            get { return !IsLinked; }
        }

        public bool HasUpdate
        {
          get { return AppInfoViewModel != null && AppInfoViewModel.HasUpdate; }
        }

        public VoteConnectionCommand VoteConnection
        {
          get
          {
            // Every get returns a new command instance bound to this view model.
            return new VoteConnectionCommand(this);
          }
        }

		public DelegateCommand BetaFeedbackCommand
		{
			get { return new DelegateCommand(delegate { BetaFeedback(); }); }
		}

		/// <summary>
		/// Unlinks locally, marks the program as ignored, and clears the candidates so the list is
		/// rebuilt on the next read.
		/// </summary>
		private void BetaFeedback()
		{
			new LinkLocallyCommand(this).Execute("UNLINKED");
            AppInfoViewModel.IsLocallyIgnored = true;
			FilteredDownloadedList = null;
		}

        public VoteWrongClientVersionAndLocallyDisconnectCommand VoteWrongClientVersionAndLocallyDisconnect
        {
            get
            {
                return new VoteWrongClientVersionAndLocallyDisconnectCommand(this);
            }
        }
        public VoteWrongLinkCommand VoteWrongLink
        {
          get
          {
            return new VoteWrongLinkCommand(this, "Vote-WrongConnection");
          }
        }

		public DelegateCommand FilterCommand
		{
			get { return new DelegateCommand(delegate { Filter(); }); }
		}

		private void Filter()
		{
			// The list is cleared even when the filter text is blank. Blank or whitespace-only
			// text then starts no search.
			FilteredDownloadedList = null;
            Static.Logger.Log("Filter: "+FilterText);
            if (!string.IsNullOrWhiteSpace(FilterText))
            {
                UpdateYetiApiCall api = new UpdateYetiApiCall();
                try
                {
                    // Used only as a test: the Uri constructor throws for text that is not an
                    // absolute URI. Such text goes to "UserSearch", while parseable text goes to
                    // "UserSearchUrl".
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
                // Results of a user search are limited to 50 entries.
                api.Limit(50);
                ThreadPool.QueueUserWorkItem(delegate
                                                 {

                                                     api.Settings.UiNotifications = false;
                                                     api.Call();

                                                     // Response handling is posted to the UI thread,
                                                     // where FilteredDownloadedList and Updating are set.
                                                     Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                                                     {
                                                         FilteredDownloadedList = api.UyResponseExecution.GetServerSideSoftwareInfoList();
                                                         Updating = false;
                                                     }));
                                                 });
            }

		}

        public DelegateCommand VoteWrongLinkAndUnlink
        {
            get
            {
                return new DelegateCommand(delegate
                                               {
                                                   // The wrong-link vote runs first, while the current
                                                   // link is still in place; the unlink follows.
                                                   new VoteWrongLinkCommand(this, "Vote-WrongConnection").Execute(null);
                                                   new LinkLocallyCommand(this).Execute("UNLINKEDREINITDETAILVIEW");
                                                   FilteredDownloadedList = null; // Will be reinitialized then
                                               });
            }
        }



        public DelegateCommand VotePaidUpgradeAndUnlink
        {
            get
            {
                return new DelegateCommand(delegate
                                               {
                                                   new LinkLocallyCommand(this).Execute("__paid__");
                                               });
            }
        }
        public DelegateCommand VoteNoPaidUpgradeAndUnignore
        {
            get
            {
                return new DelegateCommand(delegate
                                               {
                                                   new LinkLocallyCommand(this).Execute("__notpaid__");
                                               });
            }
        }

        public DelegateCommand VoteAutoupdateAndUnlink
        {
            get
            {
                return new DelegateCommand(delegate
                                               {
                                                   new VoteWrongLinkCommand(this, "Vote-SelfUpdate").Execute(null);
                                                   new LinkLocallyCommand(this).Execute("__auto__");
                                               });
            }
        }
        public DelegateCommand VoteNoAutoupdateAndUnignore
        {
            get
            {
                return new DelegateCommand(delegate
                                               {
                                                   new VoteWrongLinkCommand(this, "Vote-NoSelfUpdate").Execute(null);
                                                    new LinkLocallyCommand(this).Execute("__notauto__");
                                               });
            }
        }


		public DelegateCommand ClickUpdateCommand
		{
			get
			{
				return new DelegateCommand(delegate
				{
					try
					{
						// Validates the stored URL. A malformed URL or a missing link throws, the
						// catch swallows it, nothing opens and no click is counted.
						new Uri(AppInfoViewModel.LinkedServerInfo.Url);
						// Appends the configured tracking link and the formatted first-install
						// date to the download URL.
						InternetTools.OpenURL(AppInfoViewModel.LinkedServerInfo.Url + Settings.Default.TrackingLink + C.FirstInstallDateTimeFormatted);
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
			get
			{
				return true;
			}
		}
	}
}
