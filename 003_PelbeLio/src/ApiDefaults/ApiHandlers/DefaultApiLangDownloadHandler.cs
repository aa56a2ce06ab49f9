/*
 * Saves a language file announced by the server into the language folder under local app data,
 * reloads the language manager from that folder and shows one balloon listing the new files.
 * HandleLangDownloadFrom checks the target path with IsInsideFolder before writing. It records
 * every written path in a list held by the instance, then hands over to
 * CheckIfLanguageFilesWereUpdated, which runs on the UI thread. Any failure before the balloon is
 * logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using AlbeLix.Models;
using AlbeLix.Tools.Application;
using static AlbeLix.Tools.Application.Static;
using AlbeLix.Tools.Internet;
using AlbeLix.Tools.Language;
using PritaNix;
using PritaNix.Controls.NotifyIcon;
using PritaNix.NotifyIcon;

namespace PelbeLio.ApiDefaults.ApiHandlers
{
    /// <summary>
    /// LangDownload handler.
    /// </summary>
    public class DefaultApiLangDownloadHandler
    {
        /// <summary>
        /// Backing list for NewFilesWereLoadedToTheFollowingPaths. It stays null until that
        /// property is first read, then collects paths across every call on this instance.
        /// </summary>
        public List<string> _newFilesWereLoadedToTheFollowingPaths;

        /// <summary>
        /// Handles the LangDownloadFrom event.
        /// </summary>
        /// <param name="sender">The object expected to invoke this event.</param>
        /// <param name="xml">The xml containing the response string.</param>
        public void HandleLangDownloadFrom(object sender, XElement xml)
        {
            try
            {
                string url = xml.Value;

                if (InternetTools.IsValidUrl(url))
                {
                    var lang = new LanguageInfo(new Uri(url));

                    if (!Directory.Exists(ApplicationTools.GetLocalAppDataLangPath()))
                    {
                        Directory.CreateDirectory(ApplicationTools.GetLocalAppDataLangPath());
                    }

                    var langFolder = ApplicationTools.GetLocalAppDataLangPath();
                    var filePath = Path.Combine(langFolder, lang.FileName);

                    // Path.Combine returns FileName itself when it is rooted, and a name with ..
                    // segments resolves outside langFolder. Both fail this check and are logged by
                    // the catch below without anything being written.
                    if (!IsInsideFolder(langFolder, filePath))
                    {
                        throw new InvalidOperationException("Language file name is outside the language folder: " + lang.FileName);
                    }

                    lang.FilePath = filePath;

                    
                    
                    // Write to file instead of memory since there are users out there with a lot of languages
                  AbFlexTrans.WriteToFile(lang, lang.FilePath);
                  NewFilesWereLoadedToTheFollowingPaths.Add(lang.FilePath);
                  // The manager is rebuilt from the whole folder, so the new file is loaded
                  // alongside the existing ones, and the result replaces the shared instance.
                  Static.LanguageManager = 
                      new AbFlexTrans(ApplicationTools.GetLocalAppDataLangPath());

                  CheckIfLanguageFilesWereUpdated();
                }
            }
            catch (Exception ex)
            {
                Static.Logger.Log(ex);
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator keeps a sibling folder such as Lang2 from matching Lang:
            // "a\Lang\" is not a prefix of "a\Lang2\x". The comparison ignores case.
            var basePath = Path.GetFullPath(folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public List<string> NewFilesWereLoadedToTheFollowingPaths
        {
            get
            {
                if (_newFilesWereLoadedToTheFollowingPaths == null)
                {
                    _newFilesWereLoadedToTheFollowingPaths = new List<string>();
                }
                return _newFilesWereLoadedToTheFollowingPaths;
            }
        }

        /// <summary>
        /// All language files which is updated should create a popup informing the user that the app will be more
        /// awesome with update and how to perform it. Configurable on application
        /// </summary>
        private void CheckIfLanguageFilesWereUpdated()
        {
            // API answers are handled on pool threads; the balloon is built on the UI thread.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // Re-queues this same method and returns, so the body below runs only on the UI
                // thread.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(CheckIfLanguageFilesWereUpdated));
                return;
            }
            if (NewFilesWereLoadedToTheFollowingPaths.Count > 0)
            {
                DefaultNotificationPopup notificationPopup = new DefaultNotificationPopup();
                BalloonModel balloonModel = new BalloonModel();
                // Default icon, kept when no listed file has a matching image resource.
                string imagePackUri = ImageTools.CreatePritaNixImagePackUri("en.uk.lang.png");

                // Picks the icon. The first name containing nfo.plist stops the search and keeps
                // whatever icon was chosen so far. Each file with an image resource replaces the
                // icon, and the search stops once that file also matches the current language's
                // file name; otherwise later matches keep replacing it.
                foreach (string newFilesPath in NewFilesWereLoadedToTheFollowingPaths)
                {
                    string fileName = Path.GetFileName(newFilesPath);

                    if(fileName != null && fileName.Contains("nfo.plist"))
                        break;
                    
                    var fileImagePackUri = ImageTools.CreatePritaNixImagePackUri(fileName);

                    if (ImageTools.IsResourceExists(fileImagePackUri))
                    {
                        imagePackUri = fileImagePackUri;

                        var languageFileName = Static.LanguageManager.CurrentLanguage.FileName;

                        if (fileName != null && fileName.Contains(languageFileName))
                        {
                            break;
                        }
                    }
                }

                balloonModel.ImageSourcePath = imagePackUri;

                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine();
                // At most three existing files are named, and a fourth path adds "..." and ends
                // the list: five existing files show three names and "...". Paths no longer on
                // disk are skipped without being counted.
                int listedFiles = 0;
                foreach (string newFilesPath in NewFilesWereLoadedToTheFollowingPaths)
                {
                    if (listedFiles > 2)
                    {
                        sb.AppendLine("...");
                        break;
                    }

                    if (File.Exists(newFilesPath))
                    {
                         sb.AppendLine((new FileInfo(newFilesPath)).Name);
                        listedFiles++;
                    }

                }
                balloonModel.Text = LanguageStrings.Instance.LanguageFileUpdated + sb.ToString();
                balloonModel.IsMainButtonVisible = false;
                Static.Logger.Log(balloonModel.Text);
          
                    // Every language-update balloon shares this fixed ignore key.
                    balloonModel.UniqueIgnoreKey = "default.ignorelanguageUpdatedNotifications";
                
                notificationPopup.DataContext = balloonModel;

                NotificationScheduler.Instance
                                   .Balloon(notificationPopup, 4500);
            }
        }
    }
}
