/*
 * Text box that drives the recommendation search list. Gaining focus clears the search collection,
 * runs Filter over all recommendations, and swaps the search list in for the new-entry and
 * recommendation views. Each text change re-sorts all recommendations with OrderFunction and
 * passes the sorted copy to Filter. The host must set Filter before focus or typing reaches this
 * control, as SetList calls it unconditionally.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UpdateYeti.Model.Recommender;
using Recommendation = UpdateYeti.Model.Recommender.JsonObjects.Recommendation;

namespace UpdateYeti.Controls.Recommender
{
    internal class LiveSearchTextBox : TextBox
    {
        public LiveSearchTextBox()
        {
            GotFocus += OnGotFocus;
            LostFocus += OnLostFocus;
            TextChanged += OnTextChanged;
            KeyDown += OnKeyDown;
        }

        /// <summary>
        /// Optional sort key; OrderBy is stable, so recommendations with equal keys keep their
        /// current relative order.
        /// </summary>
        public Func<Recommendation, int> OrderFunction { get; set; }
        /// <summary>
        /// Receives the list to filter; its int result is ignored here.
        /// </summary>
        public Func<ObservableCollection<Recommendation>, int> Filter { get; set; }

        private void OnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs.Key == Key.Escape)
            {
                OnLostFocus(sender, keyEventArgs);
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // Reordering happens only when OrderFunction is set. It orders all recommendations, and
            // the filter then keeps the matches for the typed text in that order.
            if (OrderFunction != null)
            {
                var newList = RecommendationModel.Recommendations.OrderBy(OrderFunction).ToList();
                SetList(new ObservableCollection<Recommendation>(newList));
            }
        }

        private void FilterAllRecommendations()
        {
            // Emptied before the full list is filtered, so entries left from an earlier search are
            // gone.
            RecommendationModel.RecommendationSearchCollection.Clear();
            SetList(RecommendationModel.Recommendations);
        }

        public void SetList(ObservableCollection<Recommendation> newList)
        {
            // Throws NullReferenceException if Filter has not been assigned.
            Filter.Invoke(newList);
        }

        private void OnLostFocus(object sender, EventArgs eventArgs)
        {
        }

        private void OnGotFocus(object sender, EventArgs eventArgs)
        {
            SoftwareRecommendationView.Instance.SearchRecommendationsListView.AutoSizeColumns();
            FilterAllRecommendations();
            SoftwareRecommendationView.Instance.SearchRecommendationsList.Visibility = Visibility.Visible;
            SoftwareRecommendationView.Instance.NewEntry.Visibility = Visibility.Collapsed;
            SoftwareRecommendationView.Instance.RecommendationList.Visibility = Visibility.Collapsed;
        }
    }
}
