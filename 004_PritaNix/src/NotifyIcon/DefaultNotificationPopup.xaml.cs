/*
 * A general notification user control that binds a fallback BalloonModel until the caller sets its
 * own DataContext. The fallback carries fixed text and the "AllDefaultNotifications" ignore key.
 * It hides the main button through the model's IsMainButtonVisible, whereas BugPopup sets the
 * button's Visibility directly. There is no constructor that takes a model. Close_Click closes the
 * balloon on the parent taskbar icon.
 */
using PritaNix.Commands;
using PritaNix.Controls.NotifyIcon;
using Hardcodet.Wpf.TaskbarNotification;
using System.ComponentModel;
using System.Windows.Controls;

namespace PritaNix.NotifyIcon
{
	/// <summary>
	/// Interaktionslogik für DefaultNotificationPopup.xaml
	/// </summary>
	public partial class DefaultNotificationPopup : UserControl, INotifyPropertyChanged
	{
		public new event PropertyChangedEventHandler PropertyChanged;

		private string _versionText;

		public DefaultNotificationPopup()
		{
			this.InitializeComponent();

			var balloonModel = new BalloonModel
			{
				Text = "Dear Developer: No DataContext string set, use a BalloonModel and put it as DataContext!",
				UniqueIgnoreKey = "AllDefaultNotifications",
				IsMainButtonVisible = false,
			};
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
			var taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
			taskbarIcon.CloseBalloon();
		}
	}
}
