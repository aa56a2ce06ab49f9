/*
 * Holds the program's texts as string properties, each with a German text and an English
 * DefaultValue attribute. LanguageFactory.FillInstance fills them, using the shared Prefix. One
 * shared instance, reached through Instance, is created on first access. Once the getter has
 * subscribed, that instance is refilled on each change of the current language, and then
 * PropertyChanged is raised for every property so bound views show the new texts. The message
 * boxes take their button captions Ok, Cancel, Yes and No from this instance.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using AlbeLix.Interfaces;
using AlbeLix.Models.Attributes;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Language;
using AlbeLix.Tools.ProcessTools;

namespace PritaNix
{
    /// <summary>
    /// Contains all texts of this program
    /// </summary>
    public class LanguageStrings : INotifyPropertyChanged
    {
        /// <summary>
        /// Creates the shared instance lazily. The language-change handler is attached only when
        /// the getter finds no instance. An instance made first through the constructor or the
        /// setter therefore gets no handler from here, and each later time the getter finds null,
        /// another handler is added.
        /// </summary>
        public static LanguageStrings Instance
        {
            get
            {
                if (_instance == null)
                {
                    // ResetInstance builds the instance through the constructor, which already
                    // fills it, then fills it again and raises the notifications.
                    ResetInstance();
                    Static.LanguageManager.CurrentLanguageChanged += (sender, args) => ResetInstance();
                }
                return _instance;
            }
            // Replaces the shared instance without filling it and without raising any
            // notification.
            set { _instance = value; }
        }

        /// <summary>
        /// Passed to every FillInstance call made by this class.
        /// </summary>
        public const string Prefix = "AbCore.PritaNix.";

        /// <summary>
        /// Backing field for Instance. Every constructor call also overwrites it.
        /// </summary>
        private static LanguageStrings _instance;

        /// <summary>
        /// Names of all public instance properties, collected by reflection when each instance is
        /// created, before the constructor body runs. A newly added text property is therefore
        /// notified with no further change. m_properties itself is a field, so it is not in the
        /// list.
        /// </summary>
        public string[] m_properties = typeof(LanguageStrings).GetProperties(
            BindingFlags.Instance | BindingFlags.Public).Select(item => item.Name).ToArray();

        /// <summary>
        /// Create a new instance - can be used for fallback if there is no language file found
        /// </summary>
        public LanguageStrings()
        {
            // Registers itself as the shared instance before filling, so any newly constructed
            // LanguageStrings replaces the one the views were using.
            _instance = this;
            // In design mode no language manager may exist yet, so one is created from the local
            // app-data language path before filling.
            if (ProcessHelper.IsInDesignMode && Static.LanguageManager == null)
            {
                Static.LanguageManager = new AbFlexTrans(ApplicationTools.GetLocalAppDataLangPath());
            }
            // Fills this instance's properties for the current language, using the class prefix.
            LanguageFactory.FillInstance(typeof(LanguageStrings), _instance, Prefix);
        }

        /// <summary>
        /// Runs on each language change. The shared instance, which the views are bound to, is
        /// refilled with the texts of the new language; it is only built when there is none.
        /// </summary>
        private static void ResetInstance()
        {
            // When null, the constructor both creates and fills the instance, so this path fills
            // it twice.
            if (_instance == null) _instance = new LanguageStrings();
            LanguageFactory.FillInstance(typeof(LanguageStrings), _instance, Prefix);
            // Raises PropertyChanged once for each name in m_properties, so bindings read every
            // text again.
            _instance.NotifyAllPropertyChanged();
        }

        /// <summary>
        /// Like every text property here, this one carries a German attribute and a DefaultValue
        /// attribute holding its two built-in texts.
        /// </summary>
        [German("Das Setup kann die Spachdateien nur mit Administrator-Rechten reparieren. Bitte erlaube die Reperatur.")]
        [DefaultValue("The setup can repair your font files and needs administrator rights. Please allow the repair activity.")]
        public string NeedsAdminPrivs { get; set; }

        /// <summary>
        /// Both texts contain a {0} placeholder, so a caller must insert the value, for example
        /// with string.Format, before showing it.
        /// </summary>
        [DefaultValue("A font file on your system seems to be broken: {0}. Try to fix the font file?")]
        [German("Eine Schriftart auf Deinem System scheint defekt zu sein: {0}. Versuchen, diese zu reparieren?")]
        public string BrokenFontTryToFix { get; set; }

        /// <summary>
        /// Maintainance work
        /// </summary>
        [German("Es werden gerade Wartungsarbeiten am Server durchgeführt. Die Anwendung funktioniert evtl. momentan nicht.")]
        [DefaultValue("The application might not work normally, as maintainance work is currently performed on the server.")]
        public string MaintainanceMessage { get; set; }

        /// <summary>
        /// Ensure internet
        /// </summary>
        [DefaultValue("Ensure that this program can access the internet, then click here to try again.")]
        [German("Bitte stelle sicher, dass dieses Programm das Internet erreichen kann, klicke dann auf 'Nochmal versuchen'")]
        public string EnsureInternetWorksThenTryAgain { get; set; }

        /// <summary>
        /// Hard update
        /// </summary>
        [DefaultValue("A critical error in the software requires an update. Do you want to update now?")]
        [German("Ein kritischer Fehler in dem Programm erfordert ein Update. Möchtest Du jetzt updaten?")]
        public string HardUpdate { get; set; }

        /// <summary>
        /// Hard update
        /// </summary>
        [German("Diese Update-Nachricht in Zukunft ignorieren?")]
        [DefaultValue("Do you want to ignore this update message in the future?")]
        public string HardUpdateIgnore { get; set; }


        /// <summary>
        /// New version
        /// </summary>
        [German("Neue Version")]
        [DefaultValue("New Version")]
        public string NeueVersion { get; set; }

        /// <summary>
        /// Install now
        /// </summary>
        [DefaultValue("Close the program, download the update and install it")]
        [German("Jetzt das Programm beenden und das Update herunterladen und installieren")]
        public string InstallButtonTooltip { get; set; }

        /// <summary>
        /// Ignore version %1
        /// </summary>
        [German("Version {0} ignorieren, wenn automatisch nach Updates gesucht wird")]
        [DefaultValue("Ignore version {0} when automatically looking for updates")]
        public string IgnoreVersionXwhenLookingForAutoUpdates { get; set; }

        /// <summary>
        /// Please confirm
        /// </summary>
        [DefaultValue("Please confirm")]
        [German("Bitte bestätige")]
        public string ConfirmAction { get; set; }

        /// <summary>
        /// Download message
        /// </summary>
        [German("Browser öffnen, um die Datei aus dem Login-Bereich herunterzuladen")]
        [DefaultValue("Open a browser to download the file from login area")]
        public string DownloadFromLoginAreaTooltip { get; set; }

        /// <summary>
        /// Web login
        /// </summary>
        [DefaultValue("Go to web-login")]
        [German("Zum Login-Bereich")]
        public string GoToWebLoginArea { get; set; }

        /// <summary>
        /// Language files updated
        /// </summary>
        [DefaultValue("Language files were updated!")]
        [German("Die Sprachdateien wurde aktualisiert!")]
        public string LanguageFileUpdated { get; set; }

        /// <summary>
        /// Button caption for adding a comment, with the same pair of German and default attributes
        /// as the other texts.
        /// </summary>
        [German("Diesen Kommentar hinzufügen")]
        [DefaultValue("Add this comment")]
        public string AddCommentButtonText { get; set; }

        /// <summary>
        /// Please tell us, how we might be able to reproduce this problem.
        /// </summary>
        [DefaultValue("Please tell us, how we might be able to reproduce this problem.")]
        [German("Bitte gib uns Hinweise, wie wir den Fehler reproduzieren können.")]
        public string PleaseCommentText { get; set; }

        /// <summary>
        /// Comment
        /// </summary>
        [German("Kommentar wurde hinzugefügt. Jetzt abschicken?")]
        [DefaultValue("Comment was added. Send now?")]
        public string CommentAdded { get; set; }

        /// <summary>
        /// Ignore
        /// </summary>
        [German("Diese Art von Benachrichtigung ignorieren")]
        [DefaultValue("Ignore this type of notification")]
        public string IgnoreThisTypeOfNotification { get; set; }

        /// <summary>
        /// Copied to clipboard
        /// </summary>
        [DefaultValue("Copied to clipboard")]
        [German("In die Zwischenablage kopiert")]
        public string CopiedToClipboard { get; set; }

        /// <summary>
        /// Now share
        /// </summary>
        [German("Jetzt teilen:")]
        [DefaultValue("Share now:")]
        public string ShareNow { get; set; }

        /// <summary>
        /// Install update
        /// </summary>
        [DefaultValue("Install")]
        [German("Update installieren")]
        public string InstallUpdate { get; set; }

        /// <summary>
        /// Social text
        /// </summary>
        [DefaultValue("If you like this program, you can like our Facebook page or follow us on Twitter. /r/n /r/n There we also offer special discount prices and inform about new programs.")]
        [German("Wenn Dir das Programm gefällt, zeig dies doch auf unserer Facebook Seite. ")]
        public string SocialText { get; set; }

        /// <summary>
        /// Try again
        /// </summary>
        [DefaultValue("Try again")]
        [German("Noch einmal versuchen")]
        public string TryAgain { get; set; }

        /// <summary>
        /// Ignore
        /// </summary>
        [German("Diese Version ignorieren")]
        [DefaultValue("Ignore this version")]
        public string IgnoreVersion { get; set; }

        /// <summary>
        /// Update
        /// </summary>
        [German("Update verfügbar")]
        [DefaultValue("Update available")]
        public string UpdateAvailable { get; set; }

        /// <summary>
        /// Update
        /// </summary>
        [DefaultValue("Update available!")]
        [German("Update verfügbar!")]
        public string UpdateAvailableFull { get; set; }

        /// <summary>
        /// Registrierung was successful
        /// </summary>
        [DefaultValue("Registration was successful. The application is unlocked.")]
        [German("Registrierung gelungen. Die Software ist freigeschaltet!")]
        public string RegistrationSuccessfulAppFree { get; set; }

        /// <summary>
        /// Only when not registered
        /// </summary>
        [German("Angebot öffnen")]
        [DefaultValue("Visit offer")]
        public string GoToPromotionUrl { get; set; }


        /// <summary>
        /// An error has happened
        /// </summary>
        [DefaultValue("An internal error has occurred. Automatically report it to Obrotia?")]
        [German("Es ist ein interner Fehler aufgetreten. Automatisch an Obrotia melden?")]
        public string ErrorHappened { get; set; }

        /// <summary>
        /// Send error report
        /// </summary>
        [German("Fehlerbericht absenden")]
        [DefaultValue("Send error report")]
        public string SendBugReport { get; set; }

        /// <summary>
        /// Close
        /// </summary>
        [German("Schließen")]
        [DefaultValue("Close")]
        public string Close { get; set; }

        /// <summary>
        /// Thank you for reporting the error
        /// </summary>
        [DefaultValue("Thanks for reporting this error, we will try to fix it as soon as possible!")]
        [German("Danke für das Melden des Problems, wird werden versuchen, es möglichst schnell zu beheben!")]
        public string ThanksForReportingBug { get; set; }

        /// <summary>
        /// No network access
        /// </summary>
        [DefaultValue("Cannot access the Internet")]
        [German("Kann nicht auf das Internet zugreifen")]
        public string NetworkIssueText { get; set; }

        /// <summary>
        /// Ok
        /// </summary>
        [German("Ok")]
        [DefaultValue("Ok")]
        public string Ok { get; set; }

        /// <summary>
        /// Cancel
        /// </summary>
        [DefaultValue("Cancel")]
        [German("Abbrechen")]
        public string Cancel { get; set; }

        /// <summary>
        /// Yes
        /// </summary>
        [DefaultValue("Yes")]
        [German("Ja")]
        public string Yes { get; set; }

        /// <summary>
        /// No
        /// </summary>
        [German("Nein")]
        [DefaultValue("No")]
        public string No { get; set; }

        /// <summary>
        /// Willst Du den Computer wirklich neu starten?
        /// </summary>
        [German("Willst Du den Computer wirklich neu starten?")]
        [DefaultValue("Do you really want to reboot your computer?")]
        public string RestartComputer { get; set; }

        /// <summary>
        /// Kommentar
        /// </summary>
        [German("Kommentar")]
        [DefaultValue("Comment")]
        public string Comment { get; set; }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised per property name after each language refill; bindings to these texts listen to
        /// it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name. With no subscribers, nothing happens.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Called only after a language refill. It notifies every name in m_properties, in the
        /// order reflection returned them.
        /// </summary>
        private void NotifyAllPropertyChanged()
        {
            foreach (var property in m_properties)
            {
                NotifyPropertyChanged(property);
            }
        }

        #endregion
    }
}
