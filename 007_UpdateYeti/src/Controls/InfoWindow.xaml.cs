/*
 * Shows a window with a caller-given title and text, and closes it when its close control is
 * clicked.
 */
using PritaNix;
using System.Windows;

namespace UpdateYeti.Controls
{
    /// <summary>
    /// Interaktionslogik für InfoWindow.xaml
    /// </summary>
    public partial class InfoWindow : ShadowedWindow
    {
        /// <summary>
        /// Both texts are set after InitializeComponent, because m_title and m_text are created by
        /// that call.
        /// </summary>
        public InfoWindow(string title, string text)
        {
            InitializeComponent();
            m_title.Text = title;
            m_text.Text = text;
        }

        #region Events

        private void m_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion Events
    }
}
