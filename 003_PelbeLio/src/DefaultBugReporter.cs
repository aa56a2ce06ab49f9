/*
 * Routes bug reports from the application. ShowBugReportGui first filters out duplicates, network
 * errors and globally ignored exceptions. It then either transmits silent reports at once or shows
 * a popup on the UI thread, with a separate offer to repair a broken font. Submission serializes
 * the report with Json.NET and posts it as form fields, keeping the raw server reply in the shared
 * static Result. The last handled ExceptionInfo is also kept statically, so duplicate suppression
 * spans all instances.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using AlbeLix.Interfaces;
using AlbeLix.Models.BugReports;
using AlbeLix.Tools;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Collections;
using AlbeLix.Tools.Internet;
using AlbeLix.Tools.ProcessTools;
using PelbeLio.AbTest;
using PelbeLio.AbTest.Model;
using PelbeLio.Factories;
using PelbeLio.Models;
using PritaNix;
using PritaNix.Commands;
using PritaNix.Controls.NotifyIcon;
using PritaNix.NotifyIcon;
using Newtonsoft.Json;
using BalloonModel = PritaNix.Controls.NotifyIcon.BalloonModel;
using System.Text;

namespace PelbeLio
{
    public class DefaultBugReporter : IBugReporter
    {
        /// <summary>
        /// Shared across all instances and threads, and compared by stack trace to drop a report
        /// identical to the one before it.
        /// </summary>
        static ExceptionInfo _lastException;

        /// <summary>
        /// Holds the raw reply of the most recent submission, or the exception text if it failed.
        /// Every submission overwrites it.
        /// </summary>
        public static string Result { get; set; }

        public BugReport CreateBugReport(Exception ex)
        {
            return DefaultBugReportFactory.CreateBugReport(ex);
        }

        public void ShowBugReportGui(BugReport report)
        {
            // Fehlerausschlüsse
            if (ShouldReturnAfterHandleBug(report, killExceptionDuplicates: true)) return;

            // Bericht speichern.
            if ((report as DefaultBugReport) != null)
            {
                if ((report as DefaultBugReport).Silent)
                {
                    // Silent reports immediately get transmitted
                    SubmitReport(report);
                    return;
                }
            }
            else
            {
                try
                {
                    string fontName = null;
                    // This popup branch is taken only for reports that are not DefaultBugReport
                    // instances. A font error found in the exception gets the repair offer instead
                    // of the bug popup.
                    if (report.ExceptionInfo.IsFontError(out fontName))
                    {
                        ShowFontErrorUi(fontName);
                    }

                    else
                    {
                        // The element is built on the UI thread: this may be called from any thread.
                        Application.Current.Dispatcher.InvokeIfRequired(() =>
                        {
                            var disp = new FrameworkElement();
                            // Nothing is shown while running inside a designer.
                            if (DesignerProperties.GetIsInDesignMode(disp)) return;

                            // ERROR BALLOON
                            Static.Logger.Log("Trying to dispatch balloon");
                            // BeginInvoke queues the popup instead of showing it inside the
                            // current dispatcher call.
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                            {
                                var balloon = new BugPopup(new BugBalloonModel(report));
                                NotificationScheduler.Instance.Balloon(balloon, 0, PopupAnimation.Slide, true);
                            }));
                        });
                    }
                }
                catch (Exception ex)
                {
                    // If building the UI throws, the failure is logged and a new, empty silent
                    // report is submitted instead of anything being shown.
                    var defaultReport = new DefaultBugReport
                    {
                        Silent = true
                    };
                    Static.Logger.Log(
                        "Shouldn't reach this point, did so because of Exception while doing the BugPopup: " +
                        ex.ToString());
                    SubmitReport(defaultReport);
                }
            }
        }

        public bool SubmitReport(BugReport report)
        {
            var jsonObject = JsonConvert.SerializeObject(report);

            return SubmitToBugReporterPhp(jsonObject);
        }

        /// <summary>
        /// Returns the same success flag as the other overload and also hands back Result, or an
        /// empty string if Result is blank.
        /// </summary>
        public bool SubmitReport(BugReport report, out String response)
        {
            String jsonObject = JsonConvert.SerializeObject(report);

            var submitted = SubmitToBugReporterPhp(jsonObject);
            response = !string.IsNullOrWhiteSpace(Result) ? Result : string.Empty;
            return submitted;
        }

        /// <summary>
        /// Speichern von Fehlern via Serverzugriff
        /// </summary>
        /// <param name="bugReport">Bugreport als JSON</param>
        /// <returns>Ob es erfolgreich gespeichert werden konnte.</returns>
        public static bool SubmitToBugReporterPhp(string bugReport)
        {
            try
            {
                // Falls back to a built-in endpoint only when the BugReportUrl setting is null; an
                // empty setting is used as it is.
                var bug_url = AlbeLix.Properties.Settings.Default.BugReportUrl ?? @"https://api.vendor.example/bugreporter/reportJson";

                var fields = new NameValueCollection();
                fields.Add("message", bugReport);
                // The report travels as a form field named message, next to a fixed ReportVersion
                // of 2.
                fields.Add("ReportVersion", "2");
                using (var wb = new WebClientGzip())
                {
                    // The reply bytes are decoded as ASCII, so any non-ASCII characters in it
                    // become question marks.
                    Result = Encoding.ASCII.GetString(
                        wb.UploadValues(bug_url, fields));

                    // These markers only trigger a log entry; the success check below still
                    // decides the return value.
                    if (Result.Contains("Parse error: ") || Result.Contains("Fatal error") || Result.Contains("Warning: include("))
                    {
                        Static.Logger.Log("PHP PROBLEM while calling API: " + Result);
                    }
                }
            }
            catch (Exception ex)
            {
                Result = ex.ToString();
            }
            // Success means the reply, trimmed and lower-cased, is exactly "true". Any other
            // reply, including exception text, yields false.
            return Result.ToLower().Trim().Equals("true");
        }

        /// <summary>
        /// Offers to download and run a font repair. The balloon's button disables itself and shows
        /// progress, and once the repair finishes the balloon closes five seconds later.
        /// </summary>
        private static void ShowFontErrorUi(String fontName)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                var balloon = new DefaultNotificationPopup();
                var model = new BalloonModel();
                model.ButtonText = LanguageStrings.Instance.Yes;
                model.Text = string.Format(PritaNix.LanguageStrings.Instance.BrokenFontTryToFix, fontName);
                model.UniqueIgnoreKey = "PelbeLio.IgnoreKey.FontException";
                model.CloseCommand = new DelegateCommand(param => NotificationScheduler.Instance.CloseBalloon());
                balloon.DataContext = model;

                // Start Download and Execute
                model.ButtonCommand = new DelegateCommand(param =>
                {
                    model.IsMainButtonEnabled = false;
                    model.IsDownloadProgressBarVisible = true;
                    model.WebClient = new WebClientGzip();
                    model.DownloadProgressChanged +=
                        (sender, args) =>
                        {
                            // Past 80 percent, the text switches to a message about administrator
                            // rights.
                            if (args.ProgressPercentage > 80)
                            {
                                model.Text = LanguageStrings.Instance.NeedsAdminPrivs;
                            }
                        };
                    ExceptionTools.FinishedDownloadingAndExecutingFont +=
                        (sender, args) =>
                            ThreadPool.QueueUserWorkItem(
                                state =>
                                {
                                    // The delay runs on a pool thread so the dispatcher stays
                                    // free, and the close itself is sent back to the UI thread.
                                    Thread.Sleep(5000);
                                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                                    {
                                        NotificationScheduler.Instance.CloseBalloon();
                                    }));
                                });
                    model.WebClient.HandleFontError();
                });

                NotificationScheduler.Instance.Balloon(balloon, 0, PopupAnimation.Slide, true);
            }));
        }

        /// <summary>
        /// Returns true when the report should not be shown. _lastException is replaced before the
        /// type checks, so a suppressed network error still counts as the previous report for
        /// duplicate detection.
        /// </summary>
        private static bool ShouldReturnAfterHandleBug(BugReport report, bool killExceptionDuplicates = true)
        {
            if (killExceptionDuplicates && _lastException != null)
            {
                if (_lastException.StackTrace == report.ExceptionInfo.StackTrace)
                {
                    return true;
                }
            }
            _lastException = report.ExceptionInfo;

            // Network exceptions are matched by their full type name and answered with a
            // network-issue balloon instead of a bug report.
            if (report.ExceptionInfo.ExceptionType == typeof(WebException).FullName)
            {
                Application.Current.Dispatcher.InvokeIfRequired(() =>
                {
                    var balloon = new NetworkIssuePopup();
                    var model = new BalloonModel();
                    model.IsMainButtonVisible = false;
                    balloon.DataContext = model;
                    NotificationScheduler.Instance.Balloon(balloon, 4000, PopupAnimation.Slide, false);
                });

                return true;
            }
            if (report.ExceptionInfo.ShouldExceptionBeIgnoredGlobally())
            {
                return true;
            }

            return false;
        }
    }
}
