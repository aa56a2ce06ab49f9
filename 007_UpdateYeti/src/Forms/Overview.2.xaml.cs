/*
 * A WPF user control whose button handlers trigger notification balloons, an update search,
 * deliberate exceptions and a restart, and whose nested view model feeds the view a README text
 * and a list of tab names. The constructor builds the view model, makes it the DataContext and
 * loads the README into it. Each handler runs on its own, and several just forward to another
 * handler. The FormSwitcher given to the constructor is kept for the one handler that navigates to
 * another view.
 */
using UpdateYeti.Properties;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Application.Static;
using PritaNix;
using PritaNix.Controls.NotifyIcon;
using PritaNix.Commands;
using PritaNix.NotifyIcon;
using System.Threading;
using GarmeTo;
using GarmeTo.Tools;
using AlbeLix.Interfaces;
using System.IO;
using AlbeLix.Models.Bases;
using AlbeLix.Tools.Collections;
using System.Reflection;

namespace UpdateYeti.Forms
{
    /// <summary>
    /// Interaction logic for Overview.xaml
    /// </summary>
    public partial class Overview : UserControl
    {
        private FormSwitcher m_formSwitcher;
        /// <summary>
        /// The FormSwitcher is stored so that right_click can later open UpdatesView through the
        /// same switcher.
        /// </summary>
        public Overview(FormSwitcher formSwitcher)
        {
            m_formSwitcher = formSwitcher;
            InitializeComponent();
            var viewModel = new OverviewModel();
            DataContext = viewModel;

            // This fallback text remains whenever the read fails, because the empty catch below
            // discards any exception.
            string readMeText = "No README.txt found!";
            try
            {
                // The path is two levels above the app directory when that path has no trailing
                // separator. For example, an app directory of C:\App\bin\Release gives
                // C:\App\README.txt.
                readMeText = File.ReadAllText(Directory.GetParent(C.GetAppDirectory()).Parent.FullName + "\\README.txt", Encoding.UTF7);
            }
            catch (Exception) { }

            viewModel.ReadMeText = readMeText;
        }

        #region event handling

        /// <summary>
        /// Forwards to buttonLanguage_Click, so both buttons show the same language balloon.
        /// </summary>
        private void copy_changes_back_Click(object sender, RoutedEventArgs e)
        {
            buttonLanguage_Click(sender, e);
        }

        /// <summary>
        /// No DataContext is set on this popup, so it shows whatever its defaults provide.
        /// </summary>
        private void notifybutton1_Click(object sender, RoutedEventArgs e)
        {
            var popup = new PritaNix.NotifyIcon.DefaultNotificationPopup();
            NotificationScheduler.Instance.Balloon(popup, 2500, PopupAnimation.Slide, false);
        }

        private void buttonLanguage_Click(object sender, RoutedEventArgs e)
        {
            var popup = new PritaNix.NotifyIcon.DefaultNotificationPopup();

            // The popup binds to this model for its image and text.
            var model = new BalloonModel();
            model.ImageSourcePath = ImageTools.CreatePritaNixImagePackUri("de.lang.png");
            model.Text = C.L.LanguageFileUpdated;
            popup.DataContext = model;
            NotificationScheduler.Instance.Balloon(popup, 2500, PopupAnimation.Slide, false);
        }

        private void notifybutton2_Click(object sender, RoutedEventArgs e)
        {

            // Each stored key starting with this prefix is removed. The message box appears only
            // when at least one such key exists.
            var ignores = Static.PersistentStore.GetEntriesThatStartWith("IgnoreNotification.Version");
            if(ignores.Count != 0)
            {
                MessageBox.Show("You ignored Updates before, these are now unignored as you clicked on search update");
                foreach (var item in ignores)
                {
                    Static.PersistentStore.RemoveEntry(item.Key);
                }
            }
           

        // The API call runs on a thread-pool thread so the UI thread is not blocked. The request
        // string is logged after Call returns.
        ThreadPool.QueueUserWorkItem((param0 =>
    {
        GarmeToCall apiCall = new GarmeToCall();
        apiCall.Call();
        Static.Logger.Log(ApiHelper.GetRequestStringForTesting(apiCall.Settings));
    }
    ));
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            Static.Logger.Log("Putting out a connection problem balloon");
            // Pressing the balloon's button closes the balloon first and then runs
            // tryagainpressed.
            var problemResolverBalloonsModel = new BalloonModel()
            {
                UniqueIgnoreKey = "NetworkIssue",
                ButtonToolTipText = "Ensure that this program can access the internet, then click here to try again.",
                ButtonCommand = new DelegateCommand((param0) =>
                {
                    NotificationScheduler.Instance.CloseBalloon();
                    tryagainpressed();
                })
            };
            var popup = new NetworkIssuePopup(problemResolverBalloonsModel);
            NotificationScheduler.Instance.Balloon(popup, 20000, PopupAnimation.Slide, false);
        }

        /// <summary>
        /// Runs only through the balloon button commands built in button4_Click and SocialPopup.
        /// </summary>
        private void tryagainpressed()
        {
            MessageBox.Show("Try again executed after user reports TryAgain on Popup", "YAY!");
        }

        /// <summary>
        /// Forwards to button4_Click, so this button shows the network issue balloon.
        /// </summary>
        private void generate_lang_files_click(object sender, RoutedEventArgs e)
        {
            button4_Click(sender, e);
        }

        private void right_click(object sender, RoutedEventArgs e)
        {
            // A new UpdatesView is created on every click, and it receives the same switcher so it
            // can navigate onward.
            m_formSwitcher.ShowForm(new UpdatesView(m_formSwitcher), FormSwitcher.MoveingTypes.TO_RIGHT);
        }


        private void SocialPopup(object sender, RoutedEventArgs e)
        {
            var problemResolverBalloonsModel = new BalloonModel()
            {
                UniqueIgnoreKey = "NetworkIssue",
                ButtonToolTipText = "Ensure that this program can access the internet, then click here to try again.",
                ButtonCommand = new DelegateCommand((param0) =>
                {
                    NotificationScheduler.Instance.CloseBalloon();
                    tryagainpressed();
                })
            };
            // Here SocialPopup after new names the popup type, not this method of the same name.
            // The model is identical to the one in button4_Click.
            var popup = new SocialPopup(problemResolverBalloonsModel);
            NotificationScheduler.Instance.Balloon(popup, 20000, PopupAnimation.Slide, false);
        }

        private void button4_Click_1(object sender, RoutedEventArgs e2)
        {
            // The exception leaves the click handler uncaught.
            throw new ApplicationException("This is a test exception");
        }

        private void buttonPromo_Click(object sender, RoutedEventArgs e)
        {
            bool enabled = C.AutostartEnabled;
            MessageBox.Show("C.AutostartEnabled: " + enabled + ". Removing all known updates now and then shutting down the software.");
            Static.PersistentStore.Set("LAST_UPDATE_NAMES", "");
            // The hidden cmd pings the loopback address twice, which takes about a second, and
            // only then starts the entry assembly again with -m. This gives the current instance
            // time to shut down first.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            {
                Arguments = "/C ping 127.0.0.1 -n 2 && \"" + System.Reflection.Assembly.GetEntryAssembly().Location + "\" -m",
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe"
            });
            Application.Current.Shutdown();
        }

        private void buttonSilentClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Throwing and catching produces an exception object with a stack trace to hand to
                // C.ReportBug.
                throw new Exception("This is a test Exception");
            }
            catch (Exception exception)
            {
                Static.Logger.Log("Exception logged so we might find the problem");
                C.ReportBug(exception, C.SilentLoggingActivated);
            }

        }
        #endregion

        /// <summary>
        /// Property changes are raised with names written as strings, so renaming a property means
        /// updating its string too.
        /// </summary>
        public class OverviewModel : ViewModelBase
        {


            private ObservableList<string> _observableList;

            public ObservableList<string> ObservableList
            {
                get
                {
                    // The list is created lazily with three entries. Assigning null through the
                    // setter makes the next get rebuild these defaults.
                    if (_observableList == null)
                    {
                        _observableList = new ObservableList<string>()
                        {
                            "tab1",
                            "tab2",
                            "tab3",
                        };
                    }
                    return _observableList;
                }

                set
                {
                    _observableList = value;
                    InvokePropertyChanged("ObservableList");
                }
            }



            public void FindMyThing()
            {
                TabItem ti = new TabItem();
                // get the first item in the TabItem
                ListBox tabParent = (ListBox)VisualTreeHelper.GetChild(ti, 0);
            }

            private string _readMeText;

            /// <summary>
            /// The constructor sets this once, and the change notification makes a bound view show
            /// the text.
            /// </summary>
            public string ReadMeText
            {
                get
                {
                    return _readMeText;
                }
                set
                {
                    _readMeText = value;
                    InvokePropertyChanged("ReadMeText");
                }
            }
        }

    }
}
