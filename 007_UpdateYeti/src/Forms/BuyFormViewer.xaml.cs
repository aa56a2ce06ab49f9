/*
 * Shows an upgrade offer window with localized yes and no choices and an advisor image chosen by
 * language. It counts both its display and the yes click through the analytics model. Choosing yes
 * opens the buy link from the shared dictionary and then closes the window, and choosing no only
 * closes it. The close command instead hides the window and shuts down the whole application.
 */
using AlbeLix.Tools.Application;
using PelbeLio;
using PritaNix;
using PritaNix.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace UpdateYeti.Forms
{
    /// <summary>
    /// Interaction logic for BuyFormViewer.xaml
    /// </summary>
    public partial class BuyFormViewer : ShadowedWindow
    {
        #region Public Methods

        public BuyFormViewer()
        {
            InitializeComponent();

            m_yes.Title = C.L.Buy_YesTitle;
            m_yes.Info = C.L.Buy_YesText;

            m_no.Title = C.L.Buy_NoTitle;
            m_no.Info = C.L.Buy_NoText;

            m_title.MainWindow = this;

            // Only the German check decides the image: every other language gets the English
            // advisor picture, and both pictures are loaded from the PritaNix assembly resources.
            if (UpdateYeti.Language.IsGermanStatic())
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("pack://application:,,,/PritaNix;component/Images/advisor_v2.png");
                bitmap.EndInit();
                imagePerson.Source = bitmap;
            }
            else
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("pack://application:,,,/PritaNix;component/Images/advisor_en.png");
                bitmap.EndInit();
                imagePerson.Source = bitmap;
            }
        }

        #endregion Public Methods

        #region Commands

        public DelegateCommand CloseWindowCommand
        {
            get
            {
                // A new command is built on each read of this property, and the window is hidden
                // before Shutdown ends the application.
                return new DelegateCommand(param =>
                    {
                        Visibility = Visibility.Hidden;
                        Application.Current.Shutdown();
                    });
            }
        }

        #endregion Commands

        #region Private Methods

        private void m_yes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PelbeLio.ApiDefaults.Model.Analytics.IncrementOnce("UpgradeClick");

            try
            {
                // UseShellExecute hands the link to the system's default handler. Any failure in
                // reading the link or starting it is swallowed, so the window still closes
                // afterwards.
                Process.Start(new ProcessStartInfo(((IDictionary<string, object>)Static.Dictionary)["BuyLink_de"] as string) { UseShellExecute = true });
            }
            catch (Exception)
            { }

            Close();
        }

        private void m_no_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        #endregion Private Methods

        #region Events

        /// <summary>
        /// This handler runs on every visibility change, hiding included, so IncrementOnce alone
        /// decides how often the shown counter goes up.
        /// </summary>
        private void BuyFormViewer_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PelbeLio.ApiDefaults.Model.Analytics.IncrementOnce("UpgradeScreenShown");
        }

        #endregion Events
    }
}
