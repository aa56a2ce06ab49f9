/*
 * Edit-and-display model for one recommendation. FillForm copies the Recommendation's fields into
 * notifying properties that the UI edits, and SaveForm writes them back only when a save command
 * runs. Commands open the link, show or close a tray balloon, start editing, save, upload, delete
 * or restore the form, delegating to RecommendationModel, SoftwareRecommendationView or the notify
 * icon. Type drives the three button-visibility flags. The selectable software list is the shared
 * ApplicationBaseInfoList, refreshed through its ListChanged event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlbeLix.Models.Bases;
using AlbeLix.Tools.Internet;
using AlbeLix.Tools.ProcessTools;
using PritaNix.Commands;
using PritaNix.NotifyIcon;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Controls.Primitives;
using UpdateYeti.Controls.Recommender;
using UpdateYeti.Model.Recommender.JsonObjects;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Recommender
{
    public class RecommendationViewModel : ViewModelBase
    {
        /// <summary>
        /// Save, upload and delete pass this object on, so form edits reach it only after SaveForm.
        /// </summary>
        private readonly Recommendation mRecommendation;

        /// <summary>
        /// True when constructed with null, in which case a new Recommendation with Uid -1 is
        /// wrapped.
        /// </summary>
        private bool mIsNewRecommendation;

        public RecommendationViewModel(Recommendation recommendation)
        {
            if (recommendation == null)
            {
                mIsNewRecommendation = true;
            }

            mRecommendation = recommendation ?? new Recommendation();

            FillForm();

            // Each instance adds a handler to the static event. When the shared list reloads,
            // bindings on SimpleResultsCopy re-read it.
            ApplicationBaseInfoList.ApplicationBaseInfoListHandler handler = () => InvokePropertyChanged("SimpleResultsCopy");

            ApplicationBaseInfoList.ListChanged += handler;
        }

        /// <summary>
        /// VersionFrom, VersionTo and DirectDownload are not copied here, and SaveForm does not
        /// write them back.
        /// </summary>
        private void FillForm()
        {
            // An unknown or blank type string becomes Tipp.
            Type = GetRecommendationTypeForString(mRecommendation.Type);
            LinkUrl = mRecommendation.LinkUrl;
            Title = mRecommendation.Title;
            SubTitle = mRecommendation.SubTitle;
            ImageUrl = mRecommendation.ImageUrl;
            ButtonText = mRecommendation.ButtonText;
            ButtonMouseOverText = mRecommendation.ButtonMouseOverText;
            From = mRecommendation.From;
            To = mRecommendation.To;
            TimeToShow = mRecommendation.TimeToShow;
            Uploaded = mRecommendation.Uploaded;

            // Builds a new ApplicationBaseInfo from the stored name and key rather than taking an
            // entry from ApplicationBaseInfoList.
            if (!string.IsNullOrWhiteSpace(mRecommendation.AppUninstallKey))
            {
                Software = new ApplicationBaseInfo
                {
                    ApplicationName = mRecommendation.AppName,
                    ApplicationUninstallKey = mRecommendation.AppUninstallKey
                };
            }
            else
            {
                Software = null;
            }
        }

        private void SaveForm()
        {
            // Writes the enum name, for example "Promo". GetRecommendationTypeForString lowercases
            // on read, so the value round-trips.
            mRecommendation.Type = Type.ToString();
            mRecommendation.LinkUrl = LinkUrl;
            mRecommendation.Title = Title;
            mRecommendation.SubTitle = SubTitle;
            mRecommendation.ImageUrl = ImageUrl;
            mRecommendation.ButtonText = ButtonText;
            mRecommendation.ButtonMouseOverText = ButtonMouseOverText;
            mRecommendation.From = From;
            mRecommendation.To = To;
            mRecommendation.TimeToShow = TimeToShow;
            mRecommendation.Uploaded = Uploaded;

            // A null Software leaves AppName and AppUninstallKey at their previous values rather
            // than clearing them.
            if (Software != null)
            {
                mRecommendation.AppName = Software.ApplicationName;
                mRecommendation.AppUninstallKey = Software.ApplicationUninstallKey;
            }
        }

        public List<ApplicationBaseInfo> SimpleResultsCopy
        {
            get
            {
                // The first read triggers ApplicationBaseInfoList.Create.
                return ApplicationBaseInfoList.List;
            }
        }

        private ApplicationBaseInfo _software;

        public ApplicationBaseInfo Software
        {
            get { return _software; }
            set
            {
                if (_software != value)
                {
                    _software = value;
                    InvokePropertyChanged("Software");
                }
            }
        }

        private RecommendationType mType;

        public RecommendationType Type
        {
            get { return mType; }
            set
            {
                // The three visibility flags derive from Type, so they are announced with it.
                if (mType != value)
                {
                    mType = value;
                    InvokePropertyChanged("Type");
                    InvokePropertyChanged("IsAdButtonVisible");
                    InvokePropertyChanged("IsTippButtonVisible");
                    InvokePropertyChanged("IsUpdateButtonVisible");
                }
            }
        }

        private string mLinkUrl;

        public string LinkUrl
        {
            get { return mLinkUrl; }
            set
            {
                if (mLinkUrl != value)
                {
                    mLinkUrl = value;
                    InvokePropertyChanged("LinkUrl");
                    // ButtonCommand is re-announced so bindings fetch a new command instance.
                    InvokePropertyChanged("ButtonCommand");
                }
            }
        }

        private string mButtonText;

        public string ButtonText
        {
            get { return mButtonText; }
            set
            {
                if (mButtonText != value)
                {
                    mButtonText = value;
                    InvokePropertyChanged("ButtonText");
                }
            }
        }

        private string mButtonMouseOverText;

        public string ButtonMouseOverText
        {
            get { return mButtonMouseOverText; }
            set
            {
                if (mButtonMouseOverText != value)
                {
                    mButtonMouseOverText = value;
                    InvokePropertyChanged("ButtonMouseOverText");
                }
            }
        }

        private string mFrom;

        public string From
        {
            get { return mFrom; }
            set
            {
                if (mFrom != value)
                {
                    mFrom = value;
                    InvokePropertyChanged("From");
                }
            }
        }

        private string mVersionTo;

        public string VersionTo
        {
            get { return mVersionTo; }
            set
            {
                if (mVersionTo != value)
                {
                    mVersionTo = value;
                    InvokePropertyChanged("VersionTo");
                }
            }
        }

        private string mVersionFrom;

        public string VersionFrom
        {
            get { return mVersionFrom; }
            set
            {
                if (mVersionFrom != value)
                {
                    mVersionFrom = value;
                    InvokePropertyChanged("VersionFrom");
                }
            }
        }

        private bool mDirectDownload;

        public bool DirectDownload
        {
            get { return mDirectDownload; }
            set
            {
                if (mDirectDownload != value)
                {
                    mDirectDownload = value;
                    InvokePropertyChanged("DirectDownload");
                }
            }
        }

        private string mTo;

        public string To
        {
            get { return mTo; }
            set
            {
                if (mTo != value)
                {
                    mTo = value;
                    InvokePropertyChanged("To");
                }
            }
        }

        private string mTimeToShow;

        public string TimeToShow
        {
            get { return mTimeToShow; }
            set
            {
                if (mTimeToShow != value)
                {
                    mTimeToShow = value;
                    InvokePropertyChanged("TimeToShow");
                }
            }
        }

        private string mTitle;

        public string Title
        {
            get { return mTitle; }
            set
            {
                if (mTitle != value)
                {
                    mTitle = value;
                    InvokePropertyChanged("Title");
                }
            }
        }

        private string mSubTitle;

        public string SubTitle
        {
            get { return mSubTitle; }
            set
            {
                if (mSubTitle != value)
                {
                    mSubTitle = value;
                    InvokePropertyChanged("SubTitle");
                }
            }
        }

        private string mImageUrl;

        public string ImageUrl
        {
            get { return mImageUrl; }
            set
            {
                if (mImageUrl != value)
                {
                    mImageUrl = value;
                    InvokePropertyChanged("ImageUrl");
                }
            }
        }

        /// <summary>
        /// Builds a new BitmapImage on every read. OnLoad loads the image fully when EndInit runs.
        /// Without a URL, a bundled icon is shown in the designer and null at run time.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                var imageSource = new BitmapImage();

                if (!string.IsNullOrWhiteSpace(ImageUrl))
                {
                    imageSource.BeginInit();
                    // Needs an absolute URI. A relative or malformed ImageUrl throws
                    // UriFormatException when the property is read.
                    imageSource.UriSource = new Uri(ImageUrl);
                    imageSource.CacheOption = BitmapCacheOption.OnLoad;
                    imageSource.EndInit();
                }
                else if (ProcessHelper.IsInDesignMode)
                {
                    imageSource.BeginInit();
                    imageSource.UriSource = new Uri("pack://application:,,,/UpdateYeti;component/Images/Software-32.1.png",
                        UriKind.Relative);
                    imageSource.CacheOption = BitmapCacheOption.OnLoad;
                    imageSource.EndInit();
                }
                else
                {
                    return null;
                }
                
                return imageSource;
            }
            set
            {
                // The setter exists only to throw, so any write fails.
                throw new ApplicationException("Cannot be set");
            }
        }

        private UploadedType mUploaded;

        public UploadedType Uploaded
        {
            get { return mUploaded; }
            set
            {
                if (mUploaded != value)
                {
                    mUploaded = value;
                    InvokePropertyChanged("Uploaded");
                }
            }
        }

        /// <summary>
        /// Each read returns a new command, which opens LinkUrl as it is at click time.
        /// </summary>
        public ICommand ButtonCommand
        {
            get
            {
                return
                    new DelegateCommand(
                                        param => InternetTools.OpenURL(LinkUrl));
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return
                    new DelegateCommand(
                                        param => C.N.CloseBalloon());
            }
        }

        /// <summary>
        /// Shows this view model itself in a balloon, so unsaved form values are what appear.
        /// </summary>
        public ICommand ShowPopupCommand
        {
            get
            {
                return
                    new DelegateCommand(
                                        param =>
                                        {
                                            var popup = new RecommenderDefaultNotificationPopup();
                                            popup.DataContext = this;

                                            var timeToShow = 2;

                                            // Seconds as text, so "3" gives 3000 ms. TryParse
                                            // overwrites the initial 2, and anything non-numeric
                                            // gives 10000 ms.
                                            if (int.TryParse(TimeToShow, out timeToShow))
                                            {
                                                C.N.ShowCustomBalloon(popup,
                                                                      PopupAnimation.Fade,
                                                                      timeToShow*1000);
                                            }
                                            else
                                            {
                                                C.N.ShowCustomBalloon(popup,
                                                                      PopupAnimation.Fade,
                                                                      10000);
                                            }
                                        });
            }
        }

        public ICommand EditCommand
        {
            get
            {
                return
                    new DelegateCommand(
                                        param =>
                                        SoftwareRecommendationView.Instance.EditRecommendation
                                                                  (this));
            }
        }

        /// <summary>
        /// SaveForm has to run first, because the model receives mRecommendation and not this view
        /// model. The result flag is discarded.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return
                    new DelegateCommand(
                                        param =>
                                        {
                                            SaveForm();
                                            bool result;
                                            RecommendationModel.SaveRecommendation(mRecommendation, false,
                                                                                   out result);
                                        });
            }
        }

        /// <summary>
        /// No SaveForm here, so form edits not yet saved are absent from the uploaded object.
        /// </summary>
        public ICommand UploadCommand
        {
            get
            {
                return
                    new DelegateCommand(
                                        param => {
                                            bool result;
                                            RecommendationModel.UploadRecommendation(mRecommendation, out result); });
            }
        }

        /// <summary>
        /// The upload runs whatever the save reports.
        /// </summary>
        public ICommand SaveAndUploadCommand
        {
            get
            {
                return
                    new DelegateCommand(
                                        param =>
                                            {
                                                SaveForm();
                                                bool result;
                                                RecommendationModel.SaveRecommendation(mRecommendation, false, out result);
                                                bool uploadResult;
                                                RecommendationModel.UploadRecommendation(mRecommendation, out uploadResult);
                                            });
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return
                    new DelegateCommand(
                                        param => RecommendationModel.DeleteRecommendation(mRecommendation, true));
            }
        }

        /// <summary>
        /// Re-reads mRecommendation, discarding edits made since the last SaveForm.
        /// </summary>
        public ICommand RestoreCommand
        {
            get
            {
                return
                    new DelegateCommand(param => FillForm());
            }
        }

        public bool IsAdButtonVisible
        {
            get
            {
                return Type == RecommendationType.Promo;
            }
        }

        public bool IsTippButtonVisible
        {
            get
            {
                return Type == RecommendationType.Tipp;
            }
        }

        public bool IsUpdateButtonVisible
        {
            get
            {
                return Type == RecommendationType.Update;
            }
        }

        /// <summary>
        /// Matching ignores case: "PROMO" gives Promo and "Update" gives Update. Null, blank,
        /// "tipp" and any other text give Tipp.
        /// </summary>
        private static RecommendationType GetRecommendationTypeForString(string type)
        {
            if (string.IsNullOrWhiteSpace(type))
            {
                return RecommendationType.Tipp;
            }

            if (type.ToLower().Equals("promo"))
            {
                return RecommendationType.Promo;
            }
            else if (type.ToLower().Equals("update"))
            {
                return RecommendationType.Update;
            }
            else
            {
                return RecommendationType.Tipp;
            }
        }
    }
}
