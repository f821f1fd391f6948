using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using SetupBootstrapper.Includes;
using WixToolset.Dtf.WindowsInstaller;

namespace SetupBootstrapper
{
    /// <summary>
    /// One setup run, without a user interface of its own: finds the product's packages and
    /// content libraries, hands them the settings of Setup.xml, and runs the chosen requests. The
    /// windows and the silent run drive it; its events may have no subscribers.
    /// </summary>
    public class Setup
    {
        private readonly string baseDir;
        private readonly bool admin;
        private readonly InstallUIOptions uiOptions;
        private readonly List<MSIPackage> msiPackages = new List<MSIPackage>();
        private readonly List<MSPPackage> mspPackages = new List<MSPPackage>();
        private List<MSIPatch> patchPackages = new List<MSIPatch>();
        private List<string> downloadedFiles = new List<string>();
        private MSIGroup ungrouped;
        private string selectedPlatform;
        private bool allusers;
        private bool cancel;
        private ICustomizable running;
        private string intuneSource;

        /// <summary>
        /// Raised before each package runs, with the group it runs in.
        /// </summary>
        public event currentPackage NextPackage;
        /// <summary>
        /// Raised after each package runs: "%statDone%", "%statFailure%" or "%statCancel%" and the
        /// package name.
        /// </summary>
        public event msiStatus MsiStatusUpdate;
        /// <summary>
        /// Questions for the user, such as closing a running content tool (1603); the answer is
        /// true to go on.
        /// </summary>
        public event reportError ReportError;
        /// <summary>
        /// Raised when an admin installation or Intune preparation started without waiting ends,
        /// on the thread that started it when that thread has a synchronization context.
        /// </summary>
        public event installation_state ReportIntallationProcess;

        /// <summary>
        /// baseDir is the product folder; an artifact info's base folder wins, as in ConfigLoader.
        /// With admin, every package found gets the adminInstall request.
        /// </summary>
        public Setup(string baseDir, ConfigLoader config, bool admin = false)
        {
            Config = config;
            this.baseDir = config.ArtifactInfo.Basedir ?? baseDir;
            this.admin = admin;
            config.ConsolidateParameterLists();
            // The log path is a folder; "verbose" in front of it asks for the MSI logs too.
            string logPath = config.LogPath ?? "";
            bool verbose = logPath.StartsWith("verbose");
            logPath = verbose ? logPath.Substring("verbose".Length) : logPath;
            InstallLog = new Log("Setup", logPath == "" ? "" : Path.Combine(logPath, "Setup.log"), verbose);
            uiOptions = config.SilentMode ? InstallUIOptions.Silent : InstallUIOptions.Reduced;
            allusers = config.Allusers;
            string os = Win64 ? "x64" : "x86";
            if (RuntimeInformation.OSArchitecture == Architecture.Arm64)
            {
                os = config.X64_on_arm64 ? "x64" : "arm64";
            }
            // Setup.xml's default platform counts on 64-bit Windows only; 32-bit Windows runs x86.
            selectedPlatform = string.IsNullOrEmpty(config.DefaultPlatform) || !Win64 ? os : config.DefaultPlatform;
            string language = "_" + CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;
            LangSuffix = Assembly.GetExecutingAssembly().GetManifestResourceNames().Contains("SetupBootstrapper.Resources.Resources" + language + ".resources") ? language : "_eng";
        }

        public ConfigLoader Config { get; private set; }
        public Log InstallLog { get; private set; }
        /// <summary>
        /// The suffix of the resource set for the user interface language, such as "_jpn".
        /// </summary>
        public string LangSuffix { get; private set; }
        public string Title { get { return Config.SetupTitle ?? Config.Company; } }
        public string SharedDir { get { return Config.SharedDir; } }
        public bool Win64 { get { return Environment.Is64BitOperatingSystem; } }
        public string SelectedPlatform { get { return selectedPlatform; } }
        /// <summary>
        /// The MSI packages outside Setup.xml's groups; null until GetMsiPackages has run.
        /// </summary>
        public MSIGroup UngroupedMsiPackages { get { return ungrouped; } }
        /// <summary>
        /// Setup.xml's groups that hold a package or content library.
        /// </summary>
        public List<MSIGroup> Groups { get { return Config.Groups.Where(g => !g.Empty).ToList(); } }
        public MSIGroup MainGroup { get { return Groups.FirstOrDefault(g => g.MsiFiles.Any(f => sameName(f, Config.MainMSI))); } }
        public MSIPackage MainMsiPackage { get { return msiPackages.FirstOrDefault(p => sameName(p.PackageFile, Config.MainMSI)); } }
        /// <summary>
        /// The patches that no running package of the product installs as its Patch (PATCH=), so
        /// that a patch of an installed product still runs on its own.
        /// </summary>
        public List<MSPPackage> MspPackages { get { return mspPackages.Where(p => !msiPackages.Any(m => m.Patch == p && runs(m.Request))).ToList(); } }
        /// <summary>
        /// The updates that CheckUpdates found.
        /// </summary>
        public List<MSIPatch> PatchPackages { get { return patchPackages; } }
        public List<LibraryManager> LibraryManagers { get { return Config.LibraryManagers.Concat(Config.Groups.SelectMany(g => g.LibraryManagers)).ToList(); } }
        public bool PlatformPairsAvailable { get { return msiPackages.Any(p => p.PlatformPairAvailable); } }
        public int PackageCount { get { return packagesToRun().Count; } }
        public bool SomethingInstalled { get { return packagesToRun().Any(p => p.Request == Request.done); } }
        public bool DownloadPackagesAvailable { get { return pendingDownloads().Count > 0; } }

        /// <summary>
        /// "" when Setup.xml's os condition holds, "!" when it does not. The condition is the
        /// lowest Windows version (such as 10.0.17763); on 64-bit Windows its x64 attribute, when
        /// given, replaces it.
        /// </summary>
        public string CheckOSConditions
        {
            get
            {
                string condition = (Win64 && !string.IsNullOrEmpty(Config.OsConditionx64)) ? Config.OsConditionx64 : Config.OsCondition;
                Version lowest;
                if (string.IsNullOrEmpty(condition) || (Version.TryParse(condition, out lowest) && Environment.OSVersion.Version >= lowest))
                {
                    return "";
                }
                return "!";
            }
        }

        /// <summary>
        /// Finds the .msi and .msp files of the product (Setup.xml's include paths or else the
        /// whole base folder, the main MSI, the artifact info's and the downloaded packages, less
        /// the exclude paths), makes a package of each and hands it its settings; the first call
        /// also prepares the content libraries. worker is the BackgroundWorker that runs this, and
        /// gets the percentage done when it reports progress. A later call adds only new files.
        /// </summary>
        public void GetMsiPackages(object worker)
        {
            BackgroundWorker progress = worker as BackgroundWorker;
            List<LibraryManager> libraries = new List<LibraryManager>();
            if (ungrouped == null)
            {
                ungrouped = new MSIGroup("ungrouped", "all");
                libraries = LibraryManagers;
            }
            Config.ArtifactInfo.UnpackPackages();
            List<string> files = packageFiles().Where(f => !msiPackages.Concat<WindowsInstallerPackage>(mspPackages).Any(p => p.PackageFile == f)).ToList();
            int steps = files.Count + libraries.Count;
            for (int i = 0; i < steps; i++)
            {
                if (i < files.Count)
                {
                    addPackage(files[i]);
                }
                else
                {
                    LibraryManager library = hook(libraries[i - files.Count]);
                    library.SLMBin = Path.Combine(baseDir, "Library Manager", "Cytador Library Manager.exe");
                    library.CloseSLM += closeSLM;
                    library.getArchiveInfo(InstallLog);
                    handOn(library);
                    library.SetRequest(admin ? Request.adminInstall : (listed(Config.Disabled, library.Name) ? Request.defaultDisable : Request.setDefault));
                }
                if (progress != null && progress.WorkerReportsProgress)
                {
                    progress.ReportProgress((i + 1) * 100 / steps);
                }
            }
            foreach (MSPPackage patch in mspPackages)
            {
                MSIPackage target = msiPackages.FirstOrDefault(p => targets(patch, p));
                if (target != null)
                {
                    target.Patch = patch;
                }
            }
            // A parent installs before the packages and groups that name it.
            foreach (KeyValuePair<string, string> pair in Config.Parents)
            {
                MSIPackage parent = msiPackages.FirstOrDefault(p => sameName(p.PackageFile, pair.Value));
                ICustomizable child = (ICustomizable)msiPackages.FirstOrDefault(p => sameName(p.PackageFile, pair.Key)) ?? Config.Groups.FirstOrDefault(g => g.Name == pair.Key);
                if (parent != null && child != null)
                {
                    child.Parent = parent;
                    parent.InstallPrio = child.InstallPrio - 1;
                }
            }
            // A disabled group's packages of every platform are disabled; the group's own request
            // reaches only its members for x64 (ConfigLoader makes every group for x64).
            foreach (MSIGroup group in Config.Groups.Where(g => !admin && listed(Config.Disabled, g.Name)))
            {
                group.Packages("all").ForEach(p => p.SetRequest(Request.defaultDisable));
            }
        }

        public void SetPlatform(string platform)
        {
            selectedPlatform = Util.ConformPlatform(platform);
        }

        /// <summary>
        /// The MSI packages for the platform ("all" for every one), as their groups choose them.
        /// The admin views' "x86exclusive" and "x64exclusive" give the packages only for that
        /// platform, "uni" the 32-bit packages without a 64-bit twin.
        /// </summary>
        public List<MSIPackage> GetPackagesForPlatform(string platform)
        {
            switch (platform)
            {
                case "x86exclusive":
                    return msiPackages.Where(p => p.Platform == "x86" && p.X86X64PlatformPairAvail).ToList();
                case "x64exclusive":
                    return msiPackages.Where(p => p.Platform == "x64").ToList();
                case "uni":
                    return msiPackages.Where(p => p.Platform == "x86" && !p.X86X64PlatformPairAvail).ToList();
                default:
                    return allGroups().SelectMany(g => g.MsiPackages(platform)).ToList();
            }
        }

        /// <summary>
        /// The MSI packages for the platform whose request does something, in install order.
        /// </summary>
        public List<MSIPackage> GetPackagesToInstallForPlatform(string platform)
        {
            return GetPackagesForPlatform(platform).Where(p => runs(p.Request)).OrderBy(p => p.InstallPrio).ToList();
        }

        /// <summary>
        /// Name and request of each package that the installation runs (or ran) for the selected
        /// platform.
        /// </summary>
        public Dictionary<string, Request> ExecuteList()
        {
            Dictionary<string, Request> requests = new Dictionary<string, Request>();
            packagesToRun().ForEach(p => requests[p.Name] = p.Request);
            return requests;
        }

        public void SwitchUser(bool allusers)
        {
            this.allusers = allusers;
        }

        /// <summary>
        /// Runs the requests of the selected platform's packages, removals first, and returns when
        /// all have run or Cancel was called; true when every one succeeded. log asks for the MSI
        /// logs.
        /// </summary>
        public bool RunInstallationSequence(bool log)
        {
            cancel = false;
            bool result = true;
            foreach (ICustomizable package in packagesToRun())
            {
                result &= !cancel && runPackage(package, allGroups().FirstOrDefault(g => g.Packages("all").Contains(package)) ?? ungrouped, log);
            }
            return result;
        }

        /// <summary>
        /// Runs the group's packages (their requests set to adminInstall and their AdminTargetPath
        /// set) and returns when done.
        /// </summary>
        public bool RunAdminInstallationSequence(MSIGroup group)
        {
            cancel = false;
            bool result = true;
            foreach (ICustomizable package in group.Packages("all").OrderBy(p => p.InstallPrio))
            {
                result &= !cancel && runPackage(package, group, false);
            }
            return result;
        }

        /// <summary>
        /// Starts the admin installation of the group without waiting; packages without a target
        /// go to networkLocation. The end is reported through ReportIntallationProcess.
        /// </summary>
        public Task<bool> RunAdminInstallationSequence(MSIGroup group, string networkLocation)
        {
            foreach (ICustomizable package in group.Packages("all").Where(p => string.IsNullOrEmpty(p.AdminTargetPath)))
            {
                package.AdminTargetPath = networkLocation;
            }
            return runAsync(() => RunAdminInstallationSequence(group));
        }

        /// <summary>
        /// Stops the running package and the sequence.
        /// </summary>
        public void Cancel()
        {
            cancel = true;
            if (running != null)
            {
                running.Cancel = true;
            }
        }

        /// <summary>
        /// Writes the Intune JSON of the main package into the folder; false when there is no main
        /// package or the file cannot be written.
        /// </summary>
        public bool Create_intune_config(string path)
        {
            MSIPackage main = MainMsiPackage;
            if (main == null)
            {
                return false;
            }
            string productCode = property(main, MSIProperty.ProductCode);
            string version = main.Version.ToString();
            IntuneConfig intune = new IntuneConfig
            {
                DisplayName = Title,
                Description = property(main, MSIProperty.ARPCOMMENTS) ?? Title,
                Publisher = property(main, MSIProperty.Manufacturer) ?? Config.Company,
                Developer = property(main, MSIProperty.Manufacturer) ?? Config.Company,
                FileName = Title + ".intunewin",
                SetupFilePath = setupFile,
                DisplayVersion = version,
                AllowedArchitectures = main.Platform == "x86" ? "x86,x64" : main.Platform,
                MinimumFreeDiskSpaceInMB = (int)(main.NecessaryDiskSpace / 1048576) + 1,
                DetectionRules = new List<Win32LobAppProductCodeDetection> { new Win32LobAppProductCodeDetection { ProductCode = productCode, ProductVersion = version } },
                Rules = new List<Win32LobAppProductCodeRule> { new Win32LobAppProductCodeRule { ProductCode = productCode, ProductVersion = version } }
            };
            try
            {
                Directory.CreateDirectory(path);
                using (FileStream stream = File.Create(Path.Combine(path, Title + ".json")))
                {
                    new DataContractJsonSerializer(typeof(IntuneConfig)).WriteObject(stream, intune);
                }
                return true;
            }
            catch (Exception e)
            {
                InstallLog.Write("Intune config failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// A builder for the .intunewin of the setup in the folder. Its source is the base folder,
        /// or with an artifact info a temporary folder that Run_intune_preparation fills.
        /// </summary>
        public IntuneBuilder Create_intune_builder(string path)
        {
            Directory.CreateDirectory(path);
            intuneSource = Config.ArtifactInfo.DownloadedPackages.Count > 0 ? Path.Combine(Path.GetTempPath(), "IntuneSource", Guid.NewGuid().ToString("N")) : baseDir;
            IntuneBuilder.IntuneWinBuildOptions options = new IntuneBuilder.IntuneWinBuildOptions
            {
                Source_folder = intuneSource,
                Setup_file = setupFile,
                Output_file = Path.Combine(path, Title + ".intunewin"),
                App_name = Title
            };
            return hook(new IntuneBuilder(options));
        }

        /// <summary>
        /// Prepares the builder's source folder and builds, without waiting; the end is reported
        /// through ReportIntallationProcess.
        /// </summary>
        public Task<bool> Run_intune_preparation(IntuneBuilder builder)
        {
            string source = intuneSource;
            return runAsync(() =>
            {
                try
                {
                    return (source == baseDir || Config.ArtifactInfo.SavePackages(source)) && builder.Build();
                }
                finally
                {
                    if (source != baseDir && Directory.Exists(source))
                    {
                        Directory.Delete(source, true);
                    }
                }
            });
        }

        /// <summary>
        /// Starts the file that Setup.xml names to run after the installation, if any.
        /// </summary>
        public void OpenFile()
        {
            if (!string.IsNullOrEmpty(Config.RunAfterInstallation))
            {
                Process.Start(Config.RunAfterInstallation, Config.RunAfterInstallationParam ?? "");
            }
        }

        /// <summary>
        /// Keeps copies of the install and finish documents in the temp folder, for when their
        /// disk is changed.
        /// </summary>
        public void CopyDocumentsToTemp()
        {
            Config.InstallDocument.CopyToTemp();
            Config.FinishDocument.CopyToTemp();
        }

        public bool InternetConnectionExists()
        {
            return Util.InternetConnectionExists;
        }

        /// <summary>
        /// A downloader for Setup.xml's download packages that are neither here nor installed.
        /// </summary>
        public Downloader Download()
        {
            return new Downloader(pendingDownloads());
        }

        /// <summary>
        /// The next GetMsiPackages takes the downloaded files, of Setup.xml's download packages
        /// and of the given ones.
        /// </summary>
        public void UpdateMsiFiles(List<DownloadPackage> downloadPackages)
        {
            downloadedFiles = Config.DownloadPackages.Concat(downloadPackages).Select(d => d.FilePath).Where(File.Exists).ToList();
        }

        /// <summary>
        /// Looks for patches of the product's packages in the folder ("" for the base folder),
        /// gives each to its package and lists it in PatchPackages; true when any was found.
        /// </summary>
        public bool CheckUpdates(string folder)
        {
            patchPackages = new List<MSIPatch>();
            foreach (string file in Util.GetFilesFromFolder(string.IsNullOrEmpty(folder) ? baseDir : folder, ".msp", false))
            {
                MSPPackage patch = hook(new MSPPackage(file, uiOptions, InstallLog));
                MSIPackage target = msiPackages.FirstOrDefault(p => targets(patch, p));
                if (target != null)
                {
                    target.Patch = patch;
                    patchPackages.Add(new MSIPatch(file, file, patch.Version));
                }
            }
            return patchPackages.Count > 0;
        }

        private string setupFile { get { return Path.GetFileName(Assembly.GetExecutingAssembly().Location); } }

        private IEnumerable<MSIGroup> allGroups()
        {
            return ungrouped == null ? Config.Groups : new MSIGroup[] { ungrouped }.Concat(Config.Groups);
        }

        private static bool runs(Request request)
        {
            return request != Request.ignore && request != Request.already;
        }

        private List<ICustomizable> packagesToRun()
        {
            return allGroups().SelectMany(g => g.Packages(selectedPlatform)).Concat(Config.LibraryManagers).Concat(MspPackages)
                .Where(p => runs(p.Request)).Distinct()
                .OrderBy(p => p.Request != Request.uninstall).ThenBy(p => p.Request == Request.uninstall ? -p.InstallPrio : p.InstallPrio).ToList();
        }

        private bool runPackage(ICustomizable package, MSIGroup group, bool log)
        {
            running = package;
            if (NextPackage != null)
            {
                NextPackage(package as WindowsInstallerPackage, group);
            }
            bool result = package.RunInstallation(allusers, log || InstallLog.Verbose);
            InstallLog.Write(package.Name + ": " + package.Request);
            if (MsiStatusUpdate != null)
            {
                MsiStatusUpdate(result ? "%statDone%" : (cancel ? "%statCancel%" : "%statFailure%"), package.Name);
            }
            return result;
        }

        private Task<bool> runAsync(Func<bool> job)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            return Task.Run(() =>
            {
                bool result = false;
                try
                {
                    result = job();
                }
                finally
                {
                    installation_state report = ReportIntallationProcess;
                    if (report != null && context != null)
                    {
                        context.Post(state => report(result), null);
                    }
                    else if (report != null)
                    {
                        report(result);
                    }
                }
                return result;
            });
        }

        private List<string> packageFiles()
        {
            IEnumerable<string> places = Config.Includes.Count > 0 ? Config.Includes.Select(i => Path.Combine(baseDir, i)) : new string[] { baseDir };
            List<string> files = places.SelectMany(f => File.Exists(f) ? new string[] { f } : Util.GetFilesFromFolder(f, ".msi|.msp", false)).ToList();
            if (!string.IsNullOrEmpty(Config.MainMSI))
            {
                files.AddRange(Util.GetFilesFromFolder(baseDir, Path.GetFileName(Config.MainMSI), false));
            }
            files.AddRange(Config.ArtifactInfo.GetPackages(".msi").Concat(Config.ArtifactInfo.GetPackages(".msp")).Concat(downloadedFiles));
            List<string> excluded = Config.Excludes.Select(e => Path.GetFullPath(Path.Combine(baseDir, e))).ToList();
            return files.Select(Path.GetFullPath).Distinct().Where(f => !Util.isUnixHidden(f) && !excluded.Any(e => f.StartsWith(e, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        private void addPackage(string file)
        {
            string name = Path.GetFileName(file);
            if (string.Equals(Path.GetExtension(file), ".msp", StringComparison.OrdinalIgnoreCase))
            {
                MSPPackage patch = hook(new MSPPackage(file, uiOptions, InstallLog));
                handOn(patch);
                mspPackages.Add(patch);
                InstallLog.Write(patch.WriteLog());
                return;
            }
            MSIPackage msi = hook(new MSIPackage(file, uiOptions, InstallLog, lookup(Config.Remove, name) ?? ""));
            msi.Disabled = listed(Config.Disabled, name);
            msi.FullUI = listed(Config.FullUiList, name);
            msi.Upgrade = listed(Config.UpgradeList, name);
            msi.Update = listed(Config.UpdateList, name);
            msi.Replace = listed(Config.ReplaceList, name);
            msi.Mandatory = listed(Config.MandatoryList, name);
            msi.DisableFeatures(lookup(Config.DisabledFeatures, name) ?? new List<string>());
            handOn(msi);
            MSIGroup group = Config.Groups.FirstOrDefault(g => g.MsiFiles.Any(f => sameName(f, name))) ?? ungrouped;
            group.AddPackage(msi);
            msi.Media = Config.Media.FirstOrDefault(m => m.Contains(file)) ?? group.Media;
            if (admin)
            {
                msi.SetRequest(Request.adminInstall);
            }
            msiPackages.Add(msi);
            InstallLog.Write(msi.WriteLog());
        }

        /// <summary>
        /// Gives the package the pre- and post-runs and the copy folders that name it.
        /// </summary>
        private void handOn(WindowsInstallerPackage package)
        {
            Config.Pre_or_post_runs.Where(r => r.DependsOnPackage(package)).ToList().ForEach(package.Add_pre_or_post_run);
            Config.CopyFolders.Where(c => c.DependsOnPackage(package)).ToList().ForEach(package.AddCopyFolder);
        }

        /// <summary>
        /// Gives the package's events a listener, since a package raises some of them unchecked;
        /// errors go to the log.
        /// </summary>
        private T hook<T>(T package) where T : MSIInstallation
        {
            package.NewMsiMessage += message => { };
            package.MsiProgessUpdate += messages => { };
            package.ReportError += (product, error, message, code) => InstallLog.Write(product + ": " + error + " " + message + " (" + code + ")");
            return package;
        }

        private bool closeSLM(string productName, string error, string message, int errorCode)
        {
            InstallLog.Write(productName + ": " + error);
            return ReportError != null && ReportError(productName, error, message, errorCode);
        }

        private List<DownloadPackage> pendingDownloads()
        {
            return Config.DownloadPackages.Where(d => !File.Exists(d.FilePath) && !msiPackages.Any(p => sameName(p.PackageFile, d.MsiFile))
                && (string.IsNullOrEmpty(d.ProductCode) || !new ProductInstallation(d.ProductCode).IsInstalled)).ToList();
        }

        /// <summary>
        /// A patch belongs to the package whose product it names.
        /// </summary>
        private static bool targets(MSPPackage patch, MSIPackage package)
        {
            string product = property(patch, MSIProperty.TargetProductName);
            return product != null && product == property(package, MSIProperty.ProductName);
        }

        /// <summary>
        /// The property's value; null when the package has none.
        /// </summary>
        private static string property(WindowsInstallerPackage package, MSIProperty key)
        {
            string value;
            return package.Properties.TryGetValue(key, out value) && value != "" ? value : null;
        }

        /// <summary>
        /// Setup.xml names packages by file name, perhaps with a folder; the file names are
        /// compared without regard to case.
        /// </summary>
        private static bool sameName(string a, string b)
        {
            return !string.IsNullOrEmpty(a) && string.Equals(Path.GetFileName(a), Path.GetFileName(b), StringComparison.OrdinalIgnoreCase);
        }

        private static bool listed(List<string> names, string name)
        {
            return names.Any(n => sameName(n, name));
        }

        private static T lookup<T>(Dictionary<string, T> values, string name) where T : class
        {
            return values.Where(v => sameName(v.Key, name)).Select(v => v.Value).FirstOrDefault();
        }
    }
}
