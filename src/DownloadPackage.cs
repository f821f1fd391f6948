using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace SetupBootstrapper
{
    /// <summary>
    /// One package to download from its url into the temp folder, reporting progress and
    /// completion; or one that a bootstrap download already left in its output folder.
    /// </summary>
    public class DownloadPackage
    {
        private readonly string url;
        private WebClient client;

        public event downloadProgress DownloadProgessUpdate;
        public event downloadComplete DownloadComplete;

        public DownloadPackage(string msiFile, string url, string productCode)
        {
            MsiFile = msiFile;
            this.url = url;
            ProductCode = productCode;
            FilePath = Path.Combine(Path.GetTempPath(), "SetupDownloads", Path.GetFileName(msiFile));
        }

        /// <summary>
        /// A package already downloaded: its file is the entry point inside the output folder.
        /// </summary>
        public DownloadPackage(string downloadOutput, string entryPoint)
        {
            MsiFile = entryPoint;
            ProductCode = "";
            FilePath = Path.Combine(downloadOutput, entryPoint);
        }

        public string MsiFile { get; private set; }

        public string ProductCode { get; private set; }

        /// <summary>
        /// The local file once downloaded.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Starts the download; the result arrives through DownloadComplete. False when it cannot start.
        /// </summary>
        public bool Download()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                client = new WebClient();
                client.DownloadProgressChanged += (s, e) => { if (DownloadProgessUpdate != null) DownloadProgessUpdate(e); };
                client.DownloadFileCompleted += client_DownloadFileCompleted;
                client.DownloadFileAsync(new Uri(url), FilePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            client.Dispose();
            if (DownloadComplete != null)
            {
                DownloadComplete(!e.Cancelled && e.Error == null);
            }
        }

        public void CancelDownload()
        {
            if (client != null)
            {
                client.CancelAsync();
            }
        }
    }
}
