using System;
using System.Threading;
using System.Windows;
using GarmeTo;
using PritaNix;
using PritaNix.Commands;
using PritaNix.Controls.NotifyIcon;
using PritaNix.NotifyIcon;

namespace PelbeLio.ApiDefaults.ApiHandlers
{
    /// <summary>
    /// Handles the no connectivity discovered.
    /// </summary>
    public class DefaultApiNoConnectivityDiscoveredHandler
    {
        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public GarmeToRequestSettings Settings { get; set; }

        /// <summary>
        /// Constructs a new instance of this object.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public DefaultApiNoConnectivityDiscoveredHandler(GarmeToRequestSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Called on no connectivity discovered.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="failedCall">The ApiCall which failed.</param>
        /// <param name="ex">The exception which occured while trying to call.</param>
        public void OnNoConnectivityDiscovered(object sender, GarmeToCall failedCall, Exception ex)
        {
            // With notifications off, nothing is shown and nothing is retried.
            if (Settings.UiNotifications)
            {
                // The balloon is built on the UI thread, since this may be called from another
                // thread.
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    var model = new BalloonModel
                                    {
                                        UniqueIgnoreKey = "ProxyIssueGarmeToCall",                                        
                                        ButtonToolTipText = LanguageStrings.Instance.EnsureInternetWorksThenTryAgain
                                    };

                    if (ex != null)
                    {
                        // The inner exception's message is preferred, and a null message becomes
                        // "". Without an exception the text stays unset.
                        model.Text = (ex.InnerException ?? ex).Message ?? "";
                    }

                    var popup = new NetworkIssuePopup(model);
                    NotificationScheduler.Instance
                                        .Balloon(popup, 10000);
                }));
            }
        }

        /// <summary>
        /// Shows the no connectivity try again balloon.
        /// </summary>
        /// <param name="sender">The sender.</param>
        public void ShowNoConnectivityTryAgainBalloon(object sender, GarmeToCall apiCall, Exception exception)
        {
            if (Settings.UiNotifications)
            {
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    var popup = new NetworkIssuePopup(new BalloonModel
                    {
                        UniqueIgnoreKey = "NetworkIssueGarmeToCall",                        
                        ButtonToolTipText = LanguageStrings.Instance.EnsureInternetWorksThenTryAgain,
                        Text = LanguageStrings.Instance.NetworkIssueText,
                        ButtonCommand = new DelegateCommand(delegate
                        {
                            // The balloon is closed before the retry, so a new failure can show a
                            // fresh one.
                            NotificationScheduler.Instance.CloseBalloon();

                            // The retry runs on a pool thread so the UI thread never waits on the
                            // network.
                            ThreadPool.QueueUserWorkItem(e => { apiCall.Call(); });
                        })
                    });
                    NotificationScheduler.Instance.Balloon(popup, 20000);
                }));
            }
        }

    }
}
