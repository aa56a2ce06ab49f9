/*
 * Code-behind for a popup confirming a successful registration. It builds its own BalloonModel
 * with localized text and a fixed ignore key, hides the main and install buttons, and closes its
 * hosting tray balloon from the close button.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using PritaNix.Controls.NotifyIcon;

namespace PritaNix.NotifyIcon
{
    /// <summary>
    /// Interaction logic for RegistrationSuccessfulPopup.xaml
    /// </summary>
    public partial class RegistrationSuccessfulPopup : INotifyPropertyChanged
    {
        #region VersionText Property

        string _versionText;

        public string VersionText
        {
            get { return _versionText; }
            set
            {
                _versionText = value;
                InvokePropertyChanged("VersionText");
            }
        }
        #endregion
        #region PropertyChange

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public void InvokePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Marked obsolete, so any use of this constructor raises a compiler warning. The warning
        /// points to building the same model for a default popup instead.
        /// </summary>
        [Obsolete("Better use a default Popup like this: var balloon = new DefaultNotificationPopup();var ballonModel = new BalloonModel();ballonModel.Text = LanguageStrings.Instance.RegistrationSuccessfulAppFree;ballonModel.UniqueIgnoreKey = \"registrationsuccessful_appunlocked\";ballonModel.IsMainButtonVisible = false;ballonModel.ImageSourcePath = \"pack://application:,,,/PritaNix;component/Images/Check-256.png\";balloon.DataContext = ballonModel;C.N.Balloon(balloon, 60000);")]
        public RegistrationSuccessfulPopup()
        {
            InitializeComponent();
            // The non-empty key makes the ignore button visible, and ignoring stores a flag under
            // "IgnoreNotification." followed by this key. IsMainButtonVisible is false, so the
            // model reports the main button as hidden.
            DataContext = new BalloonModel
            {
                Text = LanguageStrings.Instance.RegistrationSuccessfulAppFree,
                UniqueIgnoreKey = "registrationsuccessful_appunlocked",
                IsMainButtonVisible = false
            };
            // InstallButton is collapsed directly on the control, apart from any flag on the
            // model.
            InstallButton.Visibility = Visibility.Collapsed;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The balloon is closed through the TaskbarIcon hosting this popup, found from the
            // element itself.
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.CloseBalloon();
        }
    }
}
