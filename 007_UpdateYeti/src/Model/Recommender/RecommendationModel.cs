/*
 * Keeps the app-wide recommendation list in static fields, so every instance sees the same data.
 * The list is loaded lazily from the PersistentStore key "recommendations" as a JSON array. It is
 * written back in full after each save, upload, merge and delete. Saves and deletes change the
 * list first and persist it, and can then reach the server through ServerHelper. UploadToServer
 * splits entries by Uid into create and update batches, copies the returned ids and results back
 * into the list, and persists again. Each command and save method shows the progress overlay of
 * SoftwareRecommendationView while it works and hides it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AlbeLix.Models.Bases;
using static AlbeLix.Tools.Application.Static;
using Newtonsoft.Json;
using UpdateYeti.Controls.Recommender;
using UpdateYeti.Model.Recommender.JsonObjects;
using PritaNix.Commands;
using UpdateYeti.Utils;

namespace UpdateYeti.Model.Recommender
{
    public class RecommendationModel : ViewModelBase
    {
        public ICommand UpdateRecommendationsList { get; set; }
        public ICommand UpdateProgramsList { get; set; }
        public ICommand UploadRecommendationsList { get; set; }

        #region Internal fields
        /// <summary>
        /// Stays null until Recommendations is first read. Afterwards it is replaced only through
        /// the setter.
        /// </summary>
        private static ObservableCollection<Recommendation> mRecommendations;
        private RecommendationViewModel mRecommendationViewModel;
        /// <summary>
        /// Starts empty. It is static like the main list, so every instance shares it.
        /// </summary>
        private static ObservableCollection<Recommendation> mRecommendationSearchCollection = new ObservableCollection<Recommendation>();
        #endregion Internal fields

        /// <summary>
        /// The commands bind to static methods, so running them on any instance acts on the same
        /// shared list.
        /// </summary>
        public RecommendationModel()
        {
            UpdateRecommendationsList = new DelegateCommand(DownloadRecommendationsMethod);
            UpdateProgramsList = new DelegateCommand(DownloadTopPrograms);
            UploadRecommendationsList = new DelegateCommand(UploadRecommendations);
        }

        public static ObservableCollection<Recommendation> RecommendationSearchCollection
        {
            get
            {
                return mRecommendationSearchCollection;
            }
            set
            {
                mRecommendationSearchCollection = value;
                InvokePropertyChangedStatic("RecommendationSearchCollection");
            }
        }

        public static ObservableCollection<Recommendation> Recommendations
        {
            get
            {
                // The store is read only once. Later changes go through this collection and are
                // pushed back with PersistentStore.Set.
                if (mRecommendations == null)
                {
                    string json = PersistentStore.Get("recommendations", "");

                    if (!String.IsNullOrWhiteSpace(json))
                    {
                        try
                        {
                            // A stored "null" makes DeserializeObject return null, and the
                            // collection constructor then throws; the catch below turns that into
                            // an empty list as well.
                            var list = JsonConvert.DeserializeObject<Recommendation[]>(json);
                            mRecommendations = new ObservableCollection<Recommendation>(list);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("Error deserializing recommendations from PersistentStore");
                            Logger.Log(ex);
                            mRecommendations = new ObservableCollection<Recommendation>();
                        }
                    }
                    else
                    {
                        mRecommendations = new ObservableCollection<Recommendation>();
                    }

                    InvokePropertyChangedStatic("Recommendations");
                }

                return mRecommendations;
            }
            set
            {
                mRecommendations = value;
                InvokePropertyChangedStatic("Recommendations");
            }
        }

        /// <summary>
        /// The result is set to true before any work and is never set to false. A negative Uid
        /// marks an entry the server has not yet assigned an id.
        /// </summary>
        public static void SaveRecommendation(Recommendation recommendation, bool uploadRecommendation, out bool result)
        {
            result = true;

            SoftwareRecommendationView.Instance.ToggleProgressOverlay(true);

            // The flag is reset before saving, so the bulk upload picks the entry up later unless
            // UploadToServer marks it Uploaded here.
            recommendation.Uploaded = UploadedType.NotUploaded;

            if (recommendation.Uid < 0)
            {
                Recommendations.Add(recommendation);
            }
            else
            {
                // When a non-negative Uid matches no entry, IndexOf gets null and returns -1, so
                // the list is left unchanged but is still persisted and optionally uploaded. For
                // example, Uid 7 that is not in the list is never added.
                int index = Recommendations.IndexOf(Recommendations.FirstOrDefault(x => x.Uid.Equals(recommendation.Uid)));
                if (index >= 0)
                {
                    Recommendations[index] = recommendation;
                }
            }

            string json = JsonConvert.SerializeObject(Recommendations);

            PersistentStore.Set("recommendations", json);

            if (uploadRecommendation)
            {
                // Runs synchronously on the calling thread, after the local save has already been
                // written.
                UploadToServer(new[] { recommendation });
            }
            
            SoftwareRecommendationView.Instance.ToggleProgressOverlay(false);
            SoftwareRecommendationView.Instance.ShowToast("Änderungen gespeichert", 5);
        }

        /// <summary>
        /// Does not add the entry to the list. UploadToServer only replaces matching entries and
        /// then persists the whole list.
        /// </summary>
        public static void UploadRecommendation(Recommendation recommendation, out bool result)
        {
            result = true;

            SoftwareRecommendationView.Instance.ToggleProgressOverlay(true);

            recommendation.Uploaded = UploadedType.NotUploaded;

            UploadToServer(new[] { recommendation });
            
            SoftwareRecommendationView.Instance.ToggleProgressOverlay(false);
            SoftwareRecommendationView.Instance.ShowToast("Datensatz hochgeladen", 5);
        }

        public static void UploadRecommendations(object obj)
        {
            SoftwareRecommendationView.Instance.ToggleProgressOverlay(true);

            // Dispatcher.Invoke blocks until the delegate has run, so the overlay is hidden only
            // after the upload finishes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                List<Recommendation> newRecommendations =
                    Recommendations.Where(recommendation => recommendation.Uploaded == UploadedType.NotUploaded).ToList();
                UploadToServer(newRecommendations);
            }), DispatcherPriority.Background);

            SoftwareRecommendationView.Instance.ToggleProgressOverlay(false);
        }

        /// <summary>
        /// The create batch is handled before the update batch. The store is written once, after
        /// both.
        /// </summary>
        private static void UploadToServer(IList<Recommendation> recommendations)
        {
            List<Recommendation> newRecommendations = new List<Recommendation>();
            List<Recommendation> updatedRecommendations = new List<Recommendation>();

            foreach (Recommendation recommendation in recommendations)
            {
                // New entries (Uid below zero) go to CreateRecommendation; all others go to
                // UpdateRecommendation.
                if (recommendation.Uid < 0) { newRecommendations.Add(recommendation); }
                else { updatedRecommendations.Add(recommendation); }
            }

            // Returns null when the batch is empty, which makes the following loop run zero times.
            UidObject[] newUidObjects = ServerHelper.CreateRecommendation(newRecommendations.ToArray());

            // Returned ids are paired with inputs by position, and the loop stops at the shorter
            // array. If three new entries get two ids back, the third keeps Uid -1 and stays
            // NotUploaded.
            for (int i = 0; newUidObjects != null && i < newRecommendations.Count && i < newUidObjects.Length; i++)
            {
                newRecommendations[i].Uid = newUidObjects[i].Uid;
                newRecommendations[i].Uploaded = newRecommendations[i].Uid >= 0
                    ? UploadedType.Uploaded
                    : UploadedType.NotUploaded;

                // Found by hash code rather than by Uid. When nothing matches, the index is -1 and
                // the list entry is not replaced.
                int index = RecommendationModel.Recommendations.IndexOf(RecommendationModel.Recommendations.FirstOrDefault(x => x.GetHashCode().Equals(newRecommendations[i].GetHashCode())));
                if (index >= 0)
                {
                    RecommendationModel.Recommendations[index] = newRecommendations[i];
                }
            }

            // An empty batch returns null, but the loop below then runs zero times, so nothing is
            // indexed.
            UploadResult[] updateResults = ServerHelper.UpdateRecommendation(updatedRecommendations.ToArray());

            for (int i = 0; i < updatedRecommendations.Count; i++)
            {
                // A null slot (the server gave no parsable result) or a false result leaves the
                // entry NotUploaded for the next bulk upload.
                updatedRecommendations[i].Uploaded = updateResults[i] != null && updateResults[i].Result
                    ? UploadedType.Uploaded
                    : UploadedType.NotUploaded;

                // Matched by Uid, which is already set for every entry in this batch.
                int index = RecommendationModel.Recommendations.IndexOf(RecommendationModel.Recommendations.FirstOrDefault(x => x.Uid == updatedRecommendations[i].Uid));
                if (index >= 0)
                {
                    RecommendationModel.Recommendations[index] = updatedRecommendations[i];
                }
            }

            string json = JsonConvert.SerializeObject(RecommendationModel.Recommendations);
            PersistentStore.Set("recommendations", json);
        }

        /// <summary>
        /// Removes the entry and saves locally first. The server delete is queued on a pool thread
        /// only when deleteOnServer is true.
        /// </summary>
        public static void DeleteRecommendation(Recommendation recommendation, bool deleteOnServer = false)
        {
            // The overlay is hidden before the queued server delete has finished. That delete's
            // outcome is not checked here.
            SoftwareRecommendationView.Instance.ToggleProgressOverlay(true);

            // Removed by reference: entries not yet uploaded all hold Uid -1, and Equals compares
            // only the Uid.
            Recommendations.Remove(Recommendations.FirstOrDefault(x => ReferenceEquals(x, recommendation)));

            // Persists even when no reference matched, because Remove with null removes nothing.
            string json = JsonConvert.SerializeObject(Recommendations);
            PersistentStore.Set("recommendations", json);

            if (deleteOnServer)
            {
                ThreadPool.QueueUserWorkItem(param => { ServerHelper.DeleteRecommendation(recommendation); });
            }

            SoftwareRecommendationView.Instance.ToggleProgressOverlay(false);
        }

        /// <summary>
        /// The toast appears whatever the download did, because ServerHelper logs and swallows its
        /// own errors.
        /// </summary>
        private static void DownloadRecommendationsMethod(object obj)
        {
            SoftwareRecommendationView.Instance.ToggleProgressOverlay(true);

            Application.Current.Dispatcher.Invoke(new Action(ServerHelper.DownloadRecommendations), DispatcherPriority.Background);

            SoftwareRecommendationView.Instance.ToggleProgressOverlay(false);
            SoftwareRecommendationView.Instance.ShowToast("Datensätze aktualisiert", 5);
        }

        private static void DownloadTopPrograms(object obj)
        {
            SoftwareRecommendationView.Instance.ToggleProgressOverlay(true);

            // Runs to completion before the overlay is hidden, just like the recommendations
            // download.
            Application.Current.Dispatcher.Invoke(new Action(ServerHelper.DownloadTopPrograms), DispatcherPriority.Background);

            SoftwareRecommendationView.Instance.ToggleProgressOverlay(false);
            SoftwareRecommendationView.Instance.ShowToast("Top 500 Programme aktualisiert", 5);
        }

        /// <summary>
        /// Instance state, unlike the static list. The first read wraps a fresh Recommendation.
        /// Creating it or assigning a different one raises the three button-visibility
        /// notifications so bindings read them again.
        /// </summary>
        public RecommendationViewModel NewRecommendationViewModel
        {
            get
            {
                if (mRecommendationViewModel == null)
                {
                    mRecommendationViewModel = new RecommendationViewModel(new Recommendation());
                    InvokePropertyChanged("IsAdButtonVisible");
                    InvokePropertyChanged("IsTippButtonVisible");
                    InvokePropertyChanged("IsUpdateButtonVisible");
                }
                return mRecommendationViewModel;
            }
            set
            {
                if (mRecommendationViewModel != value)
                {
                    mRecommendationViewModel = value;
                    InvokePropertyChanged("NewRecommendationViewModel");
                    InvokePropertyChanged("IsAdButtonVisible");
                    InvokePropertyChanged("IsTippButtonVisible");
                    InvokePropertyChanged("IsUpdateButtonVisible");
                }
            }
        }
    }
}
