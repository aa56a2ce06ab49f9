using System;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using AlbeLix.Tools.Internet;
using PelbeLio.ApiDefaults.Model;
using PritaNix;
using PritaNix.Commands;
using PritaNix.Controls.NotifyIcon;
using PritaNix.NotifyIcon;
using static AlbeLix.Tools.Application.Static;

namespace PelbeLio.ApiDefaults.ApiHandlers
{
    /// <summary>
    /// Shows each promotion the server sends as a balloon, within its dates and at most once a day;
    /// the balloon's button opens the promotion's target.
    /// </summary>
    public class DefaultApiPromotionsHandler
    {
        public void HandleElementPromotions(object sender, XElement xml)
        {
            foreach (var element in xml.Elements("promotion"))
            {
                var promotion = new Promotion(element);
                var now = DateTime.Now;
                if (now < promotion.from || now > promotion.until ||
                    PersistentStore.Get(Promotion.KEY_LASTPROMOTIONSHOWN + promotion.targetUrl, DateTime.MinValue).Date == now.Date)
                {
                    continue;
                }
                PersistentStore.Set(Promotion.KEY_LASTPROMOTIONSHOWN + promotion.targetUrl, now);
                PersistentStore.Set(promotion.ShownTimesKeyString, PersistentStore.Get(promotion.ShownTimesKeyString, 0) + 1);
                Show(promotion);
            }
        }

        private static void Show(Promotion promotion)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                var model = new BalloonModel
                {
                    UniqueIgnoreKey = promotion.IgnoreKey,
                    ImageSourcePath = promotion.imageUrl,
                    ButtonText = promotion.buttonText ?? LanguageStrings.Instance.GoToPromotionUrl,
                    ButtonToolTipText = LanguageStrings.Instance.GoToPromotionUrl,
                    ButtonCommand = new DelegateCommand(param =>
                    {
                        NotificationScheduler.Instance.CloseBalloon();
                        InternetTools.OpenURL(promotion.targetUrl);
                    })
                };
                NotificationScheduler.Instance.Balloon(new PromotionNotificationPopup { DataContext = model });
            }));
        }
    }
}
