using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using AlbeLix.Models.Enums;
using AlbeLix.Tools.Application;
using PelbeLio;
using PelbeLio.ApiDefaults.Model;
using PritaNix;
using PritaNix.Controls.NotifyIcon;
using UpdateYeti.Controls.MainControls;
using UpdateYeti.Controls.Recommender;
using UpdateYeti.Forms;
using UpdateYeti.Model.Recommender;
using UpdateYeti.Utils;

namespace UpdateYeti
{
    /// <summary>
    /// The start: one instance, the services, the command line, the trial, the tray and the main
    /// window with its first screen. With -m it runs in the background: the window stays hidden
    /// until the main model's balloon or a second start shows it, or the model quits.
    /// Started by SoftwareRecommender, its window is the recommender's editor instead.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// This edition is the 30-day trial.
        /// </summary>
        private const LicenseTypeEnum LicenseType = LicenseTypeEnum.TEST;

        public static DateTime startupTime = DateTime.Now;

        private static readonly bool IsRecommender = Assembly.GetEntryAssembly().GetName().Name == "SoftwareRecommender";

        public App()
        {
            Instance = this;
        }

        public static App Instance { get; private set; }

        public static NotificationScheduler NotifyIcon { get; private set; }

        public static void ReleaseMyMutex()
        {
            WpfSingleInstance.Release();
        }

        public void ForceQuitNow()
        {
            Shutdown();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (!WpfSingleInstance.Make(IsRecommender ? "SoftwareRecommender" : "UpdateYeti", WakeUp))
            {
                Shutdown();
                return;
            }
            Exit += C.ShutDown;
            StaticInitializer.InitializeSettings(LicenseType, UpdateYeti.Properties.Settings.Default.Properties);
            DispatcherUnhandledException += (sender, args) => args.Handled = C.HandleUnhandledException(args.Exception);
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => C.HandleUnhandledException((Exception)args.ExceptionObject);

            if (e.Args.Contains("-uninstall"))
            {
                CommandLineApi.ExecuteCommandLineCommandsAndShutdownIfNecessary(e.Args);
                return;
            }
            C.backgrounded = e.Args.Contains("-m");

            if (C.Is30DayTrialOverCheck(NewMajorVersionDefinedBy.HigherAppYearAndMajorVersionNumber))
            {
                new BuyFormViewer().Show();
                return;
            }

            NotifyIcon = C.N;
            NotifyIcon.IconSource = new BitmapImage(new Uri("pack://application:,,,/Images/UpdateYeti.ico"));
            NotifyIcon.ToolTipText = C.S.Title;
            NotifyIcon.ForceCreate(false);

            if (IsRecommender)
            {
                var editor = new MainWindow { Title = "SoftwareRecommender", DataContext = new SoftwareRecommendationViewModel() };
                editor.FormSwitcher.ShowForm(new SoftwareRecommendationView(editor.FormSwitcher));
                editor.Show();
                return;
            }

            // The full version schedules the daily scan by itself, unless the user turned it off.
            if (LicenseType >= LicenseTypeEnum.FULL && !Static.PersistentStore.Get(C.SETTINGKEY_MANUALLYTURNEDOFFSERVICE, false) && !C.AutostartEnabled)
            {
                C.AutostartEnabled = true;
                C.flagAutostartAutoSet = C.AutostartEnabled;
            }

            var window = new MainWindow { DataContext = new InitialMainModel() };
            window.FormSwitcher.ShowForm(new Start(window.FormSwitcher));
            if (C.backgrounded)
            {
                // No window: the main model scans and asks the server by itself, then shows its
                // balloon or quits.
                FindResource("static_model");
            }
            else
            {
                Analytics.Increment(Constants.StartedNormally);
                window.Show();
            }
        }

        /// <summary>
        /// A second start shows this instance; the list of a background run is refreshed when its
        /// screen first loads.
        /// </summary>
        private void WakeUp()
        {
            var window = MainWindow as UpdateYeti.MainWindow;
            if (window == null) return;
            window.FlagRefreshFromBackground = C.backgrounded;
            C.backgrounded = false;
            window.ShowInTaskbar = true;
            window.WindowState = WindowState.Normal;
            window.Visibility = Visibility.Visible;
            window.FadeInWindow();
        }
    }
}
