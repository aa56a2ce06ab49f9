using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlbeLix.Interfaces;
using AlbeLix.Models;
using AlbeLix.Tools.Application;
using PritaNix;

namespace UpdateYeti
{
    /// <summary>
    /// The settings window over C.Instance: the daily scan (autostart and its time), automatic
    /// updates, the additional folders to scan and the language.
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
            m_language.ItemsSource = Static.LanguageManager.AllLanguages;
            m_language.SelectedItem = Static.LanguageManager.CurrentLanguage;
            m_language.SelectionChanged += Language_SelectionChanged;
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

        /// <summary>
        /// The folder is stored in its key, as the scan reads it; with none stored before, the
        /// list's only entry is the placeholder, which takes the folder.
        /// </summary>
        private void ChooseFolder_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            var folders = C.AdditionalFoldersStatic;
            var onlyPlaceholder = Static.PersistentStore.GetEntriesThatStartWith(Constants.AdditionalFolderKey).Count == 0;
            Static.PersistentStore.Set(Constants.AdditionalFolderKey + dialog.SelectedPath, dialog.SelectedPath);
            if (onlyPlaceholder) folders.First().Value = dialog.SelectedPath;
            else folders.Add(new ChangeableStringModel(dialog.SelectedPath));
        }

        private void Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Static.LanguageManager.CurrentLanguage = (ILanguageInfo)m_language.SelectedItem;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
