using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WixToolset.Dtf.WindowsInstaller;

namespace SetupBootstrapper
{
    /// <summary>
    /// A package built from an .msi file. Its properties, platform, features, target folders and
    /// size are read from the database; the engine installs, updates, reinstalls, removes or
    /// admin-installs it as its request says.
    /// </summary>
    public class MSIPackage : WindowsInstallerPackage, ICustomizable
    {
        #region [ privates ]

        private string packagePlatform;
        private List<MSIFeature> features;
        private List<MSIFeature> selectionFeatures;
        private Dictionary<string, long> featureSizes;
        private bool update;
        private readonly List<CustomSelectionForm> selections = new List<CustomSelectionForm>();

        #endregion

        public MSIPackage(string file, InstallUIOptions uiOptions, Log log, string removes = "") : base(file, uiOptions, log, removes)
        {
        }

        public bool FullUI { get; set; }
        public bool Replace { get; set; }
        public bool Mandatory { get; set; }
        public MSIPackage Parent { get; set; }
        public string AdminTargetPath { get; set; }
        public bool RetryPatch { get; set; }
        /// <summary>
        /// The disk that holds the package; null when it is not on a numbered disk.
        /// </summary>
        public Media Media { get; set; }
        /// <summary>
        /// A patch installed together with the package (PATCH=).
        /// </summary>
        public MSPPackage Patch { get; set; }
        /// <summary>
        /// The package upgrades an older related product itself; without it, an update removes
        /// that product first.
        /// </summary>
        public bool Upgrade { get; set; }

        /// <summary>
        /// Both flags change the default request, so it is set again.
        /// </summary>
        public bool Update
        {
            get { return update; }
            set { update = value; request = setDefaultRequest(); }
        }

        public bool Disabled
        {
            get { return defaultDisabled; }
            set { defaultDisabled = value; request = setDefaultRequest(); }
        }

        public List<MSIFeature> SelectionFeatures
        {
            get
            {
                return selectionFeatures;
            }
        }

        /// <summary>
        /// The property text for the engine: moved target folders, the features left out and the
        /// patch, unless a failed patch install is being retried.
        /// </summary>
        public string InstallOptions
        {
            get
            {
                string options = "";
                foreach (CustomDir dir in customDirs.Where(d => d.TargetDirectory != d.DefaultDirectory))
                {
                    options += " " + dir.Pathname + "=\"" + dir.TargetDirectory + "\"";
                }
                string remove = string.Join(",", features.Where(f => !f.Install).Select(f => f.Name));
                if (remove != "")
                {
                    options += " REMOVE=" + remove;
                }
                if (Patch != null && !RetryPatch)
                {
                    options += " PATCH=\"" + Patch.PackageFile + "\"";
                }
                return options;
            }
        }

        /// <summary>
        /// The features that Setup.xml turns off.
        /// </summary>
        public void DisableFeatures(List<string> featureNames)
        {
            foreach (MSIFeature feature in features.Where(f => featureNames.Contains(f.Name)))
            {
                feature.Install = false;
            }
            UpdateNecessaryDiskSpace();
        }

        public void UpdateNecessaryDiskSpace()
        {
            necessaryDiskSpace = getDiskSpace();
        }

        /// <summary>
        /// The rows of child packages register here and follow each new request of this package.
        /// </summary>
        public void AddSelections(CustomSelectionForm selection)
        {
            selections.Add(selection);
        }

        /// <summary>
        /// An update becomes update, install or already and a reinstall of an absent product an
        /// install, as the state allows; an uninstall of an absent product is ignored.
        /// </summary>
        public void SetRequest(Request req)
        {
            switch (req)
            {
                case Request.defaultDisable:
                    Disabled = true;
                    break;
                case Request.setDefault:
                    request = setDefaultRequest();
                    break;
                case Request.update:
                    request = Installstate == State.Newer ? Request.update : Installstate == State.Absent ? Request.install : Request.already;
                    break;
                case Request.reinstall:
                    request = Installstate == State.Absent ? Request.install : Request.reinstall;
                    break;
                case Request.uninstall:
                    request = Installstate == State.Absent || Installstate == State.Unknown ? Request.ignore : Request.uninstall;
                    break;
                default:
                    request = req;
                    break;
            }
            foreach (CustomSelectionForm row in selections)
            {
                row.UpdateContols();
            }
        }

        public bool RunInstallation(bool alluser, bool verbose)
        {
            string users = alluser ? " ALLUSERS=1" : " ALLUSERS=\"\"";
            switch (request)
            {
                case Request.adminInstall:
                    statusUpdate("%progrInstall%", Name);
                    request = Request.inProgress;
                    return (Media == null || requestDisk()) && finish(runEngine(() => Installer.InstallProduct(file, "ACTION=ADMIN TARGETDIR=\"" + AdminTargetPath + "\""), uiOptions, installLog, verbose), "installation_failed", installState);
                case Request.install:
                    statusUpdate("%progrInstall%", Name);
                    return install(users, verbose);
                case Request.reinstall:
                    statusUpdate("%progrReinstall%", Name);
                    return install(users + " REINSTALL=ALL REINSTALLMODE=vomus", verbose);
                case Request.update:
                    statusUpdate("%progrUpdate%", Name);
                    return updateInstalled(users, verbose);
                case Request.uninstall:
                    statusUpdate("%progrUninstall%", Name);
                    request = Request.inProgress;
                    return finish(runEngine(() => Installer.ConfigureProduct(properties[MSIProperty.ProductCode], 0, InstallState.Absent, ""), uiOptions, installLog, verbose), "removal_failed", State.Absent);
                case Request.already:
                    return true;
                case Request.ignore:
                    request = Request.done;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// With Replace, or an older related product that the package does not upgrade itself, the
        /// installed version is removed first. An older version of this product code is updated in
        /// place.
        /// </summary>
        private bool updateInstalled(string users, bool verbose)
        {
            if (Replace || (OldVersionToUpgrade != null && !Upgrade))
            {
                string oldCode = OldVersionToUpgrade == null ? properties[MSIProperty.ProductCode] : OldVersionToUpgrade.ProductCode;
                request = Request.inProgress;
                if (!finish(runEngine(() => Installer.ConfigureProduct(oldCode, 0, InstallState.Absent, ""), uiOptions, installLog, verbose), "removal_failed", State.Absent))
                {
                    return false;
                }
                return install(users, verbose);
            }
            return install(OldVersionToUpgrade == null ? users + " REINSTALL=ALL REINSTALLMODE=vomus" : users, verbose);
        }

        /// <summary>
        /// Pre-runs, the replaced products' removal, the engine, then copy folders and post-runs;
        /// the first failure stops. A failed install with a patch is retried without it, and the
        /// patch is then applied on its own.
        /// </summary>
        private bool install(string commandLine, bool verbose)
        {
            request = Request.inProgress;
            if (!run_pre_or_post_runs(pre_or_post_run_type.pre) || !uninstallReplacePackages())
            {
                request = Request.failure;
                return false;
            }
            if (Media != null && !requestDisk())
            {
                return false;
            }
            InstallUIOptions ui = FullUI ? InstallUIOptions.Full : uiOptions;
            InstallerException error = runEngine(() => Installer.InstallProduct(file, commandLine + InstallOptions), ui, installLog, verbose);
            if (error != null && RetryPatch)
            {
                error = runEngine(() => { Installer.InstallProduct(file, commandLine + InstallOptions); Installer.ApplyPatch(Patch.PackageFile, ""); }, ui, installLog, verbose);
            }
            return finish(error, "installation_failed", State.Same) && runCopyFolders_and_postruns();
        }

        /// <summary>
        /// A package on a numbered disk is read from the drive that holds that disk; false when
        /// the user gives up. Only called with a Media: it loads Media, which needs WPF.
        /// </summary>
        private bool requestDisk()
        {
            if (!Media.RequestDisk(file, Name))
            {
                request = Request.failure;
                return false;
            }
            file = Media.NewPath;
            return true;
        }

        private bool finish(InstallerException error, string errorKey, State newState)
        {
            if (error != null)
            {
                request = Request.failure;
                reportError(Name, errorKey, error.Message, error.ErrorCode);
                return false;
            }
            installState = newState;
            request = Request.done;
            statusUpdate("%statDone%", Name);
            return true;
        }

        /// <summary>
        /// Runs inside the base constructor: reads the properties, the platform from the summary's
        /// template ("x64;1033"; no platform means Intel), the features with their sizes and the
        /// folders that the displayed features let the user move.
        /// </summary>
        protected override void getProperties()
        {
            using (Database db = new Database(file, DatabaseOpenMode.ReadOnly))
            {
                Dictionary<string, string> all = rows(db.ExecuteStringQuery("SELECT `Property`, `Value` FROM `Property`"), 2).ToDictionary(p => p[0], p => p[1]);
                properties = Enum.GetValues(typeof(MSIProperty)).Cast<MSIProperty>().ToDictionary(p => p, p => all.ContainsKey(p.ToString()) ? all[p.ToString()] : "");
                version = new Version(properties[MSIProperty.ProductVersion]);
                packagePlatform = db.SummaryInfo.Template.Split(';')[0];
                packagePlatform = packagePlatform == "" ? "x86" : Util.ConformPlatform(packagePlatform);

                featureSizes = new Dictionary<string, long>();
                if (db.IsTablePersistent("File"))
                {
                    featureSizes = rows(db.ExecuteStringQuery("SELECT `FeatureComponents`.`Feature_`, `File`.`FileSize` FROM `FeatureComponents`, `File` WHERE `FeatureComponents`.`Component_` = `File`.`Component_`"), 2)
                        .GroupBy(f => f[0]).ToDictionary(g => g.Key, g => g.Sum(f => Util.Convert2Long(f[1])));
                }
                // Feature, Title, Description, Display, Level, Directory_. A Display of 0 or null
                // hides the feature; a level above INSTALLLEVEL (1 by default) leaves it out.
                List<string[]> rowsOfFeatures = rows(db.ExecuteStringQuery("SELECT `Feature`, `Title`, `Description`, `Display`, `Level`, `Directory_` FROM `Feature`"), 6);
                int installLevel = all.ContainsKey("INSTALLLEVEL") ? Util.Convert2Int(all["INSTALLLEVEL"]) : 1;
                features = rowsOfFeatures.Select(f => new MSIFeature(f[0], f[1], f[2], Util.Convert2Int(f[4]) > 0 && Util.Convert2Int(f[4]) <= installLevel)).ToList();
                selectionFeatures = features.Where((f, i) => Util.Convert2Int(rowsOfFeatures[i][3]) != 0).ToList();

                Dictionary<string, string[]> directories = rows(db.ExecuteStringQuery("SELECT `Directory`, `Directory_Parent`, `DefaultDir` FROM `Directory`"), 3).ToDictionary(d => d[0]);
                customDirs = new List<CustomDir>();
                foreach (string[] f in rowsOfFeatures.Where(f => f[5] != "" && Util.Convert2Int(f[3]) != 0))
                {
                    if (!customDirs.Any(d => d.Pathname == f[5]))
                    {
                        string path = directoryPath(directories, f[5]);
                        customDirs.Add(new CustomDir(f[5], path, path, f[1], getDiskSpace(), true));
                    }
                }
            }
        }

        /// <summary>
        /// The folder of a Directory row: a system folder such as ProgramFilesFolder, else the
        /// parent's path plus the target long name of DefaultDir ("SHORT~1|Long Name:source").
        /// The root gives "".
        /// </summary>
        private static string directoryPath(Dictionary<string, string[]> directories, string id)
        {
            string folder = Util.ResolvePathVariables("[" + id + "]");
            if (!folder.StartsWith("[") || !directories.ContainsKey(id) || directories[id][1] == "")
            {
                return folder.StartsWith("[") ? "" : folder;
            }
            string name = directories[id][2].Split(':')[0];
            name = name.Substring(name.IndexOf('|') + 1);
            string parent = directoryPath(directories, directories[id][1]);
            return name == "." ? parent : Path.Combine(parent, name);
        }

        /// <summary>
        /// Splits the fields of a query into rows of the given width.
        /// </summary>
        private static List<string[]> rows(IList<string> fields, int width)
        {
            return Enumerable.Range(0, fields.Count / width).Select(r => fields.Skip(r * width).Take(width).ToArray()).ToList();
        }

        protected override string getPlatform()
        {
            return packagePlatform;
        }

        /// <summary>
        /// The file sizes of the features to install.
        /// </summary>
        protected override long getDiskSpace()
        {
            return features.Where(f => f.Install && featureSizes.ContainsKey(f.Name)).Sum(f => featureSizes[f.Name]);
        }

        /// <summary>
        /// MSI packages go before patches (2) and content libraries (3).
        /// </summary>
        protected override int getInstallPrio()
        {
            return 1;
        }
    }
}
