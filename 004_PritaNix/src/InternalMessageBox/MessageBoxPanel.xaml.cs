/*
 * Defines the four icon choices for the message boxes and the panel control whose grid, exposed as
 * Panel, receives every box shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PritaNix.InternalMessageBox
{
    public enum IMessageBoxImage
    {
        Question,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Interaction logic for MessageBoxPanel.xaml
    /// </summary>
    public partial class MessageBoxPanel : UserControl
    {
        public MessageBoxPanel()
        {
            InitializeComponent();
        }

        public Grid Panel
        {
            get
            {
                return panelGrid;
            }
        }
    }
}
