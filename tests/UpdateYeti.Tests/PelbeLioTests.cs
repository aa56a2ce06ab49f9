using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AlbeLix.Tools.Application;
using ApiServer;
using GarmeTo;
using GarmeTo.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelbeLio.AbTest;
using PelbeLio.AbTest.Model;
using PelbeLio.ApiDefaults;
using PelbeLio.ApiDefaults.ApiHandlers;
using PelbeLio.ApiDefaults.Model;
using PelbeLio.Models;
using Xunit;

namespace UpdateYeti.Tests
{
    // UpdateYeti has an enum of the same name.
    using NewMajorVersionDefinedBy = GarmeTo.Tools.NewMajorVersionDefinedBy;

    /// <summary>
    /// Shares the collection because these tests change the global settings and the persistent
    /// store.
    /// </summary>
    [Collection("AlbeLix settings")]
    public class PelbeLioTests
    {
        public PelbeLioTests()
        {
            TestEnvironment.NewFolder();
        }

        /// <summary>
        /// The caller owns the returned server and must dispose it.
        /// </summary>
        private static StandIn StartServer()
        {
            var server = new StandIn();
            server.Start(GarmeToTests.FreePort());
            return server;
        }

        [Fact]
        public void AnalyticsGoWithTheNextCallAndAreClearedOnceTheServerSavedThem()
        {
            using (var server = StartServer())
            {
                AlbeLix.Properties.Settings.Default.GarmeToUrl = server.BaseUrl + "/api/";
                var store = Static.PersistentStore;
                // Without a last-sent time the send interval cannot hold the counters back.
                store.RemoveEntry("SettingKey_LAST_A_SENT_DATETIME");
                // The counter rises by 2, and the value is sent as the string "2".
                Analytics.Increment("PelbeLioTests.Click", 2);
                var settings = ApiDefaults.DefaultSettings();
                settings.UiNotifications = false;
                var call = new GarmeToCall(settings);
                call.ResponseExecution = ApiDefaults.DefaultResponseExecution(settings);
                var before = DateTime.Now.AddSeconds(-1);

                call.Call();

                // LogInfos carries the analytics as UserAnalytics JSON.
                var sent = JsonConvert.DeserializeObject<UserAnalytics>(server.Requests.Single(r => r.Path.EndsWith("/api.php")).Fields["LogInfos"]);
                Assert.Contains(sent.Items, item => item.Key == "PelbeLioTests.Click" && item.Value == "2");
                // Counters kept under ANTIX_PREF_ are removed once the server has saved them.
                Assert.Empty(store.GetEntriesThatStartWith("ANTIX_PREF_"));
                Assert.InRange(store.Get("SettingKey_LAST_A_SENT_DATETIME", DateTime.MinValue), before, DateTime.Now);
                // Within the send interval new counters wait for a later call.
                Analytics.Increment("PelbeLioTests.Click");
                // The last send was just now, so no LogInfos is attached.
                Assert.Null(ApiDefaults.DefaultSettings().data["LogInfos"]);

                // Without a language manager the call goes out without languages.
                var languages = Static.LanguageManager;
                Static.LanguageManager = null;
                // The manager is restored even if the assert fails, so later tests in the
                // collection keep it.
                try { Assert.Null(ApiDefaults.DefaultSettings().data["langs"]); }
                finally { Static.LanguageManager = languages; }
            }
        }

        [Fact]
        public void AbTestRunsThePickedScenarioAndKeepsItsCountsInTheStore()
        {
            // A fresh key keeps counts stored by other runs out of this test.
            var key = "PelbeLioTests." + Guid.NewGuid().ToString("N");
            List<Signal> Signals() => Signal.CreateSignalList(new List<string> { "bought" });
            // "B" holds all but one in 2^31 of the weight.
            var test = new AbTest(key, new List<Scenario> { new Scenario("A", Signals(), 1, true), new Scenario("B", Signals(), int.MaxValue - 1) }, true);
            var ran = new List<string>();
            var actions = new Dictionary<string, Action> { { "A", () => ran.Add("A") }, { "B", () => ran.Add("B") } };
            var manager = AbTestManager.Instance;

            // InitAbTest runs the action of the picked scenario.
            Assert.True(manager.InitAbTest(test, actions));
            manager.IncrementSignalForCurrentScenario("bought");
            manager.GetLoadedAbTest().LeaveScenario("B");
            // Unloading and loading again reads the test back from the store, so the counts
            // checked below are the persisted ones.
            manager.UnloadTest();
            Assert.True(manager.LoadTest(key));

            var stored = manager.GetLoadedAbTest();
            Assert.Equal(new[] { "B" }, ran);
            Assert.Equal("B", stored.ChosenConstantScenario);
            // Each string is the key, times entered, times exited and the count of the one signal.
            Assert.Equal(new[] { "A 0 0 0", "B 1 1 1" }, stored.Scenarios.Select(s => s.Key + " " + s.TimesEntered + " " + s.TimesExited + " " + s.Signals.Single().Value));
            // Scenarios compare equal by key, even across separate instances.
            Assert.Equal(0, stored.GetScenario("B").CompareTo(test.Scenarios[1]));
            Assert.NotEqual(0, stored.GetScenario("B").CompareTo(test.Scenarios[0]));
            // Different keys order the same way from either side, for scenarios and for tests.
            Assert.True(test.Scenarios[1].CompareTo(test.Scenarios[0]) > 0 && test.Scenarios[0].CompareTo(test.Scenarios[1]) < 0);
            // key + "2" orders after key.
            var later = new AbTest(key + "2", test.Scenarios);
            Assert.True(later.CompareTo(test) > 0 && test.CompareTo(later) < 0);

            // The constant choice holds on the next start; adding again only replaces when asked to.
            Assert.True(manager.InitAbTest(test, actions));
            Assert.Equal(new[] { "B", "B" }, ran);
            // Adding a test whose key is already stored throws unless overwrite is asked for.
            Assert.ThrowsAny<Exception>(() => manager.AddTest(test));
            manager.AddTest(test, overwrite: true);
            Assert.True(manager.LoadTest(key));
            // The overwrite stores the given test's counts, replacing the stored 1.
            Assert.Equal(0, manager.GetLoadedAbTest().GetScenario("B").TimesEntered);
        }

        [Fact]
        public void SilentBugReportReachesTheServerAndOneWithoutExceptionIsRefused()
        {
            using (var server = StartServer())
            {
                AlbeLix.Properties.Settings.Default.BugReportUrl = server.BaseUrl + "/bugreporter/reportJson";
                Exception thrown;
                // The exception is thrown and caught so it carries a stack trace, as a real one
                // would.
                try { throw new InvalidOperationException("PelbeLioTests failure"); }
                catch (Exception ex) { thrown = ex; }

                // As the program's silent ReportBug does it.
                Assert.True(Static.BugReporter.SubmitReport(Static.BugReporter.CreateBugReport(thrown)));
                Assert.False(Static.BugReporter.SubmitReport(new DefaultBugReport { Silent = true }));

                var received = JObject.Parse(server.BugReports.Single());
                Assert.Equal("PelbeLioTests failure", (string)received["ExceptionInfo"]["Message"]);
                Assert.Equal(AlbeLix.Properties.Settings.Default.AppName, (string)received["AppInfo"]["Name"]);
            }
        }

        [Fact]
        public void PromotionOutsideItsDatesIsNotShown()
        {
            var id = Guid.NewGuid().ToString("N");
            // Same dd.MM.yyyy form as the promotion dates in the XML.
            var tomorrow = DateTime.Now.AddDays(1).ToString("dd.MM.yyyy");
            var xml = XElement.Parse("<promotions>"
                + "<promotion><target>ended" + id + "</target><from>01.01.2020</from><until>31.12.2020</until></promotion>"
                + "<promotion><target>coming" + id + "</target><from>" + tomorrow + "</from></promotion></promotions>");

            new DefaultApiPromotionsHandler().HandleElementPromotions(null, xml);

            foreach (var target in new[] { "ended" + id, "coming" + id })
            {
                // Neither a shown count nor a shown date is stored for a promotion outside its
                // dates.
                Assert.Equal(0, Static.PersistentStore.Get("key_promoshowntimes_" + target, 0));
                Assert.Equal(DateTime.MinValue, Static.PersistentStore.Get("key_lastpromoshowndate_" + target, DateTime.MinValue));
            }
        }

        [Fact]
        public void UpdateCountsAboveTheRunningVersionButNotAsANewMajorVersion()
        {
            var settings = AlbeLix.Properties.Settings.Default;
            // The settings are shared, so they are restored in finally.
            var (version, year) = (settings.Version, settings.Year);
            settings.Version = "2.1.3";
            settings.Year = "2024";
            try
            {
                bool IsUpdate(NewMajorVersionDefinedBy rule, string attributes) =>
                    new DefaultApiUpdateAndDownloadHandler(new GarmeToRequestSettings("x") { UpdateVersionDefinedBy = rule })
                        .IsUpdate(XElement.Parse("<updateavailableat " + attributes + ">http://127.0.0.1:9/setup.exe</updateavailableat>"), out _);
                var byNumber = NewMajorVersionDefinedBy.HigherMajorVersionNumber;
                var byYear = NewMajorVersionDefinedBy.HigherAppYear;

                // By number, 2.2 over 2.1.3 is an update. 3.0 is a new major version and is not.
                Assert.True(IsUpdate(byNumber, "version='2.2' year='2025'"));
                Assert.False(IsUpdate(byNumber, "version='3.0'"));
                // By year, 3.0 in the same year 2024 is an update. Year 2025 makes it a new major
                // version.
                Assert.True(IsUpdate(byYear, "version='3.0' year='2024'"));
                Assert.False(IsUpdate(byYear, "version='2.2' year='2025'"));
                // Lower versions and an answer without a version are never updates.
                Assert.False(IsUpdate(byNumber, "version='2.1'"));
                Assert.False(IsUpdate(byYear, "version='1.9'"));
                Assert.False(IsUpdate(byNumber, "year='2024'"));
            }
            finally
            {
                (settings.Version, settings.Year) = (version, year);
            }
        }
    }
}
