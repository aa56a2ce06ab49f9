/*
 * A user control for bug balloons. The parameterless constructor binds a BalloonModel with the
 * "AllDefaultNotifications" ignore key and collapses MainButton; BugBalloonModel's failure path
 * makes it visible again. The other constructor binds the given model as is. VersionText raises
 * this control's own PropertyChanged event.
 */
using PritaNix.Commands;
using PritaNix.Controls.NotifyIcon;
using Hardcodet.Wpf.TaskbarNotification;
using System.ComponentModel;
using System.Windows.Controls;

namespace PritaNix.NotifyIcon
{
	public partial class BugPopup : UserControl, INotifyPropertyChanged
	{
		public new event PropertyChangedEventHandler PropertyChanged;

		private string _versionText;

		public BugPopup()
		{
			this.InitializeComponent();

			var balloonModel = new BalloonModel
			{
				UniqueIgnoreKey = "AllDefaultNotifications",
			};
			DataContext = balloonModel;

			MainButton.Visibility = System.Windows.Visibility.Collapsed;
		}

		public BugPopup(BalloonModel balloonModel)
		{
			this.InitializeComponent();
			DataContext = balloonModel;
		}

		public void InvokePropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public string VersionText
		{
			get { return _versionText; }
			set
			{
				_versionText = value;
				InvokePropertyChanged("VersionText");
			}
		}

		private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// This finds the TaskbarIcon that hosts this popup, and its balloon is closed.
			var taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
			taskbarIcon.CloseBalloon();
		}
	}
}
