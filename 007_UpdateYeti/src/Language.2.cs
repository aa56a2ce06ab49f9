using AlbeLix.Enums;
using AlbeLix.Interfaces;
using AlbeLix.Models;
using AlbeLix.Models.Attributes;
using AlbeLix.Tools;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Language;
using AlbeLix.Tools.ProcessTools;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UpdateYeti
{
    /// <summary>
    /// Each string property holds one interface text. Its DefaultValue attribute carries the
    /// English text and its German attribute the German one. LanguageFactory.FillInstance fills the
    /// properties for the current language, and PropertyChanged is raised for all of them so WPF
    /// bindings refresh.
    /// </summary>
    public class Language : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [German("Überwachte Programme")]
        [DefaultValue("Tracked programs")]
        public string TrackedPrograms { get; set; }

        [DefaultValue("No folders defined")]
        [German("Keine Ordner definiert")]
        public string KeinOrdner { get; set; }

        [DefaultValue("Choose folder containing installation")]
        [German("Installationen enthaltenen Ordner wählen")]
        public string ChooseAdditionalFolder { get; set; }

        [German("Weitere Verzeichnisse durchsuchen:")]
        [DefaultValue("Additional folders to scan:")]
        public string SettingsView_AdditionalDirectories { get; set; }

        [German("Damit der Updater automatisch nach Updates suchen kann, muss die Windows Aufgabenplanung aktiviert werden. Jetzt aktivieren? ")]
        [DefaultValue("To be able to find updates automatically, the Windows Task Schduler needs to be started. Start now?")]
        public string SchedulerStarten { get; set; }


        [German("Die Windows Aufgabenplanung wurde gestarted. Windows muss neu gestartet werden, damit die Änderungen wirksam werden. Jetzt neu starten?")]
        [DefaultValue("The Windows Task Schduler was started. Windows has to be restarted, so the changes get applied. Restart Windows now?")]
        public string BitteWindowsUndUpdaterNeuStarten { get; set; }

        [DefaultValue("To remove the program from the autostart, please allow the software to do so.")]
        [German("Um Sie aus dem Autostart auszutragen, benötigt das Programm eine Administrator-Freigabe.")]
        public string AdminMessage { get; set; }

        [DefaultValue("The free Adobe Reader application is needed to display the manual.")]
        [German("Sie benötigen den kostenlosen Adobe Reader, um das Handbuch anzuzeigen.")]
        public string AdobeReaderNeeded { get; set; }

        /// <summary>
        /// The placeholder is %1, not {0}; string.Format leaves %1 as it is.
        /// </summary>
        [DefaultValue("Please start the Windows Task Scheduler. Otherwise it is not possible to have %1 autostart to look for updates.")]
        [German("Bitte starten Sie den Windows Task Scheduler. Ansonsten ist es nicht möglich, %1 automatisch starten zu lassen, um täglich nach Updates zu suchen.")]
        public string StartUpdater { get; set; }

        [German("Download")]
        [DefaultValue("Download")]
        public string GoToAdobeWebsite { get; set; }

        [German("Jetzt von der Adobe Webseite herunterladen")]
        [DefaultValue("Download Adobe Reader from Adobes Website")]
        public string GoToAdobeWebsiteHintText { get; set; }

        [German("Kostenpflichtiges Update")]
        [DefaultValue("Paid update available")]
        public string UpdateIsAvailableButPaid { get; set; }

        [German("Es ist ein Update verfügbar, aber es ist kostenpflichtig")]
        [DefaultValue("An update is available, but it's not free to upgrade")]
        public string PaidUpdateAvailableComment { get; set; }

        [DefaultValue("Automatically up-to-date")]
        [German("Automatisch aktuell")]
        public string UpdateIsNotAvailableButAutoUpdate { get; set; }

        [DefaultValue("The application is up-to-date and cares for updates itself")]
        [German("Das Programm ist up-to-date und kümmert sich selbst um Aktualisierungen")]
        public string UpdateIsNotAvailableButAutoUpdateComment { get; set; }

        [DefaultValue("Full version installed")]
        [German("Vollversion installiert")]
        public string FullVersionRecognized { get; set; }

        [DefaultValue("Autoscan on")]
        [German("Autoscan an")]
        public string AddedAutostartAutomatically { get; set; }

        [German("Autoupdate verfügbar")]
        [DefaultValue("Autoupdate is available")]
        public string UpdateIsAvailableButAutoUpdate { get; set; }


        [German("Keine Ergebnisse gefunden, bitte suchen Sie mit dem Suchfeld oben.")]
        [DefaultValue("No Matches Found, please use the search to find an approriate software.")]
        public string NoMatchesFound { get; set; }

        [German("Es ist ein Update verfügbar, aber die Anwendung kümmert sich selbst um Updates")]
        [DefaultValue("An update is available, but the application handles updates itself")]
        public string UpdateAvailableButAutoUpdateComment { get; set; }

        [German("Update unpassend, ab jetzt ignorieren!")]
        [DefaultValue("Ignore this update!")]
        public string ExclamationTooltip { get; set; }

        [German("Ignorieren rückgängig machen")]
        [DefaultValue("Don't ignore this entry anymore")]
        public string UnignoreTooltip { get; set; }

        [DefaultValue("The update is a beta version or something I don't want! Ignore this update!")]
        [German("Das Update ist eine Beta-Version oder eine Version, auf die ich nicht updaten will! Version Ignorieren!")]
        public string BetaTooltip { get; set; }

        [German("Täglich Updates prüfen")]
        [DefaultValue("Check for updates daily")]
        public string SettingsView_AutostartEnabled { get; set; }

        [DefaultValue("Reset Ignored Updates")]
        [German("Ignorierte Updates anzeigen")]
        public string ResetIgnoredUpdates { get; set; }

        [DefaultValue("No internet connection. Retry?")]
        [German("Keine Internetverbindung. Neu laden?")]
        public string NoInternetRetry { get; set; }

        [German("Passendes Programm auf dem Server unbekannt. Bitte benutzen Sie die Suche oder wählen Sie die korrekte Anwendung aus.")]
        [DefaultValue("Don't know which serverside application to use, please use the search or select the correct application.")]
        public string NoLink { get; set; }

        [German("Danke für Ihre Hilfe. Wir werden versuchen, eventuell auftretende Probleme mit Hilfe Ihrer Logdaten zu analysieren und zu beheben.")]
        [DefaultValue("Thanks for your help. We will try to find and fix problems that our software might have on your system.")]
        public string ThanksForLogs { get; set; }

        [German("Logdatei an Obrotia schicken")]
        [DefaultValue("Send log to Obrotia")]
        public string SendLogsToObrotia { get; set; }

        [DefaultValue("Wrong Program!")]
        [German("Falsches Programm!")]
        public string WrongLinkText { get; set; }

        [German("Version stimmt nicht")]
        [DefaultValue("Version wrong")]
        public string WrongLocalVersionText { get; set; }

        [German("Updated sich selbst!")]
        [DefaultValue("Autoupdating!")]
        public string Selfupdating { get; set; }

        [German("Updated sich nicht selbst!")]
        [DefaultValue("Doesn't auto-update!")]
        public string NotSelfupdating { get; set; }

        [German("Kostenpflichtig!")]
        [DefaultValue("Paid Upgrade!")]
        public string PaidUpgrade { get; set; }

        [DefaultValue("Not a paid upgrade!")]
        [German("Nicht kostenpflichtig!")]
        public string NotPaidUpgrade { get; set; }

        [German("Richtige Verknüpfung")]
        [DefaultValue("Correct Connection")]
        public string VoteForThisConnection { get; set; }

        [German("Das ist die richtige Verknüpfung!")]
        [DefaultValue("This is the correct software link!")]
        public string VoteConnectionTooltip { get; set; }

        [DefaultValue("The link is correct, but the software autoupdates, so this should not be shown.")]
        [German("Das ist die richtige Software, aber diese Updated sich selbst.")]
        public string AutoupdateTooltip { get; set; }

        [DefaultValue("This software is marked as auto-updating, but it really isn't!")]
        [German("Angelich updated sich die Software selbst, das stimmt aber nicht!")]
        public string NotAutoupdateTooltip { get; set; }

        [DefaultValue("This is not the software that should be linked here!")]
        [German("Das ist die falsche Software!")]
        public string WrongLinkTooltip { get; set; }

        [DefaultValue("The version on my computer was not recognized correctly, or I have a full version but the link leads to a free version which is a downgrade")]
        [German("Die richtige Version auf meinem Computer wurde nicht erkannt, oder ich habe eine Vollversion und der Link führt zu einer kostenlosen Version, also einem downgrade.")]
        public string WrongVersionTooltip { get; set; }

        [DefaultValue("This is the correct software, but it is a paid upgrade and not a free update Or it's a free software while the paid version is installed.")]
        [German("Das ist zwar die richtige Software, aber das Upgrade ist nicht kostenlos. Oder es ist eine freie Version, aber die Vollversion ist installiert.")]
        public string PaidUpgradeTooltip { get; set; }

        [German("Angeblich ein kostenpflichtiges Upgrade, es ist aber ein kostenloses Update.")]
        [DefaultValue("Says it's a paid upgrade, but that is not correct as the update is free.")]
        public string NotPaidUpgradeTooltip { get; set; }

        [German("Änderung vorschlagen")]
        [DefaultValue("Propose a change")]
        public string Abstimmen { get; set; }

        [DefaultValue("Open website")]
        [German("Webseite öffnen")]
        public string WeblinkTooltipText { get; set; }

        [DefaultValue("Download from website")]
        [German("Von Webseite downloaden")]
        public string UpdateTooltipText { get; set; }

        [DefaultValue("This is the correct software")]
        [German("Dieses Programm ist gemeint")]
        public string LinkThisApplication { get; set; }

        [German("Programm-Webseite öffnen")]
        [DefaultValue("Visit application website")]
        public string VisitApplicationWebsite { get; set; }

        [German("Unverknüpftes Programm mit Web-Datenbank verknüpfen")]
        [DefaultValue("Link software to web database")]
        public string LinkTooltipText { get; set; }

        [German("Details konfigurieren")]
        [DefaultValue("Configure details and linking")]
        public string DetailsTooltipText { get; set; }

        [DefaultValue("Configure details and linking")]
        [German("Details einstellen und Fehler melden")]
        public string StopTooltipText { get; set; }

        [DefaultValue("Search term or URL")]
        [German("Suchbegriff oder URL")]
        public string SearchFilterButtonText { get; set; }

        [DefaultValue("BACK TO UPDATES")]
        [German("ZURÜCK ZUR ÜBERSICHT")]
        public string BackToOverview { get; set; }

        [DefaultValue("Working ...")]
        [German("Arbeite ...")]
        public string Working { get; set; }

        [German("Offizieller Eintrag")]
        [DefaultValue("Official Entry")]
        public string ServerEntry { get; set; }

        [German("Lokal verknüpft")]
        [DefaultValue("Locally linked")]
        public string LocallyLinkedMessage { get; set; }

        [German("Lokale Verknüpfung entfern")]
        [DefaultValue("Local link removed")]
        public string LocallyUnLinkedMessage { get; set; }

        [German("Verknüpfung gewählt")]
        [DefaultValue("Voted for link")]
        public string VotedForLinksMessage { get; set; }

        [German("Scheinbar ist der Windows Task Scheduler nicht aktiviert. Ohne diesen ist es nicht möglich, dass sich der Updater automatisch startet. Diese Nachricht weiterhin anzeigen?")]
        [DefaultValue("It seems that the Windows Task Scheduler is not startet. Please start it if you want to enable the updater to automatically find updates. Show this message again?")]
        public string NoTaskSchedulerItSeems { get; set; }

        [German("Version")]
        [DefaultValue("Version")]
        public string Version { get; set; }

        [German("Abgestimmt: Datenfehler")]
        [DefaultValue("Voted: Wrong connection")]
        public string VotedWrongConnectionMessage { get; set; }

        [DefaultValue("VotedWrongVersionMessage")]
        [German("Abgestimmt: Versionsfehler")]
        public string VotedWrongVersionMessage { get; set; }

        [German("Abgestimmt: kostenpflichtig")]
        [DefaultValue("Voted: Paid Upgrade")]
        public string VotedPaidUpgradeMessage { get; set; }

        [German("Abgestimmt: Autoupdate")]
        [DefaultValue("Voted: Autoupdating")]
        public string VotedSelfUpdatingMessage { get; set; }

        [German("Anwendungsname")]
        [DefaultValue("Application Name")]
        public string ApplicationName { get; set; }

        [German("Hersteller")]
        [DefaultValue("Publisher")]
        public string PublisherName { get; set; }

        [DefaultValue("Installation size")]
        [German("Installationsgröße")]
        public string FileSize { get; set; }

        [German("Setup-Größe")]
        [DefaultValue("Setup size")]
        public string SetupSize { get; set; }

        [German("Ihre Version")]
        [DefaultValue("Your Version")]
        public string YourVersion { get; set; }

        [DefaultValue("Server Version")]
        [German("Server Version")]
        public string ServerVersion { get; set; }

        [German("Diese Version ignorieren")]
        [DefaultValue("Ignore this version")]
        public string IgnoreVersion { get; set; }

        [DefaultValue("New Version")]
        [German("Neue Version")]
        public string NeueVersion { get; set; }

        [DefaultValue("Go to web-login")]
        [German("Zum Login-Bereich")]
        public string GoToWebLoginArea { get; set; }

        [DefaultValue("Open a browser to download the file from login area")]
        [German("Browser öffnen, um die Datei aus dem Login-Bereich herunterzuladen")]
        public string DownloadFromLoginAreaTooltip { get; set; }

        [DefaultValue("Ensure that this program can access the internet, then click here to try again.")]
        [German("Bitte stellen Sie sicher, dass dieses Programm das Internet erreichen kann, klicken Sie dann auf 'Nochmal versuchen'")]
        public string EnsureInternetWorksThenTryAgain { get; set; }

        [DefaultValue("Language files were updated!")]
        [German("Die Sprachdateien wurde aktualisiert!")]
        public string LanguageFileUpdated { get; set; }

        [German("Problem beim Zugriff auf das Internet. Vielleicht ein Firewall-Problem?")]
        [DefaultValue("Problem accessing the internet - did you prevent access to the internet with a firewall?")]
        public string NetworkIssueText { get; set; }

        [German("Noch einmal versuchen")]
        [DefaultValue("Try again")]
        public string TryAgain { get; set; }

        [DefaultValue("Ignore this type of notification next time")]
        [German("Diesen Hinweis beim nächsten Mal ignorieren")]
        public string IgnoreThisTypeOfNotification { get; set; }

        /// <summary>
        /// Format template, e.g. with "2.1" it gives "Ignore version 2.1 when automatically looking
        /// for updates".
        /// </summary>
        [DefaultValue("Ignore version {0} when automatically looking for updates")]
        [German("Version {0} ignorieren, wenn automatisch nach Updates gesucht wird")]
        public string IgnoreVersionXwhenLookingForAutoUpdates { get; set; }

        [German("Bitte bestätigen Sie")]
        [DefaultValue("Please confirm")]
        public string ConfirmAction { get; set; }

        [DefaultValue("Close the program, download the update and install it")]
        [German("Jetzt das Programm beenden und das Update herunterladen und installieren")]
        public string InstallButtonTooltip { get; set; }

        [DefaultValue("Free Update available!")]
        [German("Kostenloses Update verfügbar!")]
        public string UpdateAvailable { get; set; }

        [German("Update verfügbar!")]
        [DefaultValue("Update available!")]
        public string UpdateAvailableFull { get; set; }

        [DefaultValue("Install")]
        [German("Update installieren")]
        public string InstallUpdate { get; set; }

        /// <summary>
        /// Both placeholders are {0}, so a single format argument appears twice, e.g. "The
        /// application X is running. Do you want to terminate it and open X again?".
        /// </summary>
        [DefaultValue("The application {0} is running. Do you want to terminate it and open {0} again?")]
        [German("The Anwendung {0} läuft noch. Wollen Sie diese beenden und {0} erneut öffnen?")]
        public string IsRunning { get; set; }

        [DefaultValue("Sorry, the 30 days test period is up. Please buy the full version if you would like to continue using it.")]
        [German("Die 30 Tage der Testversion sind abgelaufen. Bitte kaufen Sie das Programm, wenn Sie es weiter verwenden wollen.")]
        public string Sorry30daysUp { get; set; }

        [German("Handbuch")]
        [DefaultValue("Manual")]
        public string Manual { get; set; }

        [German("Einstellungen")]
        [DefaultValue("Settings")]
        public string MainWindow_Settings { get; set; }

        [DefaultValue("Close")]
        [German("Schließen")]
        public string MainWindow_Close { get; set; }

        [German("Weiter")]
        [DefaultValue("Next")]
        public string Next { get; set; }

        [German("Ja")]
        [DefaultValue("Yes")]
        public string MsgBox_Yes { get; set; }

        [German("Nein")]
        [DefaultValue("No")]
        public string MsgBox_No { get; set; }

        [German("OK")]
        [DefaultValue("OK")]
        public string MsgBox_OK { get; set; }

        [German("Abbrechen")]
        [DefaultValue("Cancel")]
        public string MsgBox_Cancel { get; set; }

        [German("Einstellungen")]
        [DefaultValue("Settings")]
        public string SettingsView_Title { get; set; }

        [DefaultValue("Language")]
        [German("Sprache")]
        public string SettingsView_Language { get; set; }

        [DefaultValue("Search for update")]
        [German("Jetzt nach Updates suchen")]
        public string SettingsView_CheckForUpdates { get; set; }

        [DefaultValue("Empty")]
        [German("Leer")]
        public string Empty { get; set; }

        [German("Fehler")]
        [DefaultValue("Error")]
        public string Error { get; set; }

        [DefaultValue("Installed Software")]
        [German("Installierte Software")]
        public string InstalledSoftware { get; set; }

        [German("Update verfügbar. Programm schließen und installieren?")]
        [DefaultValue("Update available. Close program and install now?")]
        public string UpdateNowMessage { get; set; }

        [DefaultValue("Update URL {0} is not reachable at the moment")]
        [German("Die Update URL {0} ist momentan nicht erreichbar.")]
        public string UpdateUrlNotReachable { get; set; }

        [German("Es wurde kein Update gefunden.")]
        [DefaultValue("No update was found.")]
        public string NoUpdateFound { get; set; }

        [German("Unbekannt")]
        [DefaultValue("Unknown")]
        public string Unknown { get; set; }

        [DefaultValue("Up-to-date")]
        [German("Aktuell")]
        public string Updated { get; set; }

        [DefaultValue("Update is available")]
        [German("Update verfügbar")]
        public string UpdateIsAvailable { get; set; }

        [German("Kostenlose Updates verfügbar")]
        [DefaultValue("Free updates available")]
        public string UpdateAvailableComment { get; set; }

        [German("Neue Updates verfügbar")]
        [DefaultValue("New updates available")]
        public string NewUpdatesAvailable { get; set; }

        [German("Unidentifizierbare Software")]
        [DefaultValue("Unidentified software")]
        public string ProgramsUnidentifiedComment { get; set; }

        [German("Neueste Version installiert")]
        [DefaultValue("Newest version installed")]
        public string UpdatedComment { get; set; }

        [DefaultValue("Show in {0}")]
        [German("In {0} anzeigen")]
        public string Show { get; set; }

        [DefaultValue("Automatically update {0}")]
        [German("{0} automatisch updaten")]
        public string SettingsView_AutomaticallyLookForUpdates { get; set; }

        [DefaultValue("Sorry, this feature to look for new updates in the background is only available in the paid version, UpdateYeti Plus")]
        [German("Die Funktion, neue Updates im Hintergrund zu erkennen, ist leider nur in der UpdateYeti Plus Version enthalten, die nur für Spender zugänglich ist.")]
        public string OnlyInFullVersion { get; set; }

        [German("Bitte Spenden Sie!")]
        [DefaultValue("Please donate!")]
        public string Buy_Title { get; set; }

        [German("Helfen Sie mit einer Spende, dass wir den UpdateYeti weiterentwickeln können.")]
        [DefaultValue("Help us to update UpdateYeti with a small donation.")]
        public string Buy_InfoText { get; set; }

        [German("Wenn Sie nur ein bisschen Geld spenden, können wir die Entwicklung vom UpdateYeti weiterführen und Sie bekommen die Pro-Version als kleines Dankeschön.")]
        [DefaultValue("If you donate just a little money, we can continue working on the software and you'll get the UpdateYeti-Pro-Version as a small thankyou!")]
        public string Buy_InfoText2 { get; set; }

        [German("Ja!")]
        [DefaultValue("Yes!")]
        public string Buy_YesTitle { get; set; }

        [German("Jetzt spenden und die Weiterentwicklung von UpdateYeti unterstützen!")]
        [DefaultValue("Donate now and directly support the development of UpdateYeti!")]
        public string Buy_YesText { get; set; }

        [German("Nein")]
        [DefaultValue("No")]
        public string Buy_NoTitle { get; set; }

        [German("Die Weiterentwicklung von UpdateYeti ist mir egal")]
        [DefaultValue("I don't care about the development of UpdateYeti")]
        public string Buy_NoText { get; set; }

        public string GetBuyLink()
        {
            try
            {
                // The settings property name is the prefix plus the language code, e.g.
                // "BuyLink_de" for German. A missing property makes GetProperty return null and
                // GetValue throw, and a non-string value makes the cast throw. Both end in the
                // catch and an empty string.
                return (string)typeof(Properties.Settings).GetProperty("BuyLink_" + GetLanguageShortLettersLowercase()).GetValue(C.S, null);
            }
            catch (Exception) { return string.Empty; }
        }

        public string GetProgramWebsiteLink()
        {
            try
            {
                // Same lookup as GetBuyLink with the "WebsiteLink_" prefix; any failure yields an
                // empty string.
                return (string)typeof(Properties.Settings).GetProperty("WebsiteLink_" + GetLanguageShortLettersLowercase()).GetValue(C.S, null);
            }
            catch (Exception) { return string.Empty; }

        }

        public string GetCompanyWebsiteLink()
        {
            try
            {
                // Same lookup with the "WebSiteCompany_" prefix; any failure yields an empty
                // string.
                return (string)typeof(Properties.Settings).GetProperty("WebSiteCompany_" + GetLanguageShortLettersLowercase()).GetValue(C.S, null);
            }
            catch (Exception) { return string.Empty; }
        }

        public string GetManualName()
        {
            try
            {
                // E.g. "ManualName_en" when English is selected.
                var name = "ManualName_" + GetLanguageShortLettersLowercase();

                var value = (string)typeof(Properties.Settings).GetProperty(name).GetValue(C.S, null);

                return value;
            }
            catch (Exception)
            {
                // Any lookup failure, including no setting for the current language, reads as "no
                // manual"; HasManual depends on this.
                return string.Empty;
            }
        }

        /// <summary>
        /// Evaluated on every read, so it follows the current language. It is part of m_properties,
        /// so bindings to it are re-read after each language change.
        /// </summary>
        public bool HasManual { get { return !String.IsNullOrEmpty(GetManualName()); } }

        public string VersionInfo { get { return C.VersionInfo; } }

        /// <summary>
        /// Shared by all instances; held during construction and the initial fill.
        /// </summary>
        public static object LanguageLock = new object();
        private static Language _instance;
        public static Language Instance
        {
            get
            {
                // Lazy creation. The constructor also assigns _instance, so once any Language has
                // been built this branch is skipped.
                if (_instance == null)
                {
                    // Unit tests have no running WPF application to look the resource up in, so a
                    // plain instance is built.
                    if (ProcessHelper.IsInUnitTestMode)
                    {
                        _instance = new Language();
                    }
                    else
                    {
                        // FindResource throws when "static_language" is not in the application
                        // resources, and the cast throws if the resource is not a Language.
                        _instance = (Language)App.Instance.FindResource("static_language");
                    }
                }

                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        public LanguageInfo LanguageInfo
        {
            get
            {
                // The as-cast gives null when there is no current language or it is not a
                // LanguageInfo.
                return AlbeLix.Tools.Application.Static.LanguageManager.CurrentLanguage as LanguageInfo;
            }
        }

        public bool IsEnglish()
        {
            // The comparison alone already returns false for null; the empty check only
            // short-circuits that case.
            return !String.IsNullOrEmpty(GetLanguageShortLettersLowercase()) && GetLanguageShortLettersLowercase() == "en";
        }

        public bool IsGerman()
        {
            return !String.IsNullOrEmpty(GetLanguageShortLettersLowercase()) && GetLanguageShortLettersLowercase() == "de";
        }

        public static bool IsGermanStatic()
        {
            // Goes through Instance, so calling it can create the singleton.
            return !String.IsNullOrEmpty(Instance.GetLanguageShortLettersLowercase()) && Instance.GetLanguageShortLettersLowercase() == "de";
        }


        public string GetLanguageShortLettersLowercase()
        {
            // Null when no language is selected yet or it has no culture name. The link getters
            // then look up a bare prefix, and IsEnglish and IsGerman return false.
            if (AlbeLix.Tools.Application.Static.LanguageManager.CurrentLanguage == null || AlbeLix.Tools.Application.Static.LanguageManager.CurrentLanguage.LanguageCultureName == null) return null;
            // The whole culture name is lowercased and returned, not only its first letters. "EN"
            // gives "en", but "de-DE" gives "de-de", which IsGerman does not count as German.
            return AlbeLix.Tools.Application.Static.LanguageManager.CurrentLanguage.LanguageCultureName.ToLower();
        }

        static Language()
        {
            // A static constructor runs once before the first instance is built or any static
            // member is used. The converter is therefore pointed at this type before any binding
            // formats text through it.
            PritaNix.Converters.StringToLocalizedStringFormatConverter.DefaultLanguageTypeToApplyToConversions = typeof(Language);
        }
        /// <summary>
        /// Field initializers run before the constructor body, so this list is ready when the
        /// constructor first notifies. It holds every public instance property, including
        /// HasManual, VersionInfo and LanguageInfo, so those bindings are refreshed on a language
        /// change too.
        /// </summary>
        private string[] m_properties = typeof(Language).GetProperties(BindingFlags.Instance | BindingFlags.Public).Select(item => item.Name).ToArray();
        public Language()
        {

            // Serialises construction and the initial fill across threads. The refill in the
            // change handler runs outside this lock.
            lock (LanguageLock)
            {
                try
                {
                    AlbeLix.Tools.Language.LanguageFactory.FillInstance(typeof(Language), this);

                }
                catch (Exception ex)
                {
                    // The new exception carries only the stack trace text as its message. The
                    // inner exception and the original exception type are not attached.
                    throw new ApplicationException(ex.StackTrace);
                }
                allPropertyChanged();

                // Every constructed instance replaces the singleton, including one created through
                // the application resources. Instance then returns the most recently built object.
                _instance = this;

                // In the designer no handler is attached, so the texts stay as filled here.
                if (!ProcessHelper.IsInDesignMode)
                {
                    // The handler captures this on a static event. The event therefore keeps every
                    // Language ever built reachable, and each one is refilled and re-notified on
                    // every language change.
                    AlbeLix.Tools.Application.Static.LanguageManager.CurrentLanguageChanged += (param0, param1) =>
                    {
                        // Refill first and notify second. Raising the events before the refill
                        // would make bindings read the texts of the previous language.
                        AlbeLix.Tools.Language.LanguageFactory.FillInstance(typeof(Language), this);
                        allPropertyChanged();
                    };
                }
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Raises one event per name in m_properties. With no subscribers each call does nothing.
        /// </summary>
        private void allPropertyChanged()
        {
            foreach (var property in m_properties)
            {
                NotifyPropertyChanged(property);
            }
        }
    }
}
