using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ApiServer;
using Newtonsoft.Json.Linq;
using UpdateYeti.Api;
using UpdateYeti.Model;
using UpdateYeti.Model.Commands;
using UpdateYeti.Model.Comparing;
using UpdateYeti.Model.Software;
using UpdateYeti.Utils.Helpers;
using Xunit;

namespace UpdateYeti.Tests
{
    /// <summary>
    /// The UpdateYeti jobs against the stand-in. The apps go out as their AppInfo part
    /// (what DerivedTypeFilterContractResolver sends of an AppInfoViewModel): Json.NET cannot reflect
    /// AppInfoViewModel itself where WPF is absent, its Icon being a WPF type.
    /// </summary>
    [Collection("AlbeLix settings")]
    public class YetiJobTests : IDisposable
    {
        /// <summary>
        /// Disposed after each test, so every test talks to a new server.
        /// </summary>
        private readonly YetiServer yeti = new YetiServer();

        public void Dispose()
        {
            yeti.Dispose();
        }

        /// <summary>
        /// The key passed in becomes the last part of a full Uninstall registry path.
        /// </summary>
        private static AppInfoViewModel App(string name, string key, string version)
        {
            return new AppInfoViewModel { ApplicationName = name, UninstallKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + key, ApplicationVersionString = version };
        }

        // As MainModel_FindSoftwareFinished and the vote handlers send apps.
        private static UpdateYetiApiCall Send(string command, params AppInfo[] apps)
        {
            var call = new UpdateYetiApiCall();
            call.Settings.Command = command;
            // Only name, key and version are copied, which are the three properties checked in the
            // request.
            call.AttachSoftwareDataToCall(apps.Select(a => new AppInfo { ApplicationName = a.ApplicationName, UninstallKey = a.UninstallKey, ApplicationVersionString = a.ApplicationVersionString }).ToList());
            call.Call();
            // Every call made through here must finish without Problems.
            Assert.Null(call.Problems);
            return call;
        }

        [Fact]
        public void FetchLinksTheScannedAppsAndOnlyAHigherServerVersionIsAnUpdate()
        {
            var apps = new[]
            {
                App("FooEdit", "Foo_is1", "2.4.1"),
                App("Bar Browser", "{0B1C}", "121.0.2.0"),
                App("Quill Mail", "QuillMail", "116.0"),
                App("Zip Packer", "7zip", "22.01"),
                App("Local Tool", "LocalTool", "1.0"),
            };

            var call = Send(UpdateYetiApiCall.commandFetch, apps);

            var request = yeti.Server.Requests.Single(r => r.Path == "/api/updateyeti/api.php").Fields;
            // Fetch sends CHIP "no" and a limit of 30 without being asked.
            Assert.Equal(("Fetch", "no", "30"), (request["command"], request["CHIP"], request["limit"]));
            var sent = JArray.Parse(request["software"]);
            Assert.Equal(apps.Select(a => a.ApplicationName), sent.Select(a => (string)a["ApplicationName"]));
            // UninstallKey goes out first, then name and version.
            Assert.Equal(new[] { "UninstallKey", "ApplicationName", "ApplicationVersionString" }, ((JObject)sent[0]).Properties().Select(p => p.Name));
            // By uninstall-key suffix, then by name three times; Local Tool is not in the catalogue.
            var entries = YetiServer.Entries(call);
            Assert.Equal(new[] { "1001", "1003", "1006", "1008" }, entries.Select(e => e.Id));

            // As UpdateLocalInfoWithRetrievedServersideInfo links them (it ends on the UI dispatcher).
            foreach (var (app, id) in apps.Zip(new[] { "1001", "1003", "1008", "1006" }))
                app.LinkedServerInfo = SpecialRules.AdaptServerInfos(entries.Single(e => e.Id == id));
            // 2.5.0 over 2.4.1; 121.0.2 equals 121.0.2.0; 115.4.0 is lower; "24.01 beta" is ignored.
            Assert.Equal(new[] { true, false, false, false, false }, apps.Select(a => a.HasUpdate));
            // Zip Packer's server version "24.01 beta" marks the app as beta without counting as
            // an update.
            Assert.True(apps[3].IsBeta);
        }

        [Fact]
        public void VoteConnectionIsCountedByTheServerAndRecordedLocally()
        {
            var app = App("Foo Viewer", "{6F1C2A3E-0000-4B1D-9E2F-0000000F0018}", "1.7");
            // Each call fetches again, so the vote count read is the server's current one.
            ServersideSoftwareInfoViewModel Fetched() => YetiServer.Entries(Send(UpdateYetiApiCall.commandFetch, app)).Single();
            app.LinkedServerInfo = Fetched();
            var detail = new ApplicationDetailViewModel { AppInfoViewModel = app };

            // As ServerSideSoftwareEntry votes (the app without its LinkedServerInfo, so the
            // stand-in counts on the entry it matches), then as VoteConnectionCommand records it.
            Send(UpdateYetiApiCall.commandVoteConnection, app);
            // "__affirmedlinking__" is the parameter that records the affirmed link locally.
            new LocalVoteCommand(detail, UpdateYetiApiCall.commandVoteConnection, app.LinkedServerInfo.ServersideID).Execute("__affirmedlinking__");

            // The server counted the vote exactly once.
            Assert.Equal(app.LinkedServerInfo.VoteConnection + 1, Fetched().VoteConnection);
            Assert.True(detail.IsLocallyLinkAffirmed);
        }

        [Fact]
        public void UserSearchFindsByTextAndByUrl()
        {
            // As ApplicationDetailViewModel.FilterCommand calls (it shows the list on the UI dispatcher).
            string[] Search(string text, bool byUrl)
            {
                var call = new UpdateYetiApiCall();
                call.UserSearchCommand = text;
                // Text search is the default; the URL search needs its own command.
                if (byUrl)
                    call.Settings.Command = UpdateYetiApiCall.commandUserSearchUrl;
                // The limit of 50 is sent, as checked below.
                call.Limit(50);
                call.Settings.UiNotifications = false;
                call.Call();
                return YetiServer.Entries(call).Select(e => e.Name).ToArray();
            }

            Assert.Equal(new[] { "Foo Editor", "Foo Viewer" }, Search("foo", false));
            Assert.Equal(new[] { "Bar Browser" }, Search(yeti.Server.BaseUrl + "/bar/releases", true));
            Assert.Equal("50", yeti.Server.Requests.Last().Fields["limit"]);
        }

        [Fact]
        public void FolderScanFindsEachProgramWithItsExeAndUninstaller()
        {
            var root = TestEnvironment.NewFolder();
            string Exe(params string[] parts)
            {
                var path = Path.Combine(root, Path.Combine(parts));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "MZ");
                return path;
            }
            var editor = Exe("Foo Editor", "Foo Editor.exe");
            var uninstaller = Exe("Foo Editor", "unins000.exe");
            // The helper in bin counts among the three ExePaths but is not the main exe.
            Exe("Foo Editor", "bin", "helper.exe");
            var packer = Exe("Suites", "Zip Packer", "zippacker.exe");
            Exe("Common Files", "shared.exe");
            // An empty folder gives no entry.
            Directory.CreateDirectory(Path.Combine(root, "Empty"));

            var found = FileSystemApplication.FindEntries(root).OrderBy(f => f.Foldername).ToList();

            // "Suites" is a collection folder and "Common Files" an ignored one (info file).
            Assert.Equal(new[] { "Foo Editor", "Zip Packer" }, found.Select(f => f.Foldername));
            Assert.Equal((editor, uninstaller, 3), (found[0].Exe, found[0].UnInstallerPath, found[0].ExePaths.Count));
            Assert.Equal(packer, found[1].Exe);
        }

        [Fact]
        public void SpecialRulesAdaptRegistryEntriesAndServerVersionsAsTheInfoFileSays()
        {
            var java = App("Java 8 Update 401 (64-bit)", "{26A24AE4-039D-4CA4-87B4-2F64180401F0}", "8.0.4010.10");
            var other = App("Javelin", "Javelin", "1.0");
            foreach (var app in new[] { java, other })
            {
                app.Publisher = "Oracle Corporation";
                // Both share the publisher, but only the one named Java is renamed and rekeyed.
                SpecialRules.AdaptRegistryValue(app);
            }

            Assert.Equal(("Java 8", true), (java.ApplicationName, java.Is64bit));
            Assert.EndsWith(@"\Uninstall\Java8_x64", java.UninstallKey);
            Assert.EndsWith(@"\Uninstall\Javelin", other.UninstallKey);
            // "2.5 build 3" becomes "2.5.3", and "121_0_2" becomes "121.0.2".
            Assert.Equal("2.5.3", SpecialRules.AdaptServerInfos(new ServersideSoftwareInfoViewModel { Name = "Foo Editor", Version = "2.5 build 3" }).Version);
            Assert.Equal("121.0.2", SpecialRules.AdaptServerInfos(new ServersideSoftwareInfoViewModel { Name = "Bar Browser", Version = "121_0_2" }).Version);
        }

        [Fact]
        public void NameRulesMeasureDistancesAndFindVersionsAndYears()
        {
            // StartMenuScanner takes a shortcut for a program above 60 % of the words and below 20
            // edits; AppInfoViewModel cuts versions and years out of names.
            Assert.Equal(100, StringHelper.CalculateWordDistance("Mozilla Firefox", "Firefox (x86)", "Mozilla"));
            Assert.Equal(50, StringHelper.CalculateWordDistance("Foo Editor Pro", "Foo Editor", "Foo Inc"));
            // 3 holds only if case is ignored (K to S, e to I, plus an added G); counted
            // case-sensitively, more letters would differ.
            Assert.Equal(3, StringHelper.CalculateDistance("Kitten", "SITTING"));
            // A year is not a version, so "Office 2016" gives an empty string.
            Assert.Equal(("19.00", ""), (StringHelper.ExtractVersionNumber("7-Zip 19.00 (x64)"), StringHelper.ExtractVersionNumber("Office 2016")));
            Assert.Equal("2016", StringHelper.regexRemoveYears.Match("Office 2016").Groups[1].Value);
        }

        [Fact]
        public void LinkCommandKeepsItsProgramWhenAskedWithAMarker()
        {
            var app = App("Foo Viewer", "FooViewer", "1.7");
            app.LinkedServerInfo = new ServersideSoftwareInfoViewModel { Name = "Foo Viewer", Url = "http://foo.example/viewer" };
            var detail = new ApplicationDetailViewModel { AppInfoViewModel = app };
            var command = new LinkLocallyCommand(detail);

            // The "__auto__" marker is accepted as a parameter.
            Assert.True(command.CanExecute("__auto__"));
            Assert.Same(detail, command.detailVM);
        }

        [Fact]
        public void AFinishedSearchWithoutResultsEndsTheSpinnerAndSaysNothingFound()
        {
            var detail = new ApplicationDetailViewModel { AppInfoViewModel = App("Local Tool", "LocalTool", "1.0"), FirstUpdateFinished = true };
            var shown = new Dictionary<string, bool>();
            detail.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "NothingFound") shown[e.PropertyName] = detail.NothingFound;
                if (e.PropertyName == "IsProgressAnimationVisible") shown[e.PropertyName] = detail.IsProgressAnimationVisible;
            };

            // As the automatic search ends on the UI dispatcher.
            detail.Updating = true;
            detail.FilteredDownloadedList = new List<ServersideSoftwareInfoViewModel>();
            detail.Updating = false;

            Assert.Equal((true, false), (shown["NothingFound"], shown["IsProgressAnimationVisible"]));
        }

        [Fact]
        public void ServerEntriesWithoutUrlAreComparedAndFound()
        {
            var withoutUrl = new ServersideSoftwareInfoViewModel { Name = "Foo Editor" };
            var bar = new ServersideSoftwareInfoViewModel { Name = "Bar Browser", Url = "http://bar.example/releases" };
            var list = new List<ServersideSoftwareInfoViewModel> { withoutUrl, bar };

            // An entry without a Url must not break IndexOf or Distinct; Distinct keeps the one
            // entry that lacks a Url.
            Assert.Equal(1, list.IndexOf(bar));
            Assert.Equal(1, list.Distinct().Count(e => e.Url == null));
        }

        [Fact]
        public void JavaVersionIsReadFromTheExePathOfA32BitJava()
        {
            var java = App("Java 8 Update 401", "Java8", "8.0.4010.10");
            java.FileSystemInfos = new FileSystemApplication(new DirectoryInfo(TestEnvironment.NewFolder()))
            {
                // The exe path is relative, under the folder given above.
                ExePaths = { Path.Combine("Program Files (x86)", "Java", "jre1.8.0_401", "bin", "jp2launcher.exe") }
            };

            SpecialRules.AdaptFileSystemEntry(java);

            // The "2" of the file name and "x86" are both left out of the path's numbers.
            Assert.Equal("8.0.401", java.ApplicationVersionString);
        }

        [Fact]
        public void ServerVersionsKeepTheirNumberBeforeASuffixWithAV()
        {
            // Version is read back after the setter has processed it.
            string Version(string version) => new ServersideSoftwareInfoViewModel { Version = version }.Version;
            // A suffix after the number is kept, while a leading "v" and any text before it are
            // dropped.
            Assert.Equal(new[] { "2.1 preview", "3.0-dev", "1.4 rev 2", "5.0 portable version", "2.5", "2.5" },
                new[] { "2.1 preview", "3.0-dev", "1.4 rev 2", "5.0 portable version", "v2.5", "Release v2.5" }.Select(Version));
        }

        [Fact]
        public void DetailFilterPassesOverAuthorsWithoutNameOrUrl()
        {
            var app = App("Foo Editor", "Foo_is1", "2.4.1");
            app.Publisher = "Foo Inc";
            app.AboutInfoUrl = "https://foo.example";
            var entries = new List<ServersideSoftwareInfoViewModel>
            {
                new ServersideSoftwareInfoViewModel { Name = "Bar Browser", Url = "https://bar.example/dl", Author = new Author { Url = "https://bar.example" } },
                new ServersideSoftwareInfoViewModel { Name = "Quill Mail", Url = "https://quill.example/dl", Author = new Author { Name = "Quill" } },
                new ServersideSoftwareInfoViewModel { Name = "Foo Editor", Url = "https://foo.example/dl" },
            };

            // Authors with only a URL or only a name do not stop the filter, and only the entry
            // named like the app is kept.
            Assert.Equal(new[] { "Foo Editor" }, new BigServerSideListFilter(app, entries).FilterServerSideList().Select(e => e.Name));
        }
    }
}
