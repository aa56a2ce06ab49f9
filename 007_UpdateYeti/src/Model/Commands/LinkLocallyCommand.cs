/*
 * Handles the link and vote choices made on an application's detail view, with the string
 * parameter picking one of four paths. Self-update and paid-upgrade markers set an override on the
 * AppInfoViewModel, send the matching vote to the server on a thread-pool thread, and return the
 * main window to the Start form with a refresh. The UNLINKED marker edits the persisted link entry
 * for the application and returns early. A Vote-Connection marker may persist a local link as
 * Id___Url. On every other path the link properties are re-raised at the end and didExecute is
 * set, after which CanExecute returns false for any parameter except exactly UNLINKED.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UpdateYeti.Model.Commands
{
    public class LinkLocallyCommand : System.Windows.Input.ICommand
    {
        /// <summary>
        /// Public and mutable, and shared by Execute and CanExecute; the thread-pool work queued in
        /// Execute reads this field when it runs, so a later replacement by CanExecute is what that
        /// work sees.
        /// </summary>
        public Software.ApplicationDetailViewModel detailVM = null;
        /// <summary>
        /// Set at the end of every Execute that does not take the unlink path.
        /// </summary>
        private bool didExecute = false;

        public LinkLocallyCommand(Software.ApplicationDetailViewModel info)
        {
            this.detailVM = info;
        }

        public void Execute(object parameter)
        {
            // Non-string parameters skip every branch and only reach the notifications at the end.
            string param = null;
            if (parameter != null && parameter is string)
                param = parameter as string;

            if (parameter != null && parameter is string)
            {
                if (param.Contains(C.LocalAttributeAuto) || param.Contains(C.LocalAttributeNotAuto))
                {
                    // Both markers enter this branch; isAuto is true only when the Auto marker is
                    // present.
                    bool isAuto = param.Contains(C.LocalAttributeAuto);

                    // The override is set and announced on the calling thread at once, so the view
                    // shows the choice before the server vote completes.
                    detailVM.AppInfoViewModel.OverrideIsSelfUpdating = isAuto;
                    detailVM.InvokePropertyChanged("AppInfoViewModel");

                    // The server vote runs on a thread-pool thread with UI notifications off;
                    // nothing here waits for it, so the form switch and refresh below run straight
                    // away.
                    System.Threading.ThreadPool.QueueUserWorkItem((a) =>
                    {
                        UpdateYeti.Api.UpdateYetiApiCall upc = new UpdateYeti.Api.UpdateYetiApiCall();
                        if (isAuto)
                        {
                            upc.Settings.Command = "Vote-SelfUpdate";
                        }
                        else
                        {
                            upc.Settings.Command = "Vote-NoSelfUpdate";
                        }

                        upc.AttachSoftwareDataToCall(new List<Software.AppInfo>() { detailVM.AppInfoViewModel });
                        upc.Settings.UiNotifications = false;
                        upc.Call();
                    });

                    // Returns to the Start form, empties the current software list, then runs
                    // RefreshCommand; the paid branch below does the same but keeps the list.
                    MainWindow.Instance.FormSwitcher.ShowForm(UpdateYeti.Controls.MainControls.Start.Instance, PritaNix.FormSwitcher.MoveingTypes.Fading);
                    MainModel.Instance.CurrentSoftwareListViewModels.Clear();
                    MainModel.Instance.RefreshCommand.Execute(null);
                }
                else if (param.Contains(C.LocalAttributePaid) || param.Contains(C.LocalAttributeNotPaid))
                {
                    bool isPaid = param.Contains(C.LocalAttributePaid);

                    detailVM.AppInfoViewModel.OverrideIsPaidUpdate = isPaid;
                    detailVM.InvokePropertyChanged("AppInfoViewModel");

                    System.Threading.ThreadPool.QueueUserWorkItem((a) =>
                    {
                        UpdateYeti.Api.UpdateYetiApiCall upc = new UpdateYeti.Api.UpdateYetiApiCall();
                        // A paid-upgrade vote also marks the application as locally ignored, and a
                        // no-paid vote clears that flag; both writes happen on the thread-pool
                        // thread.
                        if (isPaid)
                        {
                            upc.Settings.Command = "Vote-PaidUpgrade";
                            detailVM.AppInfoViewModel.IsLocallyIgnored = true;
                        }
                        else
                        {
                            upc.Settings.Command = "Vote-NoPaidUpgrade";
                            detailVM.AppInfoViewModel.IsLocallyIgnored = false;
                        }

                        upc.AttachSoftwareDataToCall(new List<Software.AppInfo>() { detailVM.AppInfoViewModel });
                        upc.Settings.UiNotifications = false;
                        upc.Call();
                    });

                    MainWindow.Instance.FormSwitcher.ShowForm(UpdateYeti.Controls.MainControls.Start.Instance, PritaNix.FormSwitcher.MoveingTypes.Fading);
                    MainModel.Instance.RefreshCommand.Execute(null);
                }
                else
                {
                    if (param.Contains(C.UNLINKED))
                    {
                        // With REINITDETAILVIEW, LinkedServerInfo is cleared at once and the view
                        // stays. Without it, the list is re-announced and the Start form is shown.
                        bool reinitModel = param.Contains(C.REINITDETAILVIEW);

                        string storedLink = AlbeLix.Tools.Application.Static.PersistentStore.Get<string>(C.PrefixLinked + detailVM.AppInfoViewModel.ApplicationName, string.Empty);

                        // An Id___Url value, as written by the Vote-Connection path below, is a
                        // local link and is removed. Otherwise, including when no entry exists,
                        // the UNLINKED marker is stored under the same key.
                        if (!string.IsNullOrWhiteSpace(storedLink) && storedLink.Contains("___"))
                            AlbeLix.Tools.Application.Static.PersistentStore.RemoveEntry(C.PrefixLinked + detailVM.AppInfoViewModel.ApplicationName);
                        else
                            AlbeLix.Tools.Application.Static.PersistentStore.Set<string>(C.PrefixLinked + detailVM.AppInfoViewModel.ApplicationName, C.UNLINKED);

                        if (reinitModel)
                        {
                            detailVM.AppInfoViewModel.LinkedServerInfo = null;
                        }

                        else
                        {
                            MainModel.Instance.InvokePropertyChanged("CurrentSoftwareListViewModels");

                            MainWindow.Instance.FormSwitcher.ShowForm(UpdateYeti.Controls.MainControls.Start.Instance, PritaNix.FormSwitcher.MoveingTypes.Fading);
                        }
                        // Runs after a one-second delay, so LinkedServerInfo is cleared again even
                        // when reinitModel already cleared it.
                        System.Threading.ThreadPool.QueueUserWorkItem((a) =>
                        {
                            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));

                            // Workaround as LinkedServerInfo is only updated correctly when disabled/enabled -> GUI props not synced
                            detailVM.AppInfoViewModel.LinkedServerInfo = null;

                            detailVM.AppInfoViewModel.InvokePropertyChanged("IsLinked");
                            detailVM.AppInfoViewModel.InvokePropertyChanged("IsLocallyLinked");
                            detailVM.AppInfoViewModel.InvokePropertyChanged("IsLocallyUnlinked");
                            detailVM.AppInfoViewModel.InvokePropertyChanged("LinkedLocallyWith");
                            detailVM.InvokePropertyChanged("AppInfoViewModel");
                        });


                        // Returning here skips the trailing notifications and leaves didExecute
                        // false, so the unlink path can run again and again.
                        return;
                    }

                    if (param.Contains("Vote-Connection"))
                    {
                        // Persists the link only when the view is not already locally linked and
                        // the parameter lacks the affirmed-linking marker; for example, Id 42 with
                        // Url u is stored as 42___u.
                        if (!detailVM.IsLocallyLinked && detailVM != null && (string.IsNullOrWhiteSpace(param) || !param.Contains(C.LocalAttributeAffirmedLinking)))
                            AlbeLix.Tools.Application.Static.PersistentStore.Set<string>(C.PrefixLinked + detailVM.AppInfoViewModel.ApplicationName, String.Format("{0}___{1}", detailVM.LinkedApplicationServerInfo.Id, detailVM.LinkedApplicationServerInfo.Url));
                    }


                }
            }

            // Raised on both the app info view model and the detail view model, so bindings to
            // either refresh after any path above.
            detailVM.AppInfoViewModel.InvokePropertyChanged("IsLinked");
            detailVM.AppInfoViewModel.InvokePropertyChanged("IsLocallyLinked");
            detailVM.AppInfoViewModel.InvokePropertyChanged("IsLocallyUnlinked");
            detailVM.AppInfoViewModel.InvokePropertyChanged("LinkedLocallyWith");
            detailVM.AppInfoViewModel.InvokePropertyChanged("LinkedLocallyWith");
            detailVM.InvokePropertyChanged("IsLinked");
            detailVM.InvokePropertyChanged("IsLocallyLinked");
            detailVM.InvokePropertyChanged("IsLocallyUnlinked");
            detailVM.InvokePropertyChanged("LinkedLocallyWith");
            detailVM.InvokePropertyChanged("LinkedLocallyWith");


            didExecute = true;
        }

        public bool CanExecute(object parameter)
        {
            // An exact UNLINKED parameter is allowed before didExecute or the view model are
            // checked.
            if (parameter != null && parameter is string && (string)parameter == C.UNLINKED)
                return true;

            // A detail view model passed as the parameter replaces detailVM. A marker string, or
            // any other parameter, keeps the one the command was built with.
            if (parameter is Software.ApplicationDetailViewModel)
                detailVM = (Software.ApplicationDetailViewModel)parameter;

            // Otherwise the instance must not have executed yet, and its view model's app info
            // needs a LinkedServerInfo.
            if (didExecute || detailVM == null || detailVM.AppInfoViewModel == null || detailVM.AppInfoViewModel.LinkedServerInfo == null)
                return false;

            return true;

        }

        public event EventHandler CanExecuteChanged;
    }
}
