/*
 * Sends a Vote-Connection vote for an application to the server and, once the call finishes,
 * records the link locally. The call runs on a thread-pool thread. Its completion handler moves
 * back to the UI dispatcher, then runs LinkLocallyCommand with the affirmed-linking marker and
 * LocalVoteCommand with the linked server's ServersideID, in that order. CanExecute picks the view
 * model the same way Execute does.
 */
using System;
using System.Collections.Generic;

using UpdateYeti.Api;

namespace UpdateYeti.Model.Commands
{
    public class VoteConnectionCommand : System.Windows.Input.ICommand
    {

        public VoteConnectionCommand(Software.ApplicationDetailViewModel info)
        {
            this.detailVM = info;
        }
        public Software.ApplicationDetailViewModel detailVM = null;
        private bool didExecute = false;

        public void Execute(object parameter)
        {
            Software.ApplicationDetailViewModel Model = null;
            // Only a parameter whose exact type is ApplicationDetailViewModel is used; subclasses
            // and other values fall back to detailVM.
            if (parameter != null && parameter.GetType() == typeof(Software.ApplicationDetailViewModel))
                Model = (Software.ApplicationDetailViewModel)parameter;
            else
                Model = detailVM;

            System.Threading.ThreadPool.QueueUserWorkItem((a) =>
            {
                UpdateYetiApiCall api = new UpdateYetiApiCall();

                api.AttachSoftwareDataToCall(new List<Software.AppInfo>() { Model.AppInfoViewModel });
                
                            api.Settings.Command = "Vote-Connection";

                            // The handler is attached before Call, and it reads LinkedServerInfo
                            // when it runs, not when the vote was queued.
                            api.ApiCallFinished += (d, c) =>
                            {
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                                {
                                    new LinkLocallyCommand(Model).Execute(C.LocalAttributeAffirmedLinking);
                                    // The Reason passed here is api.Settings.Command, which is
                                    // Vote-Connection.
                                    new LocalVoteCommand(Model,api.Settings.Command,Model.AppInfoViewModel.LinkedServerInfo.ServersideID).Execute(C.LocalAttributeAffirmedLinking);

                                }));
                            };
                

                api.Settings.UiNotifications = false;
                api.Call();
            });
        }

        public bool CanExecute(object parameter)
        {
            Software.ApplicationDetailViewModel Model = null;
            if (parameter != null && parameter.GetType() == typeof(Software.ApplicationDetailViewModel))
                Model = (Software.ApplicationDetailViewModel)parameter;
            else
                Model = detailVM;

            if (Model == null)
                return false;

            // False when the model has no app info or the app info has no LinkedServerInfo.
            return (Model.AppInfoViewModel != null && Model.AppInfoViewModel.LinkedServerInfo != null);
        }

        public event EventHandler CanExecuteChanged;
    }
}
