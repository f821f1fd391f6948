/*
 * Wraps an external library manager executable as an installable package, so it can be scheduled
 * like the Windows Installer packages. getArchiveInfo runs the tool once to write an info file,
 * reads disk space, install state and default path from it, and sets progressFile and the default
 * request; RunInstallation depends on all of these. RunInstallation dispatches on the current
 * request to install, uninstall or an admin copy. Install and uninstall launch the tool with a
 * progress file and count as successful only when that file's last line reads "complete"; during
 * install a timer polls the file into progressUpdate calls. Before each launch, running instances
 * of the tool are closed, and CloseSLM is raised while that fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using WixToolset.Dtf.WindowsInstaller;
using System.Net;

namespace SetupBootstrapper
{
    public class LibraryManager : WindowsInstallerPackage, IComparable, ICustomizable
    {
        #region [ privates ]

        /// <summary>
        /// Content folder handed to the tool, quoted, as its first argument. Its last folder name
        /// also names the info and progress log files.
        /// </summary>
        private string sourcePath;
        /// <summary>
        /// Set from the path given at construction before the info file is parsed. When true,
        /// exactly one custom directory is offered.
        /// </summary>
        private bool isCustomizable = false;
        /// <summary>
        /// Path of the tool's executable, set through SLMBin. getArchiveInfo runs the tool only if
        /// this file exists and passes AuthenticodeTools.IsTrusted.
        /// </summary>
        private string slmBin;

        readonly string name;
        /// <summary>
        /// Byte count from the info file's "bytes required:" line. It is 0 until then and is what
        /// getDiskSpace returns.
        /// </summary>
        long reportedDiskSpace;
        /// <summary>
        /// File the tool writes progress to. While running, its last line is a number; after
        /// success it is "complete".
        /// </summary>
        string progressFile;
        /// <summary>
        /// Last absolute progress value read, kept so that getLMProgress reports only the increase
        /// since the previous poll.
        /// </summary>
        int lastProgress;
        /// <summary>
        /// Admin install totals: bytes of files already finished, and bytes of the current file at
        /// its last reported progress event.
        /// </summary>
        long alreadyCopiedBytes;
        long currentCopiedBytes;

        #endregion

        public string DefaultTargetPath { get; private set; }
        public MSIPackage Parent { get; set; }
        public bool Mandatory
        {
            get
            {
                return false;
            }
        }

        public event closeSLM CloseSLM;
        public string AdminTargetPath { get; set; }
        public string SLMBin { get { return slmBin; } set { slmBin = value; } }
        /// <summary>
        /// Returns a new empty list on each call, so there are no features to select.
        /// </summary>
        public List<MSIFeature> SelectionFeatures
        {
            get
            {
                return new List<MSIFeature>();
            }
        }

        /// <summary>
        /// The base receives an empty package file and silent UI. customDirs starts empty, so
        /// readers see no directories before getArchiveInfo runs.
        /// </summary>
        public LibraryManager(string name, string sourcePath, string defaultTargetPath, string removes, Log log) : base(string.Empty, InstallUIOptions.Silent, log, removes)
        {
            this.sourcePath = sourcePath;
            this.DefaultTargetPath = defaultTargetPath;
            this.name = name;
            this.reportedDiskSpace = 0;
            this.customDirs = new List<CustomDir>();
        }
        /// <summary>
        /// The order matters. parseInfoFile may overwrite DefaultTargetPath from the tool's output,
        /// resolveDefaultTargetPath then expands it, and getCustomizeDirectories needs both the
        /// resolved path and the disk space. If the tool cannot run, the state becomes Unknown, but
        /// the default request is still computed.
        /// </summary>
        public void getArchiveInfo(Log log)
        {
            getProperties();
            this.isCustomizable = !string.IsNullOrEmpty(this.DefaultTargetPath);
            this.installLog = log;
            // Example: sourcePath "D:\Content\Strings" gives "Strings.log" in the log directory.
            string infoFile = Path.Combine(installLog.Directory, new DirectoryInfo(sourcePath).Name + ".log");
            if (File.Exists(slmBin) && AuthenticodeTools.IsTrusted(slmBin) && Directory.Exists(sourcePath)) {
                string arguments = "\"" + sourcePath + "\" -supportanyfamily -CreateInstallInfoFile \"" + infoFile + "\"";
                if (runLibrarymanager(arguments)) {
                    parseInfoFile(infoFile);
                    resolveDefaultTargetPath();
                    necessaryDiskSpace = getDiskSpace();
                    getCustomizeDirectories();
                    progressFile = Util.ConvertPath(System.IO.Path.Combine(installLog.Directory, new DirectoryInfo(sourcePath).Name + "_progress.log"));
                }
            } else {
                installLog.Write("runLibrarymanager getArchiveInfo failed!");
                installState = State.Unknown;
            }
            request = setDefaultRequest();
        }
        private void getCustomizeDirectories()
        {
            this.customDirs = new List<CustomDir>();
            if (this.isCustomizable)
            {
                // The single entry uses DefaultTargetPath for both its default and its current
                // target. install later takes this entry's TargetDirectory in place of
                // DefaultTargetPath.
                customDirs.Add(new CustomDir("VSTSOUNDINSTDIR", DefaultTargetPath, DefaultTargetPath, name, reportedDiskSpace, true));
            }
        }
        /// <summary>
        /// Each line is lower-cased, and its value is the text after the first ": ". For example,
        /// "Bytes required: 1048576" sets reportedDiskSpace to 1048576. An "update file count"
        /// above 0 sets Newer; otherwise an "install file count" above 0 sets Absent and one of 0
        /// sets Same. A later matching line overrides an earlier one. A missing file changes
        /// nothing.
        /// </summary>
        private void parseInfoFile(string infoFile)
        {
            if (File.Exists(infoFile))
            {
                StreamReader infoFileReader = new StreamReader(infoFile, Encoding.UTF8);

                string delimiter = ": ";
                // Disposed also when a line without the delimiter makes a Split index throw.
                using (infoFileReader)
                while (!infoFileReader.EndOfStream)
                {
                    string line = infoFileReader.ReadLine().ToLower();
                    if (line.Contains("bytes required:"))
                    {
                        reportedDiskSpace = Util.Convert2Long(line.Split(new string[] { delimiter }, StringSplitOptions.RemoveEmptyEntries)[1]);
                    }
                    if (line.Contains("update file count:"))
                    {
                        int count = Util.Convert2Int(line.Split(new string[] { delimiter }, StringSplitOptions.RemoveEmptyEntries)[1]);
                        if (count > 0)
                        {
                            installState = State.Newer;
                        }
                    }
                    else if (line.Contains("install file count:"))
                    {
                        int count = Util.Convert2Int(line.Split(new string[] { delimiter }, StringSplitOptions.RemoveEmptyEntries)[1]);
                        if (count > 0)
                        {
                            installState = State.Absent;
                        }
                        else if (count == 0)
                        {
                            installState = State.Same;
                        }
                    }
                    if (line.Contains("default path:"))
                    {
                        // The tool's default path is used only when none was configured, and it
                        // arrives lower-cased along with the line.
                        if (DefaultTargetPath.ToLower() == "default" || DefaultTargetPath == "")
                        {
                            DefaultTargetPath = line.Split(new string[] { delimiter }, StringSplitOptions.RemoveEmptyEntries)[1];
                        }
                    }
                }
                infoFileReader.Close();
            }
        }

        /// <summary>
        /// If the path still reads "default" or is empty after expansion, it falls back to a fixed
        /// folder under [CommonAppDataFolder]. Trailing separators are then stripped, so
        /// "C:\Sounds\" becomes "C:\Sounds".
        /// </summary>
        private void resolveDefaultTargetPath()
        {
            DefaultTargetPath = Util.ResolvePathVariables(DefaultTargetPath);
            if (DefaultTargetPath.ToLower() == "default" || DefaultTargetPath == "")
            {
                DefaultTargetPath = Util.ResolvePathVariables("[CommonAppDataFolder]\\Cytador\\Content\\VST Sound");
            }
            DefaultTargetPath = Util.ConvertPath(DefaultTargetPath).TrimEnd(new char[] { Path.DirectorySeparatorChar });
        }
        /// <summary>
        /// A "closeInstances" call with a given path runs that binary directly and skips
        /// prepareSLM, which keeps closeRunningSLM from calling back into itself. All other calls
        /// pass through prepareSLM first. The result is true whenever the process starts and exits,
        /// whatever its exit code, so callers judge success from the progress file.
        /// </summary>
        private bool runLibrarymanager(string arguments, string runningBin = "")
        {
            string path2use = slmBin;
            if (arguments.Contains("closeInstances") && !string.IsNullOrEmpty(runningBin))
            {
                path2use = runningBin;
            }
            else if (!prepareSLM)
            {
                return false;
            }
            System.Diagnostics.Process p = new System.Diagnostics.Process();

            p.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(path2use);
            p.StartInfo.FileName = path2use;
            p.StartInfo.Arguments = arguments;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.UseShellExecute = false;
            try
            {
                p.Start();
                // Standard error is drained in the background and standard output is read before
                // WaitForExit, so the child cannot block on a full pipe.
                p.BeginErrorReadLine();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                int exitCode = p.ExitCode;
                p.Dispose();
                Thread.Sleep(100);
                return true;
            }
            catch (Exception)
            {
                p.Close();
                p.Dispose();
                Thread.Sleep(100);
                return false;
            }
        }
        /// <summary>
        /// Reinstall and update both run install. "already" stays as it is and "ignore" becomes
        /// done, and both count as success. Any other request returns false without doing anything.
        /// </summary>
        public bool RunInstallation(bool alluser, bool verbose)
        {
            switch (request)
            {
                case Request.adminInstall:
                    statusUpdate("%progrInstall%", Name);
                    return adminInstall();
                case Request.install:
                    statusUpdate("%progrInstall%", Name);
                    return install();
                case Request.reinstall:
                    statusUpdate("%progrReinstall%", Name);
                    return install();
                case Request.update:
                    statusUpdate("%progrUpdate%", Name);
                    return install();
                case Request.uninstall:
                    statusUpdate("%progrUninstall%", Name);
                    return uninstall();
                case Request.already:
                    request = Request.already;
                    return true;
                case Request.ignore:
                    request = Request.done;
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// The sequence is: pre-runs, removal of replaced packages, the tool run with progress
        /// polling, and then copy folders and post-runs. A failure at any step sets the request to
        /// failure.
        /// </summary>
        private bool install()
        {
            request = Request.inProgress;
            // A failed pre-run step marks the request as failed.
            if (!run_pre_or_post_runs(pre_or_post_run_type.pre))
            {
                request = Request.failure;
                return false;
            }
            if (!uninstallReplacePackages())
            {
                request = Request.failure;
                return false;
            }
            string installDir = this.DefaultTargetPath;
            if(this.isCustomizable && this.customDirs.Count > 0)
            {
                installDir = this.customDirs[0].TargetDirectory;
            }
			string arguments = "\"" + sourcePath + "\" -hide -unattended -supportanyfamily -copyto \"" + installDir + "\" -progressFile \"" + progressFile + "\"";
            this.msiMessage(Name + " %todoInstall%");
            request = Request.inProgress;
            // The first call resets progress. The second passes 100 in the slot where adminInstall
            // passes its total byte count, so the tool's numeric progress is measured against 100.
            progressUpdate(new string[] { "1:", "0", "2:", "0", "3:", "0", "4:", "7" });
            progressUpdate(new string[] { "1:", "1", "2:", "100", "3:", "1", "4:", "0" });
            lastProgress = 0;

            // System.Timers.Timer fires on thread-pool threads, so polls can overlap the final
            // getLMProgress call made on this thread. The Synchronized attribute on getLMProgress
            // serializes them.
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Elapsed += this.checkProgressFromFile;
            timer.Interval = 800;
            timer.Enabled = true;
            bool success = runLibrarymanager(arguments);
            timer.Enabled = false;
            timer.Dispose();
            getLMProgress();
            // Success needs both a run that started and a "complete" last line in the progress
            // file. After that, copy folders and post-runs decide the return value.
            if (success)
            {
                getLMProgress();
                if(copyFilesResult)
                {
                    installState = State.Same;
                    request = Request.done;
                    return runCopyFolders_and_postruns(); 
                }
            }
            request = Request.failure;
            return false;
        }
        /// <summary>
        /// Unlike install, this runs no timer, no pre-runs, no removal of replaced packages and no
        /// post-runs. Progress is therefore not updated while the tool deletes.
        /// </summary>
        private bool uninstall()
        {
            request = Request.inProgress;
            // Like install, uninstall needs the progress file's last line to be "complete".
            string arguments = "\"" + sourcePath + "\" -delete -supportanyfamily -progressFile \"" + progressFile + "\"";
            this.msiMessage(Name + " %todoUninstall%");
            progressUpdate(new string[] { "1:", "0", "2:", "0", "3:", "0", "4:", "7" });
            progressUpdate(new string[] { "1:", "1", "2:", "100", "3:", "1", "4:", "0" });
            lastProgress = 0;
            bool success = runLibrarymanager(arguments);
            if (success && copyFilesResult)
            {
                request = Request.done;
                return true;
            }
            request = Request.failure;
            return false;
        }

        /// <summary>
        /// Copies the top-level files of sourcePath into AdminTargetPath with byte-level progress.
        /// It then copies the tool executable and its "skins" folder into a "Library Manager"
        /// subfolder, which CreateDirectory makes together with any missing parents. Any exception
        /// is logged and sets failure.
        /// </summary>
        private bool adminInstall()
        {
            bool success = false;
            request = Request.inProgress;

            request = Request.inProgress;
            try
            {
                string extractDirectory = Path.Combine(AdminTargetPath, "Library Manager");
                Directory.CreateDirectory(extractDirectory);

                alreadyCopiedBytes = 0;
                string[] files = Directory.GetFiles(sourcePath, "*", SearchOption.TopDirectoryOnly);
                // The summed sizes of top-level files form the progress total. Files in subfolders
                // are neither counted nor copied.
                long fileSize2Copy = files.Sum(t => (new FileInfo(t).Length));

                progressUpdate(new string[] { "1:", "0", "2:", "0", "3:", "0", "4:", "7" });
                progressUpdate(new string[] { "1:", "1", "2:", fileSize2Copy.ToString(), "3:", "1", "4:", "0" });

                foreach (string vstSoundFile in files)
                {
                    currentCopiedBytes = 0;
                    // Wait blocks until each file finishes, so files copy one at a time and the
                    // totals advance in order. An exception arrives wrapped in an
                    // AggregateException and reaches the catch below.
                    Task.Run(async () =>
                    {
                        await copyFileWithProgress(vstSoundFile, Path.Combine(AdminTargetPath,Path.GetFileName(vstSoundFile)));
                    }).Wait();
                    // Adds the count recorded at this file's last reported progress event, which
                    // can be smaller than the file's size.
                    alreadyCopiedBytes += currentCopiedBytes;
                }


                File.Copy(slmBin, Path.Combine(extractDirectory, Path.GetFileName(slmBin)),true);
                Util.DirectoryCopy(Path.Combine(Path.GetDirectoryName(slmBin), "skins"), Path.Combine(extractDirectory, "skins"), true);

                request = Request.done;
                statusUpdate("%statDone%", Name);
                success = true;
            }
            catch (Exception e)
            {
                installLog.Write("LibraryManager: admin install of " + Name + " failed: " + e.Message);
                request = Request.failure;
            }
            return success;
        }

        /// <summary>
        /// WebClient accepts a file URI, so a local file is copied while DownloadProgressChanged
        /// reports bytes received. new Uri needs an absolute source path.
        /// </summary>
        private async Task copyFileWithProgress(string source, string target)
        {
            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadProgressChanged += CopyProgress;
                await webClient.DownloadFileTaskAsync(new Uri(source), target);
            }
        }

        /// <summary>
        /// Reports only after more than 4194304 new bytes, and only while an Application exists. It
        /// sends a running total rather than a difference. Example: with alreadyCopiedBytes
        /// 10,000,000, currentCopiedBytes 0 and 5,000,000 bytes received, it reports 15,000,000 and
        /// stores 5,000,000.
        /// </summary>
        private void CopyProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            if ((e.ProgressPercentage > 0) && (Application.Current != null) && (e.BytesReceived - currentCopiedBytes > 4194304) )
            {
                currentCopiedBytes = e.BytesReceived;
                progressUpdate(new string[] { "1:", "8", "2:", (alreadyCopiedBytes + currentCopiedBytes).ToString(), "3:", "0", "4:", "0" });
            }
        }

        /// <summary>
        /// An update request maps by state: Newer becomes update, Absent becomes install, and
        /// anything else becomes ignore. Reinstall always becomes ignore, and uninstall is ignored
        /// when the state is Absent or Unknown. defaultDisable sets its flag before the default
        /// request is recomputed.
        /// </summary>
        public void SetRequest(Request req)
        {
            switch (req)
            {
                case Request.defaultDisable:
                    defaultDisabled = true;
                    request = setDefaultRequest();
                    break;
                case Request.setDefault:
                    request = setDefaultRequest();
                    break;
                case Request.update:
                    if (Installstate == State.Newer)
                    {
                        request = Request.update;
                    }
                    else if (Installstate == State.Absent)
                    {
                        request = Request.install;
                    }
                    else
                    {
                        request = Request.ignore;
                    }
                    break;
                case Request.install:
                    request = Request.install;
                    break;
                case Request.reinstall:
                    request = Request.ignore;
                    break;

                case Request.uninstall:
                    if (Installstate == State.Absent || Installstate == State.Unknown)
                    {
                        request = Request.ignore;
                    }
                    else
                    {
                        request = Request.uninstall;
                    }
                    break;
                default:
                    request = req;
                    break;
            }
        }

        protected override long getDiskSpace()
        {
            return this.reportedDiskSpace;
        }
        protected override int getInstallPrio()
        {
            return 3;
        }
        protected override string getPlatform()
        {
            return "x86";
        }
        /// <summary>
        /// The product code starts as a fixed GUID. For a non-empty name it is replaced by a GUID
        /// built from the 16-byte MD5 of the name, so the same name always yields the same code.
        /// The productCode field is set only in that case. The version is always 1.0.0.
        /// </summary>
        protected override void getProperties()
        {
            this.properties = new Dictionary<MSIProperty, string>();
            properties[MSIProperty.ProductName] = this.name;
            properties[MSIProperty.ProductCode] = "E4112A78-6B8F-4329-9257-E13D5686A2F1";
            if(!string.IsNullOrEmpty(this.name))
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] bNameHash = md5.ComputeHash(Encoding.Default.GetBytes(this.name));
                    properties[MSIProperty.ProductCode] = new Guid(bNameHash).ToString();
                }
                productCode = properties[MSIProperty.ProductCode];
            }
            properties[MSIProperty.VERSION] = "1.0.0";
            properties[MSIProperty.BUILD] = "0";
            this.version = new Version(properties[MSIProperty.VERSION]);
        }

        public int CompareTo(object obj)
        {
            if (obj is LibraryManager)
            {
                LibraryManager lm = (LibraryManager)obj;
                // Objects are ordered by InstallPrio; equal priorities compare as 0. A compare with
                // another type returns a fixed nonzero value.
                if (this.InstallPrio < lm.InstallPrio)
                {
                    return -1;
                }
                else if (this.InstallPrio > lm.InstallPrio)
                {
                    return 1;
                }
                return 0;
            }
            return -1244264;
        }
        /// <summary>
        /// Appends the source and default target paths to the base text, writes the whole text to
        /// installLog and returns it.
        /// </summary>
        public override string WriteLog()
        {
            string message = base.WriteLog();

            message += "\r\nLibrary Manager source Path: " + sourcePath;
            message += "\r\nDefaultTargetPath: " + DefaultTargetPath;

            installLog.Write(message);
            return message;
        }

        public void checkProgressFromFile(object sender, ElapsedEventArgs e)
        {
            getLMProgress();
        }
        /// <summary>
        /// Reads the progress file's last line. A numeric line such as 55, after a previous 40,
        /// reports 15 and stores 55. Non-numeric lines such as "complete" are skipped. Read errors,
        /// and an empty file where Last throws, are swallowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void getLMProgress()
        {
            int currentProgress = 0;
            if (System.IO.File.Exists(progressFile))
            {
                try
                {
                    string lastLine = System.IO.File.ReadLines(progressFile).Last();
                    if (Util.IsNumber(lastLine))
                    {
                        currentProgress = Convert.ToInt32(lastLine);
                        string progress = (currentProgress - lastProgress).ToString();
                        progressUpdate(new string[] { "1:", "2", "2:", progress, "3:", "0", "4:", "0" });
                        lastProgress = currentProgress;
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Without a progress file the result is false.
        /// </summary>
        private bool copyFilesResult
        {
            get
            {
                if (System.IO.File.Exists(progressFile))
                {
                    // There are two retries, and only for read errors. A readable last line that
                    // is not "complete" fails at once.
                    int numberOfRetries = 2;
                    while (numberOfRetries > 0)
                    {
                        try
                        {
                            string lastLine = System.IO.File.ReadLines(progressFile).Last();
                            if (lastLine == "complete")
                            {
                                numberOfRetries = 0;
                                return true;
                            }
                            return false;
                        }
                        catch
                        {
                            numberOfRetries--;
                            Thread.Sleep(1000);
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Loops until no instance is left, raising CloseSLM after each failed round of
        /// closeRunningSLM. It returns only true, and only once the loop ends.
        /// </summary>
        private bool prepareSLM
        {
            get
            {
                while (!closeRunningSLM)
                {
                    this.closeSLM("Cytador Library Manager", "FilesInUse_Title", "FilesInUse_Text", 1603);
                }
                return true;
            }
        }
        /// <summary>
        /// Tries up to 5 rounds. In each, it looks up a running instance by process name and
        /// returns true if none is found; otherwise it asks that binary to close with
        /// -closeInstances and waits 2000 ms. After 5 rounds, about 10 seconds, it returns false.
        /// </summary>
        private bool closeRunningSLM
        {
            get
            {
                for (int i = 0; i < 5; i++)
                {
                    string runningSLMBin = Util.GetFilePathFromRunningProcess("Cytador Library Manager");
                    if (String.IsNullOrEmpty(runningSLMBin))
                    {
                        return true;
                    }
                    else
                    {
                        if (Util.IsValidFilePath(runningSLMBin))
                        {
                            installLog.Write("close running SLM " + runningSLMBin);
                            runLibrarymanager("-closeInstances", runningSLMBin);
                        }
                    }
                    System.Threading.Thread.Sleep(2000);
                }
                return false;
            }
        }
        /// <summary>
        /// Invokes CloseSLM directly, so a subscriber must exist whenever a running instance cannot
        /// be closed. prepareSLM ignores the value the handler returns.
        /// </summary>
        protected bool closeSLM(string productName, string error, string message, int errorCode)
        {
            return CloseSLM(productName, error, message, errorCode);
        }
        public void UpdateNecessaryDiskSpace()
        {
        }
    }
}
