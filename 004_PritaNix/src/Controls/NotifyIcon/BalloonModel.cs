using System;
using System.Net;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AlbeLix.Models.Bases;
using AlbeLix.Properties;
using static AlbeLix.Tools.Application.Static;
using PritaNix.Commands;

namespace PritaNix.Controls.NotifyIcon
{
    /// <summary>
    /// Holds the data model for a notification balloon.
    /// </summary>
    public class BalloonModel : ViewModelBase
    {
        #region Settings Property
        /// <summary>
        /// Returns the shared Settings.Default instance, so bindings against this model can reach
        /// application settings through S.
        /// </summary>
        public Settings S { get { return Settings.Default; } }

        #endregion
        #region UniqueIgnoreKey Property

        /// <summary>
        /// The unique identifier for this balloon, e.g. "something_splat".
        /// If not null this id is used to check the persistent store if this balloong was allready shown before (checks for an key "IgnoreNotification.[specified Key]").
        /// </summary>
        public string UniqueIgnoreKey
        {
            get { return _uniqueIgnoreKey; }
            set
            {
                // The key also feeds IsIgnoreButtonVisible and the name written by
                // IgnoreThisBalloonInTheFuture. Only "UniqueIgnoreKey" is announced, so set the
                // key before the balloon is bound.
                _uniqueIgnoreKey = value;
                InvokePropertyChanged("UniqueIgnoreKey");
            }
        }
        private string _uniqueIgnoreKey;

        #endregion
        #region IgnoreText Property

        /// <summary>
        /// The text that is shown on the ignore message button (e.g. "Bitte nicht mehr anzeigen")
        /// </summary>
        public string IgnoreText
        {
            get { return _ignoreText; }
            set
            {
                _ignoreText = value;
                InvokePropertyChanged("IgnoreText");
            }
        }
        private string _ignoreText;

        #endregion
        #region Text Property

        /// <summary>
        /// The actual Ballon-question (e.g. "Mogelte dieser Gegner?")
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                InvokePropertyChanged("Text");
            }
        }
        private string _text;
        #endregion
        #region IsCloseButtonVisible Property

        /// <summary>
        /// Indicates whether the close(x) button should be shown
        /// </summary>
        public bool IsCloseButtonVisible
        {
            get { return _isCloseButtonVisible; }
            set
            {
                _isCloseButtonVisible = value;
                InvokePropertyChanged("IsCloseButtonVisible");
            }
        }
        /// <summary>
        /// The close and main buttons start visible and the main button starts enabled; callers
        /// turn them off explicitly.
        /// </summary>
        private bool _isCloseButtonVisible = true;
        #endregion
        #region IsMainButtonVisible Property

        /// <summary>
        /// Indicates whether the main button should be shown
        /// </summary>
        public bool IsMainButtonVisible
        {
            get { return _isMainButtonVisible; }
            set
            {
                _isMainButtonVisible = value;
                InvokePropertyChanged("IsMainButtonVisible");
            }
        }
        private bool _isMainButtonVisible = true;
        #endregion
        #region IsMainButtonEnabled Property

        private bool _isMainButtonEnabled = true;
        
        /// <summary>
        /// Indicates whether this button can be executed
        /// </summary>
        public bool IsMainButtonEnabled
        {
            get { return _isMainButtonEnabled; }
            set
            {
                // Notifies only on a real change; the WebClient setter writes false on every
                // client assignment.
                if (value != _isMainButtonEnabled)
                {
                    _isMainButtonEnabled = value;
                    InvokePropertyChanged("IsMainButtonEnabled");
                }
            }
        }
        #endregion
        #region ButtonCommand Property

        /// <summary>
        /// Executed on clicks on the "yes" button.
        /// </summary>
        public ICommand ButtonCommand
        {
            get { return _buttonCommand; }
            set
            {
                _buttonCommand = value;
                InvokePropertyChanged("ButtonCommand");
            }
        }
        private ICommand _buttonCommand;

        #endregion
        #region DownloadProgress Property

        /// <summary>
        /// The progress of an bound download
        /// </summary>
        public int DownloadProgress
        {
            get { return _downloadProgress; }
            set
            {
                // Progress events repeat the same percentage many times, and equal values raise no
                // notification. Values come from ProgressPercentage (0 to 100) and are reset to 0
                // for each new WebClient.
                if (value != _downloadProgress)
                {
                    _downloadProgress = value;
                    InvokePropertyChanged("DownloadProgress");
                }
            }
        }
        private int _downloadProgress;

        #endregion
        #region ButtonToolTipText Property

        /// <summary>
        /// The tooltip text for the yes button (e.g. "HEADER: Details")
        /// </summary>
        public string ButtonToolTipText
        {
            get { return _buttonToolTipText; }
            set
            {
                _buttonToolTipText = value;
                InvokePropertyChanged("ButtonToolTipText");
            }
        }
        private string _buttonToolTipText;
        #endregion
        #region Image Property

        /// <summary>
        /// The displayed image in the interactive ballon. If set, it is used instead of the ImageSourcePath property!
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                if (_image == null)
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(ImageSourcePath);
                    image.EndInit();
                    _image = image;
                }
                
                return _image;
            }
            set
            {
                _image = value;
                InvokePropertyChanged("Image");
            }
        }
        private BitmapImage _image;
        #endregion
        #region ImageSourcePath Property

        /// <summary>
        /// The path to the displayed image in the interactive ballon.If you set the Image property you don't have to set this property.
        /// </summary>
        public string ImageSourcePath
        {
            get
            {
                // Null, whether never set or assigned, falls back to the bundled info icon, so
                // this getter never returns null.
                if (_imageSourcePath == null)
                    _imageSourcePath = @"pack://application:,,,/PritaNix;component/Images/info_blue-128.png";
                
                return _imageSourcePath;
            }
            set
            {
                _imageSourcePath = value;
                InvokePropertyChanged("ImageSourcePath");
                // Image is derived from the path: it is dropped, so its bindings re-read it from
                // the new path.
                _image = null;
                InvokePropertyChanged("Image");
            }
        }
        private string _imageSourcePath;


        #endregion
        #region SecondaryButtonCommand Property

        /// <summary>
        /// Executed on clicks on the secondary button.
        /// </summary>
        public ICommand SecondaryButtonCommand
        {
            get { return _secondaryButtonCommand; }
            set
            {
                _secondaryButtonCommand = value;
                InvokePropertyChanged("SecondaryButtonCommand");
            }
        }
        private ICommand _secondaryButtonCommand;

        #endregion
        #region CloseCommand Property

        /// <summary>
        /// Executed when close button is pressed
        /// </summary>
        public ICommand CloseCommand
        {
            // Without an assigned command, closing goes through NotificationScheduler.
            get { return _closeCommand ?? new DelegateCommand(param => NotificationScheduler.Instance.CloseBalloon()); }
            set
            {
                _closeCommand = value;
                InvokePropertyChanged("CloseCommand");
            }
        }
        private ICommand _closeCommand;
        #endregion
        #region IgnoreButtonCommand Property

        /// <summary>
        /// Executed on clicks on the "ignore" button.
        /// </summary>
        public ICommand IgnoreButtonCommand
        {
            get
            {
                // Created on first read and cached. The ignore flag is stored before the balloon
                // closes.
                return _ignoreButtonCommand ?? (_ignoreButtonCommand = new DelegateCommand(param =>
                {
                    IgnoreThisBalloonInTheFuture();
                    NotificationScheduler.Instance.CloseBalloon();
                }));
            }
            set
            {
                _ignoreButtonCommand = value;
                InvokePropertyChanged("IgnoreButtonCommand");
            }
        }
        private ICommand _ignoreButtonCommand;

        #endregion
        #region IsDownloadProgressBarVisible Property

        /// <summary>
        /// Indicates whether the progress download bar should be shown
        /// </summary>
        public bool IsDownloadProgressBarVisible
        {
            get { return _isDownloadProgressBarVisible; }
            set
            {
                if (value != _isDownloadProgressBarVisible)
                {
                    _isDownloadProgressBarVisible = value;
                    InvokePropertyChanged("IsDownloadProgressBarVisible");
                }
            }
        }
        private bool _isDownloadProgressBarVisible;
        #endregion
        #region IsIgnoreButtonVisible Property

        /// <summary>
        /// Indicates whether this balloon can be ignored
        /// </summary>
        public bool IsIgnoreButtonVisible
        {
            // Derived, not stored: the ignore button shows only for a non-empty key, and both null
            // and "" hide it.
            get { return !String.IsNullOrEmpty(UniqueIgnoreKey); }
        }
        #endregion
        #region ButtonIgnoreUpdateToolTip Property

        /// <summary>
        /// The tooltip for the ignore button
        /// </summary>
        public string ButtonIgnoreUpdateToolTip
        {
            get { return _buttonIgnoreTooltip; }
            set
            {
                _buttonIgnoreTooltip = value;
                InvokePropertyChanged("ButtonIgnoreUpdateToolTip");
            }
        }
        private string _buttonIgnoreTooltip;
        #endregion
        #region ButtonText Property

        /// <summary>
        /// The text of the button
        /// </summary>
        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                InvokePropertyChanged("ButtonText");
            }
        }
        private string _buttonText;
        #endregion
        #region IsButtonIgnoreUpdateVisible Property

        /// <summary>
        /// Indicates whether the ignore button should be shown
        /// </summary>
        public bool IsButtonIgnoreUpdateVisible
        {
            // Independent of IsIgnoreButtonVisible, which follows UniqueIgnoreKey.
            get { return _isButtonIgnoreUpdateVisible; }
            set
            {
                _isButtonIgnoreUpdateVisible = value;
                InvokePropertyChanged("IsButtonIgnoreUpdateVisible");
            }
        }
        private bool _isButtonIgnoreUpdateVisible;
        #endregion

        /// <summary>
        /// Occurs when <see cref="WebClient"/> changes the download progress.
        /// </summary>
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;

        /// <summary>
        /// Use this to invoke the download progress change event.
        /// </summary>
        /// <param name="e"></param>
        public void InvokeDownloadProgressChange(DownloadProgressChangedEventArgs e)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot cause a NullReferenceException.
            var handler = DownloadProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #region WebClient Property

        private WebClient _webClient;

        /// <summary>
        /// The web client for upload progressbar
        /// </summary>
        public WebClient WebClient
        {
            get { return _webClient; }
            set
            {
                // Detaches from the previous client so its progress no longer drives this balloon.
                // Any exception from unsubscribing is swallowed.
                if (_webClient != null)
                {
                    try
                    {
                        _webClient.DownloadProgressChanged -= _webClient_DownloadProgressChanged;
                    }
                    catch {}
                    _webClient = null;
                }

                // init client with new fresh client
                DownloadProgress = 0;
                IsMainButtonEnabled = false;
                IsDownloadProgressBarVisible = true;

                // value must not be null. Subscribing on null would throw after the reset above
                // has already happened.
                _webClient = value;
                _webClient.DownloadProgressChanged += _webClient_DownloadProgressChanged;
                
                InvokePropertyChanged("WebClient");
            }
        }

        private void _webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Updates the bound percentage first, then forwards the unchanged args to
            // DownloadProgressChanged subscribers.
            DownloadProgress = e.ProgressPercentage;
            InvokeDownloadProgressChange(e);
        }
        #endregion

        /// <summary>
        /// Writes true under "IgnoreNotification." plus the key; for example, "something_splat"
        /// becomes "IgnoreNotification.something_splat". It only writes, so set UniqueIgnoreKey
        /// first.
        /// </summary>
        public void IgnoreThisBalloonInTheFuture()
        {
            PersistentStore.Set<bool>("IgnoreNotification." + UniqueIgnoreKey, true);
        }
    }
}
