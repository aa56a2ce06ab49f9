/*
 * Tray balloon popup that starts with a placeholder BalloonModel as its DataContext, so it shows a
 * hint text until the caller replaces the DataContext with its own model. The close button closes
 * the balloon of the TaskbarIcon that hosts the popup.
 */
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using UpdateYeti.Model;
using UpdateYeti.Forms;
using UpdateYeti.Api;
using PritaNix.Controls.NotifyIcon;

namespace PritaNix.NotifyIcon
{
    /// <summary>
    /// Interaction logic for RecommenderDefaultNotificationPopup.xaml
    /// </summary>
    public partial class RecommenderDefaultNotificationPopup : UserControl
    {
        private String _versionText;
        public event PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged(String propertyName)
        {
            // The local copy keeps the null check and the call on the same delegate, even if
            // subscribers change in between.
            var ev = PropertyChanged;

            if (ev != null)
            {
                ev(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string VersionText { get { return _versionText; } 
            set { _versionText = value; InvokePropertyChanged("VersionText"); } }

        
        public RecommenderDefaultNotificationPopup()
        {
            InitializeComponent();
            
            // The placeholder is assigned after InitializeComponent, so any DataContext the caller
            // sets afterwards replaces it.
            var model = new BalloonModel();
            model.Text = "Dear Developer: No DataContext string set, use a BalloonModel and put it as DataContext!";
            model.UniqueIgnoreKey = "AllDefaultNotifications";
            model.IsMainButtonVisible = false;
            this.DataContext = model;
        }
   

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The popup must be displayed as a balloon of a TaskbarIcon; otherwise there is no
            // parent icon whose balloon can be closed.
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.CloseBalloon();
        }
    }
}
