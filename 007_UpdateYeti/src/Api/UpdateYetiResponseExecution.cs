/*
 * Parses update-check responses. HandleCommands walks the response's command elements and passes
 * each "uy" element to HandleElementFindUpdates, which only logs its JSON text; it stops early at
 * "sr". GetServerSideSoftwareInfoList takes the JSON from the "uy" element of the raw Response XML
 * unless a string is passed in. GenerateServerSideSoftwareInfoList turns that JSON into a list of
 * software info models, accepting a nested array, a flat array or an object whose values are the
 * models. UpdaterOnNoConnectivityDiscovered shows a network-problem balloon on the UI thread,
 * wired to ClosePopupAndRefreshCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Linq;
using GarmeTo;
using AlbeLix.Tools.Application;
using PritaNix;
using PritaNix.Controls.NotifyIcon;
using PritaNix.NotifyIcon;
using Newtonsoft.Json;
using UpdateYeti.Model;
using UpdateYeti.Model.Recommender;
using UpdateYeti.Model.Software;
using static AlbeLix.Tools.Application.Static;

namespace UpdateYeti.Api
{
    public class UpdateYetiResponseExecution : GarmeToResponseExecution
    {
        public UpdateYetiResponseExecution(GarmeToRequestSettings settings) : base(settings)
        {
        }

        #region Ab223

        /// <summary>
        /// Read when the connectivity balloon is built and used as its button command, so it must
        /// be assigned before that handler runs.
        /// </summary>
        public ICommand ClosePopupAndRefreshCommand;

        protected override void HandleCommands()
        {
            foreach (var item in Commands)
            {
                if (item.Name == "uy")
                {
                    HandleElementFindUpdates(this, item);
                }
                // An "sr" item ends processing at once: later items are not looked at and
                // base.HandleCommands is skipped, while "uy" items before it have already been
                // handled.
                if (item.Name == "sr")
                {
                    return;
                }
            }

            base.HandleCommands();
        }

        #endregion

        public virtual void HandleElementFindUpdates(object sender, XElement xml)
        {
            if (xml != null)
                do
                {
                    var json = xml.Value;
                    if (!string.IsNullOrWhiteSpace(json))
                        Logger.Log("JSON got: " + json);
                } while (false);
        }

        public static List<ServersideSoftwareInfoViewModel> GenerateServerSideSoftwareInfoList(string json)
        {
            try
            {
                // The "[[" test has to come before the "[" test, since a nested array also starts
                // with "["; for [[a,b],[c]] only the first inner list [a,b] is returned.
                if (json.StartsWith("[["))
                {
                    return JsonConvert.DeserializeObject<List<List<ServersideSoftwareInfoViewModel>>>(json)[0];
                }
                if (json.StartsWith("["))
                {
                    return
                        JsonConvert.DeserializeObject<List<ServersideSoftwareInfoViewModel>>(json);
                }
                // Any other input is read as a JSON object whose property values are the models;
                // the keys are dropped, so {"x":a,"y":b} gives [a,b].
                var jObject = JsonConvert.DeserializeObject<Dictionary<string, ServersideSoftwareInfoViewModel>>(json);
                return jObject.Values.ToList();
            }
            catch (JsonSerializationException)
            {
                try
                {
                    // On a serialization failure, every "_id":{"$id":"…"}, fragment is cut out
                    // together with its trailing comma, and the same three-way parse is retried;
                    // if that also fails, the exception is reported and null is returned.
                    var pattern = @"""_id"":{""\$id"":""[0-9a-zA-Z]*""},";
                    const string replacement = @"";
                    var rgx = new Regex(pattern);
                    json = rgx.Replace(json, replacement);
                    return ServersideSoftwareInfoViewModels(json);
                }
                catch (Exception exception)
                {
                    C.ReportBug(exception, C.SilentLoggingActivated);
                    return null;
                }
            }
        }

        public List<ServersideSoftwareInfoViewModel> GetServerSideSoftwareInfoList(string json = null)
        {
            if (json == null)
            {
                XElement content = null;
                try
                {
                    // A missing "xml" root makes Element return null and the chained call throw,
                    // so it lands in this catch together with malformed XML; both cases leave
                    // content null and give a null result.
                    content =
                        XDocument.Parse(Response).Element("xml").Element("uy");
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                    Logger.Log("Incomplete XML");
                }
                if (content == null ||
                    string.IsNullOrWhiteSpace(content.Value))
                    return null;

                json = content.Value;
            }

            // Callers get null both when the response has no usable "uy" text and when parsing
            // still fails after the retry.
            return GenerateServerSideSoftwareInfoList(json);
        }

        /// <summary>
        /// Same three-way parse as above but with no exception handling, so errors reach the
        /// caller; the retry path relies on that to fall into its own catch.
        /// </summary>
        public static List<ServersideSoftwareInfoViewModel> ServersideSoftwareInfoViewModels(string json)
        {
            if (json.StartsWith("[["))
            {
                return JsonConvert.DeserializeObject<List<List<ServersideSoftwareInfoViewModel>>>(json)[0];
            }
            if (json.StartsWith("["))
            {
                return
                    JsonConvert.DeserializeObject<List<ServersideSoftwareInfoViewModel>>(json);
            }
            var jObject = JsonConvert.DeserializeObject<Dictionary<string, ServersideSoftwareInfoViewModel>>(json);
            return jObject.Values.ToList();
        }

        private void UpdaterOnNoConnectivityDiscovered(object sender, GarmeToCall failedcall, Exception ex)
        {
            // Nothing is shown unless UI notifications are enabled; the balloon is built inside
            // Dispatcher.BeginInvoke so it runs on the UI thread whichever thread raises this
            // handler.
            if (Settings.UiNotifications)
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    var balloonModel = new BalloonModel
                    {
                        UniqueIgnoreKey = "ProxyIssueGarmeToCall",
                        ButtonToolTipText = LanguageStrings.Instance.EnsureInternetWorksThenTryAgain,
                        ButtonCommand = ClosePopupAndRefreshCommand
                    };
                    // The balloon text is the inner exception's message, or empty when there is no
                    // inner exception; with a null ex the text is left unset.
                    if (ex != null) balloonModel.Text = ex.InnerException?.Message ?? "";
                    var problem = new NetworkIssuePopup(balloonModel);
                    NotificationScheduler.Instance.Balloon(problem, 10000, PopupAnimation.Slide, false);
                }));
        }
    }
}
