/*
 * Start screen that, on its first load, hooks the shared MainModel into the main window. It then
 * either starts a background refresh or publishes the model as DataContext. The setup is queued to
 * the thread pool and immediately posted back to the UI dispatcher, so it runs after the current
 * Loaded handler has returned. A flag limits it to one run. Two buttons switch the FormSwitcher to
 * Overview or AllSoftwareView.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using UpdateYeti.Api;
using UpdateYeti.Model;
using UpdateYeti.Model.Software;
using Application = System.Windows.Application;

namespace UpdateYeti.Forms
{
    /// <summary>
    /// Interaktionslogik für UpdatesView.xaml
    /// </summary>
    public partial class UpdatesView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Each constructor call sets this, so it refers to the most recently created view.
        /// </summary>
        public static UpdatesView _instance { get; set; }
        public static UpdatesView Instance { get { return _instance; } }

        PritaNix.FormSwitcher m_formSwitcher;
        bool _initialized = false;

        public UpdatesView(PritaNix.FormSwitcher formSwitcher)
        {
            m_formSwitcher = formSwitcher;
            InitializeComponent();
            _instance = this;
        }

        private void right_click(object sender, RoutedEventArgs e)
        {
            m_formSwitcher.ShowForm(new Overview(m_formSwitcher));
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }

        private void button1_Click_1(object sender, RoutedEventArgs e)
        {
            m_formSwitcher.ShowForm(new AllSoftwareView(m_formSwitcher, this));
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Milliseconds is only the sub-second part of the elapsed span (0–999), so 2.3 s after
            // startup logs 300.
            AlbeLix.Tools.Application.Static.Logger.Log("Initialized in Initialized: " + _initialized + " after: "+  ((DateTime.Now - App.startupTime).Milliseconds));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            AlbeLix.Tools.Application.Static.Logger.Log("Initialized in Loaded: " + _initialized + " after: " + ((DateTime.Now - App.startupTime).Milliseconds));


            // WPF raises Loaded again whenever the control is reattached to the visual tree, for
            // example after switching forms, so the flag keeps the setup to the first time.
            if (!_initialized)
            {
                _initialized = true;

                ThreadPool.QueueUserWorkItem(new WaitCallback((o) =>
                 {
                     Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                     {

                         // FindResource throws if no "static_model" resource is reachable from
                         // this control.
                         var model = (MainModel)this.FindResource("static_model");
                         // Loading on MainModel.Instance is cleared only once the resource model
                         // raises FullyInitialized.
                         model.FullyInitialized += (d, c) =>
                             {
                                 MainModel.Instance.Loading = false;
                             };
                         // When the window was flagged for a background refresh, the refresh
                         // command runs instead of the DataContext being assigned here.
                         if (MainWindow.Instance.FlagRefreshFromBackground)
                         {
                             MainModel.Instance.FlagRefreshFromBackground = true;
                             MainModel.Instance.RefreshCommand.Execute(null);
                         }
                         else
                         {
                             MainWindow.Instance.DataContext = model;
                             MainWindow.Instance.InvokePropertyChanged("DataContext");

                             //We have to invoke on our own since our propertychangedevents are not rerun anymore
                             this.InvokePropertyChanged("DataContext");
                         }
                     }));

                     // This runs on the pool thread right after the post, so it is usually logged
                     // before the dispatched block executes.
                     AlbeLix.Tools.Application.Static.Logger.Log("Initialized in Loaded after initializing: " + _initialized + " after: " + ((DateTime.Now - App.startupTime).Milliseconds));

                 }));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged(String propertyName)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a NullReferenceException.
            var ev = PropertyChanged;

            if (ev != null)
            {
                ev(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
