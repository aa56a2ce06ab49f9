using System.Windows;
using PritaNix;

namespace UpdateYeti
{
    /// <summary>
    /// The settings window over C.Instance: the daily scan (autostart and its time), automatic
    /// updates and the additional folders to scan.
    /// </summary>
    public partial class SettingsView : ShadowedWindow
    {
        public SettingsView()
        {
            InitializeComponent();
            m_title.MainWindow = this;
            m_title.HasMinimizeMaximizeBox = false;
            m_autostart.IsChecked = C.AutostartEnabled;
            m_minutes.Text = C.ScanMinutes.ToString();
        }

        private void Autostart_Click(object sender, RoutedEventArgs e)
        {
            C.AutostartEnabled = m_autostart.IsChecked == true;
            m_autostart.IsChecked = C.AutostartEnabled;
        }

        private void Minutes_LostFocus(object sender, RoutedEventArgs e)
        {
            int minutes;
            if (int.TryParse(m_minutes.Text, out minutes)) C.ScanMinutes = minutes;
            m_minutes.Text = C.ScanMinutes.ToString();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
