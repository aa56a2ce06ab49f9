/*
 * A user control for network-failure balloons, bound to a BalloonModel. Both constructors ensure
 * the shown text is the localized NetworkIssueText entry, unless a passed model already has
 * non-empty Text. Model is a typed view of DataContext. When the model has a CloseCommand,
 * Close_Click does nothing here. Otherwise it closes the balloon through NotificationScheduler
 * rather than the taskbar icon.
 */
using PritaNix.Controls.NotifyIcon;
using System.ComponentModel;
using System.Windows.Controls;

namespace PritaNix.NotifyIcon
{
	/// <summary>
	/// Interaktionslogik für NetworkIssuePopup.xaml
	/// </summary>
	public partial class NetworkIssuePopup : UserControl, INotifyPropertyChanged
	{
		public new event PropertyChangedEventHandler PropertyChanged;

		public NetworkIssuePopup()
		{
			this.InitializeComponent();

			DataContext = new BalloonModel()
			{
				Text = AlbeLix.Tools.Application.Static.LanguageManager.CurrentLanguage.GetEntry("AbCore.PritaNix.NetworkIssueText"),
			};
		}

		public void InvokePropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public NetworkIssuePopup(BalloonModel balloonModel)
		{
			this.InitializeComponent();

			// Null or empty text counts as unset, so the caller's model is filled in before it is
			// bound.
			if(string.IsNullOrEmpty(balloonModel.Text))
			{
				balloonModel.Text = AlbeLix.Tools.Application.Static.LanguageManager.CurrentLanguage.GetEntry("AbCore.PritaNix.NetworkIssueText");
			}

			DataContext = balloonModel;
		}

		private string _versionText;

		public string VersionText
		{
			get { return _versionText; }
			set
			{
				_versionText = value;
				InvokePropertyChanged("VersionText");
			}
		}

		public BalloonModel Model
		{
			get
			{
				// The "as" cast returns null when DataContext is some other type.
				if (DataContext != null)
					return DataContext as BalloonModel;

				return null;
			}
			set
			{
				DataContext = value;
			}
		}

		private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// When a CloseCommand exists, it is left to handle closing and this handler returns.
			if (Model != null && Model.CloseCommand != null)
				return;

			NotificationScheduler.Instance.CloseBalloon();
		}
	}
}
