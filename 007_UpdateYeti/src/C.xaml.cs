/*
 * A static hub for the updater's shared services. It covers path helpers, conversions between
 * System.Drawing and WPF images, a visual-tree parent search, bug reporting with duplicate
 * filtering, a 30-day trial check, and the scheduled Windows task that starts the executable with
 * "-m" once a day. Most state lives in Static.PersistentStore: properties read it lazily, cache it
 * in static fields and write it back on change. The AutostartEnabled setter and the ScanTime and
 * ScanMinutes setters all lead into ReinitializeCheckService, which removes the task and registers
 * it again. Unhandled exceptions pass through HandleUnhandledException, then
 * ShouldReturnAfterHandleBug, then ReportBug.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AlbeLix.Interfaces;
using AlbeLix.Models;
using AlbeLix.Models.Bases;
using AlbeLix.Models.Enums;
using AlbeLix.Properties;
using AlbeLix.Tools;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Collections;
using AlbeLix.Tools.Internet;
using AlbeLix.Tools.Language;
using AlbeLix.Tools.Windows;
using PritaNix;
using PritaNix.Commands;
using PritaNix.Controls.NotifyIcon;
using PritaNix.NotifyIcon;
using AbStartManager;
using UpdateYeti.Model;
using Application = System.Windows.Application;
using DesignerProperties = System.ComponentModel.DesignerProperties;
using Int32Rect = System.Windows.Int32Rect;
using MessageBox = System.Windows.MessageBox;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;

namespace UpdateYeti
{
    public partial class C : ViewModelBase
    {
        #region [Definitions]
        /// <summary>
        /// Set only as a side effect of Is30DayTrialOverCheck. It holds the whole days left until
        /// the install date plus 30 days, and is negative once that point has passed. TimeSpan.Days
        /// truncates, so 12 hours left gives 0.
        /// </summary>
        public static int DaysToGo;
        public const string PrefixLinked = "LINK_LOC__";
        public const string PrefixLinkVoting = "VOTED_";
        /// <summary>
        /// Uses placeholders 1 and 2 but not 0, so string.Format with this format needs at least
        /// three arguments.
        /// </summary>
        public const string PrefixLinkVotingValueFormat = "{1}___{2}";
        public const string UNLINKED = "UNLINKED";
        /// <summary>
        /// The last exception seen by ShouldReturnAfterHandleBug. Its stack trace is compared with
        /// the next exception's stack trace to drop immediate repeats.
        /// </summary>
        private static Exception _lastException;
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
        public const string LocalAttributeAffirmedLinking = "__affirmedlinking__";
        /// <summary>
        /// Store key for a flag: set to true when the user turns autostart off, and back to false
        /// when autostart is turned on again.
        /// </summary>
        public const string SETTINGKEY_MANUALLYTURNEDOFFSERVICE = "SETTINGKEY_ManuallyTurnedOffService";
        /// <summary>
        /// When true, ReportBug returns at once, so neither a silent submit nor the bug GUI
        /// happens.
        /// </summary>
        public static bool _ignoreAllExceptions;
        #endregion [Definitions]

        #region [Global Fields]
        public static VersionType VersionType => VersionType.UpdateYeti;

        /// <summary>
        /// Backed by the store, with true as the default when the key was never written. The setter
        /// writes and raises PropertyChanged only when the value differs from the stored one, so
        /// setting an equal value stays silent.
        /// </summary>
        public bool AutomaticUpdatesEnabled
        {
            get
            {
                return Static.PersistentStore.Get("AutomaticUpdatesEnabled", true);
            }
            set
            {
                if (Static.PersistentStore.Get("AutomaticUpdatesEnabled", true) != value)
                {
                    Static.PersistentStore.Set("AutomaticUpdatesEnabled", value);
                    InvokePropertyChanged("AutomaticUpdatesEnabled");
                }
            }
        }
        /// <summary>
        /// Example: Version "2.1", BuildNumber 5 and BuildId "abc" give "Version 2.1,5,abc". With
        /// an empty BuildId the bare Version string is returned.
        /// </summary>
        public static string VersionInfo
        {
            get
            {
                if (!string.IsNullOrEmpty(S.BuildId))
                    return string.Format("Version {0},{1},{2}", S.Version, S.BuildNumber, S.BuildId);
                return S.Version;
            }
        }

        /// <summary>
        /// Lazy singleton. The result of new C() is dropped because the constructor itself stores
        /// the instance in _instance.
        /// </summary>
        public static C Instance
        {
            get { if (_instance == null) new C(); return _instance; }
        }

        private static C _instance = null;

        #region [Method Definitions]

        #region Constructors

        public C()
        {
            // Every construction replaces the shared instance, so a second new C() anywhere
            // changes what Instance returns.
            _instance = this;
        }

        #endregion
        #region Static Calls

        public const string LAST_RUN_KEY = "LAST_RUN_KEY";

        public const string LAST_UPDATE_NAMES = "LAST_UPDATE_NAMES";

        public const string REINITDETAILVIEW = "REINITDETAILVIEW";

        #endregion

        public static FormSwitcher lastFormSwitcher;

        public static UIElement lastUI;

        #region Helper Methods

        /// <summary>
        /// The result ends in a backslash: the local application data folder, a fixed folder, then
        /// S.AppName. GetLocalAppDataLangPath relies on that trailing separator and simply appends
        /// "lang\\".
        /// </summary>
        public static string GetLocalAppDataPath()
        {
            return string.Format("{0}\\Obrotia\\{1}\\", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), S.AppName);
        }

        public static string GetLocalAppDataLangPath()
        {
            return GetLocalAppDataPath() + "lang\\";
        }

        /// <summary>
        /// Based on the entry assembly, the one that started the process. GetExePath and GetExeDir
        /// below use the assembly that contains C instead.
        /// </summary>
        public static string GetAppDirectory()
        {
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

        /// <summary>
        /// The localized text is a format string, and S.Title fills its {0} placeholder.
        /// </summary>
        public string UpdateText => string.Format(Language.Instance.SettingsView_AutomaticallyLookForUpdates, S.Title);

        /// <summary>
        /// A German UI prefers the German manual and falls back to the English one. Any other UI
        /// language looks only for the English manual. The result is null when no candidate file
        /// exists. Every read looks up the dictionary and touches the file system again. If a
        /// dictionary value is not a string, the "as" cast yields null and the path is just the
        /// base directory plus a separator. File.Exists is false for that, so the path is not
        /// chosen.
        /// </summary>
        public static string ManualPath
        {
            get
            {
                string path = null;

                string germanManual = $@"{AppDomain.CurrentDomain.BaseDirectory}\{((IDictionary<string, object>)Static.Dictionary)["ManualName_de"] as string}";
                string englishManual = $@"{AppDomain.CurrentDomain.BaseDirectory}\{((IDictionary<string, object>)Static.Dictionary)["ManualName_en"] as string}";
                if (Language.IsGermanStatic())
                {
                    if (File.Exists(germanManual))
                        path = germanManual;
                    else if (File.Exists(englishManual))
                        path = englishManual;
                }
                else
                {
                    if (File.Exists(englishManual))
                        path = englishManual;
                }
                return path;
            }
        }

        /// <summary>
        /// WPF compiles XAML and resources into the stream "&lt;AssemblyName&gt;.g.resources", so
        /// the keys listed here are the names of those compiled resources. If the stream is absent,
        /// GetManifestResourceStream returns null and the ResourceReader constructor throws.
        /// </summary>
        public static string[] GetResourceNames()
        {

            Assembly a = Assembly.GetEntryAssembly();
            string resName = a.GetName().Name + ".g.resources";
            using (Stream stream = a.GetManifestResourceStream(resName))
            {
                using (var reader = new System.Resources.ResourceReader(stream))
                {
                    return reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
                }
            }
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and throws ArgumentException for unknown names. It
        /// also accepts numeric strings such as "3".
        /// </summary>
        public static T StringToEnum<T>(string enumString)
        {
            return (T)Enum.Parse(typeof(T), enumString);
        }

        /// <summary>
        /// Enum.GetName returns null for a value that matches no defined member.
        /// </summary>
        public static string EnumToString<T>(T enumobject)
        {
            return Enum.GetName(typeof(T), enumobject);
        }

        /// <summary>
        /// This returns the nearest ancestor of type T, never the child itself, and returns null
        /// after the root. T is constrained to class, not DependencyObject: a constraint on a WPF
        /// type keeps C from loading at all where WPF is absent (the tests on Linux).
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : class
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
                // Recurses one level per ancestor, so the depth equals the distance to the match
                // or to the root.
                return TryFindParent<T>(parentObject);
            }
        }

        /// <summary>
        /// Steps up one level. For content elements it tries the content parent, then the logical
        /// parent. For framework elements it tries the logical parent. Otherwise, or when the
        /// logical parent is null, it uses the visual parent. Null input returns null.
        /// </summary>
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;

            //handle content elements separately
            ContentElement contentElement = child as ContentElement;
            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                // A content element never reaches VisualTreeHelper, which accepts only Visual or
                // Visual3D objects.
                return fce != null ? fce.Parent : null;
            }

            //also try searching for parent in framework elements (such as DockPanel, etc)
            FrameworkElement frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            //if it's not a ContentElement/FrameworkElement, rely on VisualTreeHelper
            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// The bug report is built on the caller's thread. In silent mode it is submitted from the
        /// thread pool with no UI. Otherwise the report GUI is queued with BeginInvoke onto the UI
        /// dispatcher, so the caller is not blocked. If Application.Current is null, the exception
        /// this throws lands in the catch below and is only logged.
        /// </summary>
        internal static void ReportBug(Exception ex, bool silent = false)
        {
            if (_ignoreAllExceptions)
                return;

            var report = Static.BugReporter.CreateBugReport(ex);

            if (silent)
            {
                ThreadPool.QueueUserWorkItem(
                    a =>
                    {
                        Static.BugReporter.SubmitReport(report);
                    });
            }
            else
            {
                try
                {
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        Static.BugReporter.ShowBugReportGui(report);
                    }));

                    // A throwaway FrameworkElement is enough for the designer check. In design
                    // mode the exception text and stack trace are logged as well.
                    if (DesignerProperties.GetIsInDesignMode(new FrameworkElement()))
                    {
                        Static.Logger.Log("EXCEPTION IN DESIGNER: " + ex.Message + " " + ex.StackTrace);
                        return;
                    }
                }
                catch (Exception ex2)
                {
                    Static.Logger.Log("Shouldn't reach this point, did so because of Exception while doing the BugPopup: " + ex2);
                }
            }
        }

        /// <summary>
        /// Matches the event-handler signature. The mutex is released first so that a new instance
        /// can acquire it. Kill then ends the process at once, so no code after this call runs.
        /// </summary>
        public static void ShutDown(object sender, EventArgs e)
        {
            App.ReleaseMyMutex();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Returns true once 30 days have passed since the stored install date. A new major version
        /// or a new app year, as chosen by definedBy, restarts that period. Example: installed 10
        /// days and 6 hours ago gives 19 days 18 hours left, so DaysToGo is 19 and the result is
        /// false. Installed 31 days ago gives DaysToGo -1 and the result true.
        /// </summary>
        public static bool Is30DayTrialOverCheck(NewMajorVersionDefinedBy definedBy)
        {
            bool isFirstTimeInstall = Static.PersistentStore.Get<bool>("SettingKeyFirstTimeInstallDate", true);
            // On a first install the current time becomes the install date, and the version year
            // is recorded so that later year comparisons have a baseline. Write failures are
            // ignored.
            if (isFirstTimeInstall)
            {
                try
                {
                    Static.PersistentStore.Set("SettingKeyFirstTimeInstallDate", DateTime.Now);
                    Static.PersistentStore.Set("SettingKeyIsFirstTimeInstall", false);
                    Static.PersistentStore.Set("SettingKeyLastTimeVersionYear", S.Year);
                }
                catch (Exception) { }
            }

            var now = DateTime.Now;
            var pp0 = Static.PersistentStore.Get("SettingKeyFirstTimeInstallDate", now);
            // The default passed in is the captured now, so equality means the key was absent.
            // Ticks 0 means a default DateTime. In both cases no trial is computed and the method
            // returns false.
            if (pp0 != now && pp0.Ticks != 0)
            {
                var isMajorVersionNew = false;
                // Inside C, the simple name NewMajorVersionDefinedBy binds to the object-typed
                // property declared further down, so the enum members are reached through the
                // namespace. Versions are compared by their first two characters: a stored "3.2.1"
                // against a current "4.0" marks a new major version. An empty stored value never
                // does. A Version shorter than two characters makes Substring throw.
                if (definedBy == UpdateYeti.NewMajorVersionDefinedBy.HigherMajorVersionNumber || definedBy == UpdateYeti.NewMajorVersionDefinedBy.HigherAppYearAndMajorVersionNumber)
                {
                    var thisMajorVersion = Static.PersistentStore.Get<string>("SettingKeyThisMajorVersion", "");
                    if (!string.IsNullOrEmpty(thisMajorVersion) && !thisMajorVersion.StartsWith(S.Version.Substring(0, 2)))
                    {
                        isMajorVersionNew = true;
                    }
                }
                if (definedBy == UpdateYeti.NewMajorVersionDefinedBy.HigherAppYear || definedBy == UpdateYeti.NewMajorVersionDefinedBy.HigherAppYearAndMajorVersionNumber)
                {
                    var lastVersionYear = Static.PersistentStore.Get<string>("SettingKeyLastTimeVersionYear", "");
                    // An empty stored year never counts as new. Any other difference from S.Year
                    // does.
                    if (!string.IsNullOrEmpty(lastVersionYear) && lastVersionYear != S.Year)
                    {
                        isMajorVersionNew = true;
                    }
                }
                if (isMajorVersionNew)
                {
                    // Restarts the trial period and records the current version and year, so the
                    // next call compares against them.
                    Static.PersistentStore.Set("SettingKeyFirstTimeInstallDate", DateTime.Now);
                    Static.PersistentStore.Set("SettingKeyIsFirstTimeInstall", false);
                    Static.PersistentStore.Set("SettingKeyThisMajorVersion", S.Version);
                    Static.PersistentStore.Set("SettingKeyLastTimeVersionYear", S.Year);
                    pp0 = Static.PersistentStore.Get("SettingKeyIsFirstTimeInstall", now);
                }

                var datetimeTicks = DateTime.Now.Ticks;
                var installDate = pp0;

                var diff = datetimeTicks - installDate.Ticks;
                TimeSpan span = new TimeSpan(30, 0, 0, 0);
                var end = installDate + span;
                var daysToGo = (end - DateTime.Now).Days;
                DaysToGo = daysToGo;
                var day = span.Ticks;
                // The remaining time in ticks is 30 days minus the elapsed time. Zero or less
                // means the trial period has ended.
                day = new TimeSpan(day - diff).Ticks;

                if (new TimeSpan(day) <= new TimeSpan(0, 0, 0, 0))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The application's unhandled exceptions come here: each is reported unless
        /// ShouldReturnAfterHandleBug filters it. True: it is dealt with.
        /// </summary>
        public static bool HandleUnhandledException(Exception exception)
        {
            if (!ShouldReturnAfterHandleBug(exception))
            {
                // Whether the report is silent depends on the remotely provided "SLogging" flag,
                // read fresh on each call.
                ReportBug(exception, SilentLoggingActivated);
            }
            return true;
        }

        /// <summary>
        /// Returns true when the exception must not be reported. The duplicate check runs before
        /// _lastException is replaced, so the same stack trace twice in a row is reported once, and
        /// a different exception in between resets it. The type checks use GetType() ==, so
        /// subclasses do not match. The TargetInvocationException check uses "is" and does match
        /// them.
        /// </summary>
        private static bool ShouldReturnAfterHandleBug(Exception exception, bool killExceptionDuplicates = true)
        {
            if (killExceptionDuplicates && _lastException != null && _lastException.StackTrace == exception.StackTrace)
                return true;

            _lastException = exception;

            if (exception.GetType() == typeof(InvalidOperationException) && exception.StackTrace.Contains("PritaNix.WpfSingleInstance.waitOrTimerCallback"))
            {
                Static.Logger.Log(exception);
                return true; // ignore those in this case.
            }
            // Network failures show a short balloon instead of the bug report GUI.
            if (exception.GetType() == typeof(System.Net.WebException))
            {
                var popup = new NetworkIssuePopup();

                var model = new BalloonModel();
                model.IsMainButtonVisible = false;
                popup.DataContext = model;

                N.Balloon(popup, 4000, PopupAnimation.Slide, false);

                return true; // ignore those in this case.
            }
            // Applies only while backgrounded is set. Binding-related invocation errors are then
            // logged instead of reported.
            if (backgrounded && exception is System.Reflection.TargetInvocationException && exception.StackTrace.Contains("DependencySource"))
            {
                Static.Logger.Log(exception);
                return true; // ignore those in this case.
            }
            // Anything not filtered above is left to the global ignore list. That list is checked
            // against the exception info of a separately built report.
            return GloballyIgnoreExceptions.ShouldExceptionBeIgnoredGlobally(Static.BugReporter.CreateBugReport(exception).ExceptionInfo);
        }

        /// <summary>
        /// PNG keeps alpha. The bytes are copied into a second stream that the BitmapImage keeps as
        /// its source, since no OnLoad cache option is set.
        /// </summary>
        public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Png);
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new MemoryStream(ms.ToArray());
            image.EndInit();
            return image;
        }

        /// <summary>
        /// GDI+ needs the stream behind a stream-built Bitmap to stay open for that Bitmap's
        /// lifetime. Copying into a new Bitmap detaches it from outStream, which the using block
        /// disposes.
        /// </summary>
        public static Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                return new Bitmap(bitmap);
            }
        }

        public static ImageSource ImageToImageSource(Image image)
        {
            if (image == null)
            {
                return null;
            }
            var bi = new BitmapImage();
            bi.BeginInit();
            var ms = new MemoryStream();
            image.Save(ms, ImageFormat.Bmp);
            // Save leaves the stream at its end. Without rewinding, the BitmapImage would read
            // nothing.
            ms.Seek(0, SeekOrigin.Begin);
            // The stream is not disposed, because the BitmapImage may read it after EndInit.
            bi.StreamSource = ms;
            bi.EndInit();
            return bi;
        }

        public static BitmapImage Bitmap2BitmapImage(Bitmap bitmap)
        {
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Png);
                // Rewind after Save so that decoding starts at the first byte.
                memory.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // Decoded at once, because the stream is disposed when this method returns.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        /// <summary>
        /// Takes the icon Windows associates with the file: an executable's own icon, or the icon
        /// for its file type. On a COMException the shared fallback image from the UIs part is
        /// returned. Other exceptions, such as those for a missing file, reach the caller.
        /// </summary>
        public static ImageSource PathOfExeToImageSource(string iconpath)
        {
            try
            {
                var ni = System.Drawing.Icon.ExtractAssociatedIcon(iconpath);
                var icon = Imaging.CreateBitmapSourceFromHIcon(ni.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                return icon;
            }
            catch (COMException)
            {
                return bitmapImage;
            }
        }
        #endregion

        #region UpdaterStuff
        private ConcurrentObservableList<ChangeableStringModel> _additionalFolders = null;
        /// <summary>
        /// Reading this creates Instance first if needed.
        /// </summary>
        public static ConcurrentObservableList<ChangeableStringModel> AdditionalFoldersStatic => Instance.AdditionalFolders;

        /// <summary>
        /// Loaded once from the store. Each folder is kept in the key itself, after
        /// Constants.AdditionalFolderKey, and the stored value is ignored. For example, the prefix
        /// followed by "D:\Games" yields the item "D:\Games". A key equal to the bare prefix is
        /// skipped. An empty result gets the placeholder L.KeinOrdner, so the list is never empty
        /// and consumers must tell the placeholder apart.
        /// </summary>
        public ConcurrentObservableList<ChangeableStringModel> AdditionalFolders
        {
            get
            {
                if (_additionalFolders == null)
                {
                    _additionalFolders = new ConcurrentObservableList<ChangeableStringModel>((Dispatcher)null);

                    var entries = Static.PersistentStore.GetEntriesThatStartWith(Constants.AdditionalFolderKey);

                    foreach (var entry in entries)
                    {
                        var key = entry.Key.Substring(Constants.AdditionalFolderKey.Length);
                        if (!string.IsNullOrWhiteSpace(key))
                            _additionalFolders.Add(new ChangeableStringModel(key));
                    }
                    if (_additionalFolders.Count == 0)
                        _additionalFolders.Add(new ChangeableStringModel(L.KeinOrdner));
                }
                return _additionalFolders;
            }
        }

        public static bool CheckForMinorUpdates { get; set; }

        public static bool CheckForMajorUpdates { get; set; }

        public static bool SilentLoggingActivated => UpdateableInfoProvider.Instance.GetBool("SLogging");

        public static Properties.Settings S => Properties.Settings.Default;

        public static NotificationScheduler N => NotificationScheduler.Instance;

        public static int MaxNumberOfServerSideSoftwareInfosShown = 100;

        public static int ThresholdSelfUpdateVotes => 0;

        public static int ThresholdPaidUpdateVotes => 0;

        /// <summary>
        /// Four-digit year, month and day joined by hyphens, independent of culture.
        /// </summary>
        public static string FirstInstallDateTimeFormatted => $"{ApplicationTools.FirstInstallDateTime:yyyy-MM-dd}";

        public static UpdateableInfoProvider U => UpdateableInfoProvider.Instance;
        #endregion

        #region OS Startup
        /// <summary>
        /// Gives the same result as AutostartEnabled, and the setter forwards to it directly.
        /// </summary>
        public static bool ForwarderAutostartEnabled
        {
            get
            {
                if (((IDictionary<string, object>)Static.Dictionary).ContainsKey("LicenseType") && (LicenseTypeEnum)((IDictionary<string, object>)Static.Dictionary)["LicenseType"] == LicenseTypeEnum.WindowsLoadSuite)
                {
                    return false;
                }
                return AutostartEnabled;
            }
            set { AutostartEnabled = value; }
        }

        /// <summary>
        /// The getter has side effects. Finding more than one task whose name starts with taskname
        /// triggers a full reinstall, which collapses them to one. A failure logs the error and may
        /// show the once-only scheduler warning. Autostart reports false for the WindowsLoadSuite
        /// license type and when the scheduler service is switched off in the registry.
        /// </summary>
        public static bool AutostartEnabled
        {
            get
            {
                if (((IDictionary<string, object>)Static.Dictionary).ContainsKey("LicenseType") && (LicenseTypeEnum)((IDictionary<string, object>)Static.Dictionary)["LicenseType"] == LicenseTypeEnum.WindowsLoadSuite)
                    return false;

                try
                {
                    if (ServiceHelper.IsTaskSchedulerServiceDeactivatedInRegistry())
                        return false;

                    if (StaticTaskService.TasksScheduledStartingWith(taskname).Count > 1)
                    {
                        ReinitializeCheckService();
                    }
                    return StaticTaskService.TasksScheduledStartingWith(taskname).Count > 0;
                }
                catch (Exception ex)
                {
                    Static.Logger.Log(ex);

                    WarnAboutDeactivatedOrMissingRightsForTaskScheduler();
                    return false;
                }          
            }
            set
            {
                // This comparison reads the getter, so setting the property can also trigger the
                // getter's reinstall or warning.
                if (AutostartEnabled == value)
                    return;

                try
                {
                    if (value)
                    {
                        Static.PersistentStore.Set(SETTINGKEY_MANUALLYTURNEDOFFSERVICE, false);

                        // The task under otherTaskname is removed before the own task is rebuilt.
                        CheckToUninstallTasksForWrongUpdaterVersion();
                        ReinitializeCheckService();
                    }
                    else
                    {
                        try
                        {
                            StaticTaskService.UninstallTasks(taskname);
                            // Runs only after a successful uninstall. In the access-denied branch
                            // below the flag stays unchanged.
                            Static.PersistentStore.Set(SETTINGKEY_MANUALLYTURNEDOFFSERVICE, true);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            //Mit den notwendigen Rechten starten
                            MessageBox.Show(L.AdminMessage);
                            var admpath = Path.Combine(ApplicationTools.GetAppDirectory(), "RemoveService.exe");
                            var psi = new System.Diagnostics.ProcessStartInfo(admpath);
                            psi.UseShellExecute = true;
                            // The "runas" verb asks for elevation, and it takes effect only with
                            // UseShellExecute set to true.
                            psi.Verb = "runas";
                            System.Diagnostics.Process.Start(psi);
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

        /// <summary>
        /// The lock makes a second caller wait until the first message box closes, then check the
        /// flag again. Answering No stores the flag, so the message never appears again. Answering
        /// Yes leaves the flag unset, so the message returns on the next failure.
        /// </summary>
        private static void WarnAboutDeactivatedOrMissingRightsForTaskScheduler()
        {
            lock (lockObject)
            {
                if (!Static.PersistentStore.Get("KEY_Shown_TaskSchdulerMessageOnce", false))
                {
                    if (MessageBox.Show(L.NoTaskSchedulerItSeems, S.Title, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        Static.PersistentStore.Set("KEY_Shown_TaskSchdulerMessageOnce", true);
                    }
                }
            }
        }

        private static void CheckToUninstallTasksForWrongUpdaterVersion()
        {
            if (!string.IsNullOrWhiteSpace(otherTaskname) &&
                        StaticTaskService.IsTaskScheduled(otherTaskname))
            {
                StaticTaskService.UninstallTasks(otherTaskname);
            }
        }

        /// <summary>
        /// Removes every task whose name starts with taskname, then registers a fresh daily task if
        /// none remain. If removal fails, the error is logged and the count check skips creation.
        /// The first run is always the next day at ScanTime:ScanMinutes, even if that time has not
        /// yet passed today. For example, hour 8 and minute 25 first run tomorrow at 08:25.
        /// </summary>
        private static void ReinitializeCheckService()
        {
            try
            {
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
                    // The scheduled task starts the program's executable with "-m".
                    var task = new Task(taskname, Environment.ProcessPath, "-m", "Updater scans if there are new updates available");
                    var hour = ScanTime;
                    var minute = ScanMinutes;
                    var todayAtScanTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, 0);
                    var firstRun = todayAtScanTime.AddDays(1);
                    task.CreateDailyTrigger(1, firstRun, true);
                    task.RegisterTask(false, true, true);
                }
            }
            catch (Exception ex)
            {
                // For scheduler errors, the user may start the service. StartTaskScheduler.exe is
                // launched only if it exists, with an argument of the form path="<app
                // dir>\RemoveService.exe". Errors in that branch are reported silently or just
                // logged, depending on SilentLoggingActivated.
                if (ex is TaskNotRunningException || ex is InvalidOperationException || ex is ExternalException)
                {
                    ///Mit den notwendigen Rechten starten
                    try
                    {
                        if (ServiceHelper.IsTaskSchedulerServiceDeactivatedInRegistry())
                        {
                            var result = MessageBox.Show(L.SchedulerStarten, S.Title, MessageBoxButton.YesNo);
                            if (result == MessageBoxResult.Yes)
                            {
                                var starter = Path.Combine(ApplicationTools.GetAppDirectory(), "StartTaskScheduler.exe");
                                var remover = Path.Combine(ApplicationTools.GetAppDirectory(), "RemoveService.exe");
                                if (File.Exists(starter))
                                {
                                    var psi = new System.Diagnostics.ProcessStartInfo();
                                    psi.CreateNoWindow = true;
                                    psi.FileName = starter;
                                    psi.Arguments = "path=\"" + remover + "\"";
                                    System.Diagnostics.Process.Start(psi);
                                }
                            }
                        }
                    }
                    catch (Exception exex)
                    {
                        if (SilentLoggingActivated)
                            ReportBug(exex, true);
                        else
                            Static.Logger.Log(exex);
                    }
                }
                else if (ex is UnauthorizedAccessException)
                {
                    MessageBox.Show(string.Format(L.StartUpdater, S.Title));
                    Static.Logger.Log(ex);
                }
                else
                {
                    Static.Logger.Log("The following exception should only happen during startup and when trying to set the autostart if it already existed, which means we can safely ignore it");
                    Static.Logger.Log(ex);
                }
                return;
            }
        }

        /// <summary>
        /// Instance wrapper that lets bindings reach the static ScanTime. Its setter runs the full
        /// ScanTime setter.
        /// </summary>
        public int ScanHour
        {
            get { return ScanTime; }
            set
            {
                ScanTime = value;
            }
        }

        /// <summary>
        /// -1 means not loaded yet, and also never stored. On first use a random hour from Next(7,
        /// 10) is picked, so 7, 8 or 9 because the upper bound is exclusive. It is persisted so
        /// that later runs keep the same hour. The setter persists the value, rebuilds the task and
        /// notifies through Instance.
        /// </summary>
        public static int ScanTime
        {
            get
            {
                if (_scanTime == -1)
                {
                    _scanTime = Static.PersistentStore.Get("ScanTime", -1);
                    if (_scanTime == -1)
                    {
                        var rand = new Random();
                        var hour = rand.Next(7, 10);
                        Static.PersistentStore.Set("ScanTime", hour);
                        _scanTime = hour;
                    }
                }
                return _scanTime;
            }
            set
            {
                if (value != _scanTime)
                {
                    _scanTime = value;
                    Static.PersistentStore.Set("ScanTime", value);
                    ReinitializeCheckService();
                    Instance.InvokePropertyChanged("ScanTime");
                }
            }
        }

        /// <summary>
        /// Same pattern as ScanTime, with a minute from 1 to 58. The field is assigned before
        /// ReinitializeCheckService is called. When that method reads ScanMinutes again, it gets
        /// the cached value and the getter is not re-entered.
        /// </summary>
        public static int ScanMinutes
        {
            get
            {
                if (_scanMinutes == -1)
                {
                    _scanMinutes = Static.PersistentStore.Get("ScanMinutes", -1);
                    if (_scanMinutes == -1)
                    {
                        var rand = new Random();
                        var minute = rand.Next(1, 59);
                        Static.PersistentStore.Set("ScanMinutes", minute);
                        _scanMinutes = minute;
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
                    Static.PersistentStore.Set("ScanMinutes", value);
                    ReinitializeCheckService();
                    Instance.InvokePropertyChanged("ScanMinutes");
                }
            }
        }
        #endregion OS Startup

        #region mouse pos
        /// <summary>
        /// Returns screen coordinates in physical pixels. The conversion to a WPF Point does no DPI
        /// scaling. The bool result is not checked by GetCursorPosition.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>
        /// Struct representing a point.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public static implicit operator Point(POINT point)
            {
                return new Point(point.X, point.Y);
            }
        }

        public static Point GetCursorPosition()
        {
            POINT w32Mouse;
            GetCursorPos(out w32Mouse);

            return w32Mouse;
        }
        #endregion
    }
    #endregion [Method Definitions]
    #region Manual
    partial class C
    {
        private static int stackPeek = 2;

        /// <summary>
        /// Instance exposure for bindings. Each read builds a new command through ManualCommand.
        /// </summary>
        public ICommand OpenManualCommand
        {
            get { return ManualCommand; }
        }

        /// <summary>
        /// Returns a new command on every access. CanExecute re-reads ManualPath and so checks the
        /// file system each time it is evaluated. A Win32Exception from starting the file shows a
        /// balloon whose button opens a reader download page. Any other exception goes to the
        /// non-silent ReportBug.
        /// </summary>
        public static ICommand ManualCommand
        {
            get
            {
                return new DelegateCommand(a =>
                {
                    try
                    {
                        if (ManualPath != null)
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ManualPath) { UseShellExecute = true });
                        }
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        var popup = new DefaultNotificationPopup();

                        var model = new BalloonModel();
                        model.ButtonCommand = new DelegateCommand(c =>
                        {
                            InternetTools.OpenURL("http://get.adobe.com/reader/");
                        });
                        // Maps each balloon model property name to the Language entry that fills
                        // it.
                        LanguageFactory.LocalizeVMFields(model, typeof(Language), new Dictionary<string, string>() {
                                    { "Text", "AdobeReaderNeeded" },
                                    { "ButtonText", "GoToAdobeWebsite" },
                                    { "ButtonToolTipText", "GoToAdobeWebsiteHintText" }
                                });
                        popup.DataContext = model;

                        N.Balloon(popup, 0, PopupAnimation.Slide, true);
                    }
                    catch (Exception ex)
                    {
                        ReportBug(ex);
                    }
                }, a => !string.IsNullOrWhiteSpace(ManualPath));
            }
        }
        #endregion
    }
    #region UIs
    partial class C
    {
        public static Language L => Language.Instance;
        /// <summary>
        /// Fallback image returned by PathOfExeToImageSource when icon extraction throws a
        /// COMException.
        /// </summary>
        private static BitmapImage bitmapImage = new BitmapImage(new Uri("../Images/Software-32.1.png", UriKind.Relative));
        public DelegateCommand MinimizeWindowCommand { get; set; }
        public DelegateCommand CloseWindowCommand { get; set; }
    }
    #endregion

    partial class C
    {
        /// <summary>
        /// Serializes WarnAboutDeactivatedOrMissingRightsForTaskScheduler.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Used as a name prefix in TasksScheduledStartingWith, so every task whose name begins
        /// with this text counts as the updater's task.
        /// </summary>
        public static string taskname = "UpdateYeti scan";
        public static string otherTaskname = "Updater scan";
        /// <summary>
        /// -1 is the sentinel for "not read from the store yet", used by ScanTime and ScanMinutes.
        /// </summary>
        private static int _scanTime = -1;
        private static int _scanMinutes = -1;

        public static AppInformation AppInfo { get; set; }

        /// <summary>
        /// While true, ShouldReturnAfterHandleBug logs binding-related TargetInvocationExceptions
        /// instead of reporting them.
        /// </summary>
        public static bool backgrounded = false;
        internal static readonly string COUNT_ALL_UPDATES = "COUNT_ALL_UPDATES";

        public static bool FirstStart = false;

        public static bool MayRunInBackground { get; set; }

        public static object NewMajorVersionDefinedBy { get; internal set; }
    }
    #endregion
}
