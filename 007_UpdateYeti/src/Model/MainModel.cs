/*
 * Holds the application's single main view model. It scans installed software from registry
 * uninstall entries and from program folders, pairs the two, asks a server which entries have
 * updates, and exposes counts, pie-chart slices and list bindings for the window. Control runs
 * from the constructor or RefreshCommand into FindSoftware and then CombineFoundSoftware, which
 * raises FindSoftwareFinished; that handler calls the server. The reply, a no-connection signal or
 * maintenance mode all end in InvokeUserInterfaceFullyLoaded, which raises FullyInitialized. In a
 * background run it compares the current update names with those stored by the last foreground
 * run, then either shows a tray popup or quits. Work moves between pool threads and the
 * dispatcher, and state is shared through static members, the persistent store and the lazily
 * built list of AppInfoViewModel entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using AlbeLix.Interfaces;
using AlbeLix.Models.Bases;
using AlbeLix.Tools.Application;
using static AlbeLix.Tools.Application.Static;
using AlbeLix.Tools.Collections;
using AlbeLix.Tools.Internet;
using AlbeLix.Tools.ProcessTools;
using PelbeLio.ApiDefaults.Model;
using PritaNix.Commands;
using PritaNix.Controls;
using PritaNix.Controls.NotifyIcon;
using PritaNix.Converters;
using PritaNix.NotifyIcon;
using Hardcodet.Wpf.TaskbarNotification;
using UpdateYeti.Api;
using UpdateYeti.Controller.Software;
using UpdateYeti.Controller.Software.Finder;
using UpdateYeti.Model.Software;
using UpdateYeti.Properties;
using UpdateYeti.Utils;
using Settings = UpdateYeti.Properties.Settings;
using Image = System.Windows.Controls.Image;

namespace UpdateYeti.Model
{
    /// <summary>
    /// Bound through ViewModelBase's InvokePropertyChanged; each setter raises it only for the
    /// property names it lists, so a new dependent property needs its name added to those calls.
    /// </summary>
    public class MainModel : ViewModelBase
    {
        /// <summary>
        /// Static, so every instance tallies under one lock; countDifferentKindsOfUpdates holds it
        /// while it zeroes and refills the count fields, so two callers of that method cannot
        /// interleave a reset with a tally.
        /// </summary>
        public static object _countLock = new object();
        /// <summary>
        /// Program folders that matched no registry entry, or whose match was already in the list;
        /// CombineFoundSoftware appends to it and Reset does not clear it, so entries from earlier
        /// scans remain.
        /// </summary>
        public static List<FileSystemApplication> UnFoundFsItems = new List<FileSystemApplication>();
        /// <summary>
        /// The latest server call, replaced each time MainModel_FindSoftwareFinished runs.
        /// </summary>
        public static UpdateYetiApiCall api = null;
        private bool _isObrotia = true;

        private static MainModel _instance;

        /// <summary>
        /// Created on first read if unset; the constructor also assigns itself here, and
        /// RefreshCommand reassigns it on the dispatcher after a refresh.
        /// </summary>
        public static MainModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MainModel();
                }
                return _instance;
            }
            set { _instance = value; }
        }

        /// <summary>
        /// Joins application names in updateableNames and in the stored LAST_UPDATE_NAMES value;
        /// both sides use it, so the split in DoCheckIfWeReBackGroundedAndNeedToShowSomething gives
        /// back the same names. Example: "A" and "B" become "A___B".
        /// </summary>
        private const string separator = "___";

        /// <summary>
        /// Messages for the status line; the timer built in the constructor moves one message into
        /// LatestMessage every four seconds.
        /// </summary>
        private Queue<string> _messageQueue = new Queue<string>();
        private string _latestMessage = C.L.Working;
        private List<AppInfo> _currentSoftwareList = new List<AppInfo>();
        /// <summary>
        /// Rebuilt from scratch by every countDifferentKindsOfUpdates call; holds the names of
        /// counted entries that have an update, joined with separator.
        /// </summary>
        public string updateableNames = String.Empty;
        /// <summary>
        /// Collects "Found" and "Didn't find" lines during CombineFoundSoftware for the log; Reset
        /// leaves it as is, so its text keeps lines from earlier scans.
        /// </summary>
        public StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Every registry entry paired with a program folder in CombineFoundSoftware, including
        /// those hidden by LocallyInvisible or with a blank name.
        /// </summary>
        public List<AppInfoViewModel> Results = new List<AppInfoViewModel>();

        /// <summary>
        /// The server call reads this to keep its UI notifications off, and clears it once the call
        /// returns.
        /// </summary>
        public bool FlagRefreshFromBackground;

        public bool IsObrotia
        {
            get { return _isObrotia; }
            set
            {
                if (value != _isObrotia)
                {
                    _isObrotia = value;
                    InvokePropertyChanged("IsObrotia");
                }
            }
        }

        private bool _isChip;

        /// <summary>
        /// reloadAd sets this false when the ad page has no content or cannot be read.
        /// </summary>
        public bool IsChip
        {
            get { return _isChip; }
            set
            {
                if (value != _isChip)
                {
                    _isChip = value;
                    InvokePropertyChanged("IsChip");
                }
            }
        }

        /// <summary>
        /// A new BitmapImage is built from the packaged resource on each read.
        /// </summary>
        public ImageSource HeaderSource => new BitmapImage(new Uri("pack://application:,,,/Images/header_simple.png"));

        private bool _isRecommender;

        /// <summary>
        /// Raised from a pool thread by InvokeUserInterfaceFullyLoaded; Reset drops every
        /// subscriber, so RefreshCommand subscribes after calling Reset.
        /// </summary>
        public event EventHandler FullyInitialized;

        /// <summary>
        /// True once FullyInitialized was raised, so a screen that loads later need not wait for it.
        /// </summary>
        public bool IsFullyInitialized { get; private set; }

        /// <summary>
        /// Sets the flag before raising the event, so a handler, or any thread that reads
        /// IsFullyInitialized afterwards, sees it true. Handlers run on the calling thread, which
        /// for the only caller here is a pool thread.
        /// </summary>
        public void InvokeFullyInitialized(EventArgs e)
        {
            IsFullyInitialized = true;
            EventHandler handler = FullyInitialized;
            if (handler != null) handler(this, e);
        }


        /// <summary>
        /// Final step of every load: it is called after the server reply is applied, and also after
        /// a no-connection or maintenance signal, so FullyInitialized is raised even without server
        /// data. The NumberUpdates notice is raised at once and the rest runs on a pool thread.
        /// </summary>
        public void InvokeUserInterfaceFullyLoaded()
        {
            InvokePropertyChanged("NumberUpdates");
            ThreadPool.QueueUserWorkItem(s =>
            {
                // Copies each entry's folder size onto the view model in parallel; entries never
                // paired with a folder (FileSystemInfos null) keep their size.
                Parallel.ForEach(CurrentSoftwareListViewModels,
                    model =>
                    {
                        if (model != null && model.FileSystemInfos != null)
                        {
                            model.FileSize = model.FileSystemInfos.FileSize;
                        }
                    });
                // Raised before the recount below, so a handler that reads countUpdates or
                // updateableNames may see values from an earlier count.
                InvokeFullyInitialized(EventArgs.Empty);
                // The recount fills updateableNames, which the next step stores.
                countDifferentKindsOfUpdates();
                // A foreground run saves the current update names as LAST_UPDATE_NAMES, so the
                // next background run reports only names added since then.
                if (!Backgrounded)
                {
                    PersistentStore.Set(C.LAST_UPDATE_NAMES, updateableNames);
                }
                
                // Backgrounded and C.backgrounded read the same flag; a background run goes on to
                // choose between a popup and quitting.
                if (C.backgrounded)
                {
                    DoCheckIfWeReBackGroundedAndNeedToShowSomething();
                }
                // The AdImageSource getter creates its default image on first read, so the first
                // test holds unless that image cannot be made. AdHyperLink is blank while no link
                // has been set, because the tracked form of an empty link is not a valid URI and
                // the getter then returns the empty value. The reload goes through the dispatcher
                // because the browser is a UI object.
                if (AdImageSource != null || String.IsNullOrWhiteSpace(AdHyperLink))
                {
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                            () => {
                                ReloadAdUrl.Execute(null);
                            })
                        ,null);

                }
                
            });


        }

        /// <summary>
        /// Shows a tray popup listing names that need an update now but were not in the stored
        /// list; in a background run with nothing new, it starts polling so it can quit. Example:
        /// stored "A___B" and current "B___C" give newList ["C"], and the popup reads the
        /// NewUpdatesAvailable text, " (1): ", a line break and "C".
        /// </summary>
        private void DoCheckIfWeReBackGroundedAndNeedToShowSomething(bool foundInternetConnection = true)
        {
            string lastUpdateNames = PersistentStore.Get(C.LAST_UPDATE_NAMES, "");
            countDifferentKindsOfUpdates();

            // The next line drops blank pieces from listUpdate, so an empty current string yields
            // no new names.
            List<string> listLastAppNamesToUpdate = lastUpdateNames.SplitToList<string>(new[] {separator});
            List<string> listUpdate = this.updateableNames.SplitToList<string>(new[] {separator});
            List<string> newList = listUpdate.Where(fresh => !listLastAppNamesToUpdate.Contains(fresh) && !String.IsNullOrWhiteSpace(fresh)).ToList();



            // The stored list is overwritten only when there is at least one update, so a run with
            // none keeps the earlier names for the next comparison.
            if (countUpdates > 0)
            {
                PersistentStore.Set(C.LAST_UPDATE_NAMES, updateableNames);
            }

            // The popup is built on the dispatcher because it is a WPF element; the log line after
            // this block runs before the popup is shown.
            if (newList.Count >= 1)
            {
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                        () =>
                        {
                            try
                            {
                                var pop = new DefaultNotificationPopup();
                                var model = new BalloonModel();

                                Analytics.Increment("Background_ShowPopup");
                                // The main button brings the hidden window back and clears
                                // C.backgrounded, so later runs of InvokeUserInterfaceFullyLoaded
                                // treat the process as a foreground one.
                                model.ButtonCommand = new DelegateCommand(param =>
                                {
                                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                                            () =>
                                            {
                                                C.N.CloseBalloon();
                                                C.backgrounded = false;
                                                Analytics.Increment("Background_StartedUi");
                                                MainWindow.Instance.WindowState = WindowState.Normal;
                                                MainWindow.Instance.Visibility = Visibility.Visible;
                                                MainWindow.Instance.ShowInTaskbar = true;
                                                MainWindow.Instance.FadeInWindow();
                                            })
                                        ,
                                        null);
                                });

                                // Closing the balloon ends the process rather than leaving it
                                // running in the tray.
                                model.CloseCommand = new DelegateCommand(param =>
                                {
                                    C.N.CloseBalloon();
                                    App.Instance.ForceQuitNow();
                                });

                                // The text lists at most four names. Indexes 0 to 3 are appended,
                                // the first after ": " and a line break and the rest after ", ";
                                // at index 4 "..." is added and the loop stops. Example: six new
                                // names give " (6): ", then the first four names and "...".
                                model.Text = C.L.NewUpdatesAvailable + " (" + newList.Count + ")";
                                if (newList.Count > 0)
                                {
                                    for (int index = 0; index < newList.Count; index++)
                                    {
                                        if (index > 3)
                                        {
                                            model.Text += "...";
                                            break;
                                        }
                                        if (index == 0)
                                        {
                                            model.Text += ": " + Environment.NewLine;
                                        }
                                        else
                                        {
                                            model.Text += ", ";
                                        }
                                        model.Text += newList[index];
                                    }
                                }

                                model.IsMainButtonVisible = true;
                                // Format fills the Show text's placeholder with the application
                                // title from C.S.
                                model.ButtonText = string.Format(C.L.Show, C.S.Title);
                                pop.DataContext = model;
                                C.N.Balloon(pop, 0, PopupAnimation.Slide, false);
                            }

                            

                            catch (Exception e)
                            {
                                // The bug is reported, and then the exception is rethrown on the
                                // dispatcher.
                                C.ReportBug(e);
                                throw;
                            }
                        }), null);
                Logger.Log("Starting " + C.S.Title + " now");
            }
            else
            {
                // When nothing is new, only a background run reacts; a foreground run leaves the
                // window as it is.
                if (C.backgrounded)
                {
                    Logger.Log("Not starting " + C.S.Title + ", as no new updates were found");
                    Analytics.Increment("Background_PopupNotShown");
                    ForceQuitIfNoUpdateIsPerformable();
                }
            }
        }

        /// <summary>
        /// Quits once no popup is open. Each pass runs on the dispatcher and then queues another
        /// pass two seconds later, so it keeps polling until the process ends. If reading
        /// IsPopupOpen throws, it quits at once.
        /// </summary>
        private static void ForceQuitIfNoUpdateIsPerformable()
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                        () =>
                        {
                            try
                            {

                                if (C.N.IsPopupOpen == false)
                                {
                                    App.Instance.ForceQuitNow();

                                }
                            }
                            catch (Exception)
                            {

                                App.Instance.ForceQuitNow();
                            }

                            // Sleeps on a pool thread rather than the dispatcher, so the UI stays
                            // responsive between checks.
                            ThreadPool.QueueUserWorkItem(obj =>
                            {
                                Thread.Sleep(2000);
                                ForceQuitIfNoUpdateIsPerformable();
                            });

                        }), null);

        }

        /// <summary>
        /// Every assignment raises a change notice, even for the same text; only non-blank text is
        /// logged, so the timer's empty resets stay out of the log.
        /// </summary>
        public string LatestMessage
        {
            get { return _latestMessage; }
            set
            {
                _latestMessage = value;
                if (!String.IsNullOrWhiteSpace(_latestMessage))
                    Logger.Log(_latestMessage);

                InvokePropertyChanged("LatestMessage");
            }
        }

        /// <summary>
        /// Counts every entry in the list, including blank AppInfoViewModel entries appended after
        /// a scan; CountPrograms, unlike this, applies the visibility, ignore and server-link
        /// filters.
        /// </summary>
        public int NumberPrograms
        {
            get { return CurrentSoftwareListViewModels.Count; }
        }

        /// <summary>
        /// Counts HasUpdate across all entries with no visibility or ignore filter, so it can
        /// differ from countUpdates.
        /// </summary>
        public int NumberUpdates
        {
            get { return CurrentSoftwareListViewModels.Count(currentSoftwareListViewModel => currentSoftwareListViewModel.HasUpdate); }
        }

        private ClientSideSoftwareSorter _sorter;

        /// <summary>
        /// Created on first read with this model; SortList uses it as the comparer.
        /// </summary>
        public ClientSideSoftwareSorter Sorter
        {
            get
            {
                if (_sorter == null)
                {
                    _sorter = new ClientSideSoftwareSorter(this);
                }
                return _sorter;
            }
            set
            {
                _sorter = value;
                InvokePropertyChanged("Sorter");
            }
        }


        public List<AppInfo> CurrentSoftwareList
        {
            get { return _currentSoftwareList; }
            set
            {
                _currentSoftwareList = value;
                InvokePropertyChanged("CurrentSoftwareList");
            }
        }
        /// <summary>
        /// Reset assigns a fresh list straight to this field, which bypasses the getter's
        /// CollectionChanged subscription; only a list created by the getter gets it.
        /// </summary>
        private ConcurrentObservableList<AppInfoViewModel> _currentSoftwareListViewModels;

        /// <summary>
        /// The first read creates the list and ties its CollectionChanged to change notices for the
        /// list, NumberInfos and PlottingInfos, so a chart bound to PlottingInfos recomputes on
        /// each add or clear.
        /// </summary>
        public ConcurrentObservableList<AppInfoViewModel> CurrentSoftwareListViewModels
        {
            get
            {
                if (_currentSoftwareListViewModels == null)
                {
                    _currentSoftwareListViewModels = new ConcurrentObservableList<AppInfoViewModel>();
                    _currentSoftwareListViewModels.CollectionChanged += (sender, args) =>
                    {
                        InvokePropertyChanged("CurrentSoftwareListViewModels");
                        InvokePropertyChanged("NumberInfos");
                        InvokePropertyChanged("PlottingInfos");
                    };
                }
                return _currentSoftwareListViewModels;
            }
            // The assigned list gets a blank AppInfoViewModel appended and no CollectionChanged
            // subscription; the setter raises the count notices itself.
            set
            {
                _currentSoftwareListViewModels = value;
                _currentSoftwareListViewModels.Add(new AppInfoViewModel());
                
                InvokePropertyChanged("CurrentSoftwareListViewModels");
                InvokePropertyChanged("NumberPrograms");
                InvokePropertyChanged("NumberUpdates");

            }
        }


        /// <summary>
        /// Tallies filled by countDifferentKindsOfUpdates under _countLock and read by
        /// PlottingInfos and the background check; they match the list only right after a recount.
        /// </summary>
        public int countUpdates = 0;
        public int countPrograms = 0;
        public int countPaidUpdated = 0;
        public int countUpdateButSelfUpdating = 0;
        public int countNoUpdateButSelfUpdating = 0;
        public int countProgramsUnidentified = 0;

        /// <summary>
        /// The recount goes through this property rather than the field, so each increment and
        /// decrement raises a change notice.
        /// </summary>
        public int CountPrograms
        {
            get { return countPrograms; }
            set
            {
                if (value != countPrograms)
                {
                    countPrograms = value;
                    InvokePropertyChanged("CountPrograms");
                }
            }
        }


        private ObservableList<PieModel> _plottingInfos;

        /// <summary>
        /// Rebuilt on every read: an empty list while Loading, otherwise a recount and five slices
        /// in a fixed order. Example: CountPrograms 10, countUpdates 4, countUpdateButSelfUpdating
        /// 1 and countPaidUpdated 2 give 3 available, 2 paid, 1 auto-updating with update and 6
        /// updated, then the auto-updating-without-update slice. Paid entries are also inside the
        /// 3, and auto-updating entries without an update are also inside the 6.
        /// </summary>
        public ObservableList<PieModel> PlottingInfos
        {
            get
            {
                _plottingInfos = new ObservableList<PieModel>();
                if (Loading)
                {
                    return _plottingInfos;
                }
                countDifferentKindsOfUpdates();
                PieModel updateAvailable = new PieModel
                {
                    Class = C.L.UpdateIsAvailable,
                    Software = (countUpdates - countUpdateButSelfUpdating),
                    Comment = C.L.UpdateAvailableComment
                };
                // Clamped so a slice never gets a negative size.
                if (updateAvailable.Software < 0) { updateAvailable.Software = 0; }
                PieModel noUpdate = new PieModel
                {
                    Software = (CountPrograms - countUpdates),
                    Class = C.L.Updated,
                    Comment = C.L.UpdatedComment,

                };
                // Same clamp for the updated slice.
                if (noUpdate.Software < 0) { noUpdate.Software = 0; }
                PieModel updatePaid = new PieModel()
                {
                    Class = C.L.UpdateIsAvailableButPaid,
                    Software = countPaidUpdated,
                    Comment = C.L.PaidUpdateAvailableComment
                };
                PieModel updateButSelfUpdating = new PieModel()
                {
                    Class = C.L.UpdateIsAvailableButAutoUpdate,
                    Software = countUpdateButSelfUpdating,
                    Comment = C.L.UpdateAvailableButAutoUpdateComment
                };

                PieModel noUpdateButSelfUpdating = new PieModel()
                {
                    Class = C.L.UpdateIsNotAvailableButAutoUpdate,
                    Software = countNoUpdateButSelfUpdating,
                    Comment = C.L.UpdateIsNotAvailableButAutoUpdateComment
                };


                _plottingInfos.Add(updateAvailable);
                _plottingInfos.Add(updatePaid);
                _plottingInfos.Add(updateButSelfUpdating);
                _plottingInfos.Add(noUpdate);
                _plottingInfos.Add(noUpdateButSelfUpdating);

                return _plottingInfos;
            }
            // A value assigned here is replaced on the next read, since the getter always builds a
            // new list.
            set
            {
                if (value != _plottingInfos)
                {
                    _plottingInfos = value;
                    InvokePropertyChanged("PlottingInfos");
                }
            }
        }


        /// <summary>
        /// Exposes the application's default settings object to bindings.
        /// </summary>
        public Settings S => Settings.Default;



        /// <summary>
        /// Read from UpdateableInfoProvider on every access, with no caching here; folders named in
        /// it are not logged as "Didn't find".
        /// </summary>
        public static List<string> DontFindList
        {
            get { return UpdateableInfoProvider.Instance.GetListOfStrings("DontFindList"); }
        }

        /// <summary>
        /// Read on each access. FuzzyMatchingMatch looks for each key as text inside an exe path,
        /// and checks whether its value starts with a registry name and ends with a publisher.
        /// </summary>
        public static Dictionary<string, string> ExePathContainedKeyAndRegAppNameTripleHashPublisher
        {
            get { return UpdateableInfoProvider.Instance.GetDictionaryOfStrings("ExePathContainedKeyAndRegAppNameTripleHashPublisher"); }
        }

        public Queue<string> MessageQueue
        {
            get { return _messageQueue; }
        }


        /// <summary>
        /// Only entries that are UI-visible and not locally ignored count. One with no
        /// LinkedServerInfo counts as unidentified and is taken back out of CountPrograms. A linked
        /// one with HasUpdate adds to countUpdates, may add to the paid and self-updating counts,
        /// and appends its name to updateableNames. A linked one without an update adds to
        /// countNoUpdateButSelfUpdating if it updates itself.
        /// </summary>
        public void countDifferentKindsOfUpdates()
        {
            lock (_countLock)
            {
                // Every field is zeroed first, so repeated calls never double-count.
                updateableNames = String.Empty;
                this.countUpdates = 0;
                this.CountPrograms = 0;
                this.countPaidUpdated = 0;
                this.countUpdateButSelfUpdating = 0;
                this.countNoUpdateButSelfUpdating = 0;
                this.countProgramsUnidentified = 0;
                foreach (AppInfoViewModel info in CurrentSoftwareListViewModels)
                {
                    if (info.IsUiVisible && !info.IsLocallyIgnored)
                    {
                        CountPrograms++;
                    }
                    if (!info.IsLocallyIgnored && info.IsUiVisible)
                    {
                        if (info.LinkedServerInfo == null)
                        {
                            countProgramsUnidentified++;
                            // The increment above and this decrement net to zero for entries the
                            // server did not identify.
                            CountPrograms--;
                        }
                        else if (info.HasUpdate)
                        {
                            if (info.IsPaidUpdate)
                            {
                                countPaidUpdated++;
                            }
                            if (info.IsSelfAutoupdating)
                            {
                                countUpdateButSelfUpdating++;
                            }
                            countUpdates++;

                            // The separator goes before every name but the first, giving
                            // "A___B___C".
                            if (!String.IsNullOrWhiteSpace(updateableNames))
                            {
                                updateableNames += separator;
                            }

                            updateableNames += info.ApplicationName;

                        }
                        else if (info.IsSelfAutoupdating)
                        {
                            countNoUpdateButSelfUpdating++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs the list field to exist already (created by the getter, Reset or the setter).
        /// Sorts a copy with Sorter, then clears and refills the same list object, so bindings keep
        /// their reference while the order changes; each add raises CollectionChanged if the list
        /// carries the getter's subscription.
        /// </summary>
        public void SortList()
        {
            ObservableList<AppInfoViewModel> sorted = new ObservableList<AppInfoViewModel>(
                _currentSoftwareListViewModels.OrderBy(a => a, this.Sorter).ToList());
            _currentSoftwareListViewModels.Clear();
            foreach (AppInfoViewModel info in sorted)
            {
                _currentSoftwareListViewModels.Add(info);
            }
        }

        public bool IsScrollViewerVisible => true;

        /// <summary>
        /// UpdateLocalInfoWithRetrievedServersideInfo sets this to null, so the next read rebuilds
        /// it from the store.
        /// </summary>
        private Dictionary<string, string> _locallyLinked;

        public Dictionary<string, string> LocallyLinked
        {
            get
            {
                if (_locallyLinked == null)
                {
                    _locallyLinked = new Dictionary<string, string>();
                    // Built once from store entries prefixed "LINK_LOC__". Example:
                    // "LINK_LOC__Foo" = "42___<url>" gives LocallyLinked["Foo"] = "42___<url>"; a
                    // value of "UNLINKED" goes to LocallyUnLinked instead.
                    foreach (ISettingEntry setting in PersistentStore.GetEntriesThatStartWith(C.PrefixLinked))
                    {
                        if (setting.Value != C.UNLINKED)
                            _locallyLinked.Add(setting.Key.Replace(C.PrefixLinked, string.Empty), setting.Value);
                    }
                }
                return _locallyLinked;
            }
            set
            {
                if (value != _locallyLinked)
                {
                    _locallyLinked = value;
                    InvokePropertyChanged("LocallyLinked");
                }
            }
        }


        /// <summary>
        /// After the first read this is replaced only through the setter;
        /// UpdateLocalInfoWithRetrievedServersideInfo clears _locallyLinked but not this field.
        /// </summary>
        private List<string> _locallyUnLinked;

        /// <summary>
        /// Names whose stored link entry equals UNLINKED. Such a name is never linked by the
        /// user-link rule in UpdateLocalInfoWithRetrievedServersideInfo, though the uninstall-key
        /// and name matches still apply.
        /// </summary>
        public List<string> LocallyUnLinked
        {
            get
            {
                if (_locallyUnLinked == null)
                {
                    _locallyUnLinked = new List<string>();
                    foreach (ISettingEntry setting in PersistentStore.GetEntriesThatStartWith(C.PrefixLinked))
                    {
                        if (setting.Value == C.UNLINKED)
                            _locallyUnLinked.Add(setting.Key.Replace(C.PrefixLinked, string.Empty));
                    }
                }
                return _locallyUnLinked;
            }
            set
            {
                if (value != _locallyUnLinked)
                {
                    _locallyUnLinked = value;
                    InvokePropertyChanged("LocallyUnLinked");
                }
            }
        }


        private List<string> _locallyInvisible;

        /// <summary>
        /// Starts empty. CombineFoundSoftware keeps names listed here out of
        /// CurrentSoftwareListViewModels and SimpleResults, while still adding them to Results.
        /// </summary>
        public List<string> LocallyInvisible
        {
            get
            {
                if (_locallyInvisible == null)
                {
                    _locallyInvisible = new List<string>();
                }
                return _locallyInvisible;
            }
            set
            {
                if (value != _locallyInvisible)
                {
                    _locallyInvisible = value;
                    InvokePropertyChanged("LocallyInvisible");
                }
            }
        }

        /// <summary>
        /// The count as text; the list's CollectionChanged raises its notice.
        /// </summary>
        public string NumberInfos => CurrentSoftwareListViewModels.Count.ToString();

        private List<AppInfo> _simpleResults;
        /// <summary>
        /// The entries sent to the server; CombineFoundSoftware fills it and then replaces it with
        /// a copy sorted by name.
        /// </summary>
        public List<AppInfo> SimpleResults
        {
            get
            {
                if (_simpleResults == null)
                {
                    _simpleResults = new List<AppInfo>();
                }
                return _simpleResults;
            }
            set
            {
                _simpleResults = value;
                InvokePropertyChanged("SimpleResults");
            }
        }

        /// <summary>
        /// Raised at the end of CombineFoundSoftware, even after a caught failure; the constructor
        /// and Reset subscribe MainModel_FindSoftwareFinished, which starts the server call.
        /// </summary>
        public event EventHandler FindSoftwareFinished;

        public void InvokeFindSoftwareFinished(EventArgs e)
        {
            EventHandler handler = FindSoftwareFinished;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Runs the registry search and the program-folder search in parallel on pool threads; each
        /// signals its own ManualResetEvent when done, and this method waits for both. The waits
        /// are bounded, 30 seconds for the registry and then 20 for the folders, and whatever is
        /// present after them is combined. The calling thread stays blocked throughout.
        /// </summary>
        public void FindSoftware()
        {
            ManualResetEvent manualRegistryLock = new ManualResetEvent(false);
            ManualResetEvent manualFileSystemLock = new ManualResetEvent(false);

            try
            {
                // The event is set in finally, so the wait below ends even if the search throws.
                ThreadPool.QueueUserWorkItem(obj =>
                {
                    try
                    {
                        RegistrySearcher.FindSoftwareFromUninstallEntries();
                    }
                    catch (Exception)
                    {
                        Logger.Log("Line 679"); 
                        throw;
                    }
                    finally { manualRegistryLock.Set(); }
                });
            }
            catch (Exception e)
            {
                // Setting it here covers a failure to queue the work, which would otherwise leave
                // the wait to run for its full 30 seconds.
                manualRegistryLock.Set();
                Logger.Log("Line 691"); Logger.Log(e);
            }


            // Reassigned by the pool thread. If the folder wait times out, the combining step uses
            // whatever list the variable holds at that moment, which may be this empty one.
            List<FileSystemApplication> fs_software = new List<FileSystemApplication>();
            ThreadPool.QueueUserWorkItem(s =>
            {
                fs_software = FileSystemApplication.FindStuffInProgramsDirectory();
                manualFileSystemLock.Set();
            });

            manualRegistryLock.WaitOne(30 * 1000);
            List<AppInfoViewModel> reg_software = new List<AppInfoViewModel>();

            try
            {
                // Entries whose publisher contains "Microsoft" are skipped; entries with a blank
                // publisher are kept. If the loop throws, the entries added so far are still used.
                foreach (ApplicationModel model in InstalledSoftwareListManager.ApplicationModelList)
                {
                    if (String.IsNullOrWhiteSpace(model.Publisher) || !model.Publisher.Contains("Microsoft"))
                    {
                        AppInfoViewModel info = new AppInfoViewModel(model);
                        if (info.ApplicationName.ToLowerInvariant().Contains("andbrake"))
                        {
                            Console.Write("dd");
                        }

                        SpecialRules.AdaptRegistryValue(info);
                        reg_software.Add(info);
                    }
                }
            }
            catch (Exception)
            {
                Logger.Log("Line 593");
            }
            finally
            {
                // The folder wait sits in finally, so it happens even when reading the registry
                // list throws.
                Logger.Log("Finsihed finding stuff from filesystem after " + (DateTime.Now - App.startupTime).TotalMilliseconds + " after starting");
                manualFileSystemLock.WaitOne(20000);
            }

            CombineFoundSoftware(fs_software, reg_software);
        }

        

        /// <summary>
        /// Pairs each program folder with at most one registry entry: the first entry that passes
        /// the direct tests wins, or else the first that FuzzyMatchingMatch accepts. Only registry
        /// entries paired with a folder reach Results and the list. On .NET Framework the attribute
        /// lets this method's catch blocks receive corrupted-state exceptions such as access
        /// violations.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void CombineFoundSoftware(List<FileSystemApplication> fs_software, List<AppInfoViewModel> reg_software)
        {
            Logger.Log("Beginning combining registry and filesystem infos " + (DateTime.Now - App.startupTime).TotalMilliseconds + " after starting");
            try
            {

                foreach (FileSystemApplication fs_soft in fs_software)
                {
                    AppInfoViewModel regApp = null;
                    foreach (AppInfoViewModel reg in reg_software)
                    {
                        // The direct tests need a folder name and an application name. A folder
                        // matches when it contains the name with or without spaces, when folder
                        // and publisher contain each other, when the uninstaller paths are equal,
                        // or when the exe paths include the registry icon path. All tests are
                        // case-sensitive. Example: folder "FooApp" matches registry name "Foo App"
                        // through the space-free form.
                        if (!String.IsNullOrWhiteSpace(fs_soft.Foldername) && !String.IsNullOrWhiteSpace(reg.ApplicationName))
                        {
                            if (fs_soft.Foldername.Contains(reg.ApplicationName) || fs_soft.Foldername.Contains(reg.ApplicationName.Replace(" ", string.Empty)) || (!String.IsNullOrWhiteSpace(reg.Publisher) && fs_soft.Foldername.Contains(reg.Publisher)) || (!String.IsNullOrWhiteSpace(reg.Publisher) && reg.Publisher.Contains(fs_soft.Foldername)) || (fs_soft.UnInstallerPath == reg.UninstallPath) || (fs_soft.ExePaths.Contains(reg.DisplayIconPath)))
                            {
                                // A later folder that matches the same registry entry replaces
                                // this FileSystemInfos; if the entry is already in
                                // CurrentSoftwareListViewModels, that folder goes to
                                // UnFoundFsItems instead of the entry being added again.
                                reg.FileSystemInfos = fs_soft;
                                regApp = reg;
                                sb.AppendLine("Found " + fs_soft.Foldername);
                                break;
                            }
                        }
                        // Tried for every registry entry that did not break out above, including
                        // ones that skipped the direct tests for a blank name or folder. It
                        // overwrites regApp each time, so after the loop regApp is non-null only
                        // if a match broke out.
                        regApp = FuzzyMatchingMatch(fs_soft, reg);
                        if (regApp != null)
                        {
                            reg.FileSystemInfos = regApp.FileSystemInfos;
                            sb.AppendLine("Found " + fs_soft.Foldername);
                            break;
                        }
                    }

                    if (regApp == null && !String.IsNullOrWhiteSpace(fs_soft.Foldername) && !DontFindList.Contains(fs_soft.Foldername))
                    {
                        sb.AppendLine("Didn't find: " + fs_soft.Foldername);
                    }

                    // Runs for every folder, matched or not.
                    SpecialRules.AdaptFileSystemEntry(regApp);

                    try
                    {
                        // A match lands in Results, and enters the visible list and SimpleResults
                        // only with a non-blank name that is not in LocallyInvisible. The else
                        // branch takes unmatched folders and also matches whose entry is already
                        // in the list.
                        if (regApp != null && !CurrentSoftwareListViewModels.Contains(regApp))
                        {
                            Results.Add(regApp);
                            if (!String.IsNullOrWhiteSpace(regApp.ApplicationName) && !LocallyInvisible.Contains(regApp.ApplicationName))
                            {

                                CurrentSoftwareListViewModels.Add(regApp);
                                SimpleResults.Add(regApp);
                            }
                        }
                        else
                        {
                            UnFoundFsItems.Add(fs_soft);
                        }
                    }
                    catch (NullReferenceException e)
                    {
                        Logger.Log("Line 855: EXCEPTION ..." + e);
                    }
                }

                // The sorted copy replaces the list through the setter, which raises its change
                // notice.
                SimpleResults = SimpleResults.OrderBy(o => o.ApplicationName).ToList();
            }
            catch (NullReferenceException e)
            {
                // On a null reference outside the inner try, the remaining folders are skipped and
                // both inputs are logged for diagnosis; entries added before that point stay.
                StringBuilder details = new StringBuilder();
                foreach (FileSystemApplication fs_soft in fs_software)
                {
                    details.AppendLine(fs_soft.Foldername + " " + fs_soft.Folderpath + " " + fs_soft.Exe);
                }
                foreach (AppInfoViewModel reg in reg_software)
                {
                    details.AppendLine(reg.ApplicationName + " " + reg.Publisher);
                }
                Logger.Log("Line 599:" + details + " ... EXCEPTION ..." + e);
            }
            catch (Exception)
            {
                Logger.Log("Line 603");
                throw;
            }
            finally
            {
                // Runs whether or not pairing failed, so FindSoftwareFinished fires and the server
                // call goes out with whatever SimpleResults holds. The event is raised before the
                // blank AppInfoViewModel is appended.
                Logger.Log("Found Complete Results: " + Results.Count + " from " + reg_software.Count + " RegistryItems (Milo) and " + fs_software.Count + " FileSystemSoftware Entries. Items:");
                Logger.Log(this.sb.ToString());

                Logger.Log("Finished combining filesystem & registry infos after " + (DateTime.Now - App.startupTime).TotalMilliseconds + " after starting");

                InvokeFindSoftwareFinished(EventArgs.Empty);


                this.CurrentSoftwareListViewModels.Add(new AppInfoViewModel());

            }
        }


        /// <summary>
        /// Skipped in unit-test mode. On a pool thread, under a lock on Analytics.Transaction so it
        /// cannot overlap other code locking that object, it builds a "Fetch" call that carries
        /// SimpleResults, wires the three outcomes (reply, no connectivity, maintenance mode) and
        /// makes the call. UI notifications are on only for a foreground run not started from the
        /// background.
        /// </summary>
        private void MainModel_FindSoftwareFinished(object sender, EventArgs e)
        {
            if (!ProcessHelper.IsInUnitTestMode)
            {
                ThreadPool.QueueUserWorkItem(obj =>
                {
                    lock (Analytics.Transaction)
                    {
                        Logger.Log("Calling server after " + (DateTime.Now - App.startupTime).TotalMilliseconds + " after starting");
                        api = new UpdateYetiApiCall();
                        api.Settings.ProxyOff = true;
                        api.Settings.Command = "Fetch";
                        api.ApiCallFinished += FinishedCallingYetiApi;
                        api.AttachSoftwareDataToCall(SimpleResults);
                        api.ResponseExecution.NoConnectivityDiscovered += NoInternet;
                        api.ResponseExecution.MaintainanceModeCommandReceived += MaintainanceMode;
                        api.Settings.UiNotifications = !Backgrounded && !FlagRefreshFromBackground;
                        api.Call();
                        // Cleared after Call returns, so only the one call that saw it set runs
                        // without notifications.
                        FlagRefreshFromBackground = false;
                    }
                });
            }
        }

        private void FinishedCallingRecommenderApi(object sender, GarmeTo.GarmeToCall call)
        {
        }

        /// <summary>
        /// No server data is applied: the list is sorted and loading finishes, with the reload
        /// button hidden.
        /// </summary>
        private void MaintainanceMode(object sender, XElement xmlEvent)
        {
            IsReloadVisible = false;
            SortList();
            InvokePropertyChanged("CurrentSoftwareListViewModels");
            InvokeUserInterfaceFullyLoaded();
        }

        /// <summary>
        /// The same finishing steps run, but the reload button is shown, which also keeps
        /// RefreshCommand enabled while Loading is true.
        /// </summary>
        private void NoInternet(object sender, GarmeTo.GarmeToCall e, Exception ex)
        {
            IsReloadVisible = true;
            SortList();
            InvokePropertyChanged("CurrentSoftwareListViewModels");
            InvokeUserInterfaceFullyLoaded();
        }

        /// <summary>
        /// Both branches marshal the reply onto the dispatcher, because applying it changes bound
        /// collections; the backgrounded branch only adds a log line. In design mode nothing runs.
        /// </summary>
        public void FinishedCallingYetiApi(object sender, GarmeTo.GarmeToCall call)
        {
            if (Backgrounded)
            {
                Logger.Log("I am backgrounded!!!");
                if (!ProcessHelper.IsInDesignMode)
                {
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => { UpdateLocalInfoWithRetrievedServersideInfo(call); }));
                }
            }
            else
            {
                if (!ProcessHelper.IsInDesignMode)
                {
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => { UpdateLocalInfoWithRetrievedServersideInfo(call); }));
                }
            }
        }

        /// <summary>
        /// Applies the server reply on the dispatcher: links each named entry to matching server
        /// records, applies locally stored attributes, sorts, queues the autostart messages and
        /// finishes with InvokeUserInterfaceFullyLoaded. When the reply holds no list, it records
        /// zero and returns before sorting, so this path does not raise FullyInitialized.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private void UpdateLocalInfoWithRetrievedServersideInfo(object call)
        {
            // Cleared so LocallyLinked is rebuilt from the store on its first read below, picking
            // up links saved since the last build.
            _locallyLinked = null;

            var responseExecution = ((UpdateYetiApiCall)call).UyResponseExecution;
            if (responseExecution != null)
            {
                List<ServersideSoftwareInfoViewModel> serverInfos = responseExecution.GetServerSideSoftwareInfoList();
                if (serverInfos == null)
                {
                    this.NumberServerSideInfosFound = 0;
                    return;
                }

                // A reply that carries a list hides the reload button.
                IsReloadVisible = false;
                this.NumberServerSideInfosFound = serverInfos.Count;
                foreach (AppInfoViewModel current in CurrentSoftwareListViewModels)
                {
                    if (!String.IsNullOrWhiteSpace(current.ApplicationName))
                    {
                        foreach (ServersideSoftwareInfoViewModel serverInfo in serverInfos)
                        {
                            // An entry is linked to a server record when the user linked this name
                            // to that server ID and has not unlinked it, when its uninstall key
                            // ends with the server's key, or when the names are equal. Every
                            // matching server record is assigned in turn, so the last one in serverInfos
                            // wins.
                            if ((!String.IsNullOrWhiteSpace(current.ApplicationName) && !LocallyUnLinked.Contains(current.ApplicationName) && !String.IsNullOrWhiteSpace(current.ApplicationName) && LocallyLinked.ContainsKey(current.ApplicationName) && LocallyLinked[current.ApplicationName].StartsWith(serverInfo.ServersideID + "___"))
                                || (current.UninstallKey != null && !string.IsNullOrWhiteSpace(serverInfo.UninstallKey) && current.UninstallKey.EndsWith(serverInfo.UninstallKey))
                                || (current.ApplicationName == serverInfo.Name))
                            {
                                current.LinkedServerInfo = SpecialRules.AdaptServerInfos(serverInfo);
                            }
                        }
                        // A name's attributes are stored under the name plus LocalAttributesSuffix
                        // with the link prefix, so they are read through LocallyLinked.
                        var attr = current.ApplicationName + C.LocalAttributesSuffix;
                        if (LocallyLinked.ContainsKey(attr))
                        {
                            if (!String.IsNullOrWhiteSpace(LocallyLinked[attr]))
                            {
                                // Each attribute is a substring test on the stored text, checked
                                // in this order, so when opposite flags are both present the later
                                // one wins: auto then not-auto leaves _overrideIsSelfAutoupdating
                                // false, and paid then not-paid leaves _overrideIsPaidUpdate
                                // false.
                                if (LocallyLinked[attr].Contains(C.LocalAttributeAuto))
                                {
                                    current._overrideIsSelfAutoupdating = true;
                                    current.InvokePropertyChanged("IsSelfAutoupdating");
                                }
                                if (LocallyLinked[attr].Contains(C.LocalAttributeNotAuto))
                                {
                                    current._overrideIsSelfAutoupdating = false;
                                    current.InvokePropertyChanged("IsSelfAutoupdating");
                                }

                                // Beta, GotFull and Wrong each force no update and, through
                                // IsLocallyIgnored, remove the entry from the counts; Ignore only
                                // removes it from the counts.
                                if (LocallyLinked[attr].Contains(C.LocalAttributeBeta))
                                {
                                    current._overrideHasUpdate = false;
                                    current.IsLocallyIgnored = true;
                                }
                                if (LocallyLinked[attr].Contains(C.LocalAttributeGotFull))
                                {
                                    current._overrideHasUpdate = false;
                                    current.IsLocallyIgnored = true;
                                }

                                if (LocallyLinked[attr].Contains(C.LocalAttributePaid))
                                {
                                    current._overrideIsPaidUpdate = true;
                                    current.InvokePropertyChanged("IsPaidUpdate");
                                }
                                if (LocallyLinked[attr].Contains(C.LocalAttributeNotPaid))
                                {
                                    current._overrideIsPaidUpdate = false;
                                    current.InvokePropertyChanged("IsPaidUpdate");
                                }

                                if (LocallyLinked[attr].Contains(C.LocalAttributeWrong))
                                {
                                    current._overrideHasUpdate = false;
                                    current.IsLocallyIgnored = true;
                                }

                                if (LocallyLinked[attr].Contains(C.LocalAttributeIgnore))
                                {
                                    current.IsLocallyIgnored = true;
                                }

                                // The HasUpdate notice is raised once, after all the attribute
                                // checks.
                                current.InvokePropertyChanged("HasUpdate");
                            }
                        }
                    }
                }
            }
            else
            {
                // A missing response is reported, and loading still finishes below.
                C.ReportBug(new ApplicationException("The APICall was null"));
            }
            SortList();
            // The two messages are shown one after the other by the message timer.
            if (C.flagAutostartAutoSet)
            {
                MessageQueue.Enqueue(C.L.FullVersionRecognized);
                MessageQueue.Enqueue(C.L.AddedAutostartAutomatically);
            }
            InvokePropertyChanged("CurrentSoftwareListViewModels");

            InvokeUserInterfaceFullyLoaded();
        }

        /// <summary>
        /// The size of the last server list, or 0 when the reply held none.
        /// </summary>
        public int NumberServerSideInfosFound
        {
            get;
            set;
        }

        /// <summary>
        /// Read by InvokeUserInterfaceFullyLoaded, the server call setup and
        /// FinishedCallingYetiApi.
        /// </summary>
        public static bool Backgrounded => C.backgrounded;

        private bool _manualButtonVisible = true;

        public bool ManualButtonVisible
        {
            get { return _manualButtonVisible; }
            set
            {
                if (value != _manualButtonVisible)
                {
                    _manualButtonVisible = value;
                    InvokePropertyChanged("ManualButtonVisible");
                };
            }
        }

        /// <summary>
        /// Pairs a folder with a registry entry through the exe path. First, a match needs a table
        /// key found in model.Exe whose value starts with the registry name and ends with its
        /// publisher. Failing that, the name is split on spaces, whole-number tokens are dropped,
        /// and a single remaining token found in model.Exe is enough. Example: "Foo Bar 2" yields
        /// "Foo" and "Bar", and an exe path containing "foo" matches. On a match it sets
        /// reg.FileSystemInfos and returns reg; otherwise it returns null.
        /// </summary>
        public static AppInfoViewModel FuzzyMatchingMatch(FileSystemApplication model, AppInfoViewModel reg)
        {
            bool found = false;

            // A null exe path never matches.
            if (model.Exe != null)
            {
                if (ExePathContainedKeyAndRegAppNameTripleHashPublisher.Count > 0)
                {
                    foreach (KeyValuePair<string, string> element in ExePathContainedKeyAndRegAppNameTripleHashPublisher)
                    {
                        if (model.Exe.Contains(element.Key))
                        {
                            if (element.Value.StartsWith(reg.ApplicationName))
                            {
                                if (reg.Publisher != null && element.Value.EndsWith(reg.Publisher))
                                {
                                    found = true;
                                }
                            }
                        }
                    }
                }

                if (!found)
                {
                    if (!String.IsNullOrWhiteSpace(model.Exe))
                    {
                        string[] list = reg.ApplicationName.Split(' ');
                        var namesToLookup = new List<string>();
                        foreach (string l in list)
                        {
                            int i = 0;
                            if (!int.TryParse(l, out i))
                            {
                                namesToLookup.Add(l);
                            }
                        }

                        if (namesToLookup.Count() > 0)
                        {
                            bool foundInAll = false;
                            foreach (string l in namesToLookup)
                            {
                                // Contains is ordinal and case-sensitive, so the lowercased token
                                // matches only where the path holds it in lower case.
                                if (model.Exe.Contains(l.ToLowerInvariant()))
                                {
                                    foundInAll = true;
                                }
                            }

                            if (foundInAll)
                            {
                                found = true;
                            }

                        }
                    }
                }
            }
            if (found)
            {
                reg.FileSystemInfos = model;
                return reg;
            }
            return null;
        }

        /// <summary>
        /// Each read builds a new command. Loading and IsReloadVisible raise a RefreshCommand
        /// notice, so a binding re-reads the property and gets a command whose CanExecute reflects
        /// the new state.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new DelegateCommand(
                    param =>
                    {

                        // Disables the command unless reload is visible, and empties the pie until
                        // the FullyInitialized handler below sets Loading back to false.
                        this.Loading = true;

                        InstalledSoftwareListManager.ClearSoftwareList();

                        InstalledSoftwareListManager.OnApplicationListChanged();



                        // The current instance is reused. Reset clears its events and lists before
                        // the new scan, so handlers from an earlier refresh do not run again.
                        var main = Instance;
                        main.Reset();


                        // Subscribed after Reset, which would otherwise drop it. On completion it
                        // clears Loading and then, on the dispatcher, rebinds the main window to
                        // the model and raises MainInstanceRefreshed and the pie notice.
                        main.FullyInitialized += (a, param1) =>
                                                               {
                                                                   main.Loading = false;
                                                                   Application.Current.Dispatcher.BeginInvoke(
                                                                           new ThreadStart(() =>
                                                                                               {
                                                                                                   Instance = main;
                                                                                                   if (MainWindow.Instance != null)
                                                                                                   {
                                                                                                       MainWindow.Instance.DataContext = main;
                                                                                                       MainWindow.Instance.InvokePropertyChanged("DataContext");
                                                                                                   }
                                                                                                   InvokeMainInstanceRefreshed(EventArgs.Empty);
                                                                                                   main.InvokePropertyChanged("PlottingInfos");
                                                                                                   InvokePropertyChanged("PlottingInfos");
                                                                                               }), null);
                                                               };

                        // Runs the scan on the thread executing the command and blocks that thread
                        // until both searches finish or time out.
                        main.FindSoftware();



                    },
                    /* If the following delegate returns false, the commmand will be disabled */
                    param => (!this.Loading || this.IsReloadVisible)
                    );


            }
        }


        /// <summary>
        /// Drops all FullyInitialized and FindSoftwareFinished subscribers, creates fresh empty
        /// result lists and re-subscribes the server-call handler. IsFullyInitialized stays true
        /// from the previous run, and the new view-model list has no CollectionChanged
        /// subscription.
        /// </summary>
        public void Reset()
        {
            this.FullyInitialized = null;
            this.FindSoftwareFinished = null;
            this.Results = new List<AppInfoViewModel>();
            this._simpleResults = new List<AppInfo>();
            this._currentSoftwareList = new List<AppInfo>();
            this._currentSoftwareListViewModels = new ConcurrentObservableList<AppInfoViewModel>();
            this.FindSoftwareFinished += MainModel_FindSoftwareFinished;
        }

        /// <summary>
        /// Static, so listeners can subscribe once and stay subscribed across refreshes; the sender
        /// is the current _instance.
        /// </summary>
        public static event EventHandler MainInstanceRefreshed;

        public static void InvokeMainInstanceRefreshed(EventArgs e)
        {
            EventHandler handler = MainInstanceRefreshed;
            if (handler != null) handler(_instance, e);
        }

        /// <summary>
        /// Each execution opens a new settings window.
        /// </summary>
        private readonly ICommand _settingsCommand = new DelegateCommand(param =>
        {
            new SettingsView().Show();
        });

        public ICommand SettingsCommand
        {
            get { return _settingsCommand; }
        }


        private readonly ICommand _closeMainWindowCommand = new DelegateCommand(param =>
                                                                                {

                                                                                    MainWindow.Instance.Close();
                                                                                });

        public ICommand CloseMainWindowCommand
        {
            get { return _closeMainWindowCommand; }
        }

        private readonly ICommand _minimizeMainWindowCommand = new DelegateCommand(param =>
                                                                                {

                                                                                    MainWindow.Instance.WindowState = WindowState.Minimized;
                                                                                });

        public ICommand MinimizeMainWindowCommand
        {
            get { return _minimizeMainWindowCommand; }
        }

        /// <summary>
        /// Starts true, so the pie stays empty until Loading is set false; in this class only a
        /// refresh's FullyInitialized handler does that.
        /// </summary>
        private bool _loading = true;

        public bool Loading
        {
            get
            {
                return _loading;
            }
            set
            {
                if (value != _loading)
                {
                    _loading = value;
                    InvokePropertyChanged("Loading");
                    InvokePropertyChanged("RefreshCommand");
                    InvokePropertyChanged("PlottingInfos");
                }
            }
        }

        private ICommand _currentAction;

        /// <summary>
        /// Assigning a new action first runs the previous one if its CanExecute allows. Example:
        /// set A, then set B, and A executes while B is stored; setting null runs and clears the
        /// pending action.
        /// </summary>
        public ICommand CurrentAction
        {
            get { return _currentAction; }
            set
            {
                if (_currentAction != null)
                {
                    if (_currentAction.CanExecute(null))
                    {
                        _currentAction.Execute(null);
                    }
                }
                _currentAction = value;

            }
        }

        /// <summary>
        /// Kept in a field, so the timer stays referenced for the model's lifetime.
        /// </summary>
        private System.Threading.Timer MessageQueueTimer;

        private bool _isReloadVisible = false;

        public bool IsReloadVisible
        {
            get { return _isReloadVisible; }
            set { if (value != _isReloadVisible) { _isReloadVisible = value; InvokePropertyChanged("IsReloadVisible"); InvokePropertyChanged("RefreshCommand"); } }
        }

        public MainModel()
        {
            // Set first: the scan's handlers on pool threads read Instance, which would otherwise
            // build and scan a second model.
            Instance = this;

            // In design mode, the return inside try leaves the constructor at once, so no scan
            // runs and neither the message timer nor the language handler is set up.
            try
            {
                if (ProcessHelper.IsInDesignMode)
                {
                    return;
                }

                // Attached before FindSoftware, because CombineFoundSoftware raises
                // FindSoftwareFinished before FindSoftware returns; the constructor blocks until
                // then.
                this.FindSoftwareFinished += this.MainModel_FindSoftwareFinished;
                this.FindSoftware();
            }
            catch (Exception e)
            {
                Logger.Log("Line 44");
                if (!ProcessHelper.IsInDesignMode)
                {
                    throw;
                }

                Logger.Log(e);
            }

            // First tick after 2 seconds, then one every 4 seconds, on pool threads; each tick
            // shows the next queued message or clears the line.
            MessageQueueTimer = new System.Threading.Timer((obj) =>
                                              {
                                                  if (MessageQueue.Count > 0)
                                                  {

                                                      LatestMessage = MessageQueue.Dequeue();
                                                  }
                                                  else
                                                  {
                                                      LatestMessage = String.Empty;
                                                  }
                                              }, null, 2000, 4000);


            

            // Slice labels come from C.L, so a language change makes bindings re-read
            // PlottingInfos.
            LanguageManager.CurrentLanguageChanged += (sender, args) =>
                                                          {
                                                              InvokePropertyChanged("PlottingInfos");
                                                          };
        }

        private string _adLink = "";

        /// <summary>
        /// Appends tracking parameters and returns the result only if it forms a valid absolute
        /// URI; otherwise it returns the stored value unchanged. Example: an empty _adLink yields
        /// "?utm_medium=...", which Uri rejects, so "" is returned.
        /// </summary>
        public string AdHyperLink
        {
            get
            {
                var trackedLink = _adLink + "?utm_medium=partner-updater&utm_source=as";
                try
                {
                    new Uri(trackedLink);
                    return trackedLink;
                }
                catch (Exception)
                {
                    return _adLink;

                }
            }
            set { if (value != _adLink) { _adLink = value; InvokePropertyChanged("AdHyperLink"); } }
        }

        private Stretch _adImageStretch = Stretch.UniformToFill;

        public Stretch AdImageStretch
        {
            get { return _adImageStretch; }
            set { if (value != _adImageStretch) { _adImageStretch = value; InvokePropertyChanged("AdImageStretch"); } }
        }

        /// <summary>
        /// A static field behind an instance property, so all instances share one GIF image.
        /// </summary>
        private static ImageSource _gifImageSource = null;
        public ImageSource GifImageSource
        {
            get
            {
                return _gifImageSource;
            }
            set { if (value != _gifImageSource) { _gifImageSource = value; InvokePropertyChanged("GifImageSource"); } }
        }

        private ImageSource _adImageSource;

        /// <summary>
        /// The first read loads a packaged default image; if that fails, the error is swallowed and
        /// null is returned.
        /// </summary>
        public ImageSource AdImageSource
        {
            get {
                try
                {
                    if (_adImageSource == null)
                    {
                        _adImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/red.png"));
                    }
                }
                catch
                {
                }

                return _adImageSource;
            }
            set { if (value != _adImageSource) { _adImageSource = value; InvokePropertyChanged("AdImageSource"); } }
        }

        private static WebBrowser _browser = null;

        /// <summary>
        /// Shared by the static commands below; changes are announced through
        /// InvokePropertyChangedStatic.
        /// </summary>
        public static WebBrowser Browser
        {
            get { return _browser; }
            set {
                if (value != _browser)
                {
                    _browser = value;
                    InvokePropertyChangedStatic("Browser");
                };
            }
        }

        /// <summary>
        /// Navigates to the configured ad URL with a new GUID query each time, so no two requests
        /// share a URL; does nothing while Browser is null.
        /// </summary>
        public static DelegateCommand ReloadAdUrl = new DelegateCommand((o) =>
        {
            if (Browser != null)
            {
                Browser.Navigate(new Uri(Settings.Default.AdUrl + "?refreshToken=" + Guid.NewGuid()));
            }
        });

        /// <summary>
        /// Reads the loaded page through mshtml and hides its overflow. It takes the href of the a
        /// tag HTMLTools finds as AdHyperLink, and the IMG src as both the ad image and the GIF
        /// image, with Uniform stretch. With no inner HTML, or on any error (a null Browser
        /// included), IsChip is set false; the browser is hidden only on the path with no error.
        /// </summary>
        public static DelegateCommand reloadAd = new DelegateCommand(o =>
        {
            try
            {
                var doc = (mshtml.IHTMLDocument2)Browser.Document;
                doc.body.style.overflow = "hidden";
                var innerHtml = doc.activeElement.innerHTML;
                if (innerHtml != null)
                {


                    var tag =
                        HTMLTools.GetTagAndContentsFromHtml("a", innerHtml, false);

                    var href = HTMLTools.GetAttributeValueFromTag(tag, "href");
                    Instance.AdHyperLink = href;



                    var tagImage =
                        HTMLTools.GetTagAndContentsFromHtml("IMG", innerHtml, true);

                    var srcImage = HTMLTools.GetAttributeValueFromTag(tagImage, "src");

                    Instance.AdImageSource = new BitmapImage(new Uri(srcImage));
                    Instance.GifImageSource = new BitmapImage(new Uri(srcImage));
                    Instance.AdImageStretch = Stretch.Uniform;
                }
                else
                {
                    Instance.IsChip = false;
                }
            Browser.Visibility = Visibility.Hidden;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                Instance.IsChip = false;

            }
        });



    }
}
