/*
 * Sends a vote for an application to the server, Vote-WrongConnection by default, and then records
 * it locally. Execute uses the parameter's view model or the constructor's, captures the linked
 * server id on the calling thread, and queues the API call. When the call finishes, the UI
 * dispatcher runs LocalVoteCommand with the same Reason and id, then the optional follow-up
 * command with a null parameter.
 */
using System;
using System.Collections.Generic;

using UpdateYeti.Api;

namespace UpdateYeti.Model.Commands
{
    public class VoteWrongLinkCommand:System.Windows.Input.ICommand
    {
        private Software.ApplicationDetailViewModel model = null;
        protected string Reason { get; set; }
        /// <summary>
        /// Optional; it runs after the local vote is recorded, and only when it is not null.
        /// </summary>
        protected System.Windows.Input.ICommand CodeToExecuteAfterwards
        {
            get;
            set;
        }

        public VoteWrongLinkCommand(Software.ApplicationDetailViewModel appdetailmodel,string reason = "Vote-WrongConnection",System.Windows.Input.ICommand codeToExecuteAfterwards=null)
        {
            this.model = appdetailmodel;
            this.Reason = reason;
            this.CodeToExecuteAfterwards = codeToExecuteAfterwards;
        }

        public void Execute(object parameter)
        {
            Software.ApplicationDetailViewModel Model = null;
            if (parameter != null && parameter is Software.ApplicationDetailViewModel)
                Model = (Software.ApplicationDetailViewModel)parameter;
            else
                Model = model;

            // Read before the background work starts, so later changes to
            // LinkedApplicationServerInfo do not alter the recorded vote. It stays null when no
            // server info is linked.
            string serversideId = null;

            if (Model.LinkedApplicationServerInfo != null)
                serversideId = Model.LinkedApplicationServerInfo.Id;

            System.Threading.ThreadPool.QueueUserWorkItem((a) =>
            {

                UpdateYetiApiCall api = new UpdateYetiApiCall();
                api.AttachSoftwareDataToCall(new List<Software.AppInfo>() { Model.AppInfoViewModel });

                            api.Settings.Command = Reason;

                api.ApiCallFinished += (d, c) =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                    {
                            new LocalVoteCommand(Model,Reason, serversideId).Execute(null);

                            if(CodeToExecuteAfterwards != null)
                                CodeToExecuteAfterwards.Execute(null);

                    }));
                };
                api.Settings.UiNotifications = false;
                api.Call();
            });
        }

        public bool CanExecute(object parameter)
        {
            Software.ApplicationDetailViewModel Model = null;
            // Any non-null parameter is cast to ApplicationDetailViewModel here, while Execute
            // checks the type first.
            if (parameter != null)
                Model = (Software.ApplicationDetailViewModel)parameter;
            else
                Model = model;


            return (Model.AppInfoViewModel != null && Model.AppInfoViewModel.LinkedServerInfo != null);
        }

        public event EventHandler CanExecuteChanged;
    }
}
