/*
 * Code-behind for a balloon that shows a version text. Setting VersionText raises PropertyChanged
 * so that bindings refresh, and the close button asks the hosting tray icon to close the balloon,
 * which reaches NotificationScheduler's CloseBalloon override when that is the host.
 */
using System.Windows.Controls;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Threading;
using System.ComponentModel;
using PritaNix.Controls.NotifyIcon;

namespace PritaNix.NotifyIcon
{
	/// <summary>
	/// Interakční logika pro UpdateAvailablePopup.xaml
	/// </summary>
	public partial class UpdateAvailablePopup : UserControl, INotifyPropertyChanged
	{
		private string _versionText;

		public UpdateAvailablePopup() {
			this.InitializeComponent();
		}
		
		public string VersionText {
			get { return _versionText; }
			set { _versionText = value; 
			InvokePropertyChanged("VersionText"); }
		}
		
		public event PropertyChangedEventHandler PropertyChanged;

		public void InvokePropertyChanged(string propertyName) {
			// Copying the delegate first means that a handler removed between the check and the
			// call cannot cause a null invocation.
			var changed = PropertyChanged;
			if (changed != null) {
				changed(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void Close_Click(object sender, RoutedEventArgs e) {
			var icon = TaskbarIcon.GetParentTaskbarIcon(this);
			icon.CloseBalloon();
		}
	}
}
