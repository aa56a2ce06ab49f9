/*
 * Mirrors one static RecommendationModel collection into RecommendationViewModels for a list view.
 * The type passed to the constructor picks the source and subscribes to its CollectionChanged. Any
 * change to that source rebuilds the whole mirror, discarding the previous view models.
 */
using System.Collections.ObjectModel;
using AlbeLix.Models.Bases;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Recommender
{
    public class RecommendationListViewViewModel : ViewModelBase
    {
        private readonly string mType;
        private ObservableCollection<RecommendationViewModel> mRecommendationViewModels;

        public ObservableCollection<RecommendationViewModel> RecommendationViewModels
        {
            get { return mRecommendationViewModels; }
            set
            {
                mRecommendationViewModels = value;
                InvokePropertyChanged("RecommendationViewModels");
            }
        }

        private RecommendationViewModel mSelectedRecommendation;

        public RecommendationViewModel SelectedRecommendation
        {
            get { return mSelectedRecommendation; }
            set
            {
                mSelectedRecommendation = value;
                InvokePropertyChanged("SelectedRecommendation");
            }
        }

        public RecommendationListViewViewModel(string type)
        {
            mType = type;

            RecommendationViewModels = new ObservableCollection<RecommendationViewModel>();

            // Every add or clear on the mirror re-raises "RecommendationViewModels". A rebuild of
            // n items therefore fires n+1 notifications.
            RecommendationViewModels.CollectionChanged +=
                (sender, args) => InvokePropertyChanged("RecommendationViewModels");

            // Null, empty or whitespace selects the main collection. Only the exact,
            // case-sensitive "search" selects the search results. Any other value leaves the
            // mirror empty and unsubscribed.
            if (string.IsNullOrWhiteSpace(mType))
            {
                foreach (var recommendation in RecommendationModel.Recommendations)
                {
                    RecommendationViewModels.Add(new RecommendationViewModel(recommendation));
                }

                RecommendationModel.Recommendations.CollectionChanged += Recommendation_OnCollectionChanged;
            }
            else if (type.Equals("search"))
            {
                foreach (var recommendation in RecommendationModel.RecommendationSearchCollection)
                {
                    RecommendationViewModels.Add(new RecommendationViewModel(recommendation));
                }

                RecommendationModel.RecommendationSearchCollection.CollectionChanged += Recommendation_OnCollectionChanged;
            }
        }

        /// <summary>
        /// The change arguments are ignored. Fresh view models replace the old ones, so
        /// SelectedRecommendation can point at an object no longer in the list.
        /// </summary>
        void Recommendation_OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            RecommendationViewModels.Clear();

            if (string.IsNullOrWhiteSpace(mType))
            {
                foreach (var recommendation in RecommendationModel.Recommendations)
                {
                    RecommendationViewModels.Add(new RecommendationViewModel(recommendation));
                }
            }
            else if (mType.Equals("search"))
            {
                foreach (var recommendation in RecommendationModel.RecommendationSearchCollection)
                {
                    RecommendationViewModels.Add(new RecommendationViewModel(recommendation));
                }
            }

        }
    }
}
