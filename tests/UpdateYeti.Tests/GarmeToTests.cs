using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Encryption;
using ApiServer;
using GarmeTo;
using GarmeTo.Tools;
using ZenviRio;
using ZenviRio.Managers;
using Xunit;

namespace UpdateYeti.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which these need because they all
    /// change the shared settings and stores.
    /// </summary>
    [Collection("AlbeLix settings")]
    public class GarmeToTests
    {
        public GarmeToTests()
        {
            // xUnit builds a new instance for each test, so every test here starts on a folder of
            // its own.
            TestEnvironment.NewFolder();
        }

        /// <summary>
        /// Port 0 lets the OS choose an unused loopback port. The listener is stopped so the caller
        /// can bind that number.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void CallSendsUserFieldsAndDispatchesTheAnswerInOrder()
        {
            using (var server = new StandIn())
            {
                server.Start(FreePort());
                AlbeLix.Properties.Settings.Default.GarmeToUrl = server.BaseUrl + "/api/";
                var call = new GarmeToCall();
                call.Settings.UserUUIDToSet = "user-1";
                call.Settings.UserEmailToHash = "user@example.org";
                call.Settings.UserEmailToSet = "user@example.org";
                call.Settings.data.Add("LogInfos", "{\"AnalyticsItems\":[]}");
                call.Settings.data.Add("infoversion", "1");
                call.Settings.data.Add("lang", "de-DE");
                call.Settings.data.Add("langs", "English,1");
                var seen = new List<string>();
                var execution = call.ResponseExecution;
                // Each handler only logs its name, so the order in which the events fire can be
                // compared afterwards.
                GarmeToResponseExecution.CommandReceivedEventHandler Record(string name) => (sender, xml) => seen.Add(name);
                execution.DownloadInfoFileFromCommandReceived += Record("info");
                execution.LangDownloadFromCommandReceived += Record("lang");
                execution.AnalyticsSavedCommandReceived += Record("analytics");
                execution.PromotionsCommandReceived += Record("promotions");
                execution.TextMessageCommandReceived += Record("text");
                execution.UnknownCommandReceived += Record("unknown");
                execution.ApiResponseHandled += (sender, e) => seen.Add("handled");
                call.ApiCallFinished += (sender, c) => seen.Add("finished");

                // One second of slack below the start, so the stored time need not be finer than
                // whole seconds.
                var before = DateTime.Now.AddSeconds(-1);
                call.Call();

                Assert.Null(call.Problems);
                // Every command event fires before "handled", and "finished" comes last.
                Assert.Equal(new[] { "info", "lang", "lang", "analytics", "promotions", "text", "handled", "finished" }, seen);
                var request = server.Requests.Single();
                Assert.Equal("/api/" + AlbeLix.Properties.Settings.Default.AppName.ToLower() + "/api.php", request.Path);
                Assert.Equal("user-1", request.Fields["guid"]);
                Assert.Equal(SimpleCrypter.SimpleBcryptHash("user@example.org", 4, "YOUR_BCRYPT_SALT_HERE_"), request.Fields["bcem"]);
                // The email has no field of its own. It travels inside "more" and is read back by
                // loading that field into fresh settings.
                var received = new GarmeToRequestSettings("x");
                received.data.Add("more", request.Fields["more"]);
                Assert.Equal("user@example.org", received.UserEmailToSet);
                Assert.Equal(call.Settings.Session, request.Fields["session"]);
                var lastCall = DateTime.Parse(Static.PersistentStore.Get(GarmeToConstants.KEY_LASTAPICALL, ""), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                Assert.InRange(lastCall, before, DateTime.Now);
                // Commands without an order count as 0, whichever side of the comparison they are on.
                execution.Response = "<xml><late order=\"5\"/><plain/><early order=\"-1\"/></xml>";
                Assert.Equal(new[] { "early", "plain", "late" }, execution.Commands.Select(c => c.Name.LocalName));
            }
        }

        [Fact]
        public void CallToAClosedPortReportsNoConnectivityEachTime()
        {
            // Nothing listens on this port, so the connection fails.
            var call = new GarmeToCall(new GarmeToRequestSettings("x") { ApiUrl = "http://127.0.0.1:" + FreePort() + "/api/x/api.php" });
            var events = new List<string>();
            call.ResponseExecution.NoConnectivityDiscovered += (sender, c, ex) => events.Add(c == call && ex is WebException ? "noconnectivity" : "wrong");
            call.ApiCallFinished += (sender, c) => events.Add("finished");

            call.Call();
            call.Call();

            // A second failing call reports again rather than staying quiet after the first.
            Assert.Equal(new[] { "noconnectivity", "finished", "noconnectivity", "finished" }, events);
            Assert.False(string.IsNullOrEmpty(call.Problems));
            // A failed call leaves Response null but sets Problems.
            Assert.Null(call.Response);
        }
    }
}
