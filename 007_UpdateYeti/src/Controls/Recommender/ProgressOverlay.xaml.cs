using System.Windows.Controls;

namespace UpdateYeti.Controls.Recommender
{
    /// <summary>
    /// Covers the recommender while it waits for the server.
    /// </summary>
    public partial class ProgressOverlay : UserControl
    {
        public ProgressOverlay()
        {
            InitializeComponent();
        }
    }
}
