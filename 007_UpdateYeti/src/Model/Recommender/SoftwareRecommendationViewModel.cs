/*
 * Backs the main recommender window. It exposes window commands, visibility and mode flags, and a
 * lazily created RecommendationModel. Each setter raises change notification only when the value
 * actually changes. The constructor sets up the commands first and then queues background work
 * that builds MainModel and downloads the full program list.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;
using AlbeLix.Models.Bases;
using Hardcodet.Wpf.TaskbarNotification;
using PritaNix.Commands;
using UpdateYeti.Utils;

namespace UpdateYeti.Model.Recommender
{
    public class SoftwareRecommendationViewModel  : ViewModelBase
    {
        /// <summary>
        /// The window starts visible. Of the three mode flags, only _isObrotia starts true.
        /// </summary>
        private bool _visible = true;

        private MainModel _mainModel;
        private RecommendationModel _recommendation;
        private bool _manualButtonVisible = false;
        private string _latestMessage;
        private bool _isObrotia = true, _isChip, _isRecommender;

        public SoftwareRecommendationViewModel()
        {
            InitCommands();

            // Both builds run on pool threads so the constructor returns at once. MainModel is
            // therefore null until that work finishes, and its change notification fires off the
            // UI thread. The program list is built from all programs the server knows.
            ThreadPool.QueueUserWorkItem(param => { MainModel = new MainModel(); });
            ThreadPool.QueueUserWorkItem(param => { ServerHelper.DownloadAllPrograms(); ApplicationBaseInfoList.Create(); });
        }

        #region Internal fields

        /// <summary>
        /// Compared by reference. Setting the same instance again raises no notification.
        /// </summary>
        public MainModel MainModel
        {
            get
            {
                return _mainModel;
            }
            set
            {
                if (value != _mainModel)
                {
                    _mainModel = value;
                    InvokePropertyChanged("MainModel");
                }
            }
        }

        /// <summary>
        /// Created on the first read, and the notification is raised from inside the getter. A new
        /// instance only binds commands, since the list it works on is static and shared.
        /// </summary>
        public RecommendationModel RecommendationModel
        {
            get
            {
                if (_recommendation == null) { _recommendation = new RecommendationModel(); InvokePropertyChanged("RecommendationModel");}
                return _recommendation;
            }
            set
            {
                if (_recommendation != value)
                {
                    _recommendation = value;
                    InvokePropertyChanged("RecommendationModel");
                }
            }
        }
        #endregion Internal fields

        #region Commands

        public ICommand CloseMainWindowCommand { get; set; }

        public ICommand SettingsCommand { get; set; }

        public ICommand MinimizeMainWindowCommand { get; set; }

        public ICommand RefreshCommand { get; set; }

        /// <summary>
        /// Runs first in the constructor, so the command properties are set before the constructor
        /// returns.
        /// </summary>
        private void InitCommands()
        {
            CloseMainWindowCommand = new DelegateCommand(CloseApplication);
            SettingsCommand = new DelegateCommand(ShowSettings);
            MinimizeMainWindowCommand = new DelegateCommand(MinimizeMainWindow);
            RefreshCommand = new DelegateCommand(UpdateMainModel);
        }

        /// <summary>
        /// Uses the static MainModel.Instance rather than this object's MainModel property, which
        /// may still be null while the pool work runs.
        /// </summary>
        private static void UpdateMainModel(object obj)
        {
            MainModel.Instance.RefreshCommand.Execute(null);   
        }

        private void MinimizeMainWindow(object obj)
        {
            MainWindow.Instance.WindowState = WindowState.Minimized;
        }

        private void ShowSettings(object obj)
        {
            System.Windows.Forms.MessageBox.Show("No settings yet");
        }

        private void CloseApplication(object obj)
        {
            // The balloon is closed before Shutdown.
            App.NotifyIcon.CloseBalloon();
            Application.Current.Shutdown();
        }

        #endregion Commands
        #region TaskbarNotifier methods

        /// <summary>
        /// Only changes Visible. Hiding the window is left to whatever binds to that property.
        /// </summary>
        public void HideMainWindow()
        {
            Visible = false;
        }

        public void ShowMainWindow()
        {
            Visible = true;
        }

        #endregion TaskbarNotifier methods

        #region Properties

        /// <summary>
        /// Always false, so nothing bound to it is enabled.
        /// </summary>
        public bool IsDeveloper
        {
            get { return false; }
        }

        public bool ManualButtonVisible
        {
            get
            {
                return _manualButtonVisible;
            }
            set
            {
                if (value != _manualButtonVisible)
                {
                    _manualButtonVisible = value;
                    InvokePropertyChanged("ManualButtonVisible");
                }
            }
        }

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                if (value != _visible)
                {
                    _visible = value;
                    InvokePropertyChanged("Visible");
                }
            }
        }

        /// <summary>
        /// Compared by string value, so assigning equal text raises no notification.
        /// </summary>
        public string LatestMessage
        {
            get { return _latestMessage; }
            set
            {
                if (value != _latestMessage)
                {
                    _latestMessage = value;
                    InvokePropertyChanged("LatestMessage");
                }
            }
        }

        public bool IsObrotia
        {
            get { return _isObrotia; }
            set
            {
                if (value != _isObrotia)
                {
                    _isObrotia = value;
                    InvokePropertyChanged("IsObrotia");
                }
            }
        }

        public bool IsChip
        {
            get { return _isChip; }
            set
            {
                if (value != _isChip)
                {
                    _isChip = value;
                    InvokePropertyChanged("IsChip");
                }
            }
        }

        public bool IsRecommender
        {
            get { return _isRecommender; }
            set
            {
                if (value != _isRecommender)
                {
                    _isRecommender = value;
                    InvokePropertyChanged("IsRecommender");
                }
            }
        }

        #endregion Properties
    }
}
