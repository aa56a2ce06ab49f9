/*
 * Handles the buttons of one software entry, whose DataContext is expected to be an
 * AppInfoViewModel. Depending on what the entry knows, a click shows a detail view through the
 * main window's form switcher, opens an about or update web page, or launches a local update agent
 * for the app. When the agent is missing, the user may have it downloaded on a thread-pool thread.
 * The download target path is kept in a field that the completion handler later reads on the UI
 * thread to start the downloaded file.
 */
using AlbeLix.Tools.Internet;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using UpdateYeti.Controls.MainControls;
using UpdateYeti.Model.Software;
using System.Threading;

namespace UpdateYeti.Controls
{
    /// <summary>
    /// Interaction logic for SoftwareEntry.xaml
    /// </summary>
    public partial class SoftwareEntry : UserControl
    {
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // Wraps the entry's view model in a new ApplicationDetailViewModel and shows a
            // DetailView built with the switcher and the result of C.TryFindParent<Start>(this).
            PritaNix.FormSwitcher sw = MainWindow.Instance.FormSwitcher;
            DetailView form = new DetailView(sw, C.TryFindParent<Start>(this));
            ApplicationDetailViewModel detailModel = new ApplicationDetailViewModel();
            detailModel.AppInfoViewModel = (AppInfoViewModel)DataContext;
            form.DataContext = detailModel;
            sw.ShowForm(form);
        }

        private void Button_Click_Detail_View(object sender, RoutedEventArgs e)
        {
            GoToDetailView();
        }

        private void GoToDetailView()
        {
            PritaNix.FormSwitcher sw = MainWindow.Instance.FormSwitcher;
            DetailView form = new DetailView(sw, C.TryFindParent<Start>(this));
            ApplicationDetailViewModel detailModel = new ApplicationDetailViewModel();
            detailModel.AppInfoViewModel = (AppInfoViewModel)DataContext;
            form.DataContext = detailModel;
            sw.ShowForm(form);
        }

        private void Button_Click_Details(object sender, RoutedEventArgs e)
        {
            ApplicationDetailViewModel detailModel = new ApplicationDetailViewModel();
            detailModel.AppInfoViewModel = (AppInfoViewModel)DataContext;
            MessageBox.Show(detailModel.ToString());
        }

        private void OpenSoftwareUrl()
        {
            ApplicationDetailViewModel detailModel = new ApplicationDetailViewModel();
            detailModel.AppInfoViewModel = (AppInfoViewModel)DataContext;
            // The about page is preferred, and the update page is tried only when the about URL
            // fails validation. If neither URL is valid, nothing happens.
            if (InternetTools.IsValidUrl(detailModel.AppInfoViewModel.AboutInfoUrl))
                InternetTools.OpenURL(detailModel.AppInfoViewModel.AboutInfoUrl);
            else if (InternetTools.IsValidUrl(detailModel.AppInfoViewModel.UpdateInfoUrl))
                InternetTools.OpenURL(detailModel.AppInfoViewModel.UpdateInfoUrl);
        }

        private void Button_Click_Publisher(object sender, RoutedEventArgs e)
        {
            OpenSoftwareUrl();
        }

        private void Button_Click_AppName(object sender, RoutedEventArgs e)
        {
            OpenSoftwareUrl();
        }

        private void Button_Click_Update(object sender, RoutedEventArgs e)
        {
            // The action is chosen in this order. With no linked server and not IsObrotia, the
            // detail view is shown. If IsObrotia and a config file exists, the agent runs. Every
            // other case, such as a linked server or IsObrotia without a config file, goes to
            // OpenUpdateServerUrl.
            AppInfoViewModel app = DataContext as AppInfoViewModel;
            if (app.LinkedServerInfo == null && !app.IsObrotia)
                Button_Click_Detail_View(sender, e);
            else if (app.IsObrotia && app.HasObrotiaConfigFile)
                OpenAgentWith(app);
            else OpenUpdateServerUrl();
        }

        private void OpenAgentWith(AppInfoViewModel app)
        {
            string commonAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The agent executable is expected at a fixed path below the all-users common
            // application data folder.
            string file = System.IO.Path.Combine(commonAppDataFolder, @"Obrotia\Obrotia Update Agent\Program\AbUpdater.exe");
            FileInfo fi = new FileInfo(file);
            if (fi.Exists)
            {
                // UseShellExecute lets the shell start the program. The arguments carry -tm and
                // the app id, so an id of 17 gives "-tm -appid=17".
                Process.Start(new ProcessStartInfo(file, "-tm -appid=" + app.ObrotiaAppId) { UseShellExecute = true });
            }
            else
            {
               MessageBoxResult result = MessageBox.Show(UpdateYeti.Language.Instance.PleaseInstallAgentToUpdateInstallNow, UpdateYeti.Language.Instance.InstallAgent, MessageBoxButton.YesNo);
               if (result == MessageBoxResult.Yes)
               {
                   // The download setup runs on a thread-pool thread, and any exception it throws
                   // is shown on the UI thread through the dispatcher.
                   ThreadPool.QueueUserWorkItem((a) => {
                       try
                       {
                           string updaterUrl = "https://www.updates.example/updater.exe";

                           Uri url = new Uri(updaterUrl);

                           // A new randomly named folder under the temp path is created for each
                           // download, so the delete below matters only if a file with that name
                           // already exists.
                           string downloadFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
                           Directory.CreateDirectory(downloadFolder);
                           // Stored in the field rather than a local because
                           // wc_DownloadFileCompleted needs the path after the asynchronous
                           // download ends.
                           filename = System.IO.Path.Combine(downloadFolder, "updater.exe");
                           if (File.Exists(filename))
                           {
                               File.Delete(filename);
                           }
                           WebClient wc = new WebClient();
                           wc.DownloadProgressChanged += this.wc_DownloadProgressChanged;
                           wc.DownloadFileCompleted += this.wc_DownloadFileCompleted;
                           // DownloadFileAsync returns at once; progress and completion arrive
                           // through the two handlers attached above.
                           wc.DownloadFileAsync(url, filename);
                       }
                       catch (Exception exx)
                       {
                           Application.Current.Dispatcher.BeginInvoke(
                        new ThreadStart(() =>
                        {
                            MessageBox.Show(exx.Message);
                        }));
                       }
                   });
               }
            }
        }
        String filename = null;
        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress goes only to the console, so 42 percent prints "42%".
            System.Console.WriteLine(e.ProgressPercentage.ToString() + "%");
        }
        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The completion work is marshalled to the UI dispatcher before it starts the
            // downloaded file or shows the localized failure message.
            Application.Current.Dispatcher.BeginInvoke(
                            new ThreadStart(() =>
                            {
               // A null Error means the download finished without an exception, so the saved file
               // is started through the shell.
               if (e.Error == null)
               {
                   Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });
               }
               else
               {
                     MessageBox.Show(UpdateYeti.Language.Instance.CantDownloadPleaseCheckConnection, UpdateYeti.Language.Instance.DownloadFailed);
                 
               }
               }));
        }

        private void OpenUpdateServerUrl()
        {
            ApplicationDetailViewModel detailModel = new ApplicationDetailViewModel();
            detailModel.AppInfoViewModel = (AppInfoViewModel)DataContext;
            // URLs are tried in this order: the linked server URL, then the update page, then the
            // about page. LinkedServerInfo is checked for null before its Url is read, and nothing
            // opens when no URL is valid.
            if (detailModel.AppInfoViewModel.LinkedServerInfo != null && InternetTools.IsValidUrl(detailModel.AppInfoViewModel.LinkedServerInfo.Url))
                InternetTools.OpenURL(detailModel.AppInfoViewModel.LinkedServerInfo.Url);
            else if (InternetTools.IsValidUrl(detailModel.AppInfoViewModel.UpdateInfoUrl))
                InternetTools.OpenURL(detailModel.AppInfoViewModel.UpdateInfoUrl);
            else if (InternetTools.IsValidUrl(detailModel.AppInfoViewModel.AboutInfoUrl))
                InternetTools.OpenURL(detailModel.AppInfoViewModel.AboutInfoUrl);
        }
    }
}
