/*
 * A user control whose buttons trigger notification balloons, an update search, test exceptions
 * and a restart, and whose view model shows README text. The constructor makes an OverviewModel
 * the DataContext and fills ReadMeText from README.txt, found by taking Directory.GetParent of
 * C.GetAppDirectory() and then one more Parent step. If reading throws, a fixed fallback message
 * is shown instead. Some handlers only forward to others: copy_changes_back_Click reuses the
 * language balloon, and generate_lang_files_click reuses the network-issue balloon. The network
 * and social popups share one command: it closes the current balloon and then calls
 * tryagainpressed.
 */
using System;
using System.Text;
using UpdateYeti.Utils;
using System.Windows;
using PritaNix.Controls.NotifyIcon;
using System.Windows.Controls.Primitives;
using AlbeLix.Models;
using System.Threading;
using System.Windows.Controls;
using AlbeLix.Models.Bases;
using UpdateYeti.Controls.MainControls;
using AlbeLix.Tools.Collections;
using AlbeLix.Tools.Application;
using System.Windows.Media;


namespace UpdateYeti.Forms {
    public partial class Overview : UserControl {
        /// <summary>
        /// Form switcher handed in by whoever creates this control; right_click passes it on to the
        /// next control so navigation can continue from there.
        /// </summary>
        private PritaNix.FormSwitcher m_formSwitcher;

        public Overview(PritaNix.FormSwitcher formSwitcher) {
            m_formSwitcher = formSwitcher;
            InitializeComponent();
            var viewModel = new OverviewModel();
            DataContext = viewModel;
            // The catch below leaves this value untouched, so the message stays whenever the read
            // fails for any reason.
            string readMeText = "No README.txt found!";
            try {
                // The path is built by plain concatenation with a backslash, so the README must
                // sit directly in the grandparent folder reached by these two steps.
                readMeText = System.IO.File.ReadAllText(System.IO.Directory.GetParent(C.GetAppDirectory()).Parent.FullName + "\\README.txt", System.Text.Encoding.UTF7);
            } catch (Exception ex) {
            }
            // Assigned after DataContext is set; the ReadMeText setter raises a change
            // notification, so the bound view still picks up the text.
            viewModel.ReadMeText = readMeText;
        }

        private void copy_changes_back_Click(object sender, RoutedEventArgs e) {
            buttonLanguage_Click(sender, e);
        }

        private void notifybutton1_Click(object sender, RoutedEventArgs e) {
            // Unlike buttonLanguage_Click, this popup gets no BalloonModel as its DataContext.
            var NonCrucialNotification1 = new PritaNix.NotifyIcon.DefaultNotificationPopup();
            // Handed to the shared scheduler instance with 2500 and the Slide animation, the same
            // values the language balloon uses.
            NotificationScheduler.Instance.Balloon(NonCrucialNotification1, 2500, PopupAnimation.Slide);
        }
        private void buttonLanguage_Click(object sender, RoutedEventArgs e) {
            var notificationPopup = new PritaNix.NotifyIcon.DefaultNotificationPopup();
            var model = new BalloonModel();
            // The balloon image is resolved as a pack URI through ImageTools rather than as a file
            // path.
            model.ImageSourcePath = AlbeLix.Tools.Application.ImageTools.CreatePritaNixImagePackUri("de.lang.png");
            model.Text = C.L.LanguageFileUpdated;
            notificationPopup.DataContext = model;
            NotificationScheduler.Instance.Balloon(notificationPopup, 2500, PopupAnimation.Slide);
        }

        private void notifybutton2_Click(object sender, RoutedEventArgs e) {
            // Keys starting with this prefix record updates the user chose to ignore; deleting
            // them all makes those updates eligible for notification again before the search.
            var list = Static.PersistentStore.GetEntriesThatStartWith("IgnoreNotification.Version");
            if (list.Count != 0) {
                MessageBox.Show("You ignored Updates before, these are now unignored as you clicked on search update");
                // Each removal uses the entry's key, and all of them are removed before the search
                // is queued.
                foreach (var item in list) {
                    Static.PersistentStore.RemoveEntry(item.Key);
                }
            }
            // The update call and the logging of its request string run on a thread-pool thread,
            // so the click handler returns at once and the UI thread is not blocked.
            ThreadPool.QueueUserWorkItem((a)=> {
                var call = new GarmeTo.GarmeToCall();
                call.Call();
                Static.Logger.Log(GarmeTo.Tools.ApiHelper.GetRequestStringForTesting(call.Settings));
            });
        }

        private void button4_Click(object sender, RoutedEventArgs e) {
            Static.Logger.Log("Putting out a connection problem balloon");
            // The balloon model sets the ignore key, the tooltip and the retry command that the
            // popup's button invokes.
            PritaNix.NotifyIcon.NetworkIssuePopup networkIssuePopup = new PritaNix.NotifyIcon.NetworkIssuePopup(new PritaNix.Controls.NotifyIcon.BalloonModel() {
                UniqueIgnoreKey = "NetworkIssue",
                ButtonToolTipText = "Ensure that this program can access the internet, then click here to try again.",
                ButtonCommand = new PritaNix.Commands.DelegateCommand((a) => {
                    // The balloon is closed first, so the retry message box does not appear on top
                    // of it.
                    NotificationScheduler.Instance.CloseBalloon();
                    tryagainpressed();
                })
            });
            // Passes 20000 here rather than the 2500 used for the informational balloons.
            NotificationScheduler.Instance.Balloon(networkIssuePopup, 20000, PopupAnimation.Slide);
        }
        private void tryagainpressed() {
            MessageBox.Show("Try again executed after user reports TryAgain on Popup", "YAY!");
        }

        private void generate_lang_files_click(object sender, RoutedEventArgs e) {
            button4_Click(sender, e);
        }

        private void right_click(object sender, RoutedEventArgs e) {
            // A new Start control is created on every click, and the transition slides left to
            // right.
            m_formSwitcher.ShowForm(new Controls.MainControls.Start(m_formSwitcher), PritaNix.FormSwitcher.MoveingTypes.leftToRight);
        }

        private void SocialPopup(object sender, RoutedEventArgs e) {
                // Reuses the network-issue model values, including the "NetworkIssue" ignore key,
                // so both popups share that key.
                PritaNix.NotifyIcon.SocialPopup networkIssuePopup = new PritaNix.NotifyIcon.SocialPopup(new PritaNix.Controls.NotifyIcon.BalloonModel() {
                UniqueIgnoreKey = "NetworkIssue",
                ButtonToolTipText = "Ensure that this program can access the internet, then click here to try again.",
                ButtonCommand = new PritaNix.Commands.DelegateCommand((a) => {
                    NotificationScheduler.Instance.CloseBalloon();
                    tryagainpressed();
                })
            });
            NotificationScheduler.Instance.Balloon(networkIssuePopup, 20000, PopupAnimation.Slide);
        }

        private void button4_Click_1(object sender, RoutedEventArgs e) {
            // Thrown on purpose; nothing in this handler catches it, so it leaves the click
            // handler.
            throw new ApplicationException("This is a test exception");
        }
        /// <summary>
        /// View model bound as the control's DataContext; both properties raise change
        /// notifications by name through InvokePropertyChanged.
        /// </summary>
        public class OverviewModel:ViewModelBase {
            private ObservableList<string> _observableList;
            public ObservableList<string> ObservableList {
                get {
                    // The list is created on first read with three entries. That lazy creation
                    // raises no notification; only an assignment through the setter does.
                    if (_observableList == null) {
                        _observableList = new ObservableList<string>() {
                            "tab1",
                            "tab2",
                            "tab3"
                        };
                    }
                    return _observableList;
                }
                set {
                    _observableList = value;
                    InvokePropertyChanged("ObservableList");
                }
            }


            public void FindMyThing() {
                TabItem stackPanel = new TabItem();
                ListBox listBox = (ListBox)VisualTreeHelper.GetChild(stackPanel,0);
            }
            private string _readMeText;

            public string ReadMeText {
                get { return _readMeText; }
                set { _readMeText = value; InvokePropertyChanged("ReadMeText"); }
            }

        }

        /// <summary>
        /// LAST_UPDATE_NAMES is cleared, then a hidden cmd.exe pings localhost twice, which waits
        /// about one second, and starts the program's executable again with "-m". The helper is
        /// launched before Shutdown so it outlives this process.
        /// </summary>
        private void buttonPromo_Click(object sender, RoutedEventArgs e) {
            // The autostart value is read before the stored update names are cleared, so the
            // message shows its state at click time.
            bool autostartEnabled = C.AutostartEnabled;
            MessageBox.Show("C.AutostartEnabled: "+ autostartEnabled.ToString() + ". Removing all known updates now and then shutting down the software.");
            // Storing an empty string clears the recorded update names rather than removing the
            // entry.
            AlbeLix.Tools.Application.Static.PersistentStore.Set<string>("LAST_UPDATE_NAMES","");
            System.Diagnostics.ProcessStartInfo Info = new System.Diagnostics.ProcessStartInfo();
            // The program path is quoted so paths with spaces work; && starts the program only if
            // the ping command exits with success.
            Info.Arguments = "/C ping 127.0.0.1 -n 2 && \"" + Environment.ProcessPath + "\" -m";
            Info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            // The window is hidden both by window style and by CreateNoWindow.
            Info.CreateNoWindow = true;
            Info.FileName = "cmd.exe";
            System.Diagnostics.Process.Start(Info);

            Application.Current.Shutdown();
        }

        private void buttonSilentClick(object sender, RoutedEventArgs e) {
            try {
                // Thrown and caught at once, so the exception carries a real stack trace when it
                // is passed on.
                throw new Exception("This is a test Exception");
            } catch (Exception ex) {
                Static.Logger.Log("Exception logged so we might find the problem");
                C.ReportBug(ex, C.SilentLoggingActivated);
            }
        }
    }
}
