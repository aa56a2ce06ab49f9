/*
 * Handles the two buttons of a software entry. Inside an UpdatesView the first button does
 * nothing. Inside an AllSoftwareView it sends the entry's model, with that view's command text, as
 * an API call on a thread-pool thread and shows the response in the view's output box. Anywhere
 * else it shows a failure message. The second button shows the entry's data context as indented
 * JSON, leaving out null properties.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using AlbeLix.Tools.Application;
using Newtonsoft.Json;
using UpdateYeti.Api;
using UpdateYeti.Forms;
using UpdateYeti.Model.Software;
using static AlbeLix.Tools.Application.Static;

namespace UpdateYeti.Controls
{
    /// <summary>
    /// Interaction logic for SoftwareEntry.xaml
    /// </summary>
    public partial class SoftwareEntry
    {
        public SoftwareEntry()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // This direct cast throws if the DataContext is not an AppInfoViewModel, and it runs
            // before either parent check.
            var model = (AppInfoViewModel)DataContext;

            UpdatesView updatesView = C.TryFindParent<UpdatesView>(this);
            if (updatesView != null)
            {
                return;
            }

            var api = new UpdateYetiApiCall();
            var allSoftwareView = C.TryFindParent<AllSoftwareView>(this);
            if (allSoftwareView != null)
            {
                api.Settings.Command = allSoftwareView.textBoxCommand.Text;
                ThreadPool.QueueUserWorkItem((param0) =>
                {
                    api.AttachSoftwareDataToCall(new List<AppInfo>() { model });
                    // The handler is attached before Call is made.
                    api.ApiCallFinished += (c, call) =>
                    {
                        // The text box belongs to the UI thread, so the update is queued on the
                        // application dispatcher.
                        Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
                        {
                            Logger.Log(api.Settings.Command + " finished");
                            allSoftwareView.textBoxOutput.Text = api.Response;
                        }));
                    };
                    api.Settings.UiNotifications = false;
                    api.Call();
                    Logger.Log("Called: " + api.Settings.Command + " with AppInfo: " + model.ApplicationName);
                });
                return;
            }

            MessageBox.Show("Failed !");
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // If the DataContext is not an AppInfo, appInfo is null and Json.NET serializes it as
            // "null".
            var appInfo = DataContext as AppInfo;
            string json = JsonConvert.SerializeObject(appInfo, Formatting.Indented,
                new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore});
            MessageBox.Show(json);
        }
    }
}
