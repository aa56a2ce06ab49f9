/*
 * Code-behind for an entry showing one server-side software record, bound through DataContext to a
 * ServersideSoftwareInfoViewModel. Buttons open the author's or the software's URL, show the model
 * as indented JSON, or link the record to the application of the enclosing DetailView. Linking
 * sets LinkedServerInfo on that view's AppInfoViewModel, raises change notifications, then sends a
 * "Vote-Connection" API call whose completion handler runs LinkLocallyCommand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using AlbeLix.Tools.Internet;
using UpdateYeti.Api;
using UpdateYeti.Model.Commands;
using UpdateYeti.Properties;
using UpdateYeti.Model;
using UpdateYeti.Model.Software;
using GarmeTo;

namespace UpdateYeti.Controls
{
	/// <summary>
	/// Interaktionslogik für ServerSideSoftwareEntry.xaml
	/// </summary>
	public partial class ServerSideSoftwareEntry : UserControl
	{
        
        public ServerSideSoftwareEntry()
		{
			this.InitializeComponent();
		}

        public ServersideSoftwareInfoViewModel Model
        {
            get
            {
                // The as-cast yields null when the DataContext is not a
                // ServersideSoftwareInfoViewModel.
                return DataContext as ServersideSoftwareInfoViewModel;
            }
        }


        
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the author page only when an author exists and its URL is not blank.
            if (Model.Author != null && String.IsNullOrWhiteSpace(Model.Author.Url) == false)
                InternetTools.OpenURL(Model.Author.Url);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // A blank URL disables the clicked button instead of opening anything.
                if (String.IsNullOrWhiteSpace(Model.Url))
                {
                    ((UIElement)sender).IsEnabled = false;
                }
                else
                {
                    // The Uri is built only to validate: a malformed URL throws, and the catch
                    // disables the button.
                    var url = new Uri(Model.Url);
                    // The opened address is the URL followed by the tracking-link setting and the
                    // formatted first-install date.
                    InternetTools.OpenURL(Model.Url + Settings.Default.TrackingLink + C.FirstInstallDateTimeFormatted);
                }
            }
            catch (Exception)
            {
                ((UIElement)sender).IsEnabled = false;
            }

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Console.WriteLine(DataContext.ToString());

            // The whole model is serialized with indentation and shown in a message box.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(Model, Newtonsoft.Json.Formatting.Indented);
            MessageBox.Show(json);
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // The DetailView found here supplies the ApplicationDetailViewModel that the link is
            // applied to.
            var parentDetailView = C.TryFindParent<DetailView>(this);
            var od = (parentDetailView.DataContext as ApplicationDetailViewModel);
            if (od != null)
            {
                od.AppInfoViewModel.LinkedServerInfo = Model;
                // These notifications let bindings on properties tied to the link re-read their
                // values.
                od.InvokePropertyChanged("IsLinked");
                od.InvokePropertyChanged("VoteConnection");
                od.InvokePropertyChanged("IsSearchBoxVisible");
            }

            // Because the assignment runs first, this guard only stops the call when no detail
            // model was found or this entry's Model is null.
            if (od == null || od.AppInfoViewModel.LinkedServerInfo == null)
            {
                MessageBox.Show("Please link a ServerSideSoftwareEntry first!");
                return;
            }

            var call = new UpdateYetiApiCall();
            call.Settings.Command = "Vote-Connection";
            call.AttachSoftwareDataToCall(new List<AppInfo> { od.AppInfoViewModel });
            // The handler is attached before Call() so it is in place when the call finishes.
            call.ApiCallFinished += api_ApiCallFinished;
            call.Call();

        }

        private void api_ApiCallFinished(object sender, GarmeToCall failedCall)
        {

            var parentDetailView = C.TryFindParent<DetailView>(this);
            var od = (parentDetailView.DataContext as ApplicationDetailViewModel);
            if (od != null)
            {
                // LinkedServerInfo is set again to this entry's model before the local link
                // command runs.
                od.AppInfoViewModel.LinkedServerInfo = Model;
            }

            new LinkLocallyCommand(od).Execute("Vote-Connection");
        }
    }
}
