using AlbeLix.Models.Bases;

namespace UpdateYeti.Model.Recommender
{
    /// <summary>
    /// Holds one RecommendationViewModel as a bindable property and notifies on replacement.
    /// </summary>
    public class RecommendationMaskViewModel : ViewModelBase
    {
        private RecommendationViewModel mRecommendationViewModel;

        public RecommendationViewModel RecommendationViewModel
        {
            get { return mRecommendationViewModel; }
            set
            {
                mRecommendationViewModel = value;
                InvokePropertyChanged("RecommendationViewModel");
            }
        }

        /// <summary>
        /// A null recommendation passes through, and the inner view model then starts from a new
        /// empty Recommendation.
        /// </summary>
        public RecommendationMaskViewModel(JsonObjects.Recommendation recommendation)
        {
            RecommendationViewModel = new RecommendationViewModel(recommendation);
        }
    }
}
