/*
 * Downloads a list of packages one after another, starting each package when the previous one
 * reports completion. StartDownload resets the index and overall progress, then starts the first
 * package. Each completion detaches its handlers, advances the index and calls nextDownload until
 * the list is exhausted, which raises DownloadReady with success. A failed package stops the chain
 * with a failure event. Progress from the current package is rescaled into an overall percentage.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace SetupBootstrapper
{
    public class Downloader
    {
        private List<DownloadPackage> downloadpackages;

        /// <summary>
        /// Index of the package now downloading, which also equals the number of packages already
        /// finished.
        /// </summary>
        private int currentDownloadpackage;

        public event completeDownloadProgress CompletedownloadProgessUpdate;

        public event downloadReady DownloadReady;

        private int completeDownloadProgress;

        public Downloader(List<DownloadPackage> downloadpackages)
        {
            this.downloadpackages = downloadpackages;
        }

        public Boolean StartDownload()
        {
            
            currentDownloadpackage = 0;
            completeDownloadProgress = 0;
            Boolean success = false;

            if (downloadpackages.Count > 0)
            {
                // An empty list returns false and never raises DownloadReady.
                success = nextDownload();
            }

            return success;
        }

        private Boolean nextDownload()
        {
            Boolean suc = true;
            if(downloadpackages.Count >= (currentDownloadpackage+1))
            {
                downloadpackages[currentDownloadpackage].DownloadProgessUpdate += new downloadProgress(package_DownloadProgessUpdate);
                downloadpackages[currentDownloadpackage].DownloadComplete += new downloadComplete(package_DownloadComplete);
                // Only the first package's result reaches StartDownload, because the call at the
                // completion handler discards it.
                suc = downloadpackages[currentDownloadpackage].Download();
            }
            else
            {

                DownloadReady.Invoke(DownloadState.Success);
            }
            return suc;
        }

        private void package_DownloadComplete(Boolean success)
        {
            // Handlers are detached before the index advances, while it still points at the
            // package that raised the event.
            downloadpackages[currentDownloadpackage].DownloadComplete -= package_DownloadComplete;
            downloadpackages[currentDownloadpackage].DownloadProgessUpdate -= package_DownloadProgessUpdate;

            if (success == true)
            {
                 currentDownloadpackage++;
                nextDownload();
            }
            else
            {
                DownloadReady.Invoke(DownloadState.Failed);
            }
            
        }

        /// <summary>
        /// Example: with 4 packages, the second (index 1) at 50% gives (100 + 50) / 4 = 37.
        /// </summary>
        private void package_DownloadProgessUpdate(DownloadProgressChangedEventArgs e)
        {
            // Finished packages count in full, so the overall value runs once from 0 to 100.
            completeDownloadProgress = (currentDownloadpackage * 100 + e.ProgressPercentage) / downloadpackages.Count;

            
            CompletedownloadProgessUpdate.Invoke(completeDownloadProgress, e.BytesReceived, e.TotalBytesToReceive);
        }
        
        public void CancelDownloads()
        {
            // After the last package completes the index equals Count, so the bounds check
            // prevents an out-of-range access.
            if (currentDownloadpackage < downloadpackages.Count && downloadpackages[currentDownloadpackage] != null)
            {
                downloadpackages[currentDownloadpackage].CancelDownload();
            }
            
        }

        
    }
}
