/*
 * Records a vote locally as a marker string, persisted under PrefixLinkVoting plus the application
 * name. Execute reads the stored string and clears both override fields on the app info view
 * model. For a known Reason it then removes the opposing marker and adds its own once. The result
 * is written back, all properties on both view models are re-raised, and the parameter is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace UpdateYeti.Model.Commands
{
    public class LocalVoteCommand : System.Windows.Input.ICommand
    {
        public LocalVoteCommand(Software.ApplicationDetailViewModel model, string reason, string serversideID)
        {
            this.Reason = reason;
            this.Model = model;
            this.ServersideID = serversideID;
        }

        /// <summary>
        /// Used only by connection votes, where it forms the token "-" + ServersideID; for example,
        /// "17" gives "-17".
        /// </summary>
        protected string ServersideID { get; set; }
        protected string Reason { get; set; }

        public Software.ApplicationDetailViewModel Model { get; set; }

        public void Execute(object parameter)
        {
            string cont = AlbeLix.Tools.Application.Static.PersistentStore.Get<string>(C.PrefixLinkVoting + Model.AppInfoViewModel.ApplicationName, string.Empty);

            // The overrides are cleared for every Reason, unknown ones included, before the stored
            // vote is updated.
            Model.AppInfoViewModel._overrideIsSelfAutoupdating = null;
            Model.AppInfoViewModel._overrideIsPaidUpdate = null;

            // Each pair of markers excludes the other: a wrong-connection vote removes
            // Vote-Connection and adds the server token, and Vote-Connection does the reverse.
            if (Reason == "Vote-WrongConnection")
            {
                cont = AlbeLix.Tools.Application.StringTools.Remove(cont, "Vote-Connection");
                cont = AlbeLix.Tools.Application.StringTools.AddOnce(cont, "-" + ServersideID, "");
            }
            else if (Reason == "Vote-Connection")
            {
                cont = AlbeLix.Tools.Application.StringTools.Remove(cont, "-" + ServersideID);
                cont = AlbeLix.Tools.Application.StringTools.AddOnce(cont, "Vote-Connection", "");
            }
            else if (Reason == "Vote-PaidUpgrade")
            {
                cont = AlbeLix.Tools.Application.StringTools.Remove(cont, "Vote-NoPaidUpgrade");
                cont = AlbeLix.Tools.Application.StringTools.AddOnce(cont, "Vote-PaidUpgrade", "");
            }
            else if (Reason == "Vote-SelfUpdate")
            {
                cont = AlbeLix.Tools.Application.StringTools.Remove(cont, "Vote-NoSelfUpdate");
                cont = AlbeLix.Tools.Application.StringTools.AddOnce(cont, "Vote-SelfUpdate", "");
            }
            else if (Reason == "Vote-NoPaidUpgrade")
            {
                cont = AlbeLix.Tools.Application.StringTools.Remove(cont, "Vote-PaidUpgrade");
                cont = AlbeLix.Tools.Application.StringTools.AddOnce(cont, "Vote-NoPaidUpgrade", "");
            }
            else if (Reason == "Vote-NoSelfUpdate")
            {
                cont = AlbeLix.Tools.Application.StringTools.Remove(cont, "Vote-SelfUpdate");
                cont = AlbeLix.Tools.Application.StringTools.AddOnce(cont, "Vote-NoSelfUpdate", "");
            }

            // Written back even when Reason matched no branch, in which case the content is
            // unchanged.
            AlbeLix.Tools.Application.Static.PersistentStore.Set<string>(C.PrefixLinkVoting + Model.AppInfoViewModel.ApplicationName, cont);

            Model.AppInfoViewModel.InvokeUpdateAllProperties();
            Model.InvokeUpdateAllProperties();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
