/*
 * Debug row for one software entry whose DataContext holds an AppInfo or AppInfoViewModel.
 * Clicking the image shows the entry as indented JSON in a message box. The buttons can write the
 * entry's JSON into the enclosing AllSoftwareView's output box. They can also send the entry, with
 * the command typed in that view's command box, to UpdateYetiApiCall on a pool thread, or open a
 * DetailView through the main window's FormSwitcher. API results are posted back to the UI
 * dispatcher before they touch the view.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using UpdateYeti.Forms;
using UpdateYeti.Model;
using UpdateYeti.Model.Software;
using UpdateYeti.Api;
using GarmeTo;
using System.Threading;
using UpdateYeti.Utils;
using System.Windows.Media.Animation;
using PritaNix;

namespace UpdateYeti.Controls
{
    /// <summary>
    /// Interaction logic for DebugSoftwareEntry.xaml
    /// </summary>
    public partial class DebugSoftwareEntry : UserControl
    {
        public DebugSoftwareEntry()
        {
            InitializeComponent();
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The `as` cast yields null when DataContext is not an AppInfo, and Json.NET then
            // writes the text "null" instead of throwing.
            var m = this.DataContext as AppInfo;

            var settings = new JsonSerializerSettings();
            // Ignore drops null-valued properties, so the dump lists only the fields that are set.
            settings.NullValueHandling = NullValueHandling.Ignore;
            var s = JsonConvert.SerializeObject(m, Formatting.Indented, settings);
            System.Windows.MessageBox.Show(s);
        }

        private void Image_MouseDown_1(object sender, MouseButtonEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // This is a direct cast, so it throws InvalidCastException if the DataContext is not
            // an AppInfoViewModel.
            var m = (AppInfoViewModel)this.DataContext;
            AllSoftwareView view = C.TryFindParent<AllSoftwareView>(this);


            // The entry is wrapped in a one-element list, so the output is a JSON array.
            List<AppInfo> h = new List<AppInfo>();

            h.Add(m);

            string text;
            var settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            settings.ContractResolver = new DerivedTypeFilterContractResolver<AppInfoViewModel>();
            text = JsonConvert.SerializeObject(h, Formatting.Indented, settings);

            // Null from the parent lookup leaves no output box to write to, so a message box is
            // shown instead.
            if (view != null)
            {
                view.textBoxOutput.Text = text;
            }
            else { System.Windows.MessageBox.Show("Failed !"); }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            var model = ((AppInfoViewModel)this.DataContext);
            var api = new UpdateYetiApiCall();
            AllSoftwareView view = C.TryFindParent<AllSoftwareView>(this);

            if (view != null)
            {
                // The command text is read here on the UI thread, because touching the TextBox
                // from the pool thread would throw.
                api.Settings.Command = view.textBoxCommand.Text;

                WaitCallback d = new WaitCallback((object o) =>
                {
                    api.AttachSoftwareDataToCall(new List<AppInfo>() { model });
                    // The handler is subscribed before Call, so it is in place when the call
                    // reports completion.
                    api.ApiCallFinished += new GarmeToResponseExecution.ApiCallEventHandler((c, call) =>
                    {
                        // The event may be raised off the UI thread, so the textBoxOutput update
                        // is posted to the application dispatcher.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            AlbeLix.Tools.Application.Static.Logger.Log(api.Settings.Command + " finished");
                            if (!string.IsNullOrWhiteSpace(api.Problems))
                            {
                                // When Problems is non-blank, both sections are shown, separated
                                // by blank lines; otherwise only the raw response is shown.
                                view.textBoxOutput.Text = "Problems: " + Environment.NewLine + Environment.NewLine + api.Problems + Environment.NewLine + Environment.NewLine + "Response: " + Environment.NewLine + Environment.NewLine + api.Response;
                            }
                            else
                            {
                                view.textBoxOutput.Text = api.Response;
                            }

                        }));
                    });

                    api.Settings.UiNotifications = false;
                    api.Call();

                    // This is logged on the worker thread after Call returns.
                    AlbeLix.Tools.Application.Static.Logger.Log("Called: " + api.Settings.Command + " with AppInfo: " + model.ApplicationName);
                });
                System.Threading.ThreadPool.QueueUserWorkItem(d);
            }
            else { System.Windows.MessageBox.Show("Failed !"); }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            FormSwitcher formSwitcher = MainWindow.Instance.FormSwitcher;
            // The detail view receives the enclosing AllSoftwareView, which is null when the
            // parent lookup finds none.
            DetailView v = new DetailView(formSwitcher, C.TryFindParent<AllSoftwareView>(this));
            ApplicationDetailViewModel vm = new ApplicationDetailViewModel();
            vm.AppInfoViewModel = (AppInfoViewModel)this.DataContext;
            v.DataContext = vm;
            formSwitcher.ShowForm(v);
        }
    }
}
