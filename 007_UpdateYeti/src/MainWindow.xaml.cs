using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlbeLix.Models;
using AlbeLix.Models.Bases;
using AlbeLix.Models.BugReports;
using AlbeLix.Models.Enums;
using AlbeLix.Tools;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Collections;
using AlbeLix.Tools.Language;
using AlbeLix.Tools.Windows;
using PritaNix.Commands;
using PritaNix.Controls.NotifyIcon;
using PritaNix.NotifyIcon;
using AbStartManager;
using UpdateYeti.Model;

namespace UpdateYeti
{
    public class C : ViewModelBase
    {
        public static int MaxNumberOfServerSideSoftwareInfosShown = 30;
        public const string PrefixLink = "LINKED_LOCALLY_";
        public const string PrefixLinkVoting = "VOTED_";
        /// <summary>
        /// Only placeholders {1} and {2} are used, so string.Format needs at least three arguments,
        /// and argument 0 is ignored.
        /// </summary>
        public const string PrefixLinkVotingValueFormat = "{1}___{2}";
        public const string UNLINKED = "UNLINKED";
        public const string LocalAttributesSuffix = "___attribs";
        public const string LocalAttributeWrong = "__wronglocalversion__";
        public const string LocalAttributeIgnore = "__ignore__";
        public const string LocalAttributePaid = "__paid__";
        public const string LocalAttributeNotPaid = "__notpaid__";
        public const string LocalAttributeAuto = "__auto__";
        public const string LocalAttributeNotAuto = "__notauto__";
        public const string LocalAttributeBeta = "__beta__";
        public const string LocalAttributeNotBeta = "__notbeta__";
        public const string LocalAttributeGotFull = "__fullbutfreeupdate__";
        public const string REINITDETAILVIEW = "REINITDETAILVIEW";

        private static C _instance = null;

        public static bool _ignoreAllExceptions;

        public static VersionType VersionType => VersionType.UpdateYeti;

        private static int stackPeek = 2;
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out POINT lpPoint);

        public bool AutomaticUpdatesEnabled
        {
            // Defaults to true when nothing is stored; writes and notifications happen only on a
            // change.
            get => Static.PersistentStore.Get<bool>("AutomaticUpdatesEnabled", true); set
            {
                if (Static.PersistentStore.Get<bool>("AutomaticUpdatesEnabled", true) != value)
                {
                    Static.PersistentStore.Set("AutomaticUpdatesEnabled", value);
                    InvokePropertyChanged();
                }
            }
        }
        public static string VersionInfo
        {
            get
            {
                if (!string.IsNullOrEmpty(S.BuildId))
                {
                    // Gives "Version <Version>,<BuildNumber>,<BuildId>"; without a BuildId only
                    // the bare version, without the prefix.
                    return $"Version {S.Version},{S.BuildNumber},{S.BuildId}";
                }
                else
                {
                    return S.Version;
                }
            }
        }
        public static C Instance
        {
            get
            {
                // The constructor stores itself in _instance, so constructing is enough. Every
                // later construction of C replaces the instance returned here.
                if (_instance == null)
                {
                    // first time created
                    new C();
                }
                return _instance;
            }
        }
        public C()
        {
            _instance = this;
        }

        public static string GetLocalAppDataPath()
        {
            // Always ends with a backslash; GetLocalAppDataLangPath appends to it directly.
            return string.Format(@"{0}\Obrotia\{1}\", System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), S.Name);
        }
        public static string GetLocalAppDataLangPath()
        {
            return GetLocalAppDataPath() + @"lang\";
        }
        public static string GetAppDirectory()
        {
            // Entry assembly here, executing assembly in the two methods below; they differ when
            // this code runs inside another host or library.
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }
        public static string GetExePath()
        {
            return Assembly.GetExecutingAssembly().Location;
        }
        public static string GetExeDir()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        public string UpdateText => string.Format(Language.Instance.SettingsView_AutomaticallyLookForUpdates, S.Title);
        public static string ManualPath
        {
            get
            {
                string manualPath = null;
                string lokalePath_de = $@"{AppDomain.CurrentDomain.BaseDirectory}\{((IDictionary<string, object>)Static.Dictionary)["ManualName_de"] as string}";
                string globalPath_de = $@"{AppDomain.CurrentDomain.BaseDirectory}\{((IDictionary<string, object>)Static.Dictionary)["ManualName_de"] as string}";
                string lokalePath_en = $@"{AppDomain.CurrentDomain.BaseDirectory}\{((IDictionary<string, object>)Static.Dictionary)["ManualName_en"] as string}";
                string globalPath_en = $@"{AppDomain.CurrentDomain.BaseDirectory}\{((IDictionary<string, object>)Static.Dictionary)["ManualName_en"] as string}";
                // Chooses a manual by UI language from the names under ManualName_de and
                // ManualName_en. The IDictionary indexer throws when either key is absent. Null
                // results when no branch finds a file.
                if (Language.IsGermanStatic())
                {
                    if (File.Exists(lokalePath_de))
                    {
                        manualPath = lokalePath_de;
                    }
                    else if (File.Exists(globalPath_en))
                    {
                        manualPath = lokalePath_en;
                    }
                }
                else
                {
                    if (File.Exists(globalPath_en))
                    {
                        manualPath = globalPath_en;
                    }
                    else if (File.Exists(globalPath_en))
                    {
                        manualPath = globalPath_en;
                    }
                }

                return manualPath;
            }
        }

        public static string[] GetResourceNames()
        {
            var assembly = Assembly.GetEntryAssembly();
            var rName = assembly.GetName().Name + ".g.resources";

            // The ".g.resources" name holds the compiled WPF resources. If it is absent the stream
            // is null and the ResourceReader constructor throws.
            using (var stream = assembly.GetManifestResourceStream(rName))
            using (var reader = new System.Resources.ResourceReader(stream))
            {
                return reader.Cast<System.Collections.DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
            }
        }

        public static T StringToEnum<T>(string enumString)
        {
            // Case-sensitive; unknown names throw ArgumentException.
            return (T)Enum.Parse(typeof(T), enumString);
        }
        public static string EnumToString<T>(T enumobject)
        {
            // Returns null for a value that has no name in T.
            return Enum.GetName(typeof(T), enumobject);
        }

        #region Helper to find the parent
        /// <summary>
        /// The child itself is never matched; the search starts at its parent and returns null at
        /// the root.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = GetParentObject(child);
            //we've reached the end of the tree
            if (parentObject == null) return null;
            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                //use recursion to proceed with next level
                return TryFindParent<T>(parentObject);
            }
        }
        /// <summary>
        /// Logical parent first, visual parent as fallback. Elements inside templates often have no
        /// logical parent.
        /// </summary>
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;
            //handle content elements separately
            ContentElement contentElement = child as ContentElement;
            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                {
                    return parent;
                }
                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }
            //also try searching for parent in framework elements (such as DockPanel, etc)
            FrameworkElement frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null)
                {
                    return parent;
                }
            }

            //if it's not a ContentElement/FrameworkElement, rely on VisualTreeHelper
            return VisualTreeHelper.GetParent(child);
        }
        #endregion
        internal static void ReportBug(Exception ex, bool silent = false)
        {
            // With this switch set, no report is created or sent.
            if (_ignoreAllExceptions)
            {
                return;
            }

            BugReport report = Static.BugReporter.CreateBugReport(ex);
            if (silent)
            {
                // Silent reports are submitted on a thread-pool thread without any GUI, and the
                // caller returns at once.
                ThreadPool.QueueUserWorkItem(param0 => Static.BugReporter.SubmitReport(report));
                return;
            }
            try
            {
                Static.BugReporter.ShowBugReportGui(report);
                // Checked after the GUI call; a throwaway FrameworkElement is created only to ask
                // whether this runs in the designer.
                if (DesignerProperties.GetIsInDesignMode(new FrameworkElement()))
                {
                    Static.Logger.Log("EXCEPTION IN DESIGNER: " + ex.Message + " " + ex.StackTrace);
                }
            }
            catch (Exception exception)
            {
                Static.Logger.Log("Shouldn't reach this point, did so because of Exception while doing the BugPopup: " + exception);
            }
        }
        public static void ShutDown(object sender, EventArgs e)
        {
            // Kill ends the process at once without further cleanup, so the mutex is released
            // first to let the next instance acquire it.
            App.ReleaseMyMutex();
            Process.GetCurrentProcess().Kill();
        }

        public static AlbeLix.Properties.Settings S => AlbeLix.Properties.Settings.Default;

        public static NotificationScheduler N => NotificationScheduler.Instance;

        public static int ThresholdSelfUpdateVotes => 0;

        public static int ThresholdPaidUpdateVotes => 0;

        public static string FirstInstallDateTimeFormatted => $"{ApplicationTools.FirstInstallDateTime:yyyy-MM-dd}";

        public static UpdateableInfoProvider U => UpdateableInfoProvider.Instance;

        static Exception _lastException;
        private static bool ShouldReturnAfterHandleBug(Exception exception, bool killExceptionDuplicates = true)
        {
            // Only the most recent exception is remembered. Another exception with an equal
            // StackTrace string, including two null traces, counts as a duplicate and is dropped.
            if (killExceptionDuplicates && _lastException != null && _lastException.StackTrace == exception.StackTrace)
            {
                return true;
            }

            // Recorded before the filters below, so even an exception that gets ignored suppresses
            // an identical one that follows.
            _lastException = exception;

            if (exception.GetType() == typeof(InvalidOperationException) && exception.StackTrace.Contains("PritaNix.WpfSingleInstance.waitOrTimerCallback"))
            {
                Static.Logger.Log(exception);
                return true;
            }

            // Exact type comparison, so subclasses of WebException go on to the later checks. The
            // caller is told to stop after the network popup is queued.
            if (exception.GetType() == typeof(WebException))
            {
                var popup = new NetworkIssuePopup();
                popup.DataContext = new BalloonModel() { IsMainButtonVisible = false };
                NotificationScheduler.Instance.Balloon(popup, 4000, System.Windows.Controls.Primitives.PopupAnimation.Slide, false);
                return true;
            }

            // Applies only while the backgrounded flag is set.
            if (backgrounded && exception is TargetInvocationException && exception.StackTrace.Contains("DependencySource"))
            {
                Static.Logger.Log(exception);
                return true;
            }

            // A full bug report is built here only to get its ExceptionInfo for the global ignore
            // list.
            return GloballyIgnoreExceptions.ShouldExceptionBeIgnoredGlobally(Static.BugReporter.CreateBugReport(exception).ExceptionInfo);
        }

        public static AppInformation AppInfo { get; set; }

        public static bool MayRunInBackground { get; set; }

        public static BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            using var memory = new MemoryStream();
            bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // A fresh stream over a copy of the bytes, so the image source does not point at the
            // stream the using statement disposes.
            bitmapImage.StreamSource = new MemoryStream(memory.ToArray());
            bitmapImage.EndInit();

            return bitmapImage;
        }

        public static System.Drawing.Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (var outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                // A GDI+ Bitmap created from a stream needs that stream for its whole lifetime.
                // The copy made next has no such tie, so it survives the disposal of outStream.
                var bitmap = new Bitmap(outStream);

                return new System.Drawing.Bitmap(bitmap);
            }
        }

        public static ImageSource ImageToImageSource(System.Drawing.Image image)
        {
            // Null in gives null out.
            if (image == null)
            {
                return null;
            }
            var bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            var memoryStream = new MemoryStream();
            image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
            // Rewind after Save so EndInit decodes from the first byte.
            memoryStream.Seek(0, SeekOrigin.Begin);
            bitmapimage.StreamSource = memoryStream;
            bitmapimage.EndInit();
            return bitmapimage;
        }

        public static BitmapImage Bitmap2BitmapImage(System.Drawing.Bitmap bitmap)
        {
            using var memory = new MemoryStream();
            bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
            // Save leaves the position at the end; the decoder has to read from the start.
            memory.Position = 0;
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = memory;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        static BitmapImage bitmapImage = new BitmapImage(new Uri(@"../Images/Software-32.1.png", UriKind.Relative));
        public static ImageSource PathOfExeToImageSource(string iconpath)
        {
            try
            {
                // Only COMException falls back to the default image; other exceptions reach the
                // caller.
                var newIcon = System.Drawing.Icon.ExtractAssociatedIcon(iconpath);
                var image = Imaging.CreateBitmapSourceFromHIcon(newIcon.Handle,
                   Int32Rect.Empty,
                   BitmapSizeOptions.FromEmptyOptions());
                return image;
            }
            catch (COMException)
            {
                return bitmapImage;
            }
        }

        public static ConcurrentObservableList<ChangeableStringModel> AdditionalFoldersStatic => Instance.AdditionalFolders;

        private ConcurrentObservableList<ChangeableStringModel> _additionalFolders;
        public ConcurrentObservableList<ChangeableStringModel> AdditionalFolders
        {
            get
            {
                if (_additionalFolders == null)
                {
                    _additionalFolders = new ConcurrentObservableList<ChangeableStringModel>(null);
                    // Folders are stored as key suffixes, e.g. key "AdditionalFolder_C:\Tools"
                    // yields "C:\Tools"; blank suffixes are skipped.
                    var hitsKey = Static.PersistentStore.GetEntriesThatStartWith(Constants.AdditionalFolderKey);
                    foreach (var item in hitsKey)
                    {
                        var hit = item.Key.Substring(Constants.AdditionalFolderKey.Length);
                        if (!string.IsNullOrWhiteSpace(hit))
                        {
                            _additionalFolders.Add(new ChangeableStringModel(hit));
                        }
                    }

                    // When no folder is stored, one localized placeholder entry is added, so the
                    // list is never empty and consumers must tell it apart from a real folder.
                    if (_additionalFolders.Count == 0)
                    {
                        _additionalFolders.Add(new ChangeableStringModel(Language.Instance.KeinOrdner));
                    }
                }
                return _additionalFolders;
            }
        }
        public static bool ForwarderAutostartEnabled
        {
            get
            {
                // Forwarder autostart is same as normal but expose only in forwarder settings
                if (((IDictionary<string, object>)Static.Dictionary).ContainsKey("LicenseType") && (LicenseTypeEnum)((IDictionary<string, object>)Static.Dictionary)["LicenseType"] == LicenseTypeEnum.Free)
                {
                    return false;
                }
                else
                {
                    return AutostartEnabled;
                }
            }
            set
            {
                // Under a free license the value is dropped and only a message is shown.
                if (((IDictionary<string, object>)Static.Dictionary).ContainsKey("LicenseType") && (LicenseTypeEnum)((IDictionary<string, object>)Static.Dictionary)["LicenseType"] == LicenseTypeEnum.Free)
                {
                    System.Windows.MessageBox.Show(Language.Instance.OnlyInFullVersion);
                    return;
                }
                else
                {
                    AutostartEnabled = value;
                }
            }
        }
        public const string SETTINGKEY_MANUALLYTURNEDOFFSERVICE = "SETTINGKEY_ManuallyTurnedOffService";
        public const string LAST_RUN_KEY = "LAST_RUN_KEY";
        public const string LAST_UPDATE_NAMES = "LAST_UPDATE_NAMES";
        public static string taskname = "UpdateYeti scan";
        public static string otherTaskname = "Updater scan";
        public static bool AutostartEnabled
        {
            get
            {
                if (((IDictionary<string, object>)Static.Dictionary).ContainsKey("LicenseType") && (LicenseTypeEnum)((IDictionary<string, object>)Static.Dictionary)["LicenseType"] == LicenseTypeEnum.Free)
                {
                    return false;
                }
                try
                {
                    // When the registry shows the scheduler disabled, autostart reports off
                    // without querying tasks.
                    if (ServiceHelper.IsTaskSchedulerServiceDeactivatedInRegistry())
                    {
                        return false;
                    }
                    // This getter has side effects: more than one matching task triggers a rebuild
                    // that leaves a single task. The count is then queried again for the result.
                    if (StaticTaskService.TasksScheduledStartingWith(taskname).Count > 1)
                    {
                        ReinitializeCheckService();
                    }
                    // Autostart counts as on when at least one task name starts with taskname.
                    return StaticTaskService.TasksScheduledStartingWith(taskname).Count > 0;
                }
                catch (Exception ex)
                {
                    // Any failure while querying logs, may warn the user and reports autostart
                    // off.
                    Static.Logger.Log(ex);
                    WarnAboutDeactivatedOrMissingRightsForTaskScheduler();

                }
                return false;
            }
            set
            {
                // Compares against the getter, which queries the scheduler and returns false on
                // any failure, so enabling is still attempted after an error.
                if (AutostartEnabled != value)
                {
                    try
                    {
                        if (value)
                        {
                            // The manual-off flag is cleared before installing, but set only after
                            // a successful uninstall.
                            Static.PersistentStore.Set<bool>(SETTINGKEY_MANUALLYTURNEDOFFSERVICE, false);
                            // The task under the former name is removed before the current one is
                            // created, so the two never run side by side.
                            CheckToUninstallTasksForWrongUpdaterVersion();
                            ReinitializeCheckService();
                        }
                        else
                        {
                            try
                            {
                                StaticTaskService.UninstallTasks(taskname);
                                Static.PersistentStore.Set<bool>(SETTINGKEY_MANUALLYTURNEDOFFSERVICE, true);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                // When access is denied, removal is handed to RemoveService.exe
                                // started elevated through the "runas" verb. The manual-off flag
                                // is not set on this path.
                                System.Windows.MessageBox.Show(Language.Instance.AdminMessage);
                                string fileName = Path.Combine(AlbeLix.Tools.Application.ApplicationTools.GetAppDirectory(), "RemoveService.exe");
                                Process.Start(new ProcessStartInfo(fileName) { Verb = "runas" });

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Static.Logger.Log(ex);
                        WarnAboutDeactivatedOrMissingRightsForTaskScheduler();
                    }
                }
            }

        }
        static object lockObject = new object();
        static void WarnAboutDeactivatedOrMissingRightsForTaskScheduler()
        {
            lock (lockObject)
            {
                // The warning keeps appearing until the user answers No. The lock keeps concurrent
                // callers from opening several dialogs at once.
                var flag = Static.PersistentStore.Get<bool>("KEY_Shown_TaskSchdulerMessageOnce", false);
                if (false == flag && MessageBox.Show(Language.Instance.NoTaskSchedulerItSeems, S.Title, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    Static.PersistentStore.Set<bool>("KEY_Shown_TaskSchdulerMessageOnce", true);
                }
            }
        }
        ///<summary>
        ///removes the task of the previous updater name, so only the current task remains
        ///</summary>
        private static void CheckToUninstallTasksForWrongUpdaterVersion()
        {
            // A blank otherTaskname skips the removal of the former task.
            if (!String.IsNullOrWhiteSpace(otherTaskname))
            {
                if (StaticTaskService.IsTaskScheduled(otherTaskname))
                {
                    StaticTaskService.UninstallTasks(otherTaskname);
                }
            }

        }
        private static void ReinitializeCheckService()
        {
            try
            {
                // All existing tasks with this prefix are removed first, then one is created only
                // if none remain. If the uninstall fails, it is only logged, the count stays above
                // zero and the old task is kept unchanged.
                if (StaticTaskService.TasksScheduledStartingWith(taskname).Count > 0)
                {
                    try
                    {
                        StaticTaskService.UninstallTasks(taskname);
                    }
                    catch (Exception ex)
                    {
                        Static.Logger.Log(ex);
                    }

                }
                if (StaticTaskService.TasksScheduledStartingWith(taskname).Count == 0)
                {
                    // The scheduled task starts the entry assembly with the "-m" argument.
                    var task = new AbStartManager.Task(taskname, Assembly.GetEntryAssembly().Location, "-m", "Updater scans if there are new updates available");
                    var time = ScanTime;
                    var minutes = ScanMinutes;
                    // Start boundary is tomorrow at the stored hour and minute, e.g. ScanTime 8
                    // and ScanMinutes 30 give 08:30 on the next calendar day. An hour outside 0-23
                    // or minutes outside 0-59 make the DateTime constructor throw, which lands in
                    // the final logging branch below and leaves no task registered.
                    var tomorrow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time, minutes, 0).AddDays(1);
                    task.CreateDailyTrigger(1, tomorrow, true);
                    task.RegisterTask(shouldThrowSecurityException: false, allowClosingOnCreationSharingTimeExceeded: true);
                }


            }
            catch (Exception x)
            {
                // These exception types are treated as a scheduler that is not running. If the
                // registry shows it disabled, the user is offered a start through
                // StartTaskScheduler.exe, which gets the path of RemoveService.exe as
                // path="<dir>\RemoveService.exe".
                if (x is AbStartManager.TaskNotRunningException || x is InvalidOperationException || x is ExternalException)
                {
                    try
                    {
                        if (ServiceHelper.IsTaskSchedulerServiceDeactivatedInRegistry())
                        {
                            MessageBoxResult result = MessageBox.Show(Language.Instance.SchedulerStarten, S.Title, MessageBoxButton.YesNo);
                            if (result == MessageBoxResult.Yes)
                            {
                                var fileName = Path.Combine(AlbeLix.Tools.Application.ApplicationTools.GetAppDirectory(), "StartTaskScheduler.exe");
                                var fileName2 = Path.Combine(AlbeLix.Tools.Application.ApplicationTools.GetAppDirectory(), "RemoveService.exe");
                                if (File.Exists(fileName))
                                {
                                    Process.Start(
                                        new ProcessStartInfo
                                        {
                                            CreateNoWindow = true,
                                            FileName = fileName,
                                            Arguments = @"path=""" + fileName2 + '\"'
                                        }
                                    );
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures during this recovery are sent silently when SLogging is on,
                        // otherwise only logged.
                        if (SilentLoggingActivated)
                        {
                            ReportBug(ex, true);
                        }
                        else
                        {
                            Static.Logger.Log(ex);
                        }

                    }
                }
                else
                {
                    // Any other exception type only produces a message or a log entry; nothing is
                    // retried.
                    if (x is UnauthorizedAccessException)
                    {
                        MessageBox.Show(string.Format(Language.Instance.StartUpdater, S.Title));
                        Static.Logger.Log(x);
                    }
                    else
                    {

                        Static.Logger.Log("The following exception should only happen during startup and when trying to set the autostart if it already existed, which means we can safely ignore it");
                        Static.Logger.Log(x);
                    }
                }
            }
        }
        private static int _scanTime = -1;
        /// <summary>
        /// Instance wrapper over the static ScanTime, usable for binding.
        /// </summary>
        public int ScanHour { get => ScanTime; set => ScanTime = value; }
        public static int ScanTime
        {
            get
            {
                // -1 means nothing cached yet and nothing stored.
                if (_scanTime == -1)
                {
                    _scanTime = Static.PersistentStore.Get<int>("ScanTime", -1);
                    if (_scanTime == -1)
                    {
                        // Upper bound excluded: a first-run hour of 7, 8 or 9, persisted so it
                        // stays fixed.
                        var rnd = (new Random()).Next(7, 10);
                        Static.PersistentStore.Set<int>("ScanTime", rnd);
                        _scanTime = rnd;
                    }
                }
                return _scanTime;
            }
            set
            {
                // The field is updated before the rebuild because ReinitializeCheckService reads
                // the new hour through this property.
                if (value != _scanTime)
                {
                    _scanTime = value;
                    Static.PersistentStore.Set<int>("ScanTime", value);
                    ReinitializeCheckService();
                    Instance.InvokePropertyChanged();
                }
            }
        }
        private static int _scanMinutes = -1;
        public static int ScanMinutes
        {
            get
            {
                if (_scanMinutes == -1)
                {
                    _scanMinutes = Static.PersistentStore.Get<int>("ScanMinutes", -1);
                    if (_scanMinutes == -1)
                    {
                        // Random.Next excludes its upper bound, so the first-run minute is 1 to
                        // 58. It is persisted so every later run schedules the same minute.
                        var rnd = (new Random()).Next(1, 59);
                        Static.PersistentStore.Set<int>("ScanMinutes", rnd);
                        // The cache field is set before ReinitializeCheckService runs, because
                        // that method reads ScanMinutes again; with the field still -1 it would
                        // re-enter this branch and draw another number.
                        _scanMinutes = rnd;
                        ReinitializeCheckService();
                    }
                }
                return _scanMinutes;
            }
            set
            {
                if (value != _scanMinutes)
                {
                    _scanMinutes = value;
                    Static.PersistentStore.Set<int>("ScanMinutes", value);
                    ReinitializeCheckService();
                    Instance.InvokePropertyChanged();
                }
            }
        }
        /// <summary>
        /// Screen pixel coordinates, not WPF device-independent units.
        /// </summary>
        public static System.Windows.Point GetCursorPosition()
        {
            POINT lpPoint;
            GetCursorPos(out lpPoint);
            return lpPoint;
        }

        public static ICommand ManualCommand
        {
            get
            {
                // A new command on every read; CanExecute re-evaluates ManualPath, and so touches
                // the file system, each time.
                return new DelegateCommand(param0 =>
                {
                    try
                    {
                        if (ManualPath != null)
                            Process.Start(ManualPath);
                    }
                    catch (Win32Exception) { //when clicked but no Pdf eligable Application installed
                        // Process.Start throws Win32Exception when no application is registered
                        // for the file type; the balloon then offers a download link.
                        var adobeBalloonContentModel = new PritaNix.NotifyIcon.DefaultNotificationPopup();
                        BalloonModel balloonModel = new BalloonModel();
                        balloonModel.ButtonCommand = new DelegateCommand(m => { AlbeLix.Tools.Internet.InternetTools.OpenURL("http://get.adobe.com/reader/"); });
                        balloonModel.LocalizeVMFields(typeof(Language), new System.Collections.Generic.Dictionary<string, string>() { { "Text", "AdobeReaderNeeded" }, { "ButtonText", "GoToAdobeWebsite" }, { "ButtonToolTipText","GoToAdobeWebsiteHintText" } });
                        adobeBalloonContentModel.DataContext = balloonModel;
                        NotificationScheduler.Instance.Balloon(adobeBalloonContentModel, 0, System.Windows.Controls.Primitives.PopupAnimation.Slide, true);
                    }
                    catch (Exception ex)
                    {
                        ReportBug(ex);
                    }
                }, param0 => !String.IsNullOrWhiteSpace(ManualPath)
                );
            }
        }
        public static Language L => Language.Instance;
        /// <summary>
        /// Field order and 32-bit width must match the Win32 POINT that GetCursorPos fills.
        /// </summary>
        public struct POINT
        {
            public int X;
            public int Y;

            public static implicit operator System.Windows.Point(POINT point)
            {
                return new System.Windows.Point(point.X, point.Y);
            }

        }
        public DelegateCommand MinimizeWindowCommand { get; set; }
        public DelegateCommand CloseWindowCommand { get; set; }

        public static bool CheckForMinorUpdates { get; set; }
        public static bool CheckForMajorUpdates { get; set; }

        public static bool SilentLoggingActivated => UpdateableInfoProvider.Instance.GetBool("SLogging");

        public static bool backgrounded = false;

        public static bool flagAutostartAutoSet = false;
    }
    internal static class Constants
    {
        public class Regkeys
        {
            public const string MozillaFirefox86 = "MozillaFirefox86Fixed";
        }
        public const string CHIPHtmlBaseUrl = @"http://www.vendor.example/api/uy_chip/";
        public const string CHIPHtmlUrlDebug = @"http://www.vendor.example/api/uy_chip/debug_index.html?refreshToken=";
        public const string CHIPHtmlUrl = @"http://www.vendor.example/api/uy_chip/index.html?refreshToken=";
        public const string DownloadButtonClick = "DownloadButtonClick";
        public const string AdClick = "AdClick";
        public const string StartedNormally = "StartedNormally";
        public const string Background_PopupNotShown = "Background_PopupNotShown";
        public const string Background_StartedUI = "Background_StartedUi";
        public const string Background_ShowPopup = "Background_ShowPopup";

        public const string DefaultResponseDataLimit = "30";
        public const string Whitespace = " ";
        public const string DoubleWhitespace = Whitespace + Whitespace;
        public const string Comma = ",";
        public const string Colon = ":";
        public const string Semicolon = ";";
        /// <summary>
        /// Resolves to " - ".
        /// </summary>
        public const string Seperator = Whitespace + "-" + Whitespace;
        public const string LocalAppData = "%localappdata%";

        public const string KeyVeryFirstTimeInstallDate = "SettingKeyVeryFirstTimeInstallDate";
        public const string KeyFirstTimeInstallDate = "SettingKeyFirstTimeInstallDate";
        public const string KeyIsFirstTimeInstall = "SettingKeyIsFirstTimeInstall";
        public const string KeyIsVeryFirstTimeInstall = "SettingKeyIsVeryFirstTimeInstall";
        public const string KeyThisMajorVersion = "SettingKeyThisMajorVersion";
        public const string KeyLastTimeVersionYear = "SettingKeyLastTimeVersionYear";
        public const string KeyIgnoreAutomaticUpdatesTillVersion = "SettingKeyIgnoreAutoUpdatesUptoVersion";
        public const string AdditionalFolderKey = "AdditionalFolder_";
    }
}
