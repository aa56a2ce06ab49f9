/*
 * Builds a BugReport from an exception, together with sender details from the user info file,
 * application settings, OS data and the most recent log lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlbeLix.Models.BugReports;
using AlbeLix.Models.Enums;
using AlbeLix.Models.Users;
using AlbeLix.Properties;
using AlbeLix.Tools;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Windows;

namespace PelbeLio.Factories
{
    class DefaultBugReportFactory
    {
        /// <summary>
        /// Matches the 50 entries that DefaultLogger keeps, so every stored line fits.
        /// </summary>
        public static int MaxNumberOfLogLines = 50;

        public static BugReport CreateBugReport(Exception ex)
        {

            var userInfo = UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile();
            // The sender is built from the email and id read from the user info file.
            var sender = new Sender(userInfo.email, userInfo.abid);

            var appInfo = new AppInfo();
            appInfo.Affiliate = Settings.Default.Affiliate;
            appInfo.Name = Settings.Default.AppName;
            if (Static.Dictionary.ContainsKey("LicenseType"))
            {
                // Set only when the shared dictionary has a LicenseType entry, and the stored
                // object must unbox to LicenseTypeEnum.
                appInfo.LicenseType = ((LicenseTypeEnum) (Static.Dictionary["LicenseType"])).ToString();
            }
            appInfo.Language = Static.LanguageManager.CurrentLanguage.LanguageCultureString;
            appInfo.VersionNumber = Settings.Default.Version;
            appInfo.BuildId = Settings.Default.BuildId;
            appInfo.BuildNumber = Settings.Default.BuildNumber;
            appInfo.Log = Logs();

            var clientOs = OSVersionInfo.GetClientOsData();
            var exceptionInfo = new ExceptionInfo(ex);
            return new BugReport(exceptionInfo, sender, appInfo, clientOs);
        }


        /// <summary>
        /// Returns an empty string when there is no history. Otherwise it returns a header line
        /// followed by up to MaxNumberOfLogLines entries, oldest first in queue order.
        /// </summary>
        public static string Logs()
        {
            var logs = new StringBuilder();

            if(Static.Logger.LogHistory != null && Static.Logger.LogHistory.Count > 0) 
            {
                // Any exception while enumerating is swallowed, and the lines appended so far are
                // kept.
                try
                {
                    var i = 0;
                    logs.AppendLine("Last LogItems: ");
                    foreach (var log in Static.Logger.LogHistory)
                    {
                        if (i >= MaxNumberOfLogLines)
                        {
                            break;
                        }
                        logs.AppendLine(log);
                        i++;
                    }
                }
                catch (Exception) {}
            }
            return logs.ToString();
        }
    }
}
