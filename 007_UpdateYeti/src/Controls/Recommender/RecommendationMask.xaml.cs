/*
 * Backs a form for editing a single recommendation held in a RecommendationViewModel, which is
 * always the control's DataContext. Init swaps in the model to edit and selects its software in
 * the application combo box. The two selection handlers copy combo box choices back into that
 * model. The example-data button fills the form with random choices, dates, texts and images.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AbStartManager;
using UpdateYeti.Model;
using UpdateYeti.Model.Recommender;
using UpdateYeti.Utils;
using Path = System.IO.Path;

namespace UpdateYeti.Controls.Recommender
{
    /// <summary>
    /// Interaktionslogik für RecommendationMask.xaml
    /// </summary>
    public partial class RecommendationMask : UserControl
    {
        public RecommendationMask()
        {
            InitializeComponent();
            // Gives the bindings a model from the start, so handlers that cast DataContext find
            // one even before Init is called.
            DataContext = new RecommendationViewModel(null);
        }

        public void Init(RecommendationViewModel recommendationViewModel)
        {
            DataContext = recommendationViewModel;

            // Without software there is nothing to preselect, but the new model still stays as
            // DataContext.
            if (recommendationViewModel.Software == null)
            {
                return;
            }
            ApplicationBaseInfo baseInfo = ApplicationBaseInfoList.GetApplicationBaseInfo(recommendationViewModel.Software);
            if (baseInfo != null)
            {
                // IndexOf returns -1 when the info is not among the items, and that index leaves
                // the combo box with no selection.
                var index = ComboBoxApplication.Items.IndexOf(baseInfo);
                ComboBoxApplication.SelectedIndex = index;
            }

         
        }

        private void Type_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes a selection brings no new item and leaves the model as it
            // is.
            if (e.AddedItems == null || e.AddedItems.Count == 0)
            {
                return;
            }
            RecommendationType selectedRecommendationType = (RecommendationType)e.AddedItems[0];
            RecommendationViewModel viewModel =  DataContext as RecommendationViewModel;
            if (viewModel == null)
            {
                return;
            }
            viewModel.Type = selectedRecommendationType;
            // Only Update gets a default image, and only when none is set yet, so an image the
            // user already entered is kept.
            if (selectedRecommendationType == RecommendationType.Update && string.IsNullOrWhiteSpace(viewModel.ImageUrl))
            {
                viewModel.ImageUrl = "http://software.example/api/softwarerecommender/ausrufungszeichen.png";
            }
        }

        private void Software_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems == null || e.AddedItems.Count == 0)
            {
                return;
            }

            ComboBox comboBox = (ComboBox)sender;
            ApplicationBaseInfo selectedApplication = (ApplicationBaseInfo)e.AddedItems[0];
            // Reads the model from the combo box's own DataContext rather than the control's.
            RecommendationViewModel viewModel = comboBox.DataContext as RecommendationViewModel;
            if (viewModel != null)
             {
                    
                // Matches by ApplicationUninstallKey, so Software becomes the instance held in
                // ApplicationBaseInfoList rather than the combo box item. If no key matches,
                // Software keeps its old value.
                foreach (var application in ApplicationBaseInfoList.List)
                {
                    if (selectedApplication.ApplicationUninstallKey == application.ApplicationUninstallKey)
                    {
                        viewModel.Software = application;
                        break;
                    }
                }
             }
        }

        private void ExampleDataFill_OnClick(object sender, RoutedEventArgs e)
        {
            var random = new Random();

            //Auswahl im Dropdown
            ItemCollection applications = ComboBoxApplication.Items;
            // Random.Next excludes its upper bound, so the index stays between 0 and Count-1.
            var indexApp = random.Next(0, applications.Count);
            ComboBoxApplication.SelectedIndex = indexApp;

            //Auswahl des Recommendation-Types
            ItemCollection types = ComboBoxRecommendationType.Items;
            var randomType = random.Next(0, types.Count);
            ComboBoxRecommendationType.SelectedIndex = randomType;

            RecommendationViewModel viewModel = DataContext as RecommendationViewModel;

            if (viewModel == null)
            {
                return;
            }

            //Foobillige Versuche etwas typbezogenes in die Felder zu schreiben
            viewModel.Software = ComboBoxApplication.SelectedItem as ApplicationBaseInfo;
            if (viewModel.Software != null)
            {
                viewModel.Title = viewModel.Software.ApplicationName;
            }

            // From lies 0 to 59 days after today, and To lies 0 to 119 days after From. For
            // example, draws of 10 and 30 give today+10 and today+40, formatted in the current
            // culture's short date form.
            var startDateInDays = random.Next(0, 60);
            var dateTime = DateTime.Now.AddDays(startDateInDays);
            viewModel.From = dateTime.ToShortDateString();

            var endOffsetDays = random.Next(0, 120);
            var endDateTime = dateTime.AddDays(endOffsetDays);
            viewModel.To = endDateTime.ToShortDateString();

            // Compares the combo box position, not the enum value. Position 2 gets the update
            // button text and image, and every other position gets the view text and image.
            if (randomType == 2)
            {
                viewModel.ButtonText = "Jetzt updaten!";
                viewModel.ImageUrl = "http://software.example/api/softwarerecommender/ausrufungszeichen.png";
            }
            else
            {
                viewModel.ButtonText = "Jetzt ansehen!";
                viewModel.ImageUrl = "http://software.example/api/softwarerecommender/Google-Chrome-64.png";
            }
     
        }
    }
}
