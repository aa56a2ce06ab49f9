using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using AlbeLix.Tools.Application;
using GarmeTo.Tools;

namespace GarmeTo
{
    /// <summary>
    /// Reads the commands of an API answer and raises one event per command, in the settings' order.
    /// </summary>
    public class GarmeToResponseExecution
    {
        public delegate void CommandReceivedEventHandler(object sender, XElement xml);
        public delegate void ApiCallEventHandler(object sender, GarmeToCall call);
        public delegate void ApiCallEventHandlerWithException(object sender, GarmeToCall call, Exception ex);

        public event CommandReceivedEventHandler PromotionsCommandReceived;
        public event CommandReceivedEventHandler TextMessageCommandReceived;
        public event CommandReceivedEventHandler DownloadInfoFileFromCommandReceived;
        public event CommandReceivedEventHandler UnknownCommandReceived;
        public event CommandReceivedEventHandler AnalyticsSavedCommandReceived;
        public event CommandReceivedEventHandler MaintainanceModeCommandReceived;
        public event CommandReceivedEventHandler DownloadFileFromCommandReceived;
        public event CommandReceivedEventHandler DownloadFromAndStartFileCommandReceived;
        public event CommandReceivedEventHandler UpdateAfterAskingUserCommandReceived;
        public event CommandReceivedEventHandler UpdateAvailableAtCommandReceived;
        public event CommandReceivedEventHandler LangDownloadFromCommandReceived;
        public event EventHandler ApiResponseHandled;
        public event ApiCallEventHandlerWithException NoConnectivityDiscovered;

        private string _response;
        private List<XElement> _commands;

        public GarmeToResponseExecution(GarmeToRequestSettings settings)
        {
            Settings = settings;
        }

        public GarmeToRequestSettings Settings { get; set; }

        /// <summary>
        /// The raw body of the answer.
        /// </summary>
        public string Response
        {
            get { return _response; }
            set { _response = value; _commands = null; }
        }

        /// <summary>
        /// The children of the &lt;xml&gt; root, sorted stably by Settings.CommandSorter (document order
        /// when it is null). A body that is not XML with an &lt;xml&gt; root has no commands: it is
        /// logged, and handling it raises only ApiResponseHandled; the body stays in Response.
        /// </summary>
        public IEnumerable<XElement> Commands
        {
            get
            {
                if (_commands == null)
                {
                    var elements = new List<XElement>();
                    try
                    {
                        var root = XDocument.Parse(Response ?? string.Empty).Root;
                        if (root.Name == "xml")
                            elements = root.Elements().ToList();
                        else
                            Static.Logger?.Log("API answer without <xml> root: " + Response);
                    }
                    catch (XmlException ex)
                    {
                        Static.Logger?.Log("API answer is not XML (" + ex.Message + "): " + Response);
                    }
                    _commands = Settings.CommandSorter == null ? elements : elements.OrderBy(e => e, Settings.CommandSorter).ToList();
                }
                return _commands;
            }
        }

        /// <summary>
        /// Hands an answer over and handles its commands; GarmeToCall calls this after each answer.
        /// </summary>
        internal void Execute(string response)
        {
            Response = response;
            HandleCommands();
        }

        protected virtual void HandleCommands()
        {
            foreach (var command in Commands)
            {
                HandlerFor(command.Name.LocalName)?.Invoke(this, command);
            }

            ApiResponseHandled?.Invoke(this, EventArgs.Empty);
        }

        private CommandReceivedEventHandler HandlerFor(string name)
        {
            switch (name)
            {
                case GarmeToCommands.Promotions: return PromotionsCommandReceived;
                case GarmeToCommands.TextMessage: return TextMessageCommandReceived;
                case GarmeToCommands.DownloadInfoFileFrom: return DownloadInfoFileFromCommandReceived;
                case GarmeToCommands.AnalyticsSaved: return AnalyticsSavedCommandReceived;
                case GarmeToCommands.MaintainanceMode: return MaintainanceModeCommandReceived;
                case GarmeToCommands.DownloadFileFrom: return DownloadFileFromCommandReceived;
                case GarmeToCommands.DownloadFromAndStartFile: return DownloadFromAndStartFileCommandReceived;
                case GarmeToCommands.UpdateAfterAskingUser: return UpdateAfterAskingUserCommandReceived;
                case GarmeToCommands.UpdateAvailableAt: return UpdateAvailableAtCommandReceived;
                case GarmeToCommands.LangDownloadFrom: return LangDownloadFromCommandReceived;
                default: return UnknownCommandReceived;
            }
        }

        public void InvokeNoConnectivityDiscovered(object sender, GarmeToCall call, Exception ex)
        {
            NoConnectivityDiscovered?.Invoke(sender, call, ex);
        }
    }
}
