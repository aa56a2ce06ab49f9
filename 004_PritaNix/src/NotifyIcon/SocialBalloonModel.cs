using System.Windows.Input;
using AlbeLix.Models.Social;
using PritaNix.Commands;
using PritaNix.Controls.NotifyIcon;

namespace PritaNix.NotifyIcon
{
    /// <summary>
    /// Special ballon model for social balloon.
    /// </summary>
    public class SocialBalloonModel : BalloonModel
    {
        /// <summary>
        /// These are created once in Localize and never replaced; the share commands and the Shared
        /// subscriptions use these instances.
        /// </summary>
        private Twitter _twitter;
        private Facebook _facebook;
        private GooglePlus _googlePlus;
        private Tumblr _tumblr;
        private string _infoText;
        private bool _descriptionWasCopiedToClipboard;

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="title">The title (used for message etc).</param>
        /// <param name="linkUrl">The web link of your app</param>
        /// <param name="imageUrl">The image url for the app</param>
        /// <param name="message">The message that will be shared</param>
        public SocialBalloonModel(string title, string linkUrl, string imageUrl, string message)
        {
            // Must run before the subscriptions below, because Twitter, Facebook, GooglePlus and
            // Tumblr return the fields it creates. Subscribing first would hit null.
            Localize(title, linkUrl, imageUrl, message);

            // The message is part of the key, so each distinct message has its own ignore flag.
            // For example, message "Try it" is stored as "IgnoreNotification.SocialBallonID-Try
            // it". Changing the message text brings the balloon back for users who ignored the old
            // one.
            UniqueIgnoreKey = "SocialBallonID-" + message;

            // callbacks for clipboard stuff
            Twitter.Shared += _Shared;
            Facebook.Shared += _Shared;
            GooglePlus.Shared += _Shared;
            Tumblr.Shared += _Shared;
        }

        private void Localize(string title, string linkUrl, string imageUrl, string message)
        {
            _twitter = new Twitter(linkUrl, message);
            _facebook = new Facebook(linkUrl, imageUrl, title, message, message);
            _googlePlus = new GooglePlus(linkUrl, message);
            _tumblr = new Tumblr(linkUrl, title, message);

            // ShareNow is the starting text; _Shared returns to it after any share that copied
            // nothing.
            InfoText = LanguageStrings.Instance.ShareNow;
        }

        private void _Shared(SocialService sender, SocialService.SharedEventArgs e)
        {
            // Each share overwrites the flag, so a later share without a copy hides the clipboard
            // icon again.
            DescriptionWasCopiedToClipboard = e.CopiedDescriptionToClipboard;

            if (DescriptionWasCopiedToClipboard)
            {
                InfoText = LanguageStrings.Instance.CopiedToClipboard;
                return;
            }

            InfoText = LanguageStrings.Instance.ShareNow;
        }

        #region InfoText Property

        /// <summary>
        /// The extra text like "ShareCopiedToClipboard" when share ballon is open.
        /// </summary>
        public string InfoText
        {
            get { return _infoText; }
            set
            {
                // Repeated shares with the same outcome raise no notification.
                if (value != _infoText)
                {
                    _infoText = value;
                    InvokePropertyChanged("InfoText");
                }
            }
        }
        #endregion
        #region DescriptionWasCopiedToClipboard Property

        /// <summary>
        /// Indicates if description was tried to copy to clipboard when sharing text
        /// </summary>
        public bool DescriptionWasCopiedToClipboard
        {
            get { return _descriptionWasCopiedToClipboard; }
            set
            {
                if (value != _descriptionWasCopiedToClipboard)
                {
                    _descriptionWasCopiedToClipboard = value;
                    InvokePropertyChanged("DescriptionWasCopiedToClipboard");
                }
            }
        }
        #endregion

        #region Twitter Property

        /// <summary>
        /// The twitter object
        /// </summary>
        public Twitter Twitter { get { return _twitter; } }
        #endregion
        #region IsTwitterShareButtonVisible Property

        /// <summary>
        /// All four share buttons start visible; hide one by setting its matching visibility
        /// property to false.
        /// </summary>
        private bool _isTwitterShareButtonVisible = true;
        
        /// <summary>
        /// Indicates whether the twitter share button is visible
        /// </summary>
        public bool IsTwitterShareButtonVisible
        {
            get { return _isTwitterShareButtonVisible; }
            set
            {
                _isTwitterShareButtonVisible = value;
                InvokePropertyChanged("IsTwitterShareButtonVisible");
            }
        }
        #endregion
        #region TwitterToolTip Property

        private string _twitterToolTip;

        /// <summary>
        /// The tooltip for the twitter button
        /// </summary>
        public string TwitterToolTip
        {
            get { return _twitterToolTip; }
            set
            {
                _twitterToolTip = value;
                InvokePropertyChanged("TwitterToolTip");
            }
        }
        #endregion
        #region TwitterShareCommand Property

        private ICommand _twitterShareCommand;

        /// <summary>
        /// Executed when twitter button is tapped
        /// </summary>
        public ICommand TwitterShareCommand
        {
            // Created on first read and cached, like the other three share commands. The lambda
            // reads the field when executed, and a command assigned through the setter replaces
            // it.
            get { return _twitterShareCommand ?? (_twitterShareCommand = new DelegateCommand(param => _twitter.Share())); }
            set
            {
                _twitterShareCommand = value;
                InvokePropertyChanged("TwitterShareCommand");
            }
        }
        #endregion

        #region Facebook Property

        /// <summary>
        /// The facebook object
        /// </summary>
        public Facebook Facebook { get { return _facebook; } }
        #endregion
        #region IsFacebookShareButtonVisible Property

        private bool _isFacebookShareButtonVisible = true;

        /// <summary>
        /// Indicates whether the facebook share button is visible
        /// </summary>
        public bool IsFacebookShareButtonVisible
        {
            get { return _isFacebookShareButtonVisible; }
            set
            {
                _isFacebookShareButtonVisible = value;
                InvokePropertyChanged("IsFacebookShareButtonVisible");
            }
        }
        #endregion
        #region FacebookToolTip Property

        private string _facebookToolTip;

        /// <summary>
        /// The tooltip for the facebook button
        /// </summary>
        public string FacebookToolTip
        {
            get { return _facebookToolTip; }
            set
            {
                _facebookToolTip = value;
                InvokePropertyChanged("FacebookToolTip");
            }
        }
        #endregion
        #region FacebookShareCommand Property

        private ICommand _facebookShareCommand;

        /// <summary>
        /// Executed when facebook button is tapped
        /// </summary>
        public ICommand FacebookShareCommand
        {
            get { return _facebookShareCommand ?? (_facebookShareCommand = new DelegateCommand(param => _facebook.Share())); }
            set
            {
                _facebookShareCommand = value;
                InvokePropertyChanged("FacebookShareCommand");
            }
        }
        #endregion

        #region GooglePlus Property

        /// <summary>
        /// The google plus object
        /// </summary>
        public GooglePlus GooglePlus { get { return _googlePlus; } }
        #endregion
        #region IsGooglePlusShareButtonVisible Property

        private bool _isGooglePlusShareButtonVisible = true;

        /// <summary>
        /// Indicates whether the Google Plus share button is visible
        /// </summary>
        public bool IsGooglePlusShareButtonVisible
        {
            get { return _isGooglePlusShareButtonVisible; }
            set
            {
                _isGooglePlusShareButtonVisible = value;
                InvokePropertyChanged("IsGooglePlusShareButtonVisible");
            }
        }
        #endregion
        #region PlusTooltip Property

        private string _googlePlusToolTip;

        /// <summary>
        /// The tooltip for the Google Plus button
        /// </summary>
        public string GooglePlusToolTip
        {
            get { return _googlePlusToolTip; }
            set
            {
                _googlePlusToolTip = value;
                InvokePropertyChanged("GooglePlusToolTip");
            }
        }
        #endregion
        #region PlusShareCommand Property

        private ICommand _googlePlusShareCommand;

        /// <summary>
        /// Executed when Google Plus button is tapped
        /// </summary>
        public ICommand GooglePlusShareCommand
        {
            get { return _googlePlusShareCommand ?? (_googlePlusShareCommand = new DelegateCommand(param => _googlePlus.Share())); }
            set
            {
                _googlePlusShareCommand = value;
                InvokePropertyChanged("GooglePlusShareCommand");
            }
        }
        #endregion

        #region Tumblr Property

        /// <summary>
        /// The tumblr object
        /// </summary>
        public Tumblr Tumblr { get { return _tumblr; } }
        #endregion
        #region IsTumblrShareButtonVisible Property

        private bool _isTumblrShareButtonVisible = true;

        /// <summary>
        /// Indicates whether the tumblr share button is visible
        /// </summary>
        public bool IsTumblrShareButtonVisible
        {
            get { return _isTumblrShareButtonVisible; }
            set
            {
                _isTumblrShareButtonVisible = value;
                InvokePropertyChanged("IsTumblrShareButtonVisible");
            }
        }
        #endregion
        #region TumblrToolTip Property

        private string _tumblrToolTip;

        /// <summary>
        /// The tooltip for the tumblr button
        /// </summary>
        public string TumblrToolTip
        {
            get { return _tumblrToolTip; }
            set
            {
                _tumblrToolTip = value;
                InvokePropertyChanged("TumblrToolTip");
            }
        }
        #endregion
        #region TumblrShareCommand Property

        private ICommand _tumblrShareCommand;

        /// <summary>
        /// Executed when tumblr button is tapped
        /// </summary>
        public ICommand TumblrShareCommand
        {
            get { return _tumblrShareCommand ?? (_tumblrShareCommand = new DelegateCommand(param => _tumblr.Share())); }
            set
            {
                _tumblrShareCommand = value;
                InvokePropertyChanged("TumblrShareCommand");
            }
        }
        #endregion
    }
}
