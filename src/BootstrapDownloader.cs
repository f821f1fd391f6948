/*
 * Runs two external download tools one after the other inside a new random temp folder, and
 * reports progress and the outcome through events. StartDownload launches the bootstrap tool on a
 * BackgroundWorker. While it runs, a timer re-reads the progress XML the tool writes into that
 * folder, raises CompletedownloadProgessUpdate, and kills the process if its heartbeat counter
 * stops rising for over 300 seconds. When the tool exits, its result XML decides the state and may
 * supply the package downloader path. On success with that path, an input XML is written, the
 * package downloader runs, and its result XML fills DownloadPackages before DownloadReady is
 * raised with the final state.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Timers;
using System.Xml;
using System.Collections.Generic;

namespace SetupBootstrapper
{
    public class BootstrapDownloader
    {
        /// <summary>
        /// Platform name in the form the package downloader expects, "win32" or "win64", written
        /// into its input file as selected-platform.
        /// </summary>
        private string selectedPlatform;
        /// <summary>
        /// Per-instance random folder under the temp path, shared by both tools for their input,
        /// progress and result files; empty when creation failed three times.
        /// </summary>
        private string downloadFolder;
        private string downloadID;

        /// <summary>
        /// Path of the bootstrap tool executable; its directory also serves as the tool's working
        /// directory.
        /// </summary>
        private string bootstrapDownloader;
        /// <summary>
        /// Set only while reading the bootstrap result, and only to a path that exists at that
        /// moment; while it stays null or empty the second stage is skipped.
        /// </summary>
        private string packageDownloader;

        public string DownloadFolder
        {
            get { return downloadFolder; }
        }

        public string PackageDownloader
        {
            get { return packageDownloader; }

        }

        public event completeDownloadProgress CompletedownloadProgessUpdate;

        public event downloadReady DownloadReady;

        /// <summary>
        /// Highest heartbeat value read from the progress file during the current run.
        /// </summary>
        private int counter = 0;
        /// <summary>
        /// Shared by the worker thread, the timer callback and the completion handler; non-null
        /// from launch until the completion handler disposes it, which is what lets CancelDownload
        /// reach the running tool.
        /// </summary>
        private Process bootstrapProcess = null;

        private List<DownloadPackage> downloadPackages = null;

        public List<DownloadPackage> DownloadPackages
        {
            get { return downloadPackages; }
        }

        /// <summary>
        /// Time since the last heartbeat; a run is killed once this passes 300 seconds.
        /// </summary>
        private Stopwatch bootstrapResponse = new Stopwatch();


        public BootstrapDownloader(string selectedPlatform, string bootstrapDownloader, string downloadID)
        {
            // The temp folder is created here at construction, not when the download starts.
            this.selectedPlatform = convertPlatform(selectedPlatform);
            this.bootstrapDownloader = bootstrapDownloader;
            downloadFolder = getDownloadFolder;
            downloadPackages = new List<DownloadPackage>();
            this.downloadID = downloadID;
        }


        /// <summary>
        /// Only the exact string "x86" maps to "win32"; anything else, including null, empty or
        /// "x64", yields "win64".
        /// </summary>
        private string convertPlatform(string platform)
        {
            if(platform == "x86")
            {
                return "win32";
            }

            return "win64";
        }

        /// <summary>
        /// Recursively removes the temp folder when the garbage collector finalizes the instance,
        /// so downloaded files remain until then; any exception from the delete is swallowed.
        /// </summary>
        ~BootstrapDownloader()
        {
            //delete downloadFolder
            if(!String.IsNullOrEmpty(downloadFolder) && Directory.Exists(downloadFolder))
            {
                try
                {
                    Directory.Delete(downloadFolder, true);
                }
                catch(Exception)
                {}
            }
        }

        private string getDownloadFolder
        {
            get
            {
                // Each attempt draws a new random name, so a failed create is retried under a
                // different path, up to three times, before giving up with an empty string.
                for(int i = 0; i < 3; ++i)
                {
                    string downloadFolder = tempFolder;
                    if (!String.IsNullOrEmpty(downloadFolder))
                    {
                        return downloadFolder;
                    }
                }
                return "";
            }
        }

        private string tempFolder
        {
            get
            {
                // A leftover directory with the same random name is deleted first so the run
                // starts empty; a failed delete or create returns "" so the caller can retry.
                string downloadFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                if (Directory.Exists(downloadFolder))
                {
                    try
                    {
                        Directory.Delete(downloadFolder, true);
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }

                try
                {
                    Directory.CreateDirectory(downloadFolder);
                }
                catch (Exception)
                {
                    return "";
                }


                // Confirms the directory really exists before handing it out.
                if (Directory.Exists(downloadFolder))
                {
                    return downloadFolder;
                }

                return "";
            }
        }


        /// <summary>
        /// Returns true in every case; the outcome arrives later through DownloadReady, after the
        /// worker finishes.
        /// </summary>
        public bool StartDownload()
        {
            // Reset so that any positive counter written by the new run counts as a heartbeat.
            counter = 0;
            //start BootstrapDownload
            var bootstrapBackgroundWorker = new BackgroundWorker();
            bootstrapBackgroundWorker.WorkerReportsProgress = true;
            bootstrapBackgroundWorker.WorkerSupportsCancellation = true;

            // Declared before the handlers so the completion lambda can capture and stop it.
            var bootstrapTimer = new System.Timers.Timer();

            bootstrapBackgroundWorker.DoWork += (object o, DoWorkEventArgs args) =>
            {
                // With no folder the tool has nowhere to write its files, so the launch is skipped
                // and the completion handler goes straight to reading results.
                if (!String.IsNullOrEmpty(downloadFolder))
                {
                    bootstrapProcess = new Process();
                    bootstrapProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(bootstrapDownloader);
                    bootstrapProcess.StartInfo.FileName = bootstrapDownloader;
                    // The artifact folder is quoted so a temp path containing spaces stays one
                    // argument; the tool writes its progress and result XML files into it.
                    bootstrapProcess.StartInfo.Arguments = "BootstrapDownloader --platform win32 --artifactFolder \"" + downloadFolder + "\"";
                    bootstrapProcess.StartInfo.CreateNoWindow = true;
                    bootstrapProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    try
                    {
                        // A fresh stopwatch started just before launch makes the 300-second
                        // heartbeat window count from the start of this run.
                        bootstrapResponse = new Stopwatch();
                        bootstrapResponse.Start();
                        bootstrapProcess.Start();
                        // Blocks the worker thread until the tool exits on its own or
                        // CancelDownload kills it.
                        bootstrapProcess.WaitForExit();
                    }
                    catch (Exception)
                    {
                        // No result file then, so the completion handler reports Failed.
                    }
                }

            };

            // Progress is delivered by the timer polling the progress file, not through this
            // event.
            bootstrapBackgroundWorker.ProgressChanged += (object o, ProgressChangedEventArgs args) =>
            {

            };

            bootstrapBackgroundWorker.RunWorkerCompleted += (object o,RunWorkerCompletedEventArgs args) =>
            {
                // One last read picks up progress written just before the tool exited; then the
                // timer is switched off.
                getBootstrapProgress();
                bootstrapTimer.Enabled = false;
               
                bootstrapResponse.Stop();
                // Disposed and cleared so a later CancelDownload finds no process to kill.
                if (bootstrapProcess != null)
                    bootstrapProcess.Dispose();
                bootstrapProcess = null;

                // Reading the result also sets packageDownloader as a side effect, so it must come
                // before the check below. Only Success together with a package downloader path
                // starts the second stage; Failed or Supressed goes straight to DownloadReady.
                DownloadState state = bootstrapResult;
                if (state == DownloadState.Success && !String.IsNullOrEmpty(packageDownloader))
                {
                    //start the packagedownloader
                    startPackageDownloader();
                }
                else
                    DownloadReady(state);
            };

            bootstrapBackgroundWorker.RunWorkerAsync();

            // System.Timers.Timer raises Elapsed on thread-pool threads, so progress updates reach
            // subscribers off the worker thread, roughly every 1.1 seconds.
            bootstrapTimer.Elapsed += checkProgressFromXml;
            bootstrapTimer.Interval = 1100;

            bootstrapTimer.Enabled = true;

            return true;
        }

        /// <summary>
        /// Runs synchronously inside the completion handler and blocks it until the package tool
        /// exits, then raises DownloadReady once with the result.
        /// </summary>
        private void startPackageDownloader()
        {
            // If the input file can't be written, the tool is not started, and the result check
            // below decides the outcome from whatever result file exists.
            if(writePackageDownloaderInput())
            {
                Process packageDownloadProcess = new Process();
                packageDownloadProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(packageDownloader);
                packageDownloadProcess.StartInfo.FileName = packageDownloader;
                // Points the tool at the input file written just before and at the shared folder
                // for its output.
                packageDownloadProcess.StartInfo.Arguments = "--configurationFile \"" + Path.Combine(downloadFolder, "PackageDownloaderInput.xml") +
                    "\" --artifactFolder \"" + downloadFolder + "\"";

                try
                {
                    packageDownloadProcess.Start();
                    packageDownloadProcess.WaitForExit();
                }
                catch (Exception)
                {
                    // After a start failure there is no result file, so Failed is reported below.
                }
                packageDownloadProcess.Dispose();
            }

            // Reading the result also fills downloadPackages; on failure the list is cleared so
            // callers see no partial set.
            if(packageDownloaderResult == true)
            {
                DownloadReady(DownloadState.Success);
            }
            else
            {
                downloadPackages.Clear();
                DownloadReady(DownloadState.Failed);
            }
        }

        /// <summary>
        /// Writes one empty download-session element and returns false on any exception so the
        /// caller skips the launch. For example, downloadID "abc" with platform "x86" gives
        /// &lt;download-session client-id="abc" selected-platform="win32" /&gt;.
        /// </summary>
        private bool writePackageDownloaderInput()
        {
            try
            {
                using (XmlTextWriter writer = new XmlTextWriter(Path.Combine(downloadFolder, "PackageDownloaderInput.xml"), Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();

                    writer.WriteStartElement("download-session");

                    writer.WriteAttributeString("client-id", downloadID);
                    writer.WriteAttributeString("selected-platform", selectedPlatform);

                    writer.WriteEndElement(); // download-session

                    writer.WriteEndDocument();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Timer adapter: each tick re-reads the progress file.
        /// </summary>
        private void checkProgressFromXml(Object source, ElapsedEventArgs e)
        {
            getBootstrapProgress();
        }


        /// <summary>
        /// Parses the progress XML that the bootstrap tool rewrites while running, reports sizes
        /// and percentage, and enforces the heartbeat watchdog.
        /// </summary>
        private void getBootstrapProgress()
        {
            // Values missing from the file are reported as zero.
            long currentSizeByte = 0;
            long fullSizeByte = 0;
            int percentageDone = 0;

            string bootstrapProgressXml = Path.Combine(downloadFolder, "BootstrapDownloaderProgress.xml");
            if (File.Exists(bootstrapProgressXml))
            {
                try
                {
                    using (XmlTextReader xtr = new XmlTextReader(bootstrapProgressXml))
                    {
                        xtr.XmlResolver = null;
                        // Text nodes carry no element name, so the name of the last opened element
                        // is kept to know which value a text node belongs to.
                        String currentReadElement = "";
                        try
                        {
                            while (xtr.Read())
                            {
                                switch(xtr.NodeType)
                                {
                                    case XmlNodeType.Element: // The node is an element.
                                        currentReadElement = xtr.Name;
                                        break;
                                    case XmlNodeType.Text:
                                        switch (currentReadElement)
                                        {
                                            case "counter":
                                                // Only a strictly higher counter counts as a
                                                // heartbeat. With counter at 5, a file still showing
                                                // 5 leaves the stopwatch running, while 6 restarts
                                                // it and stores 6.
                                                int counterRead = Util.Convert2Int(xtr.Value);
                                                //heartbeat from ok
                                                if (counterRead > counter)
                                                {
                                                    counter = counterRead;
                                                    bootstrapResponse.Reset();
                                                    bootstrapResponse.Start();
                                                }
                                                break;
                                            case "full-size":
                                                fullSizeByte = Util.Convert2Long(xtr.Value);
                                                break;
                                            case "current-size":
                                                currentSizeByte = Util.Convert2Long(xtr.Value);
                                                break;
                                            case "percentage-done":
                                                percentageDone = Util.Convert2Int(xtr.Value);
                                                break;
                                        }
                                        break;
                                }
                            }
                            // Raised only after a complete read; an IOException during the read
                            // skips this tick's update, and other exceptions are swallowed by the
                            // outer catch.
                            CompletedownloadProgessUpdate(percentageDone, currentSizeByte, fullSizeByte);
                        }
                        catch (System.IO.IOException )
                        {
                        } 
                        
                    }
                }
                catch (Exception)
                {
                }
            }

            // Checked on every call even when no progress file exists, so a tool that never writes
            // one is killed 300 seconds after launch.
            if (bootstrapResponse.Elapsed.TotalSeconds > 300)
            {
                //too much time - more than 5min without heartbeat
                CancelDownload();
            }
        }

        /// <summary>
        /// Kills the bootstrap tool only while it is running. Its exit unblocks the worker, whose
        /// completion handler then reads whatever result file exists and raises DownloadReady.
        /// </summary>
        public void CancelDownload()
        {
            if (bootstrapProcess != null && !bootstrapProcess.HasExited)
            {
                bootstrapProcess.Kill();
            }
        }


        /// <summary>
        /// Starts at Failed and changes to Success only on an exact, case-sensitive success="true".
        /// A product error-code of "39" sets Supressed, and since assignments follow document
        /// order, the later one wins. For example, a successful session followed by that product
        /// gives Supressed.
        /// </summary>
        private DownloadState bootstrapResult
        {
            get
            {
                DownloadState state = DownloadState.Failed;
                string bootstrapResultXml = Path.Combine(downloadFolder, "BootstrapDownloaderResult.xml");
                if (File.Exists(bootstrapResultXml))
                {
                    try
                    {
                        using (XmlTextReader xtr = new XmlTextReader(bootstrapResultXml))
                        {
                            xtr.XmlResolver = null;
                            while (xtr.Read())
                            {
                                switch (xtr.NodeType)
                                {
                                    case XmlNodeType.Element: // The node is an element.
                                        switch (xtr.Name)
                                        {
                                            case "download-session":
                                                while(xtr.MoveToNextAttribute())
                                                {
                                                    if(xtr.Name == "success" && xtr.Value == "true")
                                                    {
                                                        state = DownloadState.Success;
                                                    }
                                                }
                                                break;
                                            case "product":
                                                while (xtr.MoveToNextAttribute())
                                                {
                                                    // A package downloader path is accepted only if the
                                                    // file exists at read time.
                                                    if (xtr.Name == "downloaded-binary-path")
                                                    {
                                                        if(File.Exists(xtr.Value))
                                                            packageDownloader = xtr.Value;
                                                    }

                                                    if(xtr.Name == "error-code" && xtr.Value == "39")
                                                    {
                                                        state = DownloadState.Supressed;
                                                    }
                                                }
                                                break;
                                        }
                                        break;
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
                return state;
            }
        }

        /// <summary>
        /// Returns whether the session reported success="true" and, as a side effect, appends a
        /// DownloadPackage to downloadPackages for each usable package element.
        /// </summary>
        private bool packageDownloaderResult
        {
            get
            {
                bool success = false;
                string packageDownloaderResultXml = Path.Combine(downloadFolder, "PackageDownloaderResult.xml");
                if (File.Exists(packageDownloaderResultXml))
                {
                    try
                    {
                        using (XmlTextReader xtr = new XmlTextReader(packageDownloaderResultXml))
                        {
                            xtr.XmlResolver = null;
                            while (xtr.Read())
                            {
                                switch (xtr.NodeType)
                                {
                                    case XmlNodeType.Element: // The node is an element.
                                        switch (xtr.Name)
                                        {
                                            case "download-session":
                                                while (xtr.MoveToNextAttribute())
                                                {
                                                    if (xtr.Name == "success" && xtr.Value == "true")
                                                    {
                                                        success = true;
                                                    }
                                                }
                                                break;
                                            case "package":
                                                string download_output = "";
                                                string entry_point = "";
                                                while (xtr.MoveToNextAttribute())
                                                {
                                                    if (xtr.Name == "download-output-path")
                                                    {
                                                        var path = Util.ConvertPath(xtr.Value);
                                                        if(File.Exists(path))
                                                            download_output = path;
                                                    }

                                                    if (xtr.Name == "entry-point")
                                                    {
                                                        entry_point = xtr.Value;
                                                    }
                                                }
                                                // A package is kept when its converted output path
                                                // exists; otherwise, if it names an entry point, the
                                                // shared download folder is used as its location;
                                                // with neither, it is dropped. For example,
                                                // entry-point "setup.msi" with a missing output
                                                // gives DownloadPackage(downloadFolder,
                                                // "setup.msi").
                                                if (String.IsNullOrEmpty(download_output) == false)
                                                {
                                                    downloadPackages.Add(new DownloadPackage(download_output, entry_point));
                                                }
                                                else if (String.IsNullOrEmpty(entry_point) == false)
                                                {
                                                    download_output = downloadFolder;
                                                    downloadPackages.Add(new DownloadPackage(download_output, entry_point));
                                                }
                                                break;
                                        }
                                        break;
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
                return success;
            }
        }
    }
}
