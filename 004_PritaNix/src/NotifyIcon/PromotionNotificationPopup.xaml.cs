/*
 * Code-behind for a tray notification popup whose content binds to a BalloonModel in DataContext.
 * It closes its hosting balloon from the close button and forwards a mouse release on the gift
 * image to the model's main ButtonCommand.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Hardcodet.Wpf.TaskbarNotification;
using PritaNix.Controls.NotifyIcon;

namespace PritaNix.NotifyIcon
{
    /// <summary>
    /// Interaction logic for PromotionNotificationPopup.xaml
    /// </summary>
    public partial class PromotionNotificationPopup : INotifyPropertyChanged
    {
        #region VersionText Property

        string _versionText;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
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

        public PromotionNotificationPopup()
        {
            InitializeComponent();
            // A placeholder model is shown when no caller-supplied model replaces it. Its
            // non-empty key makes the ignore button visible, and ignoring stores the shared
            // "AllDefaultNotifications" key.
            DataContext = new BalloonModel { Text = "Dear Developer: No DataContext string set, use a BalloonModel and put it as DataContext!", UniqueIgnoreKey = "AllDefaultNotifications" };
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The balloon is closed through the TaskbarIcon that hosts this popup, looked up from
            // the element itself.
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.CloseBalloon();
        }

        private void GiftImage_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext != null)
            {
                // Runs the command with a null parameter, and only for a BalloonModel that has a
                // ButtonCommand. Any other data context makes the click do nothing.
                BalloonModel data = DataContext as BalloonModel;
                if (data != null && data.ButtonCommand != null)
                {
                    data.ButtonCommand.Execute(null);
                }
            }
        }
    }
}
