/*
 * Provides a test view for UpdateYetiApiCall. Its buttons build calls with a command, attach
 * software from MainModel.Instance.SimpleResults, run them and write Problems and Response into
 * textBoxOutput. Other buttons only show the request as JSON or as the helper's request string.
 * Clicking the image returns to the view it was opened from. commandIndex is shared by the command
 * button and Grid_Loaded, which step textBoxCommand through UpdateYetiApiCall.CommandNames.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using PritaNix;
using Newtonsoft.Json;
using UpdateYeti.Api;
using UpdateYeti.Model;
using UpdateYeti.Model.Software;
using UpdateYeti.Utils;
using Application = System.Windows.Application;
using File = System.IO.File;

namespace UpdateYeti.Forms
{
    /// <summary>
    ///     Interaktionslogik für AllSoftwareView.xaml
    /// </summary>
    public partial class AllSoftwareView : UserControl
    {
        private readonly FormSwitcher m_formSwitcher;
        /// <summary>
        /// Holds the view to return to in image1_MouseLeftButtonUp.
        /// </summary>
        private object From;
        /// <summary>
        /// Used only by right_click. The field api is used only by button2_Click, because
        /// button1_Click_1 and send declare locals of the same name.
        /// </summary>
        private UpdateYetiApiCall api2;
        private UpdateYetiApiCall api;

        /// <summary>
        /// Starts at the last index so that the first changeCommand, run from Grid_Loaded, wraps to
        /// 0 and shows the first command name.
        /// </summary>
        private int commandIndex = UpdateYetiApiCall.CommandNames.Count-1;

        #region Constructor:

        public AllSoftwareView(FormSwitcher formSwitcher,object fromView)
        {
            m_formSwitcher = formSwitcher;
            From = fromView;
            InitializeComponent();
        }

        #endregion

        #region Events:

        private void right_click(object sender, RoutedEventArgs e)
        {
            api2 = new UpdateYetiApiCall();
            api2.Settings.Command = "FindUpdateForApp";
            api2.ApiCallFinished += (param0, param1) =>
            {
                AlbeLix.Tools.Application.Static.Logger.Log($"{api2.Settings.Command} finished");
            };
            // The text box is filled right after Call returns, so it shows whatever Problems and
            // Response hold at that point. The finished handler only logs.
            api2.Call();
            if (!string.IsNullOrWhiteSpace(api2.Problems))
            {
                textBoxOutput.Text = "Problems: " + Environment.NewLine + Environment.NewLine + api2.Problems + Environment.NewLine + Environment.NewLine + "Response: " + Environment.NewLine + Environment.NewLine + api2.Response;
            }
            else
            {
                textBoxOutput.Text = api2.Response;
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
        }

        private void button1_Click_1(object sender, RoutedEventArgs e)
        {
            var list = new List<AppInfo>();
            int i = 0;
            foreach (var item in MainModel.Instance.SimpleResults)
            {
                list.Add(item);
                i++;
            }

            var api = new UpdateYetiApiCall();
            api.Settings.ProxyOff = true;
            api.Settings.Command = "Fetch";
            // Attaches SimpleResults itself. The copied list below is used only by send.
            api.AttachSoftwareDataToCall(MainModel.Instance.SimpleResults);
            api.ApiCallFinished += (param0, param1) =>
            {
                // BeginInvoke queues the text update on the dispatcher of the UI thread, which
                // owns textBoxOutput.
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    if (!string.IsNullOrWhiteSpace(api.Problems))
                    {
                        textBoxOutput.Text = "Problems: " + Environment.NewLine + Environment.NewLine + api.Problems + Environment.NewLine + Environment.NewLine + "Response: " + Environment.NewLine + Environment.NewLine + api.Response;
                    }
                    else
                    {
                        textBoxOutput.Text = api.Response;
                    }
                }));
            };
            api.Settings.UiNotifications = false;
            api.Call();
            Console.WriteLine("Sending " + i + " Software Entries");

            // A second call follows, using the URL and command typed into the text boxes. Both
            // calls write textBoxOutput, so the text shown comes from whichever update is
            // dispatched last.
            if (list.Count >= 1)
            {
                send(list);
            }
        }


        private void send(List<AppInfo> list)
        {
            try
            {

                // Control values are read here on the UI thread, because the pool thread below
                // cannot access WPF controls.
                string url = textBoxUrl.Text;
                string comm = textBoxCommand.Text;
                ThreadPool.QueueUserWorkItem(o =>
                {
                    // Each send has its own call, so a later click cannot replace it while an
                    // earlier finished handler still reads it.
                    var api = new UpdateYetiApiCall();
                    api.Settings.ApiUrl = url;
                    api.Settings.Command = comm;
                    api.AttachSoftwareDataToCall(list);
                    api.ApiCallFinished += (a, param1) =>
                    {
                        AlbeLix.Tools.Application.Static.Logger.Log($"{api.Settings.Command} finished");
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            if (!string.IsNullOrWhiteSpace(api.Problems))
                            {
                                textBoxOutput.Text = "Problems: " + Environment.NewLine + Environment.NewLine + api.Problems + Environment.NewLine + Environment.NewLine + "Response: " + Environment.NewLine + Environment.NewLine + api.Response;
                            }
                            else
                            {
                                textBoxOutput.Text = api.Response;
                            }
                        }));
                    };
                    api.Call();
                    // Posts the result once more after Call returns, separately from the finished
                    // handler, so the text box may be set twice from this call.
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        if (!string.IsNullOrWhiteSpace(api.Problems))
                        {
                            textBoxOutput.Text = "Problems: " + Environment.NewLine + Environment.NewLine + api.Problems + Environment.NewLine + Environment.NewLine + "Response: " + Environment.NewLine + Environment.NewLine + api.Response;
                        }
                        else
                        {
                            textBoxOutput.Text = api.Response;
                        }
                    }));
                });



            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        private void buttonShowRequest_Click(object sender, RoutedEventArgs e)
        {
            var list = new List<AppInfo>();
            int i = 0;
            foreach (var item in MainModel.Instance.SimpleResults)
            {
                // Nothing is sent. Shallow copies are serialized to indented JSON with null
                // members omitted, through a contract resolver parameterized on AppInfoViewModel.
                list.Add(item.ShallowCopy());
                i++;
            }

            textBoxOutput.Text = JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new DerivedTypeFilterContractResolver<AppInfoViewModel>()
            });
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                api = new UpdateYetiApiCall();
                api.Settings.ApiUrl = textBoxUrl.Text;
                api.Settings.Command = textBoxCommand.Text;
                // Shows the request string built from the typed URL and command, without running
                // the call. Exceptions are shown in a message box.
                string response = GarmeTo.Tools.ApiHelper.GetRequestStringForTesting(api.Settings);
                textBoxOutput.Text = response;

            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
            }
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            changeCommand();
        }

        private void changeCommand()
        {
            commandIndex++;
            // Wraps around to the start. With three names, index 2 steps to 3 and is reset to 0.
            if (commandIndex > UpdateYetiApiCall.CommandNames.Count-1)
            {
                commandIndex = 0;
            }
            textBoxCommand.Text = UpdateYetiApiCall.CommandNames[commandIndex];
        }
        #endregion

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            changeCommand();

        }

        private void image1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The cast throws InvalidCastException if the view passed to the constructor is not a
            // UserControl.
            m_formSwitcher.ShowForm(((UserControl)From));
        }

        private void textBoxUrl_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
