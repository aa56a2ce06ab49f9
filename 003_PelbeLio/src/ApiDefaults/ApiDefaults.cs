/*
 * Builds the shared request settings and response wiring for GarmeTo calls. DefaultSettings
 * gathers user identity and the parameters from DefaultCallParameters. It also attaches serialized
 * analytics when the send window, based on the time stored by the analytics-saved handler, allows
 * it. DefaultResponseExecution then subscribes new handler objects to each command event of a
 * response execution built from those same settings. Settings flags such as UiNotifications and
 * RetryIfNoConnection therefore decide which handlers get attached.
 */
using System;
using System.Collections.Specialized;
using GarmeTo;
using AlbeLix.Tools;
using AlbeLix.Tools.Application;
using static AlbeLix.Tools.Application.Static;
using PelbeLio.ApiDefaults.ApiHandlers;
using PelbeLio.ApiDefaults.Model;
using Newtonsoft.Json;

namespace PelbeLio.ApiDefaults
{
    public class ApiDefaults
    {
       

        /// <summary>
        /// sendAnalyticsWithoutTimeRestrictions skips the send window check, but analytics are
        /// still attached only when there are items to send.
        /// </summary>
        public static GarmeToRequestSettings DefaultSettings( bool sendAnalyticsWithoutTimeRestrictions = false)
        {
            var info = UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile();

            var settings = new GarmeToRequestSettings(AlbeLix.Properties.Settings.Default.AppName);
            settings.data = DefaultCallParameters();
            settings.UserUUIDToSet = info.abid;
            settings.UserEmailToHash = info.email;

            var now = DateTime.Now;
            // DefaultApiAnalyticsSavedHandler writes this timestamp after a successful send. With
            // no stored value the default is now itself, which the check below treats as never
            // having sent.
            var lastSent = PersistentStore.Get("SettingKey_LAST_A_SENT_DATETIME", now);

            DateTime nextTimeWhenAnalyticsCanBeSent =
               lastSent.AddDays(settings.AnalyticsSendInterval);

             // The window opens 30 minutes early. Example: last sent at day 0 noon with an
             // interval of 7 gives day 7 noon, so any call after day 7 at 11:30 qualifies.
             DateTime twoAnalyticalsCanBeSentCloserThanThisTime =
                 nextTimeWhenAnalyticsCanBeSent.AddMinutes(-30);
             // now was captured before the store read, so equality with lastSent holds only when
             // the default was returned. The window comparison uses a fresh DateTime.Now rather
             // than now.
             if (now == lastSent || twoAnalyticalsCanBeSentCloserThanThisTime < DateTime.Now || sendAnalyticsWithoutTimeRestrictions)
             {
                 var analytics = Analytics.CreateAnalytics();

                // A null or empty item list adds nothing and leaves the next-send time untouched.
                if (!(analytics.Items == null || analytics.Items.Count == 0))
                {
                    var jsonformatted = JsonConvert.SerializeObject(analytics);

                    settings.data.Add("LogInfos", jsonformatted);

                    // Pushes the next permitted send one interval ahead. A failed or unparsable
                    // acknowledgement later shortens this to one hour.
                    GarmeToCall.NextAnalyticsOnCallFineDateTime = DateTime.Now.AddDays(settings.AnalyticsSendInterval);
                }
             }
         
           return settings;
        }

         /// <summary>
         /// Builds the key/value parameters sent with every call. Optional entries are added only
         /// when their source value is present, so receivers cannot assume every key exists.
         /// </summary>
         protected static NameValueCollection DefaultCallParameters()
         {
             NameValueCollection collection = new NameValueCollection();

             // For the affiliate "cd", in any case, installtimespan is fixed at 100 instead of
             // being measured.
             if (AlbeLix.Properties.Settings.Default.Affiliate != null && AlbeLix.Properties.Settings.Default.Affiliate.ToLowerInvariant() == "cd")
             {
                 collection.Add("installtimespan", "100");
             }
             else
             {
                 var installDate = ApplicationTools.GetVersionInstallDate();
                 TimeSpan difference = DateTime.Now - installDate;
                 // The "%d" format keeps whole days only: 3 days 5 hours since install becomes
                 // "3".
                 collection.Add("installtimespan", difference.ToString("%d"));
             }

             collection.Add("appname", AlbeLix.Properties.Settings.Default.AppName);
             collection.Add("appversion", AlbeLix.Properties.Settings.Default.Version);

             if (Static.Dictionary.ContainsKey("LicenseType"))
             {
                 collection.Add("licensetype", Static.Dictionary["LicenseType"].ToString());
             }

             if (!String.IsNullOrEmpty(AlbeLix.Properties.Settings.Default.Year))
             {
                 collection.Add("year", AlbeLix.Properties.Settings.Default.Year);
             }
             if (!String.IsNullOrEmpty(AlbeLix.Properties.Settings.Default.BuildNumber))
             {
                 collection.Add("build", AlbeLix.Properties.Settings.Default.BuildNumber);
             }
             if (!String.IsNullOrEmpty(AlbeLix.Properties.Settings.Default.Affiliate))
             {
                 collection.Add("affiliate", AlbeLix.Properties.Settings.Default.Affiliate);
             }

             // A negative InfoVersion leaves infoversion out.
             if (UpdateableInfoProvider.Instance.InfoVersion >= 0)
             {
                 collection.Add("infoversion", UpdateableInfoProvider.Instance.InfoVersion.ToString());
             }

             if (Static.LanguageManager != null && Static.LanguageManager.CurrentLanguage != null && !string.IsNullOrEmpty(Static.LanguageManager.CurrentLanguage.LanguageCultureName))
             {
                 collection.Add("lang", Static.LanguageManager.CurrentLanguage.LanguageCultureName);
             }

             collection.Add("os", Environment.OSVersion.ToString());

             collection.Add("bit", Environment.Is64BitOperatingSystem ? "64" : "32");

             // langs becomes Name,Version pairs joined by semicolons, and any language whose name
             // contains AbCore in any case is listed twice. Example: A 1 and AbCoreX 2 give
             // "A,1;AbCoreX,2;AbCoreX,2". A null LanguageManager gives an empty loop and no langs
             // key.
             var langs = string.Empty;
             var first = true;

             foreach (var info in Static.LanguageManager?.AllLanguages ?? new System.Collections.Generic.List<AlbeLix.Interfaces.ILanguageInfo>())
             {
                 if (!first)
                 {
                     langs += ";";
                 }
                 else
                 {
                     first = false;
                 }

                 langs += info.Name + "," + info.Version;

                 if (info.Name.ToLower().Contains("AbCore".ToLower()))
                 {
                     langs += ";" + info.Name + "," + info.Version;
                 }
             }

             if (!string.IsNullOrWhiteSpace(langs))
             {
                 collection.Add("langs", langs);
             }

             // Included only when a previous call has stored a value under this key.
             string lastGarmeToCall = PersistentStore.Get("GarmeTo.LastGarmeToCall", string.Empty);

             if (!string.IsNullOrEmpty(lastGarmeToCall))
             {
                 collection.Add("lastapicall", lastGarmeToCall);
             }

             return collection;
         }

         /// <summary>
         /// When resp is supplied, its existing subscriptions stay and these handlers are added
         /// alongside them; otherwise a new execution is built from settings. Each call creates new
         /// handler instances, so per-handler state such as the language handler's list of new
         /// files lasts only for that execution.
         /// </summary>
         public static GarmeToResponseExecution DefaultResponseExecution(GarmeToRequestSettings settings, GarmeToResponseExecution resp = null)
         {
             if (resp == null)
             {
                 resp = new GarmeToResponseExecution(settings);
             }

             // Promotions are wired only when UI notifications are enabled; every other command
             // handler is attached regardless.
             if (settings.UiNotifications)
             {
                 resp.PromotionsCommandReceived +=
                     new GarmeToResponseExecution.CommandReceivedEventHandler(
                         new DefaultApiPromotionsHandler().HandleElementPromotions);
             }

             resp.TextMessageCommandReceived +=
                 new GarmeToResponseExecution.CommandReceivedEventHandler(
                     new DefaultApiTextMessageHandler(settings).HandleElementTextMessage);
             resp.DownloadInfoFileFromCommandReceived +=
                 new GarmeToResponseExecution.CommandReceivedEventHandler(
                     new DefaultApiInfoFileUpdater().HandleDownloadInfoFileFrom);
             resp.LangDownloadFromCommandReceived +=
                 new GarmeToResponseExecution.CommandReceivedEventHandler(
                     new DefaultApiLangDownloadHandler().HandleLangDownloadFrom);
             resp.UnknownCommandReceived +=
                 new GarmeToResponseExecution.CommandReceivedEventHandler(
                     new DefaultApiUnhandledElementHandler().UnhandledElement);
             resp.AnalyticsSavedCommandReceived +=
                 new GarmeToResponseExecution.CommandReceivedEventHandler(
                     new DefaultApiAnalyticsSavedHandler().HandleAnalyticsSaved);
             resp.MaintainanceModeCommandReceived +=
                 new GarmeToResponseExecution.CommandReceivedEventHandler(
                     new DefaultApiMaintainanceModeHandler(settings).HandleElementMaintainanceMode);
             resp.ApiResponseHandled +=
                 new EventHandler(
                     new DefaultApiResponseHandled().Handled);
             // RetryIfNoConnection picks the handler. OnNoConnectivityDiscovered shows the
             // exception message in a balloon. ShowNoConnectivityTryAgainBalloon offers a button
             // that closes the balloon and repeats the failed call on a pool thread. Both do
             // nothing when UiNotifications is off.
             var noConnHandler = new DefaultApiNoConnectivityDiscoveredHandler(settings);
             if (settings.RetryIfNoConnection)
             {
                 resp.NoConnectivityDiscovered +=
                     new GarmeToResponseExecution.ApiCallEventHandlerWithException(noConnHandler.OnNoConnectivityDiscovered);
             }
             else
             {
                 resp.NoConnectivityDiscovered +=
                     new GarmeToResponseExecution.ApiCallEventHandlerWithException(noConnHandler.ShowNoConnectivityTryAgainBalloon);
             }
             // One handler instance serves all four download and update events, sharing the same
             // settings.
             var updateAndDownloadHandler = new DefaultApiUpdateAndDownloadHandler(settings);
             resp.DownloadFileFromCommandReceived += new GarmeToResponseExecution.CommandReceivedEventHandler(updateAndDownloadHandler.HandleDownloadFrom);
             resp.DownloadFromAndStartFileCommandReceived += new GarmeToResponseExecution.CommandReceivedEventHandler(updateAndDownloadHandler.HandleDownloadFromAndStartFile);
             resp.UpdateAfterAskingUserCommandReceived += new GarmeToResponseExecution.CommandReceivedEventHandler(updateAndDownloadHandler.HandleUpdateAfterAskingUser);
             resp.UpdateAvailableAtCommandReceived += new GarmeToResponseExecution.CommandReceivedEventHandler(updateAndDownloadHandler.HandleElementUpdateAvailableAt);
            
             return resp;
         }
    }
}
