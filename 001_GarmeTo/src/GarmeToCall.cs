using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Internet;
using GarmeTo.Tools;

namespace GarmeTo
{
    /// <summary>
    /// One call to the vendor's API server: posts Settings.data and hands the answer to ResponseExecution.
    /// </summary>
    public class GarmeToCall
    {
        private GarmeToRequestSettings _settings;

        public GarmeToCall() : this(null)
        {
        }

        public GarmeToCall(GarmeToRequestSettings settings)
        {
            Settings = settings;
            ResponseExecution = new GarmeToResponseExecution(Settings);
        }

        /// <summary>
        /// GarmeToRequestSettings.AlwaysUseTheseSettings, when set, wins over the settings given;
        /// without either, the default settings of the application are used.
        /// </summary>
        public GarmeToRequestSettings Settings
        {
            get { return _settings; }
            set
            {
                _settings = GarmeToRequestSettings.AlwaysUseTheseSettings ?? value
                    ?? new GarmeToRequestSettings(AlbeLix.Properties.Settings.Default.AppName);
            }
        }

        public GarmeToResponseExecution ResponseExecution { get; set; }

        /// <summary>
        /// The raw body of the last answer; null when the call failed.
        /// </summary>
        public string Response { get; private set; }

        /// <summary>
        /// What went wrong in the last call; null when it went fine.
        /// </summary>
        public string Problems { get; private set; }

        public static DateTime NextAnalyticsOnCallFineDateTime { get; set; }

        public event GarmeToResponseExecution.ApiCallEventHandler ApiCallFinished;

        /// <summary>
        /// Posts Settings.data and the session as a form, then handles the answer before it returns.
        /// ApiCallFinished is raised in every case, also after a failure.
        /// </summary>
        public void Call()
        {
            var started = DateTime.Now;
            Response = null;
            Problems = null;
            try
            {
                var values = new NameValueCollection(Settings.data);
                values.Set("session", Settings.Session);
                using (var client = new WebClientGzip())
                {
                    if (Settings.ProxyOff)
                        client.Proxy = null;
                    Response = Encoding.UTF8.GetString(client.UploadValues(Settings.ApiUrl, "POST", values));
                }

                Static.PersistentStore?.Set(GarmeToConstants.KEY_LASTAPICALL, started.ToString("o", CultureInfo.InvariantCulture));
                ResponseExecution.Execute(Response);
            }
            catch (WebException ex)
            {
                Problems = ex.Message;
                ResponseExecution.InvokeNoConnectivityDiscovered(this, this, ex);
            }
            finally
            {
                ApiCallFinished?.Invoke(this, this);
            }
        }
    }
}
