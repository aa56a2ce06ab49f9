using System.Threading;
using System.Windows;
using System.Xml.Linq;
using GarmeTo;
using PritaNix.Controls.NotifyIcon;
using PritaNix.NotifyIcon;
using static AlbeLix.Tools.Application.Static;

namespace PelbeLio.ApiDefaults.ApiHandlers
{
    /// <summary>
    /// Logs a text message from the server and, with UI notifications on, shows it in a balloon
    /// that the user can ignore for the future.
    /// </summary>
    public class DefaultApiTextMessageHandler
    {
        private readonly GarmeToRequestSettings _settings;

        public DefaultApiTextMessageHandler(GarmeToRequestSettings settings)
        {
            _settings = settings;
        }

        public void HandleElementTextMessage(object sender, XElement xml)
        {
            Logger.Log("Server message: " + xml.Value);
            if (_settings.UiNotifications && !string.IsNullOrWhiteSpace(xml.Value))
            {
                Show(xml.Value);
            }
        }

        private static void Show(string text)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                var model = new BalloonModel { Text = text, UniqueIgnoreKey = "TextMessage." + text, IsMainButtonVisible = false };
                NotificationScheduler.Instance.Balloon(new DefaultNotificationPopup { DataContext = model }, 10000);
            }));
        }
    }
}
