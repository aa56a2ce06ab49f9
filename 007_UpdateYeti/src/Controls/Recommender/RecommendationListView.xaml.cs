using System.Windows;
using System.Windows.Controls;
using UpdateYeti.Model.Recommender;

namespace UpdateYeti.Controls.Recommender
{
    /// <summary>
    /// The recommendations as a table: all of them, or with ListType "search" the search results.
    /// </summary>
    public partial class RecommendationListView : UserControl
    {
        public RecommendationListView()
        {
            InitializeComponent();
        }

        public string ListType { get; set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Under the main window it inherits the window's data, which is not its model.
            if (!(DataContext is RecommendationListViewViewModel))
            {
                DataContext = new RecommendationListViewViewModel(ListType);
            }
        }

        /// <summary>
        /// Fits each column to its content again, e.g. after the list changed while hidden.
        /// </summary>
        public void AutoSizeColumns()
        {
            foreach (var column in Columns.Columns)
            {
                column.Width = column.ActualWidth;
                column.Width = double.NaN;
            }
        }
    }
}
