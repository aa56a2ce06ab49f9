/*
 * Holds the updater's user-facing texts as string properties and exposes them to the UI through
 * INotifyPropertyChanged. Each property carries an English DefaultValue and a German attribute
 * text. A shared instance comes from the application resources, or is a fresh object in unit-test
 * mode. Building an instance hands it to LanguageFactory.FillInstance, raises a change for every
 * public property, and repeats both whenever LanguageManager reports a language change. Translate
 * resolves a key by property name: first the current language's entry, then the property's value,
 * then the attribute texts. The link getters build a Settings property name from the current
 * culture code and read it by reflection.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using AlbeLix.Models;
using AlbeLix.Models.Attributes;
using static AlbeLix.Tools.Application.Static;
using AlbeLix.Tools.Language;
using AlbeLix.Tools.ProcessTools;
using PritaNix.Converters;
using UpdateYeti.Properties;

namespace UpdateYeti
{
    public partial class Language : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Instance. It is set lazily by the getter and also by every constructor
        /// run, so the most recently built Language becomes the shared one.
        /// </summary>
        private static Language _instance;
        /// <summary>
        /// Lock object shared by all instances and created in the static constructor. The instance
        /// constructor holds it for the whole fill, so two constructions never populate at the same
        /// time.
        /// </summary>
        public static object LanguageLock;

        /// <summary>
        /// Runs once before the type is first used, so LanguageLock already exists when any
        /// constructor tries to lock on it.
        /// </summary>
        static Language ()
        {
            LanguageLock = new object ();
            //It's easier that way, and we can use this for translations as well, so it's no performance problem
            StringToLocalizedStringFormatConverter.DefaultLanguageTypeToApplyToConversions = typeof (Language);
        }

        /// <summary>
        /// From here on, each string property name is a lookup key. Translate finds it with
        /// GetProperty by exact, case-sensitive name, so renaming a property changes its key, and
        /// callers still using the old name get "&lt;Key&gt; not a String". DefaultValue holds the
        /// English text and the German attribute holds the German one.
        /// </summary>
        [DefaultValue("The setup can repair your font files and needs administrator rights. Please allow the repair activity.")]
        [German("Das Setup kann die Spachdateien nur mit Administrator-Rechten reparieren. Bitte erlaube die Reperatur.")]
        public string NeedsAdminPrivs { get; set; }

        /// <summary>
        /// Both language versions keep one {0} slot. If this text goes through string.Format, the
        /// call needs at least one argument or it throws FormatException, and a translation must
        /// keep the slot.
        /// </summary>
        [DefaultValue ("A font file on your system seems to be broken: {0}. Try to fix the font file?")]
        [German("Eine Schriftart auf Deinem System scheint defekt zu sein: {0}. Versuchen, diese zu reparieren?")]
        public string BrokenFontTryToFix { get; set; }

        [DefaultValue ("The application might not work normally, as maintainance work is currently performed on the server.")]
        [German("Es werden gerade Wartungsarbeiten am Server durchgeführt. Die Anwendung funktioniert evtl. momentan nicht.")]
        public string MaintainanceMessage { get; set; }

        [DefaultValue ("Ensure that this program can access the internet, then click here to try again.")]
        [German("Bitte stelle sicher, dass dieses Programm das Internet erreichen kann, klicke dann auf 'Nochmal versuchen'")]
        public string EnsureInternetWorksThenTryAgain { get; set; }

        /// <summary>
        /// Worded as a yes/no question, like HardUpdateIgnore below. Any new translation should
        /// stay a question so the dialog's Yes and No texts still fit it.
        /// </summary>
        [DefaultValue ("A critical error in the software requires an update. Do you want to update now?")]
        [German("Ein kritischer Fehler in dem Programm erfordert ein Update. Möchtest Du jetzt updaten?")]
        public string HardUpdate { get; set; }

        [DefaultValue ("Do you want to ignore this update message in the future?")]
        [German ("Diese Update-Nachricht in Zukunft ignorieren?")]
        public string HardUpdateIgnore { get; set; }

        [DefaultValue ("New Version")]
        [German ("Neue Version")]
        public string NeueVersion { get; set; }

        [DefaultValue ("Close the program, download the update and install it")]
        [German ("Jetzt das Programm beenden und das Update herunterladen und installieren")]
        public string InstallButtonTooltip { get; set; }

        /// <summary>
        /// Has a {0} slot in both languages. Supplying the version text there keeps the English and
        /// German sentences aligned, because the slot sits in a different position in each.
        /// </summary>
        [DefaultValue ("Ignore version {0} when automatically looking for updates")]
        [German ("Version {0} ignorieren, wenn automatisch nach Updates gesucht wird")]
        public string IgnoreVersionXwhenLookingForAutoUpdates { get; set; }

        [DefaultValue("Please confirm")]
        [German("Bitte bestätige")]
        public string ConfirmAction { get; set; }

        [DefaultValue("Open a browser to download the file from login area")]
        [German("Browser öffnen, um die Datei aus dem Login-Bereich herunterzuladen")]
        public string DownloadFromLoginAreaTooltip { get; set; }
        [DefaultValue("Go to web-login")]
        [German("Zum Login-Bereich")]
        public string GoToWebLoginArea { get; set; }

        [DefaultValue ("Language files were updated!")]
        [German ("Die Sprachdateien wurde aktualisiert!")]
        public string LanguageFileUpdated { get; set; }

        [DefaultValue ("Add this comment")]
        [German ("Diesen Kommentar hinzufügen")]
        public string AddCommentButtonText { get; set; }

        [DefaultValue("Please tell us, how we might be able to reproduce this problem.")]
        [German ("Bitte gib uns Hinweise, wie wir den Fehler reproduzieren können.")]
        public string PleaseCommentText { get; set; }

        [DefaultValue ("Comment was added. Send now?")]
        [German ("Kommentar wurde hinzugefügt. Jetzt abschicken?")]
        public string CommentAdded { get; set; }

        [DefaultValue ("Ignore this type of notification")]
        [German ("Diese Art von Benachrichtigung ignorieren")]
        public string IgnoreThisTypeOfNotification { get; set; }

        [DefaultValue ("Copied to clipboard")]
        [German ("In die Zwischenablage kopiert")]
        public string CopiedToClipboard { get; set; }

        [DefaultValue ("Share now:")]
        [German ("Jetzt teilen:")]
        public string ShareNow { get; set; }

        [DefaultValue("Install")]
        [German("Update installieren")]
        public string InstallUpdate { get; set; }
       
        [DefaultValue("If you like this program, you can like our Facebook page or follow us on Twitter. /r/n /r/n There we also offer special discount prices and inform about new programs.")]
        [German ("Wenn Dir das Programm gefällt, zeig dies doch auf unserer Facebook Seite. ")]
        public string SocialText { get; set; }

        [DefaultValue ("Try again")]
        [German ("Noch einmal versuchen")]
        public string TryAgain { get; set; }

        [DefaultValue ("Ignore this version")]
        [German ("Diese Version ignorieren")]
        public string IgnoreVersion { get; set; }

        [DefaultValue ("Update available")]
        [German ("Update verfügbar")]
        public string UpdateAvailable { get; set; }

        [DefaultValue("Update available!")]
        [German("Update verfügbar!")]
        public string UpdateAvailableFull { get; set; }

        [DefaultValue ("Registration was successful. The application is unlocked.")]
        [German ("Registrierung gelungen. Die Software ist freigeschaltet!")]
        public string RegistrationSuccessfulAppFree { get; set; }

        [DefaultValue("Angebot öffnen")]
        [German("Angebot öffnen")]
        public string GoToPromotionUrl { get; set; }

        [DefaultValue ("An internal error has occurred. Automatically report it to Obrotia?")]
        [German ("Es ist ein interner Fehler aufgetreten. Automatisch an Obrotia melden?")]
        public string ErrorHappened { get; set; }

        [DefaultValue("Send error report")]
        [German ("Fehlerbericht absenden")]
        public string SendBugReport { get; set; }

        /// <summary>
        /// Close and MainWindow_Close are separate keys with the same texts. Changing one leaves
        /// the other as it is, so both need editing to keep the UI consistent.
        /// </summary>
        [DefaultValue ("Close")]
        [German ("Schließen")]
        public string Close { get; set; }

        [DefaultValue ("Thanks for reporting this error, we will try to fix it as soon as possible!")]
        [German ("Danke für das Melden des Problems, wird werden versuchen, es möglichst schnell zu beheben!")]
        public string ThanksForReportingBug { get; set; }

        [DefaultValue ("Cannot access the Internet")]
        [German ("Kann nicht auf das Internet zugreifen")]
        public string NetworkIssueText { get; set; }

        /// <summary>
        /// Ok and MsgBox_OK are separate keys whose default texts differ in letter case ("Ok"
        /// versus "OK"). Which one appears depends on which key a view reads.
        /// </summary>
        [DefaultValue ("Ok")]
        [German ("Ok")]
        public string Ok { get; set; }

        [DefaultValue ("Cancel")]
        [German ("Abbrechen")]
        public string Cancel { get; set; }

        /// <summary>
        /// Yes and No duplicate MsgBox_Yes and MsgBox_No further down. Each pair is looked up
        /// independently by name.
        /// </summary>
        [DefaultValue ("Yes")]
        [German ("Ja")]
        public string Yes { get; set; }

        [DefaultValue ("No")]
        [German ("Nein")]
        public string No { get; set; }

        [DefaultValue("Do you really want to reboot your computer?")]
        [German("Willst Du den Computer wirklich neu starten?")]
        public string RestartComputer { get; set; }

        [DefaultValue ("Comment")]
        [German ("Kommentar")]
        public string Comment { get; set; }

        [DefaultValue ("We don't know this software yet.")]
        [German ("Diese Software kennen wir noch nicht.")]
        public string DontKnowSoftwareYet { get; set; }

        [DefaultValue ("Loading suggestions...")]
        [German ("Lade Vorschläge...")]
        public string LoadingSuggestions { get; set; }

        [DefaultValue ("Install Update Agent?")]
        [German ("Update Agent installieren?")]
        public string InstallAgent { get; set; }

        [DefaultValue ("Please install Obrotia Update Agent, so the program can be updated. Install now?")]
        [German ("Bitte Obrotia Update Agent installieren, damit wir das Programm updaten können. Jetzt installieren?")]
        public string PleaseInstallAgentToUpdateInstallNow { get; set; }

        [DefaultValue ("Can't download the setup https://downloads.example/updater.exe, please check your internet connection.")]
        [German ("Kann das Setup https://downloads.example/updater.exe nicht herunterladen, bitte die Verbindung überprüfen.")]
        public string CantDownloadPleaseCheckConnection { get; set; }

        [DefaultValue ("Download failed!")]
        [German ("Download fehlgeschlagen!")]
        public string DownloadFailed { get; set; }

        [DefaultValue("Ignore this entry in the overview")]
        [German("Den Eintrag soll ignoriert werden in der Übersicht")]
        public string IgnoreEntryTooltip { get; set; }

        [DefaultValue("Download from editorially updated website")]
        [German("Von redaktionell gepflegter Webseite herunterladen")]
        public string GetFromChipDeTooltip { get; set; }

        [DefaultValue("Updates found so far by UpdateYeti:")]
        [German("Anzahl bisheriger Updatehinweise durch UpdateYeti:")]
        public string UpdateYetiUpdatesPointouts { get; set; }

        [DefaultValue("This software does not update automatically as described")]
        [German("Diese Software updated sich nicht von selbst, obwohl dies angegeben ist")]
        public string VoteNoAutoupdateAndUnignoreTooltip { get; set; }

        [DefaultValue("This software updates automatically")]
        [German("Diese Software updated sich von selbst")]
        public string VoteAutoupdateAndUnlinkTooltip { get; set; }

        [DefaultValue("Calls the software's uninstaller")]
        [German("Ruft die Deinstallation für die Software auf")]
        public string CallsTheUninstallerTooltip { get; set; }

        /// <summary>
        /// Declared with a multi-line accessor block, but it is an ordinary auto-property. It takes
        /// part in FillInstance, Translate and the change notifications the same way as the
        /// single-line properties.
        /// </summary>
        [DefaultValue("Open in Obrotia Updater")]
        [German("Öffnen in Obrotia Updater")]
        public string Application_obrotiaagent
        {
            get; set;
        }

        /// <summary>
        /// Same multi-line auto-property form as the one above, with the same behaviour.
        /// </summary>
        [DefaultValue("Link unknown app")]
        [German("Unbekannte App verknüpfen")]
        public string Application_unlinked_link
        {
            get; set;
        }

        [DefaultValue ("Remaining testing time:")]
        [German ("Verbleibender Testzeitraum:")]
        public string VerbleibenderTestzeitraum { get; set; }

        [DefaultValue ("Benefits of the full version:")]
        [German ("Deine Vorteile mit der Vollversion:")]
        public string Vorteile { get; set; }

        [DefaultValue("Days")]
        [German("Tage")]
        public string Tage { get; set; }

        [DefaultValue ("No thanks - not interested in the full version")]
        [German ("Nein, danke - eine Vollversion interessiert mich nicht")]
        public string ThanksNoThanks { get; set; }

        [DefaultValue ("Upgrade to the full version for 19,90€ now!")]
        [German ("Jetzt nur für 19,90€ zur Vollversion upgraden!")]
        public string BuyNowFor1990 { get; set; }

        [DefaultValue ("No Limitations")]
        [German ("Keine Limitierungen")]
        public string NoLimitations { get; set; }

        [DefaultValue ("Pay once, use forever")]
        [German ("Einmal zahlen, beliebig lang nutzen")]
        public string PayOnceUseForever { get; set; }

        [DefaultValue ("Free email support directly from the developer")]
        [German ("Kostenloser E-Mail Support direkt vom Entwickler")]
        public string Support { get; set; }

        [DefaultValue ("Automatically up-to-date")]
        [German ("Automatisch aktuell")]
        public string Automatischaktuell { get; set; }

        [DefaultValue("Start program")]
        [German("Programm starten")]
        public string ProgrammStarten { get; set; }

        [DefaultValue ("Start")]
        [German ("Starten")]
        public string Starten { get; set; }

        [DefaultValue ("DETAILS")]
        [German ("DETAILANSICHT")]
        public string DETAILANSICHT { get; set; }

        [DefaultValue ("Visit")]
        [German ("Besuchen")]
        public string Besuchen { get; set; }

        [DefaultValue ("Download")]
        [German ("Downloaden")]
        public string Downloaden { get; set; }

        [DefaultValue ("Ignore")]
        [German ("Ignorieren")]
        public string Ignorieren { get; set; }

        [DefaultValue ("Activate")]
        [German ("Aktivieren")]
        public string Aktivieren { get; set; }

        [DefaultValue ("Uninstall")]
        [German ("Deinstallieren")]
        public string Deinstallieren { get; set; }

        [DefaultValue("Open")]
        [German("Öffnen")]
        public string Oeffnen { get; set; }

        [DefaultValue("Program Folder")]
        [German("Programmordner")]
        public string ProgrammOrdner { get; set; }

        [DefaultValue ("Uninstall Software")]
        [German ("Software deinstallieren")]
        public string SoftwareDeinstallieren { get; set; }

        [DefaultValue ("Entry Incorrect?")]
        [German ("Eintrag fehlerhaft?")]
        public string EintragFehlerhaft { get; set; }

        [DefaultValue ("From Downloadportal")]
        [German ("Von Downloadportal")]
        public string VonDownloadportalDownloaden { get; set; }

        [DefaultValue ("Linked Correctly with Downloadportal?")]
        [German ("Richtig verknüpft mit Downloadportal?")]
        public string LinkedCorrectlyQuestion { get; set; }

        [DefaultValue ("Not free of charge")]
        [German ("Kostenpflichtig")]
        public string Kostenpflichtig { get; set; }

        [DefaultValue ("Free of charge")]
        [German ("Kostenloses Update")]
        public string KostenlosesUpdate { get; set; }

        [DefaultValue ("Find Software:")]
        [German ("Suche hier nach Software:")]
        public string FindSoftwareHere { get; set; }

        [DefaultValue ("Updates itself")]
        [German ("Updated sich selbst")]
        public string DoesAutoupdateQuestion { get; set; }

        [DefaultValue ("Up-to-date Software")]
        [German ("Aktuelle Software")]
        public string CurrentSoftware { get; set; }

        [DefaultValue ("Publisher Website")]
        [German ("Hersteller Webseite")]
        public string HerstellerWebseite { get; set; }

        [DefaultValue ("Applications")]
        [German ("Programme")]
        public string MainView_Programs { get; set; }

        [DefaultValue ("Paid Update")]
        [German ("Kostenpflichtiges Update")]
        public string PaidUpdates { get; set; }

        [DefaultValue ("Autoupdate available")]
        [German ("Autoupdate verfügbar")]
        public string AutoupdateAvailable { get; set; }

        [DefaultValue ("Details")]
        [German ("Details")]
        public string Details { get; set; }

        /// <summary>
        /// Both texts carry one {0} slot for the day count. Formatting this text with no argument
        /// would throw FormatException.
        /// </summary>
        [DefaultValue ("Trial ends in {0} days! The full version additionally can check for new updates in the background automatically!")]
        [German ("Testversion läuft in {0} Tagen ab! Die Vollversion kann außerdem automatisch im Hintergrund nach neuen Updates checken!")]
        public string EndsInXDays { get; set; }

        [DefaultValue ("Size")]
        [German ("Größe")]
        public string Size { get; set; }

        [DefaultValue ("Name")]
        [German ("Name")]
        public string Name { get; set; }

        [DefaultValue ("automatically up-to-date")]
        [German ("automatisch aktuell")]
        public string Application_automaticallyuptodate { get; set; }

        [DefaultValue ("updates automatically")]
        [German ("updatet automatisch")]
        public string Application_autoupdateavailable { get; set; }

        [DefaultValue ("update now")]
        [German ("jetzt updaten")]
        public string Application_updateavailable { get; set; }

        [DefaultValue ("paid update")]
        [German ("kostenpflichtig updaten")]
        public string Application_paidupdateavailable { get; set; }

        [DefaultValue ("TRACKING")]
        [German ("ÜBERPRÜFUNGSSTATUS")]
        public string MainView_CheckStatus { get; set; }

        [DefaultValue ("APPLICATIONS")]
        [German ("PROGRAMME")]
        public string Applications { get; set; }

        [DefaultValue ("No folders defined")]
        [German ("Keine Ordner definiert")]
        public string KeinOrdner { get; set; }

        [DefaultValue ("Choose folder containing installation")]
        [German ("Installationen enthaltenen Ordner wählen")]
        public string ChooseAdditionalFolder { get; set; }

        [DefaultValue ("Additional folders to scan:")]
        [German ("Weitere Verzeichnisse durchsuchen:")]
        public string SettingsView_AdditionalDirectories { get; set; }

        [DefaultValue ("To be able to find updates automatically, the Windows Task Schduler needs to be started. Start now?")]
        [German ("Damit der Updater automatisch nach Updates suchen kann, muss die Windows Aufgabenplanung aktiviert werden. Jetzt aktivieren? ")]
        public string SchedulerStarten { get; set; }

        [DefaultValue ("The Windows Task Schduler was started. Windows has to be restarted, so the changes get applied. Restart Windows now?")]
        [German ("Die Windows Aufgabenplanung wurde gestarted. Windows muss neu gestartet werden, damit die Änderungen wirksam werden. Jetzt neu starten?")]
        public string BitteWindowsUndUpdaterNeuStarten { get; set; }

        [DefaultValue("To remove the program from the autostart, please allow the software to do so.")]
        [German("Um es aus dem Autostart auszutragen, benötigt das Programm eine Administrator-Freigabe.")]
        public string AdminMessage { get; set; }

        [DefaultValue("The free Adobe Reader application is needed to display the manual.")]
        [German("Du benötigst den kostenlosen Adobe Reader, um das Handbuch anzuzeigen.")]
        public string AdobeReaderNeeded { get; set; }

        /// <summary>
        /// This text uses %1 as its placeholder, not {0}. Composite formatting leaves %1 as literal
        /// text, so something other than string.Format has to replace it.
        /// </summary>
        [DefaultValue ("Please start the Windows Task Scheduler. Otherwise it is not possible to have %1 autostart to look for updates.")]
        [German ("Bitte starte den Windows Task Scheduler. Ansonsten ist es nicht möglich, %1 automatisch starten zu lassen, um täglich nach Updates zu suchen.")]
        public string StartUpdater { get; set; }

        [DefaultValue("Download")]
        [German("Download")]
        public string GoToAdobeWebsite { get; set; }

        [DefaultValue("Download Adobe Reader from Adobes Website")]
        [German("Jetzt von der Adobe Webseite herunterladen")]
        public string GoToAdobeWebsiteHintText { get; set; }

        [DefaultValue ("Paid update available")]
        [German ("Kostenpflichtiges Update")]
        public string UpdateIsAvailableButPaid { get; set; }

        [DefaultValue ("An update is available, but it's not free to upgrade")]
        [German ("Es ist ein Update verfügbar, aber es ist kostenpflichtig")]
        public string PaidUpdateAvailableComment { get; set; }

        [DefaultValue ("Automatically up-to-date")]
        [German ("Automatisch aktuell")]
        public string UpdateIsNotAvailableButAutoUpdate { get; set; }

        [DefaultValue ("The application is up-to-date and cares for updates itself")]
        [German ("Das Programm ist up-to-date und kümmert sich selbst um Aktualisierungen")]
        public string UpdateIsNotAvailableButAutoUpdateComment { get; set; }

        [DefaultValue ("Full version installed")]
        [German ("Vollversion installiert")]
        public string FullVersionRecognized { get; set; }

        [DefaultValue ("Autoscan on")]
        [German ("Autoscan an")]
        public string AddedAutostartAutomatically { get; set; }

        [DefaultValue ("Autoupdate is available")]
        [German ("Autoupdate verfügbar")]
        public string UpdateIsAvailableButAutoUpdate { get; set; }

        [DefaultValue ("No Matches Found, please use the search to find an approriate software.")]
        [German ("Keine Ergebnisse gefunden, bitte suche nochmals mit dem Suchfeld.")]
        public string NoMatchesFound { get; set; }

        [DefaultValue ("An update is available, but the application handles updates itself")]
        [German ("Es ist ein Update verfügbar, aber die Anwendung kümmert sich selbst um Updates")]
        public string UpdateAvailableButAutoUpdateComment { get; set; }

        [DefaultValue ("Ignore this update!")]
        [German ("Update unpassend, ab jetzt ignorieren!")]
        public string ExclamationTooltip { get; set; }

        [DefaultValue ("Don't ignore this entry anymore")]
        [German ("Ignorieren rückgängig machen")]
        public string UnignoreTooltip { get; set; }

        [DefaultValue ("The update is a beta version or something I don't want! Ignore this update!")]
        [German ("Das Update ist eine Beta-Version oder eine Version, auf die ich nicht updaten will! Version Ignorieren!")]
        public string BetaTooltip { get; set; }

        [DefaultValue ("Check for updates daily")]
        [German ("Täglich Updates prüfen")]
        public string SettingsView_AutostartEnabled { get; set; }

        [DefaultValue ("Reset Ignored Updates")]
        [German ("Ignorierte Updates anzeigen")]
        public string ResetIgnoredUpdates { get; set; }

        [DefaultValue ("No internet connection. Retry?")]
        [German ("Keine Internetverbindung. Neu laden?")]
        public string NoInternetRetry { get; set; }

        [DefaultValue ("Don't know which serverside application to use, please use the search or select the correct application.")]
        [German ("Passendes Programm auf dem Server unbekannt. Bitte benutze die Suche oder wähle die korrekte Anwendung aus.")]
        public string NoLink { get; set; }

        [DefaultValue ("Thanks for your help. We will try to find and fix problems that our software might have on your system.")]
        [German ("Danke für Deine Hilfe. Wir werden versuchen, eventuell auftretende Probleme mit Hilfe Deiner Logdaten zu analysieren und zu beheben.")]
        public string ThanksForLogs { get; set; }

        [DefaultValue ("Send log to Obrotia")]
        [German ("Logdatei an Obrotia schicken")]
        public string SendLogsToObrotia { get; set; }

        [DefaultValue ("Wrong Program!")]
        [German ("Falsches Programm!")]
        public string WrongLinkText { get; set; }

        [DefaultValue ("Version wrong")]
        [German ("Version stimmt nicht")]
        public string WrongLocalVersionText { get; set; }

        [DefaultValue ("Autoupdating!")]
        [German ("Updated sich selbst!")]
        public string Selfupdating { get; set; }

        [DefaultValue ("Doesn't auto-update!")]
        [German ("Updated sich nicht selbst!")]
        public string NotSelfupdating { get; set; }

        [DefaultValue ("Paid Upgrade!")]
        [German ("Kostenpflichtig!")]
        public string PaidUpgrade { get; set; }

        [DefaultValue ("Not a paid upgrade!")]
        [German ("Nicht kostenpflichtig!")]
        public string NotPaidUpgrade { get; set; }

        [DefaultValue ("Correct Connection")]
        [German ("Richtige Verknüpfung")]
        public string VoteForThisConnection { get; set; }

        [DefaultValue ("This is the correct software link!")]
        [German ("Das ist die richtige Verknüpfung!")]
        public string VoteConnectionTooltip { get; set; }

        [DefaultValue ("The link is correct, but the software autoupdates, so this should not be shown.")]
        [German ("Das ist die richtige Software, aber diese Updated sich selbst.")]
        public string AutoupdateTooltip { get; set; }

        [DefaultValue ("This software is marked as auto-updating, but it really isn't!")]
        [German ("Angelich updated sich die Software selbst, das stimmt aber nicht!")]
        public string NotAutoupdateTooltip { get; set; }

        [DefaultValue ("This is not the software that should be linked here!")]
        [German ("Das ist die falsche Software!")]
        public string WrongLinkTooltip { get; set; }

        [DefaultValue ("The version on my computer was not recognized correctly, or I have a full version but the link leads to a free version which is a downgrade")]
        [German ("Die richtige Version auf meinem Computer wurde nicht erkannt, oder ich habe eine Vollversion und der Link führt zu einer kostenlosen Version, also einem downgrade.")]
        public string WrongVersionTooltip { get; set; }

        [DefaultValue ("This is the correct software, but it is a paid upgrade and not a free update Or it's a free software while the paid version is installed.")]
        [German ("Das ist zwar die richtige Software, aber das Upgrade ist nicht kostenlos. Oder es ist eine freie Version, aber die Vollversion ist installiert.")]
        public string PaidUpgradeTooltip { get; set; }

        [DefaultValue ("Says it's a paid upgrade, but that is not correct as the update is free.")]
        [German ("Angeblich ein kostenpflichtiges Upgrade, es ist aber ein kostenloses Update.")]
        public string NotPaidUpgradeTooltip { get; set; }

        [DefaultValue ("Propose a change")]
        [German ("Änderung vorschlagen")]
        public string Abstimmen { get; set; }

        [DefaultValue ("Open website")]
        [German ("Webseite öffnen")]
        public string WeblinkTooltipText { get; set; }

        [DefaultValue ("Download from website")]
        [German ("Von Webseite downloaden")]
        public string UpdateTooltipText { get; set; }

        [DefaultValue ("This is the correct software")]
        [German ("Dieses Programm ist gemeint")]
        public string LinkThisApplication { get; set; }

        [DefaultValue ("Visit application website")]
        [German ("Programm-Webseite öffnen")]
        public string VisitApplicationWebsite { get; set; }

        [DefaultValue ("Link software to web database")]
        [German ("Unverknüpftes Programm mit Web-Datenbank verknüpfen")]
        public string LinkTooltipText { get; set; }

        [DefaultValue ("Configure details and linking")]
        [German ("Details konfigurieren")]
        public string DetailsTooltipText { get; set; }

        [DefaultValue ("Configure details and linking")]
        [German ("Details einstellen und Fehler melden")]
        public string StopTooltipText { get; set; }

        [DefaultValue ("Search term or URL")]
        [German ("Suchbegriff oder URL")]
        public string SearchFilterButtonText { get; set; }

        [DefaultValue ("← BACK")]
        [German ("← ZURÜCK")]
        public string BackToOverview { get; set; }

        [DefaultValue ("Working ...")]
        [German ("Arbeite ...")]
        public string Working { get; set; }

        [DefaultValue ("Official Entry")]
        [German ("Offizieller Eintrag")]
        public string ServerEntry { get; set; }

        [DefaultValue ("Locally linked")]
        [German ("Lokal verknüpft")]
        public string LocallyLinkedMessage { get; set; }

        [DefaultValue ("Local link removed")]
        [German ("Lokale Verknüpfung entfern")]
        public string LocallyUnLinkedMessage { get; set; }

        [DefaultValue ("Voted for link")]
        [German ("Verknüpfung gewählt")]
        public string VotedForLinksMessage { get; set; }

        [DefaultValue ("It seems that the Windows Task Scheduler is not startet. Please start it if you want to enable the updater to automatically find updates. Show this message again?")]
        [German ("Scheinbar ist der Windows Task Scheduler nicht aktiviert. Ohne diesen ist es nicht möglich, dass sich der Updater automatisch startet. Diese Nachricht weiterhin anzeigen?")]
        public string NoTaskSchedulerItSeems { get; set; }

        [DefaultValue ("Version")]
        [German ("Version")]
        public string Version { get; set; }

        [DefaultValue ("Voted: Wrong connection")]
        [German ("Abgestimmt: Datenfehler")]
        public string VotedWrongConnectionMessage { get; set; }

        [DefaultValue ("VotedWrongVersionMessage")]
        [German ("Abgestimmt: Versionsfehler")]
        public string VotedWrongVersionMessage { get; set; }

        [DefaultValue("Voted: Paid Upgrade")]
        [German("Abgestimmt: kostenpflichtig")]
        public string VotedPaidUpgradeMessage { get; set; }

        [DefaultValue ("Voted: Autoupdating")]
        [German ("Abgestimmt: Autoupdate")]
        public string VotedSelfUpdatingMessage { get; set; }

        [DefaultValue ("Application Name")]
        [German ("Anwendungsname")]
        public string ApplicationName { get; set; }

        [DefaultValue ("Publisher")]
        [German ("Hersteller")]
        public string PublisherName { get; set; }

        [DefaultValue ("Installation size")]
        [German ("Installationsgröße")]
        public string FileSize { get; set; }

        [DefaultValue ("Setup size")]
        [German ("Setup-Größe")]
        public string SetupSize { get; set; }

        [DefaultValue ("Your Version")]
        [German ("Deine Version")]
        public string YourVersion { get; set; }

        [DefaultValue ("Server Version")]
        [German ("Server Version")]
        public string ServerVersion { get; set; }

        /// <summary>
        /// The {0} slot appears twice in each language. One format argument fills both places; for
        /// example, an argument of "Editor" gives "The application Editor is running ... open
        /// Editor again?".
        /// </summary>
        [DefaultValue ("The application {0} is running. Do you want to terminate it and open {0} again?")]
        [German ("The Anwendung {0} läuft noch. Willst Du diese beenden und {0} erneut öffnen?")]
        public string IsRunning { get; set; }

        [DefaultValue ("Sorry, the 30 days test period is up. Please buy the full version if you would like to continue using it.")]
        [German ("Die 30 Tage der Testversion sind abgelaufen. Bitte kaufe das Programm, wenn Du es weiter verwenden willst.")]
        public string Sorry30daysUp { get; set; }

        [DefaultValue ("Manual")]
        [German ("Handbuch")]
        public string Manual { get; set; }

        [DefaultValue ("Settings")]
        [German ("Einstellungen")]
        public string MainWindow_Settings { get; set; }

        [DefaultValue ("Close")]
        [German ("Schließen")]
        public string MainWindow_Close { get; set; }

        [DefaultValue ("Next")]
        [German ("Weiter")]
        public string Next { get; set; }

        [DefaultValue ("Yes")]
        [German ("Ja")]
        public string MsgBox_Yes { get; set; }

        [DefaultValue ("No")]
        [German ("Nein")]
        public string MsgBox_No { get; set; }

        [DefaultValue ("OK")]
        [German ("OK")]
        public string MsgBox_OK { get; set; }

        [DefaultValue ("Settings")]
        [German ("Einstellungen")]
        public string SettingsView_Title { get; set; }

        [DefaultValue ("Language")]
        [German ("Sprache")]
        public string SettingsView_Language { get; set; }

        [DefaultValue ("Search for update")]
        [German ("Jetzt nach Updates suchen")]
        public string SettingsView_CheckForUpdates { get; set; }

        [DefaultValue ("Empty")]
        [German ("Leer")]
        public string Empty { get; set; }

        [DefaultValue ("Error")]
        [German ("Fehler")]
        public string Error { get; set; }

        [DefaultValue ("Installed Software")]
        [German ("Installierte Software")]
        public string InstalledSoftware { get; set; }

        [DefaultValue ("Update available. Close program and install now?")]
        [German ("Update verfügbar. Programm schließen und installieren?")]
        public string UpdateNowMessage { get; set; }

        /// <summary>
        /// One {0} slot in both languages, intended for the unreachable URL text.
        /// </summary>
        [DefaultValue ("Update URL {0} is not reachable at the moment")]
        [German ("Die Update URL {0} ist momentan nicht erreichbar.")]
        public string UpdateUrlNotReachable { get; set; }

        [DefaultValue ("No update was found.")]
        [German ("Es wurde kein Update gefunden.")]
        public string NoUpdateFound { get; set; }

        [DefaultValue ("Unknown")]
        [German ("Unbekannt")]
        public string Unknown { get; set; }

        [DefaultValue ("Up-to-date")]
        [German ("Aktuell")]
        public string Updated { get; set; }

        [DefaultValue ("Update is available")]
        [German ("Update verfügbar")]
        public string UpdateIsAvailable { get; set; }

        [DefaultValue ("Free updates available")]
        [German ("Kostenlose Updates verfügbar")]
        public string UpdateAvailableComment { get; set; }

        [DefaultValue ("New updates available")]
        [German ("Neue Updates verfügbar")]
        public string NewUpdatesAvailable { get; set; }

        [DefaultValue ("Unidentified software")]
        [German ("Unidentifizierbare Software")]
        public string ProgramsUnidentifiedComment { get; set; }

        [DefaultValue ("Newest version installed")]
        [German ("Neueste Version installiert")]
        public string UpdatedComment { get; set; }

        /// <summary>
        /// One {0} slot in both languages. The slot sits at the end in English and in the middle in
        /// German.
        /// </summary>
        [DefaultValue ("Show in {0}")]
        [German ("In {0} anzeigen")]
        public string Show { get; set; }

        /// <summary>
        /// One {0} slot in both languages. It comes first in German and last in English.
        /// </summary>
        [DefaultValue ("Automatically update {0}")]
        [German ("{0} automatisch updaten")]
        public string SettingsView_AutomaticallyLookForUpdates { get; set; }

        [DefaultValue ("Sorry, this feature to look for new updates in the background is only available in the paid version, UpdateYeti Plus")]
        [German ("Die Funktion, neue Updates im Hintergrund zu erkennen, ist leider nur in der UpdateYeti Plus Version enthalten, die nur für Spender zugänglich ist.")]
        public string OnlyInFullVersion { get; set; }

        [DefaultValue ("Buy full version now!")]
        [German ("Jetzt Vollversion kaufen!")]
        public string Buy_Title { get; set; }

        /// <summary>
        /// One {0} slot for the remaining day count, present in both languages.
        /// </summary>
        [DefaultValue ("The trial version of UpdateYeti can only be used for {0} more days.")]
        [German ("Die Testversion von UpdateYeti läuft in {0} Tagen ab.")]
        public string Buy_InfoText { get; set; }

        [DefaultValue ("The full version of UpdateYeti can be used indefinitely.")]
        [German ("Die Vollversion von UpdateYeti ist unbegrenzt nutzbar.")]
        public string Buy_InfoText2 { get; set; }

        [DefaultValue ("Yes!")]
        [German ("Ja!")]
        public string Buy_YesTitle { get; set; }

        [DefaultValue ("Buy full version now!")]
        [German ("Jetzt Vollversion kaufen!")]
        public string Buy_YesText { get; set; }

        [DefaultValue ("No")]
        [German ("Nein")]
        public string Buy_NoTitle { get; set; }

        [DefaultValue ("I don't want to buy UpdateYeti now.")]
        [German ("Ich will jetzt nicht kaufen.")]
        public string Buy_NoText { get; set; }


        /// <summary>
        /// Builds the name "BuyLink_" plus the lowercased culture name and reads that property of
        /// Settings from the object C.S by reflection. For a culture name "DE" it reads BuyLink_de.
        /// If Settings has no such property, GetProperty returns null and the following GetValue
        /// throws, which the catch turns into an empty string.
        /// </summary>
        public string GetBuyLink()
        {
            try
            {
                // When GetLanguageShortLettersLowercase returns null, the concatenation yields
                // just "BuyLink_". A value that is not a string makes the cast throw. Both cases
                // end in the catch.
                return (string)(typeof(Settings).GetProperty("BuyLink_" + GetLanguageShortLettersLowercase()).GetValue(C.S, null));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same reflection pattern as GetBuyLink, with the prefix "WebsiteLink_". Any failure,
        /// including a missing property for the current culture, gives an empty string.
        /// </summary>
        public string GetProgramWebsiteLink()
        {
            try
            {
                return
                    (string) (typeof (Settings).GetProperty("WebsiteLink_" + GetLanguageShortLettersLowercase())
                        .GetValue(C.S, null));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same pattern with the prefix "WebSiteCompany_". Note the capital S, which must match the
        /// Settings property name exactly.
        /// </summary>
        public string GetCompanyWebsiteLink()
        {
            try
            {
                return
                    (string) (typeof (Settings).GetProperty("WebSiteCompany_" + GetLanguageShortLettersLowercase())
                        .GetValue(C.S, null));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same pattern with the prefix "ManualName_". HasManual depends on this method returning
        /// an empty string when the lookup fails.
        /// </summary>
        public string GetManualName()
        {
            try
            {
                // For a culture name "en" this is "ManualName_en". A culture name such as "en-US"
                // gives "ManualName_en-us".
                string propertyName = "ManualName_" + GetLanguageShortLettersLowercase();
                return (string) (typeof (Settings).GetProperty(propertyName).GetValue(C.S, null));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True only when a manual name for the current culture exists and is non-empty. It is also
        /// false when no language is set, because the failed lookup comes back as an empty string.
        /// </summary>
        public bool HasManual
        {
            get { return !String.IsNullOrEmpty(GetManualName()); }
        }

        /// <summary>
        /// Raised only through NotifyPropertyChanged, which allPropertyChanged calls once for each
        /// public instance property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Passes C.VersionInfo through unchanged. As a public instance property it is also in
		/// m_properties, so every language change re-notifies it.
		/// </summary>
		public string VersionInfo
		{
			get{ return C.VersionInfo; }
		}
		

        /// <summary>
        /// Shared instance that Translate, IsGermanStatic and the rest of the program read.
        /// </summary>
        public static Language Instance
        {
            get
            {
                // The first access decides where the object comes from. Later accesses return the
                // cached reference without checking the test-mode flag again.
                if (_instance == null)
                {
                    // Unit-test mode builds the object directly, which avoids needing App.Instance
                    // and its resources. Otherwise the resource keyed "static_language" is cast to
                    // Language, and a resource of another type would make the cast throw
                    // InvalidCastException.
                    if (ProcessHelper.IsInUnitTestMode)
                        _instance = new Language();
                    else
                        _instance = (Language)App.Instance.FindResource("static_language");
                }
                return _instance;
            }
            private set { _instance = value; }
        }

        /// <summary>
        /// Yields null both when there is no current language and when the current language is not
        /// a LanguageInfo, because the "as" cast does not throw.
        /// </summary>
        public LanguageInfo LanguageInfo
        {
            get { return LanguageManager.CurrentLanguage as LanguageInfo; }
        }

        /// <summary>
        /// Compares the whole lowercased culture name with "en". "EN" gives true, but "en-US"
        /// becomes "en-us" and gives false. A null culture gives false.
        /// </summary>
        public bool IsEnglish()
        {
            return !string.IsNullOrEmpty(GetLanguageShortLettersLowercase()) && GetLanguageShortLettersLowercase() == "en";
        }

        /// <summary>
        /// Same exact comparison against "de". "de-DE" would become "de-de" and return false.
        /// </summary>
        public bool IsGerman()
        {
            return !string.IsNullOrEmpty(GetLanguageShortLettersLowercase()) && GetLanguageShortLettersLowercase () == "de";
        }

        /// <summary>
        /// Static form of IsGerman. It goes through Instance, so calling it can trigger the lazy
        /// creation of the shared object.
        /// </summary>
        public static bool IsGermanStatic()
        {
            return !string.IsNullOrEmpty(Instance.GetLanguageShortLettersLowercase()) &&
                   Instance.GetLanguageShortLettersLowercase() == "de";
        }

        /// <summary>
        /// Resolves a text by property name in up to three steps. First it asks the current
        /// language for an entry; if that is blank, it reads the property's value on Instance; if
        /// that is blank too, it falls back to the property's attribute text. The result is always
        /// a string, even though the return type is object.
        /// </summary>
        public static object Translate(string Key)
        {
            // In design mode the LanguageManager lookup is skipped and the reflection steps below
            // are used. Creating a FrameworkElement to query the mode means Translate has to be
            // called on an STA thread, as WPF requires for that constructor.
            if (!DesignerProperties.GetIsInDesignMode(new FrameworkElement()))
            {
                // The null-conditional leaves value null when no language is set, so the blank
                // check falls through to the property lookup instead of throwing.
                string value = LanguageManager.CurrentLanguage?.GetEntry(Key);
                if (!String.IsNullOrWhiteSpace(value))
                    return value;
            }

            // A null Key that gets this far makes GetProperty throw ArgumentNullException.
            Type type = typeof(Language);
            // A key naming no property gives "<Key> not a String"; for example, "Foo" gives "Foo
            // not a String". Callers cannot tell this apart from the non-string case below.
            if (type.GetProperty(Key) == null)
                return Key + " not a String";

            // Non-string properties such as HasManual or LanguageInfo are rejected here. That
            // guarantees the string cast further down cannot fail.
            if (type.GetProperty(Key).PropertyType != typeof(string))
                return Key + " not a String";

            // Reads the value from the shared Instance, not from any other Language object. This
            // may create that instance on first use.
            object propertyValue = type.GetProperty(Key).GetValue(Instance, null);
            // A value that is null, empty or only whitespace is treated as missing and falls
            // through to the attribute texts.
            if (!String.IsNullOrWhiteSpace((string)propertyValue))
                return propertyValue;

            // fallback
            object[] attributes = null;
            // check for existence of Attribute
            string msg = Key + " not found";

            // The German attribute is checked before DefaultValue. Every attributed property in
            // this class carries one, so the DefaultValue branch is reached only by a string
            // property without it.
            attributes = type.GetProperty(Key).GetCustomAttributes(typeof(GermanAttribute), false);
            // VersionInfo has no attributes at all. Translate("VersionInfo") with a blank
            // C.VersionInfo therefore ends with msg still set to "VersionInfo not found".
            if (attributes.Length == 0)
            {
                //Do default
                attributes = type.GetProperty(Key).GetCustomAttributes(typeof(DefaultValueAttribute), false);
                if (attributes.Length == 0)
                {
                }
                else
                {
                    // DefaultValueAttribute.Value is an object, so ToString turns it into the
                    // returned text.
                    msg = ((DefaultValueAttribute)attributes[0]).Value.ToString();
                }
            }
            else
            {
                // The German attribute exposes its text through Value, which is returned as it is.
                msg = ((GermanAttribute)attributes[0]).Value;
            }

            return msg;
        }

        /// <summary>
        /// Returns null when there is no current language or it has no culture name. Otherwise it
        /// returns the full culture name lowercased with nothing trimmed, so "en-US" becomes
        /// "en-us". The link getters and the Is* checks all build on this value.
        /// </summary>
        public string GetLanguageShortLettersLowercase()
        {
            if (LanguageManager.CurrentLanguage == null || LanguageManager.CurrentLanguage.LanguageCultureName == null)
                return null;
            return LanguageManager.CurrentLanguage.LanguageCultureName.ToLower();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this name list already exists
        /// when the constructor calls allPropertyChanged. It holds every public instance property,
        /// computed ones like HasManual and VersionInfo included.
        /// </summary>
        private string[] m_properties = typeof(Language).GetProperties(BindingFlags.Instance | BindingFlags.Public).Select(item => item.Name).ToArray();

        /// <summary>
        /// Each construction populates this object and makes it the shared Instance. Outside design
        /// mode it also stays subscribed to language changes.
        /// </summary>
        public Language()
        {
            // Serialises construction across threads through the shared static lock.
            lock (LanguageLock)
            {
                try
                {
                    // Passes the Language type, this object and an empty string to
                    // LanguageFactory.FillInstance.
                    LanguageFactory.FillInstance(typeof(Language), this, "");
                }
                catch (Exception e)
                {
                    // Any failure during the fill is rethrown as an ApplicationException. Its
                    // message is the original exception's stack-trace text.
                    throw new ApplicationException(e.StackTrace);
                }
                allPropertyChanged();
                // Overwrites any earlier shared object, so Translate and Instance use whichever
                // Language was constructed last.
                _instance = this;
                // In design mode no handler is attached, so language changes leave designer
                // instances untouched.
                if (!ProcessHelper.IsInDesignMode)
                    LanguageManager.CurrentLanguageChanged += delegate
                                                              {
                                                                  // On each language change this object is filled
                                                                  // again with the same arguments. All properties are
                                                                  // then re-announced so bound views pick up the new
                                                                  // texts.
                                                                  LanguageFactory.FillInstance(typeof(Language), this, "");

                                                                  allPropertyChanged();
                                                              };
            }
        }

        /// <summary>
        /// Raises PropertyChanged for one property name. It does nothing when no handler is
        /// attached.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Raises one notification per entry in m_properties, in reflection order. This covers
        /// every text property plus the computed ones, so listeners re-read everything after a
        /// fill.
        /// </summary>
        private void allPropertyChanged()
        {
            foreach (var item in m_properties)
            {
                NotifyPropertyChanged(item);
            }
        }


    }
}
