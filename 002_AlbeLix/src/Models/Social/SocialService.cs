using System;
using AlbeLix.Tools.Internet;

namespace AlbeLix.Models.Social
{
    /// <summary>
    /// Shares a link on a social network by opening the network's share page in the browser.
    /// </summary>
    public abstract class SocialService
    {
        public class SharedEventArgs : EventArgs
        {
            public bool CopiedDescriptionToClipboard { get; set; }
        }

        public delegate void SharedEventHandler(SocialService sender, SharedEventArgs e);

        public event SharedEventHandler Shared;

        protected abstract string ShareUrl { get; }

        /// <summary>
        /// A text the share page cannot take is put on the clipboard for the user to paste; null
        /// when the page takes it all.
        /// </summary>
        protected virtual string TextForClipboard
        {
            get { return null; }
        }

        public void Share()
        {
            var copied = !string.IsNullOrEmpty(TextForClipboard);
            if (copied)
            {
                System.Windows.Clipboard.SetText(TextForClipboard);
            }
            InternetTools.OpenURL(ShareUrl);
            var handler = Shared;
            if (handler != null) handler(this, new SharedEventArgs { CopiedDescriptionToClipboard = copied });
        }

        protected static string Escape(string text)
        {
            return Uri.EscapeDataString(text ?? string.Empty);
        }
    }

    public class Twitter : SocialService
    {
        private readonly string _link;
        private readonly string _message;

        public Twitter(string link, string message)
        {
            _link = link;
            _message = message;
        }

        protected override string ShareUrl
        {
            get { return "https://twitter.com/intent/tweet?url=" + Escape(_link) + "&text=" + Escape(_message); }
        }
    }

    public class Facebook : SocialService
    {
        private readonly string _link;
        private readonly string _imageUrl;
        private readonly string _title;
        private readonly string _caption;
        private readonly string _description;

        public Facebook(string link, string imageUrl, string title, string caption, string description)
        {
            _link = link;
            _imageUrl = imageUrl;
            _title = title;
            _caption = caption;
            _description = description;
        }

        /// <summary>
        /// Facebook's share page takes the link only; title, caption and description go to the
        /// clipboard.
        /// </summary>
        protected override string TextForClipboard
        {
            get { return string.Join(Environment.NewLine, _title, _caption, _description); }
        }

        protected override string ShareUrl
        {
            get { return "https://www.facebook.com/sharer/sharer.php?u=" + Escape(_link) + "&picture=" + Escape(_imageUrl); }
        }
    }

    public class GooglePlus : SocialService
    {
        private readonly string _link;
        private readonly string _message;

        public GooglePlus(string link, string message)
        {
            _link = link;
            _message = message;
        }

        protected override string TextForClipboard
        {
            get { return _message; }
        }

        protected override string ShareUrl
        {
            get { return "https://plus.google.com/share?url=" + Escape(_link); }
        }
    }

    public class Tumblr : SocialService
    {
        private readonly string _link;
        private readonly string _title;
        private readonly string _message;

        public Tumblr(string link, string title, string message)
        {
            _link = link;
            _title = title;
            _message = message;
        }

        protected override string ShareUrl
        {
            get { return "https://www.tumblr.com/widgets/share/tool?canonicalUrl=" + Escape(_link) + "&title=" + Escape(_title) + "&caption=" + Escape(_message); }
        }
    }
}
