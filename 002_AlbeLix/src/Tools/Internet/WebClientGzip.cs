using System;
using System.Net;

namespace AlbeLix.Tools.Internet
{
    /// <summary>
    /// A WebClient that asks for gzip or deflate answers and unpacks them.
    /// </summary>
    public class WebClientGzip : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
            return request;
        }
    }
}
