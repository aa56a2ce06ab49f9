/*
 * Code-behind for a detail view of one application, whose DataContext holds an
 * ApplicationDetailViewModel. Click handlers either run commands on the model's AppInfoViewModel,
 * passing that view model as the parameter, or start shell processes for the app's exe, its folder
 * or its uninstall path. The back button gives the stored previous view to the FormSwitcher with a
 * scroll-in-from-left move and clears MainModel.Instance.CurrentAction. Launch errors in the start
 * and uninstall handlers are swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlbeLix.Tools;
using PritaNix;
using GarmeTo;
using UpdateYeti.Api;
using UpdateYeti.Model;
using UpdateYeti.Model.Commands;
using UpdateYeti.Model.Software;
using UpdateYeti.Properties;
using System.Windows.Media.Animation;
using System.Diagnostics;
using UpdateYeti.Controls.MainControls;

namespace UpdateYeti.Controls
{
    /// <summary>
    /// Interaktionslogik für DetailView.xaml
    /// </summary>
    public partial class DetailView : UserControl
    {
        FormSwitcher m_formSwitcher;
        Object m_previousView;
        /// <summary>
        /// Leaves m_formSwitcher and m_previousView null.
        /// </summary>
        public DetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only this constructor sets m_previousView, so Button_Click and ClickUninstallCommand
        /// throw when the view was built through the parameterless one.
        /// </summary>
        public DetailView(FormSwitcher formSwitcher, UIElement previousView)
        {
            m_previousView = previousView;
            m_formSwitcher = formSwitcher;
            C.lastFormSwitcher = m_formSwitcher;
            InitializeComponent();
        }

        /// <summary>
        /// The getter casts directly, so a DataContext of another type throws InvalidCastException,
        /// while a null DataContext returns null.
        /// </summary>
        public ApplicationDetailViewModel Model
        {
            get { return (ApplicationDetailViewModel)DataContext; }
            set { DataContext = value; }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (m_previousView == null) throw new ApplicationException("Programming Error - State should not occur");
            
            // Goes back to the view this one was opened from; the casts are needed because the
            // field is typed Object.
            m_formSwitcher.ShowForm((UIElement)m_previousView, FormSwitcher.MoveingTypes.ScrolInFromLeft);
            C.lastUI = (UIElement)m_previousView;


            // Resets the shared current action once the detail view is left.
            MainModel.Instance.CurrentAction = null;
        }


        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return runs the filter command; other keys just edit the text box.
            if (e.Key == Key.Return)
            {
                this.Model.FilterCommand.Execute(null);
            }
        }



        #region Command Clicks

        private void ClickAppWebsiteCommand(object sender, RoutedEventArgs e)
        {
            // The app info view model itself is the command parameter, so the command acts on this
            // application.
            Model.AppInfoViewModel.ClickAppWebsiteCommand.Execute(Model.AppInfoViewModel);
        }

        private void ClickUpdateCommand(object sender, RoutedEventArgs e)
        {
            Model.AppInfoViewModel.ClickUpdateCommand.Execute(Model.AppInfoViewModel);
        }

        private void ClickUninstallCommand(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute = true lets the shell open the path as it would a file from
                // Explorer; any exception from the launch, for example for an empty path, is
                // ignored.
                System.Diagnostics.Process.Start(new ProcessStartInfo(Model.AppInfoViewModel.UninstallPath) { UseShellExecute = true });
            }
            catch (Exception) { }
            if (m_previousView == null) throw new ApplicationException("Programming Error - State should not occur");
            MainModel.Instance.CurrentAction = null;
        }

        private void ClickBrokenEntryCommand(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Now unlink");
        }

        private void ClickAppStartCommand(object sender, RoutedEventArgs e)
        {
            try
            {
                // File.Exists returns false for a null, empty or missing path, so the launch is
                // skipped in those cases.
                if (System.IO.File.Exists(Model.AppInfoViewModel.FileSystemInfos.Exe))
                    System.Diagnostics.Process.Start(new ProcessStartInfo(Model.AppInfoViewModel.FileSystemInfos.Exe) { UseShellExecute = true });
            }
            catch (Exception) { }
        }

        private void ClickAppFolderCommand(object sender, RoutedEventArgs e)
        {
            // Opens the folder that holds the exe, and only when the exe itself exists.
            if (System.IO.File.Exists(Model.AppInfoViewModel.FileSystemInfos.Exe))
                System.Diagnostics.Process.Start(new ProcessStartInfo(System.IO.Path.GetDirectoryName(Model.AppInfoViewModel.FileSystemInfos.Exe)) { UseShellExecute = true });
        }

        private void VoteWrongLinkAndUnlinkCommand(object sender, RoutedEventArgs e)
        {
            // This command lives on the detail model rather than on AppInfoViewModel, but still
            // receives the app info view model.
            Model.VoteWrongLinkAndUnlink.Execute(Model.AppInfoViewModel);
        }

        #endregion


    }
}
