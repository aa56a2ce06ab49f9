using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace AlbeLix.Tools.Internet
{
    /// <summary>
    /// Sends PostItems to Url, as a form body (Post) or as the query string (Get), and returns the
    /// reply text.
    /// </summary>
    public class PostSubmitter
    {
        public enum PostTypeEnum
        {
            Get,
            Post
        }

        private readonly NameValueCollection _postItems = new NameValueCollection();

        public string Url { get; set; }

        public NameValueCollection PostItems
        {
            get { return _postItems; }
        }

        public PostTypeEnum Type { get; set; }

        public string Post()
        {
            using (var client = new WebClient())
            {
                if (Type == PostTypeEnum.Post)
                {
                    return Encoding.UTF8.GetString(client.UploadValues(Url, _postItems));
                }
                client.QueryString = _postItems;
                return client.DownloadString(Url);
            }
        }
    }
}
