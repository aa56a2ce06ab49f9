/*
 * A WPF control that lists software recommendations, searches them and switches between an
 * overview list, a search result list and an entry mask for creating or editing an entry. On load,
 * a pool thread waits briefly, then the application dispatcher shows the content, keeps a progress
 * overlay up while recommendations download, hides it and shows a toast. The search box gets a
 * filter that refills a shared search collection and an ordering by string distance to the typed
 * text. Each constructor stores the new view in the static Instance field, so the most recently
 * built view replaces any earlier one.
 */
#region Usings

using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PritaNix;
using UpdateYeti.Model.Recommender;
using UpdateYeti.Model.Recommender.JsonObjects;
using UpdateYeti.Utils.Helpers;

#endregion

namespace UpdateYeti.Controls.Recommender
{
    /// <summary>
    /// Interaktionslogik für SoftwareRecommendationView.xaml
    /// </summary>
    public partial class SoftwareRecommendationView : UserControl
    {
        /// <summary>
        /// The lock makes ShowToast calls from different threads run one after another; mToastTimer
        /// keeps the pending hide timer so a newer toast can stop it.
        /// </summary>
        private readonly object mLock = new object();
        private DispatcherTimer mToastTimer;

        /// <summary>
        /// The static instance of the <see cref="SoftwareRecommendationView"/>.
        /// </summary>
        public static SoftwareRecommendationView Instance;

        /// <summary>
        /// Gets or sets the <see cref="FormSwitcher"/>.
        /// </summary>
        public FormSwitcher FormSwitcher { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwareRecommendationView" /> class.
        /// </summary>
        public SoftwareRecommendationView()
        {
            Instance = this;
            InitializeComponent();
            InitSearchTextBox();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwareRecommendationView" /> class.
        /// </summary>
        public SoftwareRecommendationView(FormSwitcher switcher)
        {
            Instance = this;
            InitializeComponent();
            InitSearchTextBox();
            FormSwitcher = switcher;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ThreadPool.QueueUserWorkItem(
                param =>
                {
                    // The wait runs on a pool thread so the UI thread is not blocked; all UI work
                    // after it is posted back to the application dispatcher.
                    Thread.Sleep(800);
                    Application.Current.Dispatcher.BeginInvoke(
                        new ThreadStart(() =>
                        {
                            Content.Visibility = Visibility.Visible;
                            ToggleProgressOverlay(true);
                            // Invoke returns only after DownloadRecommendations has run, so the
                            // overlay is hidden and the toast shown only after the download call
                            // completes.
                            Application.Current.Dispatcher.Invoke(
                                new Action(ServerHelper.DownloadRecommendations),
                                DispatcherPriority.Background);

                            ToggleProgressOverlay(false);
                            ShowToast("Datensätze aktualisiert");
                        }));
                });
        }

        private void InitSearchTextBox()
        {
            // Initialize the search filter
            SearchTextBox.Filter = list =>
            {
                // The search collection is emptied first, so each filter run replaces the previous
                // results instead of adding to them.
                RecommendationModel.RecommendationSearchCollection.Clear();
                // Matching lowercases both sides and skips recommendations with a blank title; for
                // example, the text "fire" matches the title "Firefox".
                foreach (Recommendation recommendation in list.Where(recommendation =>
                    !string.IsNullOrWhiteSpace(recommendation.Title) &&
                    recommendation.Title.ToLower().Contains(SearchTextBox.Text.ToLower())))
                {
                    RecommendationModel.RecommendationSearchCollection.Add(recommendation);
                }
                return 1;
            };

            // Initialize the search ordering
            SearchTextBox.OrderFunction = recommendation =>
            {
                // The text is read on every call, so ordering always uses the current search text.
                string searchText = SearchTextBox.Text;

                return StringHelper.CalculateDistance(recommendation.Title, searchText);
            };
        }

        private void NewEntry_OnClick(object sender, RoutedEventArgs e)
        {
            // The mask is initialised with a view model built from null, whereas
            // EditRecommendation passes the selected one; both then show only the mask.
            NewEntry.Init(new RecommendationViewModel(null));
            RecommendationList.Visibility = Visibility.Collapsed;
            SearchRecommendationsList.Visibility = Visibility.Collapsed;
            NewEntry.Visibility = Visibility.Visible;
        }

        private void Overview_OnClick(object sender, RoutedEventArgs e)
        {
            // Columns are resized before the list becomes visible again.
            AllRecommendationsListView.AutoSizeColumns();
            RecommendationList.Visibility = Visibility.Visible;
            SearchRecommendationsList.Visibility = Visibility.Collapsed;
            NewEntry.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Prepares the <see cref="RecommendationMask"/> to edit the selected item.
        /// </summary>
        public void EditRecommendation(RecommendationViewModel recommendationViewModel)
        {
            NewEntry.Init(recommendationViewModel);
            RecommendationList.Visibility = Visibility.Collapsed;
            SearchRecommendationsList.Visibility = Visibility.Collapsed;
            NewEntry.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the <see cref="ProgressOverlay"/> when the values are refreshed, otherwise it is collapsed.
        /// </summary>
        public void ToggleProgressOverlay(bool trigger)
        {
            // Dispatcher.Invoke lets callers on any thread change the overlay and blocks until the
            // change is made.
            Dispatcher.Invoke(new Action(() =>
            {
                ProgressOverlay.Visibility = trigger
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Shows a toast that can contain any text.
        /// </summary>
        /// <param name="message">The text that is displayed</param>
        /// <param name="seconds">The amount of seconds the toast will be on screen.
        /// <para>Default value is 5 seconds</para> </param>
        public void ShowToast(string message, int seconds = 5)
        {
            lock (mLock)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // A blank message returns early and leaves any toast already shown, along with
                    // its timer, untouched.
                    if(string.IsNullOrWhiteSpace(message))
                        return;

                    // Stopping the old timer keeps its tick from hiding the new toast early.
                    if (mToastTimer != null)
                        mToastTimer.Stop();

                    Toast.Message = message;
                    // With the default of 5, the TimeSpan is 5 seconds; this constructor starts
                    // the timer at once, and the tick handler stops it so the toast is hidden only
                    // once.
                    mToastTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, seconds), DispatcherPriority.Normal,
                        (o, args) =>
                        {
                            ((DispatcherTimer)o).Stop();
                            Toast.Visibility = Visibility.Collapsed;
                            Toast.Message = null;
                        },
                        Dispatcher.CurrentDispatcher);

                    Toast.Visibility = Visibility.Visible;
                }));
            }
        }
    }
}
