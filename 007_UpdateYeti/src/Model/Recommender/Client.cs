/*
 * Builds recommendations from a server call, filters them once at construction, and shows at most
 * one as a tray balloon. A recommendation is filtered out when its uid is in the stored JSON list
 * of shown uids, when today is outside its dd.MM.yyyy window, or when the matching installed
 * application's version is outside its version range. ShowPopups picks one survivor at random and
 * records its uid as shown before displaying it. It then builds the popup on the UI thread, and
 * closing the popup shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using GarmeTo;
using AlbeLix.Tools.Application;
using static AlbeLix.Tools.Application.Static;
using PritaNix.NotifyIcon;
using Hardcodet.Wpf.TaskbarNotification;
using Newtonsoft.Json;
using UpdateYeti.Controls.Recommender;
using UpdateYeti.Model.Comparing;
using UpdateYeti.Model.Recommender.JsonObjects;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Recommender
{
    internal class Client
    {
        /// <summary>
        /// Store key whose value is a JSON array of uids. HasRecommendationAlreadyBeenShown reads
        /// it and AddRecommendationAsShown extends it.
        /// </summary>
        private const string ShownRecommendationsKey = "shownRecommendations";

        private readonly Recommendation[] mRecommendations;
        /// <summary>
        /// Stays null when no recommendation passes the filter. ShowPopups treats null and empty
        /// alike.
        /// </summary>
        private List<Recommendation> mRecommendationsToShow;

        public Client(GarmeToCall call)
        {
            mRecommendations = ServerHelper.DeserializeCallToObjects<Recommendation[]>(call);

            FilterRecommendations();
        }

        private void FilterRecommendations()
        {
            // A null or empty array from the call leaves nothing to show.
            if (mRecommendations == null || mRecommendations.Length <= 0)
            {
                return;
            }

            foreach (var recommendation in mRecommendations)
            {
                // The stored list is read and parsed again for every recommendation checked.
                if (HasRecommendationAlreadyBeenShown(recommendation.Uid))
                {
                    continue;
                }
                if (recommendation.From != null)
                {
                    // Exact dd.MM.yyyy in the invariant culture, parsed to midnight. Any other
                    // shape throws FormatException out of the constructor. A From equal to today
                    // already passes.
                    var fromDate = DateTime.ParseExact(recommendation.From, "dd.MM.yyyy",
                                                       CultureInfo
                                                           .InvariantCulture
                        );

                    if (fromDate > DateTime.Now)
                    {
                        continue;
                    }
                }

                if (recommendation.To != null)
                {
                    // To parses to midnight at the start of that day, so by any later time on the
                    // To day itself the recommendation is already skipped. Its last visible day is
                    // the day before.
                    var toDate = DateTime.ParseExact(recommendation.To, "dd.MM.yyyy",
                                                     CultureInfo
                                                         .InvariantCulture
                        );

                    if (toDate < DateTime.Now)
                    {
                        continue;
                    }
                }

                // A result without an UninstallKey matches no recommendation.
                var appInfo =
                    MainModel.Instance.SimpleResults.FirstOrDefault(result => result.UninstallKey != null && result.UninstallKey.Equals(
                        recommendation
                            .AppUninstallKey));

                // With no matching installed result, the version checks are skipped and the
                // recommendation is kept.
                if (appInfo != null)
                {
                    var versionFrom = recommendation.VersionFrom;
                    var versionTo = recommendation.VersionTo;

                    // A blank bound is open. For example, installed "2.0" with VersionFrom "2.1"
                    // compares below, sets fromCheck, and skips the recommendation.
                    bool fromCheck = !string.IsNullOrWhiteSpace(versionFrom) &&
                                     new VersionNumberComparer().Compare(appInfo.ApplicationVersionString, versionFrom) < 0;
                    bool toCheck = !string.IsNullOrWhiteSpace(versionTo) &&
                                   new VersionNumberComparer().Compare(appInfo.ApplicationVersionString, versionTo) > 0;
                    if (fromCheck || toCheck)
                    {
                        continue;
                    }
                }

                // Created lazily on the first kept recommendation.
                if (mRecommendationsToShow == null)
                {
                    mRecommendationsToShow = new List<Recommendation>();
                }

                mRecommendationsToShow.Add(recommendation);
            }
        }

        private static bool HasRecommendationAlreadyBeenShown(int id)
        {
            var json = PersistentStore.Get(ShownRecommendationsKey, "");
            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            // Any uid already in the stored array counts as shown.
            var list = JsonConvert.DeserializeObject<List<int>>(json);
            return list.Contains(id);
        }

        private static void AddRecommendationAsShown(int id)
        {
            var json = PersistentStore.Get(ShownRecommendationsKey, "");

            List<int> list = string.IsNullOrWhiteSpace(json)
                                 ? new List<int>()
                                 : JsonConvert.DeserializeObject<List<int>
                                     >(
                                      json
                                      );
            // A uid already present is not added again, so the stored array holds no duplicates.
            if (list.Contains(id))
            {
                return;
            }

            list.Add(id);

            json = JsonConvert.SerializeObject(list);

            PersistentStore.Set(ShownRecommendationsKey, json);
        }

        /// <summary>
        /// Returns 1 when a popup was dispatched and 0 when nothing was shown.
        /// </summary>
        public int ShowPopups()
        {
            Recommendation rec;
            if (mRecommendationsToShow == null || mRecommendationsToShow.Count <= 0)
            {
                return 0;
            }

            if (mRecommendationsToShow.Count == 1)
            {
                rec = mRecommendationsToShow[0];
            }
            else
            {
                // The upper bound is exclusive, so with three candidates the index is 0, 1 or 2.
                var index = new Random().Next(0, mRecommendationsToShow.Count);
                rec = mRecommendationsToShow[index];
            }

            if (rec == null)
            {
                Logger.Log("Chosen recommendation is null");
                return 0;
            }

            // Recorded before display, so the recommendation counts as shown even if displaying it
            // fails.
            AddRecommendationAsShown(rec.Uid);

            // Invoke runs the block synchronously on the UI thread, where the WPF popup has to be
            // created.
            Application.Current.Dispatcher.Invoke(
                                                  new Action(() =>
                                                      {
                                                          var popup = new RecommenderDefaultNotificationPopup
                                                          {
                                                              DataContext = new RecommendationViewModel(rec)
                                                          };

                                                          // Unloading the popup ends the whole application.
                                                          popup.Unloaded +=
                                                              (sender, args) => Application.Current.Shutdown();

                                                          var timeToShow = 2;

                                                          // TimeToShow is in seconds, so "5" gives 5000 ms.
                                                          // Non-numeric or null text falls back to 10000 ms.
                                                          // The initial 2 is always overwritten, because
                                                          // TryParse sets the out value to 0 on failure.
                                                          if (int.TryParse(rec.TimeToShow, out timeToShow))
                                                          {
                                                              C.N.ShowCustomBalloon(popup,
                                                                                    PopupAnimation
                                                                                        .Fade,
                                                                                    timeToShow *
                                                                                    1000);
                                                          }
                                                          else
                                                          {
                                                              C.N.ShowCustomBalloon(popup,
                                                                                    PopupAnimation
                                                                                        .Fade,
                                                                                    10000);
                                                          }
                                                      }));

            return 1;
        }
    }
}
