/*
 * Handles manual linking of a locally installed application to a server-side software entry and
 * the user search that supplies candidates. Setting ManuallyLinkedServerSideViewModel queues
 * commands on MainModel.Instance.CurrentAction depending on whether a link already exists, then
 * raises change notifications for the properties derived from the link. Filter sends the filter
 * text to the UpdateYeti API on a pool thread and publishes the result list back on the UI
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using static GarmeTo.GarmeToResponseExecution;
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
    public partial class ApplicationDetailViewModel : ViewModelBase
    {
        private ServersideSoftwareInfoViewModel _manuallyLinkedServerSideViewModel;
        private List<ServersideSoftwareInfoViewModel> _fullServerList;

        public ServersideSoftwareInfoViewModel ManuallyLinkedServerSideViewModel
        {
            get { return _manuallyLinkedServerSideViewModel; }
            set
            {
                _manuallyLinkedServerSideViewModel = value;

                // With no existing link, the choice is recorded locally and then as a vote for
                // this connection, assigned in that order.
                if(AppInfoViewModel.LinkedServerInfo==null)
                {
                    MainModel.Instance.CurrentAction = new LinkLocallyCommand(this);
                    MainModel.Instance.CurrentAction = new VoteConnectionCommand(this);
                }
                else if(_manuallyLinkedServerSideViewModel!=AppInfoViewModel.LinkedServerInfo)
                {
                    // A choice that differs from the current link is linked locally and reported
                    // as a wrong connection.
                    MainModel.Instance.CurrentAction = new LinkLocallyCommand(this);

                    // Wrong link
                    MainModel.Instance.CurrentAction = new VoteWrongLinkCommand(this, "Vote-WrongConnection");
                    // Stores, keyed by the application name, the ChipID of
                    // AppInfoViewModel.LinkedServerInfo with the text linkedid-1 appended.
                    Static.PersistentStore.Set(AppInfoViewModel.ApplicationName, AppInfoViewModel.LinkedServerInfo.ChipID+"linkedid-1");

                }
                // if ==: same, nothing happens

                InvokePropertyChanged(nameof(ManuallyLinkedServerSideViewModel));
                // Raised on every assignment, including an unchanged link, because these
                // properties depend on the chosen entry.
                InvokePropertyChanged(nameof(IsLinked));
                InvokePropertyChanged(nameof(LinkedApplicationServerInfo));
                InvokePropertyChanged(nameof(IsSearchBoxVisible));
            }
        }

		private void BetaFeedback()
		{
			// Marks the application as not linked, ignores it locally, and clears the search
			// results.
			new LinkLocallyCommand(this).Execute("UNLINKED");
            AppInfoViewModel.IsLocallyIgnored = true;
			FilteredDownloadedList = null;
		}

		private void Filter()
		{
			// The list is cleared even when the filter text is blank. Blank or whitespace-only
			// text then starts no search. A user search sets Updating first: clearing the list
			// makes the view read it again, which queues the automatic search, and that search
			// gives way while Updating is set.
			if (!string.IsNullOrWhiteSpace(FilterText))
				Updating = true;
			FilteredDownloadedList = null;
            Static.Logger.Log("Filter: "+FilterText);
            if (!string.IsNullOrWhiteSpace(FilterText))
            {
                // A new API call object is built for each search, so its settings do not carry
                // over between searches.
                UpdateYetiApiCall api = new UpdateYetiApiCall();
                try
                {
                    // Used only as a test: the Uri constructor throws for text that is not an
                    // absolute URI, so a pasted link goes out as UserSearchUrl and any other text
                    // falls to the catch as UserSearch.
                    new Uri(FilterText);
                    api.UserSearchCommand = FilterText;
                    api.Settings.Command = "UserSearchUrl";
                }
                catch (Exception)
                {
                    api.Settings.Command = "UserSearch";
                    api.UserSearchCommand = FilterText;
                }
                // At most 50 results are requested.
                api.Limit(50);
                ThreadPool.QueueUserWorkItem(delegate
                                                 {

                                                     // The blocking API call runs off the UI thread with
                                                     // its own UI notifications switched off.
                                                     api.Settings.UiNotifications = false;
                                                     api.Call();

                                                     // The result list and Updating are bound to the
                                                     // view, so both are set back on the dispatcher
                                                     // thread.
                                                     Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                                                     {
                                                         FilteredDownloadedList = api.UyResponseExecution.GetServerSideSoftwareInfoList();
                                                         Updating = false;
                                                     }));
                                                 });
            }

		}
    }
}
