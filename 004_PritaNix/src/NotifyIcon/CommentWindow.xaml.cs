using System.Windows;

namespace PritaNix.NotifyIcon
{
    /// <summary>
    /// Takes the user's comment on a bug report into the CommentText of its DataContext.
    /// </summary>
    public partial class CommentWindow : Window
    {
        public CommentWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
