using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlbeLix.Interfaces;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Language;
using ApiServer;
using GarmeTo;
using PelbeLio.ApiDefaults;
using PritaNix;
using PritaNix.Controls.NotifyIcon;
using Xunit;

namespace UpdateYeti.Tests
{
    /// <summary>
    /// Shares the collection so it never runs alongside other tests that change the global language
    /// manager.
    /// </summary>
    [Collection("AlbeLix settings")]
    public class LanguageTests
    {
        [Fact]
        public void ManagerReadsTheLanguageFilesOfItsFolderAndSwitchesBetweenThem()
        {
            var folder = TestEnvironment.NewFolder();
            var german = new LanguageInfo { Name = "Deutsch", Version = 2, LanguageCultureName = "de-DE", LanguageCultureString = "Deutsch (Deutschland)" };
            german.Entries["AbCore.PritaNix.Yes"] = "Ja";
            var english = new LanguageInfo { Name = "English", Version = 3, LanguageCultureName = "en-GB", LanguageCultureString = "English (United Kingdom)" };
            english.Entries["AbCore.PritaNix.Yes"] = "Yes";
            AbFlexTrans.WriteToFile(german, Path.Combine(folder, "de.lang"));
            AbFlexTrans.WriteToFile(english, Path.Combine(folder, "en.uk.lang"));
            // A file without the .lang ending must be neither read as a language nor removed by
            // DeleteDownloadedLangFiles.
            File.WriteAllText(Path.Combine(folder, "info.plist.zip"), "not a language");

            var manager = new AbFlexTrans(folder);

            // Only the two .lang files count as languages.
            Assert.Equal(new[] { "Deutsch", "English" }, manager.AllLanguages.Select(l => l.Name));
            var readBack = (LanguageInfo)manager.GetLanguage("Deutsch");
            // FileName holds the bare file name, without the folder.
            Assert.Equal(new object[] { 2, "de-DE", "Deutsch (Deutschland)", "de.lang", "Ja" },
                new object[] { readBack.Version, readBack.LanguageCultureName, readBack.LanguageCultureString, readBack.FileName, readBack.GetEntry("AbCore.PritaNix.Yes") });
            // A key with no entry gives null, not the key itself.
            Assert.Null(readBack.GetEntry("AbCore.PritaNix.No"));

            var changedTo = new List<object>();
            // The sender of CurrentLanguageChanged is the language just set, and the event fires
            // on each change.
            manager.CurrentLanguageChanged += (sender, e) => changedTo.Add(sender);
            manager.CurrentLanguage = manager.GetLanguage("English");
            manager.CurrentLanguage = readBack;
            Assert.Equal(new object[] { manager.GetLanguage("English"), readBack }, changedTo);
            Assert.Equal("Ja", manager.CurrentLanguage.GetEntry("AbCore.PritaNix.Yes"));

            // Only the .lang files are deleted.
            manager.DeleteDownloadedLangFiles();
            Assert.Equal(new[] { "info.plist.zip" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        }

        [Fact]
        public void PritaNixTextsComeFromTheCurrentLanguageElseFromTheGermanOrDefaultText()
        {
            var folder = TestEnvironment.NewFolder();
            var german = new LanguageInfo { Name = "Deutsch", Version = 1, LanguageCultureName = "de-DE" };
            german.Entries["AbCore.PritaNix.Yes"] = "Jawohl";
            var english = new LanguageInfo { Name = "English", Version = 1, LanguageCultureName = "en-GB" };
            english.Entries["AbCore.PritaNix.Yes"] = "Yep";
            AbFlexTrans.WriteToFile(german, Path.Combine(folder, "de.lang"));
            AbFlexTrans.WriteToFile(english, Path.Combine(folder, "en.uk.lang"));
            var manager = new AbFlexTrans(folder);
            Static.LanguageManager = manager;
            manager.CurrentLanguage = manager.GetLanguage("Deutsch");
            // Clearing Instance makes the next read rebuild the texts from the current language.
            // "No" has no entry, so "Nein" is the German default.
            LanguageStrings.Instance = null;

            Assert.Equal(new[] { "Jawohl", "Nein" }, new[] { LanguageStrings.Instance.Yes, LanguageStrings.Instance.No });

            // The texts are refilled when the language changes, in the instance the views are bound to.
            var bound = LanguageStrings.Instance;
            var changed = new List<string>();
            bound.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // English has no "No" entry either, so that text falls back to "No".
            manager.CurrentLanguage = manager.GetLanguage("English");
            Assert.Equal("Yep", bound.Yes);
            Assert.Contains("Yes", changed);
            Assert.Equal(new[] { "Yep", "No" }, new[] { LanguageStrings.Instance.Yes, LanguageStrings.Instance.No });
        }

        [Fact]
        public void LanguageDownloadedFromTheServerGivesTheTextsOnceChosen()
        {
            using (var server = new StandIn())
            {
                // A German Windows without language files asks for German; the start's texts are
                // built on that manager.
                Static.LanguageManager = new AbFlexTrans(TestEnvironment.NewFolder()) { CurrentLanguage = new LanguageInfo { LanguageCultureName = "de-DE" } };
                // Reading Instance here builds the texts before any language has been downloaded.
                Assert.NotNull(LanguageStrings.Instance);
                server.Start(GarmeToTests.FreePort());
                AlbeLix.Properties.Settings.Default.GarmeToUrl = server.BaseUrl + "/api/";
                var settings = ApiDefaults.DefaultSettings();
                settings.UiNotifications = false;
                var call = new GarmeToCall(settings);
                // The default response execution is what handles the server's language commands.
                call.ResponseExecution = ApiDefaults.DefaultResponseExecution(settings);
                call.Call();

                // Every language of the server arrives; the settings window chooses on the manager
                // that the download left, and the texts follow it. Language needs WPF, so its texts
                // are read as C's manual balloon reads them.
                var manager = Static.LanguageManager;
                // Both of the server's languages are now known to the manager.
                Assert.Equal(new[] { "Deutsch", "English" }, manager.AllLanguages.Select(l => l.Name));
                manager.CurrentLanguage = manager.GetLanguage("English");
                Assert.Equal("The server cannot be reached.", LanguageStrings.Instance.NetworkIssueText);
                manager.CurrentLanguage = manager.GetLanguage("Deutsch");
                var balloon = new BalloonModel();
                // Maps the balloon's ButtonText field to the Language key GoToAdobeWebsite.
                balloon.LocalizeVMFields(typeof(Language), new Dictionary<string, string> { { "ButtonText", "GoToAdobeWebsite" } });

                Assert.Equal(new[] { "Der Server ist nicht erreichbar.", "Herunterladen" }, new[] { LanguageStrings.Instance.NetworkIssueText, balloon.ButtonText });
            }
        }
    }
}
