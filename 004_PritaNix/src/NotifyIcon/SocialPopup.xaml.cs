/*
 * Code-behind for the social-sharing popup. Its DataContext is either a placeholder BalloonModel
 * or a model supplied by the caller, such as a SocialBalloonModel that carries the share commands.
 * It also exposes VersionText with change notification and closes its hosting tray balloon from
 * the close button.
 */
using System.ComponentModel;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using PritaNix.Controls.NotifyIcon;

namespace PritaNix.NotifyIcon
{
    /// <summary>
    /// Interaction logic for SocialPopup.xaml
    /// </summary>
    public partial class SocialPopup : INotifyPropertyChanged
    {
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

        public SocialPopup()
        {
            InitializeComponent();
            // Without a supplied model, a plain BalloonModel with the localized social text is
            // used. It has no share commands and uses the same "AllDefaultNotifications" ignore
            // key as the promotion popup.
            DataContext = new BalloonModel { Text = LanguageStrings.Instance.SocialText, UniqueIgnoreKey = "AllDefaultNotifications" };
        }

        public SocialPopup(BalloonModel balloonModel)
        {
            InitializeComponent();
            DataContext = balloonModel;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same close path as the other popups: the hosting TaskbarIcon closes the
            // balloon.
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.CloseBalloon();
        }
    }
}
