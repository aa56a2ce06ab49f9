using System.Threading;
using System.Windows;
using System.Xml.Linq;
using GarmeTo;
using PritaNix;
using PritaNix.Controls.NotifyIcon;
using PritaNix.NotifyIcon;
using static AlbeLix.Tools.Application.Static;

namespace PelbeLio.ApiDefaults.ApiHandlers
{
    /// <summary>
    /// The server is in maintenance: logged, and with UI notifications on the user is told that the
    /// application might not work normally.
    /// </summary>
    public class DefaultApiMaintainanceModeHandler
    {
        private readonly GarmeToRequestSettings _settings;

        public DefaultApiMaintainanceModeHandler(GarmeToRequestSettings settings)
        {
            _settings = settings;
        }

        public void HandleElementMaintainanceMode(object sender, XElement xml)
        {
            Logger.Log("Server in maintainance mode " + xml.Value);
            if (_settings.UiNotifications)
            {
                Show();
            }
        }

        private static void Show()
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                var model = new BalloonModel { Text = LanguageStrings.Instance.MaintainanceMessage, UniqueIgnoreKey = "MaintainanceMode", IsMainButtonVisible = false };
                NotificationScheduler.Instance.Balloon(new DefaultNotificationPopup { DataContext = model }, 10000);
            }));
        }
    }
}
