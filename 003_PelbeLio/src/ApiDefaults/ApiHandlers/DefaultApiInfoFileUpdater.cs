/*
 * Downloads an info file named by a server command into local app data and refreshes
 * UpdateableInfoProvider. UpdatedInfoFile is raised only when the provider's InfoVersion changed
 * as a result.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using AlbeLix.Tools.Application;
using static AlbeLix.Tools.Application.Static;
using AlbeLix.Tools.Internet;

namespace PelbeLio.ApiDefaults.ApiHandlers
{
    public class DefaultApiInfoFileUpdater
    {
 
        public void HandleDownloadInfoFileFrom(object sender, XElement xml)
        {
            string url = xml.Value;
            if (InternetTools.IsValidUrl(url))
            {
                string localPath = ApplicationTools.GetLocalAppDataPath();
                // The file keeps the name from the URL and is appended directly to the app data
                // path, with no separator inserted.
                string fileName = Path.GetFileName(url);
                localPath += fileName;
                try
                {
                    // Versions are compared around the synchronous download and the Update call;
                    // an unchanged version raises no event.
                    var versionBeforeDownload = UpdateableInfoProvider.Instance.InfoVersion;
                    WebClientGzip client = new WebClientGzip();
                    client.DownloadFileCompleted +=
                        new AsyncCompletedEventHandler(DownloadOfInfoFileCompleted);       
                    client.DownloadFile(new Uri(url), localPath);
                    UpdateableInfoProvider.Instance.Update();
                    var versionAfterDownload = UpdateableInfoProvider.Instance.InfoVersion;
                    if (versionBeforeDownload != versionAfterDownload)
                    {
                        InvokeUpdatedInfoFile(EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    // Download or update errors are only logged. Invalid URLs were already skipped
                    // without logging.
                    Logger.Log(ex);
                }
            }
        }

        public event EventHandler UpdatedInfoFile;

        protected void InvokeUpdatedInfoFile(EventArgs e)
        {
            // Copying the delegate first means that a handler removed on another thread between
            // the check and the call cannot cause a null invocation.
            EventHandler handler = UpdatedInfoFile;
            if (handler != null) handler(this, e);
        }

        protected void DownloadOfInfoFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            UpdateableInfoProvider.Instance.Update();
        }
    }
}
