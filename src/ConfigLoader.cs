/*
 * Builds the installer's configuration from three sources: the executing assembly's attributes, an
 * optional artifactinfo.xml wrapped in ArtifactInfo, and a Setup.xml found under the base
 * directory. The results are exposed through read-only properties. The constructor works in a
 * fixed order. It resolves the artifact file, which may replace the base directory, then sets
 * defaults and streams Setup.xml through a small state machine in parseXml. Only after that does
 * it look up bitmaps, billboards, the pre-run program and the post-install program, because these
 * depend on values read from the XML. ConsolidateParameterLists runs separately and must be called
 * afterwards to merge artifact overrides into the package lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Media.Imaging;
using System.Xml;
using SetupBootstrapper.Includes;

namespace SetupBootstrapper
{
    /// <summary>
    /// The list and dictionary properties return the loader's own instances, so a caller that
    /// modifies them changes the loader's state. Apart from the settable ArtifactInfo and
    /// SilentMode, and the lists that ConsolidateParameterLists rewrites, every value is final once
    /// the constructor returns.
    /// </summary>
    public class ConfigLoader
    {
        // general information
        private List<MSIGroup> groups;
        /// <summary>
        /// A group is added only when its end tag is reached in parseXml, so a group still open at
        /// the end of the file is never listed.
        /// </summary>
        public List<MSIGroup> Groups { get { return groups; } }
        /// <summary>
        /// Holds paths from &lt;path msi&gt; or &lt;path msp&gt; inside an &lt;include&gt; element,
        /// after Util.ConvertPath; excludes does the same for &lt;exclude&gt;.
        /// </summary>
        private List<string> includes;
        public List<string> Includes { get { return includes; } }
        private List<string> excludes;
        public List<string> Excludes { get { return excludes; } }
        /// <summary>
        /// Taken from the product element's file attribute. consolidatePrerun also uses it as the
        /// package that the single pre-run entry belongs to.
        /// </summary>
        private string mainMSI = String.Empty;
        public string MainMSI { get { return mainMSI; } }
        private string productId;
        public string ProductId { get { return productId; } }
        /// <summary>
        /// Stored as given; nothing in this class reads it.
        /// </summary>
        private string logPath;
        public string LogPath { get { return logPath; } }
        /// <summary>
        /// Raw os and x64 strings from the &lt;condition&gt; element, kept unparsed; both stay null
        /// when the attribute is absent.
        /// </summary>
        private string osCondition;
        public string OsCondition { get { return osCondition; } }
        private string osConditionx64;
        public string OsConditionx64 { get { return osConditionx64; } }
        private string company;
        public string Company { get { return company; } }
        /// <summary>
        /// During parsing this holds the relative name from &lt;open file&gt;. The constructor then
        /// replaces it with a full path under baseDir, or with an empty string when the file is
        /// missing or AuthenticodeTools.IsTrusted rejects it.
        /// </summary>
        private string runAfterInstallation;
        public string RunAfterInstallation { get { return runAfterInstallation; } }
        /// <summary>
        /// Taken from &lt;open param&gt; as written and never checked; it stays null when the
        /// attribute is absent.
        /// </summary>
        private string runAfterInstallationParam = null;
        public string RunAfterInstallationParam { get { return runAfterInstallationParam; } }
        private string setupTitle;
        public string SetupTitle { get { return setupTitle; } }
        private string sharedDir;
        public string SharedDir { get { return sharedDir; } }
        /// <summary>
        /// These package lists are keyed by the msiPackage file attribute as written and are filled
        /// in document order, so the same name can appear more than once.
        /// </summary>
        private List<string> fullUiList;
        public List<string> FullUiList { get { return fullUiList; } }
        private List<string> upgradeList;
        public List<string> UpgradeList { get { return upgradeList; } }
        private List<string> updateList;
        public List<string> UpdateList { get { return updateList; } }
        private List<string> replaceList;
        public List<string> ReplaceList { get { return replaceList; } }
        private List<string> mandatoryList;
        public List<string> MandatoryList { get { return mandatoryList; } }
        /// <summary>
        /// Gets one entry for each msiPackage that carries a url attribute.
        /// </summary>
        private List<DownloadPackage> downloadPackages;
        public List<DownloadPackage> DownloadPackages { get { return downloadPackages; } }
        /// <summary>
        /// Receives only library managers declared outside an open group; those inside a group go
        /// to that MSIGroup.
        /// </summary>
        private List<LibraryManager> libraryManagers;
        public List<LibraryManager> LibraryManagers { get { return libraryManagers; } }
        /// <summary>
        /// Collects package, group and library manager names alike, so a name can appear more than
        /// once.
        /// </summary>
        private List<string> disabled;
        public List<string> Disabled { get { return disabled; } }
        private List<string> hidden;
        public List<string> Hidden { get { return hidden; } }
        /// <summary>
        /// Holds a single pre-run candidate, first from &lt;path prerun&gt; and then possibly
        /// overwritten from artifactinfo. consolidatePrerun turns it into one more entry in
        /// pre_or_post_runs.
        /// </summary>
        private string prerun = null;
        private string prerunparam = null;
        /// <summary>
        /// Filled by &lt;prerun&gt;/&lt;postrun&gt; elements in document order. The consolidated
        /// single pre-run, if any, is appended last.
        /// </summary>
        private List<Pre_or_post_run> pre_or_post_runs;
        public List<Pre_or_post_run> Pre_or_post_runs { get { return pre_or_post_runs; } }
        /// <summary>
        /// Each entry needs a package, a source and a target; elements missing any of these are
        /// dropped.
        /// </summary>
        private List<CopyFolder> copyFolders;
        public List<CopyFolder> CopyFolders { get { return copyFolders; } }
        private ArtifactInfo artifactInfo;
        /// <summary>
        /// This class never reads or writes this property; callers set it.
        /// </summary>
        public bool SilentMode { get; set; }
        public ArtifactInfo ArtifactInfo
        {
            get { return artifactInfo; }
            set { artifactInfo = value;  }
        }

        // Setup.xml contains:
        private string baseDir;
        /// <summary>
        /// Root for every relative path resolved in this class. It is replaced by
        /// artifactInfo.Basedir whenever that value is non-null.
        /// </summary>
        public string BaseDir { get { return baseDir; } }
        /// <summary>
        /// Full path of the first Setup.xml found, or null when none exists.
        /// </summary>
        private string configFile;
        private bool hideAllusersCB;
        public bool HideAllusersCB { get { return hideAllusersCB; } }
        private bool allusers;
        public bool Allusers { get { return allusers; } }
        private bool forceRestart;
        public bool ForceRestart { get { return forceRestart; } }
        /// <summary>
        /// Starts as true and is switched off only by &lt;licenseagreement enabled="false"&gt;.
        /// </summary>
        private bool show_license_agreement;
        public bool Show_license_agreement { get { return show_license_agreement; } }
        /// <summary>
        /// Stays null unless a platform element supplies x86, x64 or arm64.
        /// </summary>
        private string defaultPlatform;
        public string DefaultPlatform { get { return defaultPlatform; } }

        // resources
        private BitmapImage welcomePng;
        /// <summary>
        /// Each of these images is null when no candidate file exists or every candidate fails to
        /// load.
        /// </summary>
        public BitmapImage WelcomePng { get { return welcomePng; } }
        private BitmapImage installPng;
        public BitmapImage InstallPng { get { return installPng; } }
        private BitmapImage backgroundPng;
        public BitmapImage BackgroundPng { get { return backgroundPng; } }
        /// <summary>
        /// Created in the constructor before parsing, because the video element writes into this
        /// object.
        /// </summary>
        private VideoFile videoFile;
        public VideoFile VideoFile { get { return videoFile; } }
        /// <summary>
        /// Maps each loaded billboard image to the number of seconds it is shown.
        /// </summary>
        private Dictionary<BitmapImage, int> billboards;
        public Dictionary<BitmapImage, int> Billboards { get { return billboards; } }
        /// <summary>
        /// Set by &lt;path graphics&gt; and taken relative to baseDir; while it is null, only the
        /// default folders are searched for bitmaps.
        /// </summary>
        private string bitmapPath;
        /// <summary>
        /// Stays empty unless a &lt;path license&gt; folder contains License_eng.rtf.
        /// </summary>
        private string licenseDir;
        public string LicenseDir { get { return licenseDir; } }
        /// <summary>
        /// Default display time of 7, replaced by a numeric &lt;billboard t&gt; value.
        /// </summary>
        private int billboardT;

        /// <summary>
        /// The list is re-sorted after every insert, and Disk="N" on a group or package refers to
        /// index N-2 of it in its sorted order.
        /// </summary>
        private List<Media> media;
        public List<Media> Media { get { return media; } }

        /// <summary>
        /// Holds a placeholder Document("empty") until a document element of type button, or
        /// checkbox for finishDocument, replaces it.
        /// </summary>
        private Document installDocument;
        public Document InstallDocument { get { return installDocument; } }
        private Document finishDocument;
        public Document FinishDocument { get { return finishDocument; } }
        /// <summary>
        /// Set by default="checked" on any document element, whatever that element's type.
        /// </summary>
        private bool finishDocumentChecked;
        public bool FinishDocumentChecked { get { return finishDocumentChecked; } }

        /// <summary>
        /// Maps a child package or group name to its parent's name. Dictionary.Add throws
        /// ArgumentException if the same child is given a parent twice.
        /// </summary>
        private Dictionary<string, string> parents;
        public Dictionary<string, string> Parents { get { return parents; } }
        /// <summary>
        /// Maps a package name to its remove attribute value and is exposed as Remove; a duplicate
        /// package name throws as in parents.
        /// </summary>
        private Dictionary<string, string> packages_to_remove;
        public Dictionary<string, string> Remove { get { return packages_to_remove; } }
        /// <summary>
        /// Maps a package name to the features marked install="false" beneath it.
        /// </summary>
        private Dictionary<string, List<string>> disabledFeatures;
        public Dictionary<string, List<string>> DisabledFeatures { get { return disabledFeatures; } }
        /// <summary>
        /// Becomes true only when product has arm64compatible="true".
        /// </summary>
        private bool x64_on_arm64;
        public bool X64_on_arm64 { get { return x64_on_arm64; } }

        /// <summary>
        /// initialize the config loader object
        /// </summary>
        /// <param name="baseDir">folder containing the content</param>
        /// <param name="artifactInfoFile">the path to the file artifactinfo.xml</param>
        /// <param name="logPath">where the log must be made</param>
        public ConfigLoader(string baseDir, string artifactInfoFile, string logPath)
        {
            // baseDir has to be set first because searchForArtifactXml falls back to searching
            // this folder.
            this.baseDir = baseDir;
            this.logPath = logPath;
            // An empty string is passed to ArtifactInfo when no artifact file is found.
            artifactInfo = new ArtifactInfo( searchForArtifactXml( artifactInfoFile ) );

            // this has been overwritten in ArtifactInfo.
            // It is currently not possible to set the BaseDir via commandline
            // therefore the BaseDir should only get changed if the Artifactinfo exist
            if (artifactInfo.Basedir != null)
            {
                this.baseDir = artifactInfo.Basedir;
            }

            // Sets company from the assembly attributes; it does not depend on either
            // configuration file.
            getAssemblyInfo();

            // Defaults are set after baseDir is final and before parsing. parseXml only adds to or
            // overrides them, and with no Setup.xml they are kept as they are.
            fullUiList = new List<string>();
            upgradeList = new List<string>();
            updateList = new List<string>();
            replaceList = new List<string>();
            mandatoryList = new List<string>();
            downloadPackages = new List<DownloadPackage>();
            libraryManagers = new List<LibraryManager>();
            disabled = new List<string>();
            hidden = new List<string>();
            excludes = new List<string>();
            includes = new List<string>();
            groups = new List<MSIGroup>();
            media = new List<Media>();
            pre_or_post_runs = new List<Pre_or_post_run>();
            licenseDir = "";
            copyFolders = new List<CopyFolder>();
            parents = new Dictionary<string, string>();
            packages_to_remove = new Dictionary<string, string>();
            disabledFeatures = new Dictionary<string, List<String>>();
            mainMSI = "";
            forceRestart = false;
            show_license_agreement = true;
            // Default billboard time in seconds. A <billboard t> value can replace it before
            // getBillboardBitmaps reads it.
            billboardT = 7;
            installDocument = new Document("empty");
            finishDocument = new Document("empty");
            // Uses the possibly replaced baseDir, so the video search looks under the artifact's
            // folder.
            videoFile = new VideoFile( this.baseDir );         

            // Returns null when none of the three candidate locations exists, which skips parsing
            // altogether.
            configFile = searchSetupxml();

            x64_on_arm64 = false;

            if (configFile != null)
            {
                parseXml(configFile);
            }

            // Bitmap lookups run after parsing so that a folder given by <path graphics> is tried
            // first.
            welcomePng = getExternalBitmaps("welcome.png");
            installPng = getExternalBitmaps("install.png");
            backgroundPng = getExternalBitmaps("bgSetup.png");
            billboards = getBillboardBitmaps();
            // The artifact pre-run is applied after parsing so that it overrides a <path prerun>
            // from Setup.xml. consolidatePrerun then needs mainMSI, which comes from the product
            // element.
            getPrerunFromArtifactInfo();
            consolidatePrerun();
            // Replaces the relative name read from <open> with its resolved path, or with an empty
            // string.
            runAfterInstallation = runAfterInstallationFile();
            // The video file is searched for only when the VideoFile is neither Available nor
            // Disabled after parsing.
            if ( (!videoFile.Available) && (!videoFile.Disabled) )
            {
                videoFile.SearchFile();
            }

        }

        /// <summary>
        /// Returns the explicit path when it is non-empty and the file exists. Otherwise it returns
        /// the first artifactinfo.xml that Util.GetFilesFromFolder finds in baseDir with false as
        /// its last argument, and an empty string when neither succeeds. For example, a path to a
        /// missing file falls through to the folder search.
        /// </summary>
        private string searchForArtifactXml( string xmlPath )
        {
            if (!string.IsNullOrEmpty( xmlPath ))
            {
                if (File.Exists( xmlPath ))
                {
                    return xmlPath;
                }
            }
            string[] fileArray = Util.GetFilesFromFolder(baseDir, "artifactinfo.xml", false);
            if (fileArray != null && fileArray.Length > 0)
            {
                return fileArray[0];
            }

            return "";
        }

        /// <summary>
        /// Merges artifact overrides into six package lists. The constructor does not call it, so
        /// until a caller does, the lists hold only what Setup.xml set. Each field is reassigned to
        /// the same list that updatedList changed in place.
        /// </summary>
        public void ConsolidateParameterLists()
        {
            fullUiList = updatedList(fullUiList, PackageParameter.fullui);
            upgradeList = updatedList(upgradeList, PackageParameter.upgrade);
            updateList = updatedList(updateList, PackageParameter.update);
            replaceList = updatedList(replaceList, PackageParameter.replace);
            mandatoryList = updatedList(mandatoryList, PackageParameter.mandatory);
            hidden = updatedList(hidden, PackageParameter.hidden);
        }

        /// <summary>
        /// Removals are applied first, then additions. Example: list [a.msi, b.msi], artifact
        /// false-list [b.msi], true-list [c.msi, a.msi] gives [a.msi] after removal and [a.msi,
        /// c.msi] after addition, since a.msi is already present. List.Remove removes only the
        /// first occurrence, so a name stored twice keeps one copy.
        /// </summary>
        private List<string> updatedList(List<string> listToBeUpdated, PackageParameter parameter)
        {
            List<string> setValues = artifactInfo.ParameterList(parameter, false);
            foreach (string fileName in setValues)
            {
                if (listToBeUpdated.Contains(fileName))
                {
                    listToBeUpdated.Remove(fileName);
                }
            }
            setValues = artifactInfo.ParameterList(parameter, true);
            foreach (string fileName in setValues)
            {
                if (!listToBeUpdated.Contains(fileName))
                {
                    listToBeUpdated.Add(fileName);
                }
            }

            return listToBeUpdated;
        }

        private void getAssemblyInfo()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)assembly.GetCustomAttributes( typeof( AssemblyTitleAttribute ), false )[0];
            AssemblyProductAttribute productAttribute = (AssemblyProductAttribute)assembly.GetCustomAttributes( typeof( AssemblyProductAttribute ), false )[0];
            AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)assembly.GetCustomAttributes( typeof( AssemblyCopyrightAttribute ), false )[0];
            AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)assembly.GetCustomAttributes( typeof( AssemblyCompanyAttribute ), false )[0];
            AssemblyDescriptionAttribute descriptionAttribute = (AssemblyDescriptionAttribute)assembly.GetCustomAttributes( typeof( AssemblyDescriptionAttribute ), false )[0];
            Version version = assembly.GetName().Version;
            String title = String.Format( "About {0}", titleAttribute.Title );
            String product = productAttribute.Product;
            String versionString = String.Format( "Version {0}", version.ToString() );
            String copyright = copyrightAttribute.Copyright.ToString();
            String description = descriptionAttribute.Description;

            // Sets company to one of two fixed names according to a case-sensitive substring test
            // on the assembly's company attribute.
            if (companyAttribute.Company.Contains("Ralleria"))
            {
                company = "Ralleria";
            }
            else
            {
                company = "Cytador";
            }
        }

        /// <summary>
        /// Takes the artifact's pre-run only when it is non-empty and AuthenticodeTools.IsTrusted
        /// accepts it. In that case both the path and the parameter are replaced, so an artifact
        /// pre-run without a parameter also discards a prerunparam read from Setup.xml.
        /// </summary>
        private void getPrerunFromArtifactInfo()
        {
            if (!(string.IsNullOrEmpty(artifactInfo.Prerun)))
            {
                if (AuthenticodeTools.IsTrusted(artifactInfo.Prerun))
                {
                    prerun = artifactInfo.Prerun;
                    prerunparam = artifactInfo.Prerunparam;
                }
            }
        }

        /// <summary>
        /// Turns the single pre-run into a Pre_or_post_run of type pre for mainMSI, with wait and
        /// ignore_return both true, and appends it after every entry read from Setup.xml. A null
        /// parameter becomes an empty string.
        /// </summary>
        private void consolidatePrerun()
        {
            if (!string.IsNullOrEmpty(prerun))
            {
                if (string.IsNullOrEmpty(prerunparam))
                {
                    prerunparam = "";
                }
                pre_or_post_runs.Add(new Pre_or_post_run(pre_or_post_run_type.pre, prerun, prerunparam, mainMSI, true, true));
            }
        }

        /// <summary>
        /// Resolves the name against baseDir and returns the full path only if the file exists and
        /// AuthenticodeTools.IsTrusted accepts it; otherwise it returns an empty string.
        /// </summary>
        private string runAfterInstallationFile()
        {
            if (!string.IsNullOrEmpty(runAfterInstallation))
            {
                string runAfterInstallationPath = Path.Combine(baseDir, runAfterInstallation);
                if (File.Exists(runAfterInstallationPath))
                {
                    if (AuthenticodeTools.IsTrusted(runAfterInstallationPath))
                    {
                        return runAfterInstallationPath;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Tries candidates in order, each combined with baseDir. Example for welcome.png with
        /// bitmapPath "gfx": baseDir\gfx\welcome.png, baseDir\welcome.png, baseDir\Installer
        /// Data\welcome.png, then baseDir\Additional Content\Installer Data\welcome.png. The first
        /// candidate that exists and loads wins.
        /// </summary>
        private BitmapImage getExternalBitmaps(string filename)
        {
            List<string> potentialPaths = new List<string>();
            if (bitmapPath != null)
            {
                potentialPaths.Add(Path.Combine(bitmapPath, filename));
            }
            potentialPaths.Add(filename);
            potentialPaths.Add(Path.Combine("Installer Data", filename));
            potentialPaths.Add(Path.Combine("Additional Content", "Installer Data", filename));
            foreach (string potentialPath in potentialPaths)
            {
                if (File.Exists(Path.Combine(baseDir, potentialPath)))
                {
                    try
                    {
                        // If the Uri or the image cannot be created, the exception is swallowed
                        // and the next candidate is tried.
                        return new BitmapImage(new Uri(Path.Combine(baseDir, potentialPath)));
                    }
                    catch (Exception) { };
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike getExternalBitmaps, this does not stop at the first match: every existing bb
        /// folder among the candidates is read, so images in several folders all become billboards.
        /// </summary>
        private Dictionary<BitmapImage, int> getBillboardBitmaps()
        {
            Dictionary<BitmapImage, int> ret = new Dictionary<BitmapImage, int>();

            // default setting for t
            int t = billboardT;
            List<string> potentialPaths = new List<string>();
            if (bitmapPath != null)
            {
                potentialPaths.Add(Path.Combine(bitmapPath, "bb"));
            }
            potentialPaths.Add("bb");
            potentialPaths.Add(Path.Combine("Installer Data", "bb"));
            potentialPaths.Add(Path.Combine("Additional Content", "Installer Data", "bb"));
            foreach (string potentialPath in potentialPaths)
            {
                if (Directory.Exists(Path.Combine(baseDir, potentialPath)))
                {
                    // Only .png files count. Directory.GetFiles does not guarantee any order, so
                    // the dictionary's order should not be relied on.
                    string[] bbArray = Directory.GetFiles(Path.Combine(baseDir, potentialPath), "*.png");
                    if (bbArray.Length > 0)
                    {
                        foreach (string path in bbArray)
                        {
                            string filename = Path.GetFileNameWithoutExtension(path);
                            // Example: "slide1bbt12" splits into ["slide1", "12"], giving t = 12.
                            // "slide2bbtx" splits into ["slide2", "x"], so t falls back to
                            // billboardT. "bbt5" leaves only ["5"] because the empty first entry
                            // is removed, so t is left unchanged.
                            string[] split = filename.Split(new string[] {"bbt"}, StringSplitOptions.RemoveEmptyEntries);
                            if (split.Length > 1)
                            {
                                if (Util.IsNumber(split[1]))
                                {
                                    t = Convert.ToInt32(split[1]);
                                }
                                else
                                {
                                    // default value from config
                                    t = billboardT;
                                }
                            }
                            // A file that cannot be loaded is skipped and the remaining files are
                            // still read.
                            try
                            {
                                BitmapImage newBillboard = new BitmapImage(new Uri(path));
                                ret.Add(newBillboard, t);
                            }
                            catch (Exception) { }

                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Checks the three locations under baseDir in a fixed order and returns the first existing
        /// file, or null.
        /// </summary>
        private string searchSetupxml()
        {
            List<string> potentialPaths = new List<string>();
            potentialPaths.Add("Setup.xml");
            potentialPaths.Add("Installer Data\\Setup.xml");
            potentialPaths.Add("Additional Content\\Installer Data\\Setup.xml");
            foreach (string potentialPath in potentialPaths)
            {
                if (File.Exists(Path.Combine(baseDir, potentialPath)))
                {
                    return Path.Combine(baseDir, potentialPath);
                }
            }
            return null;
        }

        /// <summary>
        /// Streams the document once and acts on each start tag's attributes as they are read.
        /// Context is kept in three locals: mode names the enclosing section, group is the
        /// currently open group, and msiName is the last package name. Attributes are handled in
        /// document order, so several elements need their identifying attribute first.
        /// </summary>
        private void parseXml(string file)
        {

            XmlTextReader reader = new XmlTextReader( file );
            // With no resolver, external DTDs and entities referenced by the document are not
            // fetched.
            reader.XmlResolver = null;
            // mode is set by product, title, video, Allusers, forcerestart, licenseagreement,
            // group, include and exclude. The end-tag and text branches and the sharedDir and path
            // cases read it.
            string mode = "";
            MSIGroup group = null;
            // msiName outlives its msiPackage element, so a following <feature> is attached to the
            // most recent package.
            string msiName = "";
            // The using statement disposes the reader when the loop ends. An XmlException from
            // malformed XML propagates out of the constructor.
            using (reader)
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // start element
                    case XmlNodeType.Element:

                        // Element names are matched case-sensitively, and unknown names are
                        // ignored.
                        switch (reader.Name)
                        {
                            // Sets the product mode so that a following title's text becomes the
                            // setup title.
                            case "product":
                                mode = reader.Name;
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "file")
                                    {
                                        mainMSI = reader.Value; ;
                                    }
                                    if (reader.Name == "id")
                                    {
                                        productId = reader.Value;
                                    }
                                    if (reader.Name == "arm64compatible" && reader.Value == "true")
                                    {
                                        x64_on_arm64 = true;
                                    }
                                }
                                break;
                            // The title switches the mode so the text branch knows whether to
                            // write the setup title or the open group's title.
                            case "title":
                                if (mode == "product") { mode = "productTitle"; }
                                else if (mode == "group") { mode = "groupTitle"; }
                                break;
                            case "condition":
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "os")
                                    {
                                        osCondition = (reader.Value);
                                    }
                                    if (reader.Name == "x64")
                                    {
                                        osConditionx64 = (reader.Value);
                                    }
                                }
                                break;
                            // The file is stored as written and resolved against baseDir only
                            // after parsing, in runAfterInstallationFile.
                            case "open":
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "file")
                                    {
                                        runAfterInstallation = (reader.Value);
                                    }
                                    if (reader.Name == "param")
                                    {
                                        runAfterInstallationParam = (reader.Value);
                                    }
                                }
                                break;
                            // A non-numeric t is ignored and the previous value is kept.
                            case "billboard":
                                while (reader.MoveToNextAttribute())
                                {
                                    // t = time a billboard will be shown
                                    if (reader.Name == "t")
                                    {
                                        if (Util.IsNumber(reader.Value))
                                        {
                                            // time is in seconds
                                            billboardT = Convert.ToInt32(reader.Value);
                                        }
                                    }
                                }
                                break;
                            // A non-numeric volume is ignored.
                            case "video":
                                mode = reader.Name;  
                                while (reader.MoveToNextAttribute())
                                {
                                    if ( reader.Name == "playback" && reader.Value == "true")
                                    {
                                        // disabled is true if <playback> is set to true
                                        videoFile.Disabled = true;
                                    }
                                    if (reader.Name == "file")
                                    {
                                        videoFile.FilePath = reader.Value;
                                    }
                                    if (reader.Name == "volume" && Util.IsNumber(reader.Value) && (videoFile != null))
                                    {
                                        videoFile.Volume = Convert.ToInt32(reader.Value);
                                    }
                                }
                                break;
                            // The Document is built from file when that attribute is read, and
                            // type then stores whatever doc holds at that moment. So file must
                            // precede type, or the placeholder Document("empty") is stored.
                            case "document":
                                Document doc = new Document( "empty" );
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "file")
                                    {
                                        doc = new Document(Path.Combine(baseDir, reader.Value));
                                    }
                                    if (reader.Name == "type")
                                    {
                                        if (reader.Value == DocumentType.button.ToString())
                                        {
                                            installDocument = doc;
                                        }
                                        if (reader.Value == DocumentType.checkbox.ToString())
                                        {
                                            finishDocument = doc;
                                        }
                                    }
                                    if ( ( reader.Name == "default" ) && ( reader.Value == "checked" ) )
                                    {
                                        finishDocumentChecked = true;
                                    }
                                }
                                break;
                            // Both flags can only be turned on here; a value other than "true"
                            // leaves them false.
                            case "Allusers":
                                mode = reader.Name;
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "hidden" && reader.Value == "true")
                                    {
                                        hideAllusersCB = true;
                                    }
                                    if (reader.Name == "default" && reader.Value == "true")
                                    {
                                        allusers = true;
                                    }
                                }
                                break;
                            // Only enabled="true" turns it on; any other value leaves the default
                            // false.
                            case "forcerestart":
                                mode = reader.Name;
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "enabled" && reader.Value == "true")
                                    {
                                        forceRestart = true;
                                    }
                                }
                                break;
                            // Only enabled="false" changes the default.
                            case "licenseagreement":
                                mode = reader.Name;
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "enabled" && reader.Value == "false")
                                    {
                                        show_license_agreement = false;
                                    }
                                }
                                break;

                            // The group name must be read before the attributes that use it.
                            // Disk="3" selects this.Media[1], so enough Media elements must be
                            // declared before the group.
                            case "group":
                                mode = reader.Name;
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "name")
                                    {
                                        group = new MSIGroup(reader.Value, "x64");
                                    }
                                    // These need the group, so name must come before them; a
                                    // group without a name gets none of them.
                                    if (reader.Name == "default" && reader.Value == "disabled" && group != null)
                                    {
                                        disabled.Add(group.Name);
                                    }
                                    if (reader.Name == "Disk" && Util.IsNumber(reader.Value) && group != null)
                                    {
                                        group.Media = this.Media[Convert.ToInt32(reader.Value) - 2];
                                    }
                                    // A second parent for the same group name throws from
                                    // Dictionary.Add.
                                    if (reader.Name == "parent" && group != null)
                                    {
                                        parents.Add(group.Name, reader.Value);
                                    }
                                }
                                break;
                            // msiName is reset per package. Any flag attribute read before file
                            // records an empty name, so file should come first.
                            case "msiPackage":
                                msiName = "";
                                bool fullUi = false;
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "file")
                                    {
                                        msiName = reader.Value;
                                    }
                                    // compatibility with older Setup Bootstraper formats
                                    if (reader.Name == "ui" || reader.Name.ToLower() == PackageParameter.fullui.ToString())
                                    {
                                        if (reader.Value == "full" || reader.Value.ToLower() == "true")
                                        {
                                            fullUi = true;
                                        }
                                    }
                                    // Values are tested by substring, so one attribute can set
                                    // several lists. Example: default="disabled hidden" adds the
                                    // package to disabled and hidden. A per-parameter attribute
                                    // such as mandatory="true" sets only its own list.
                                    if (reader.Name == "default" || Enum.GetNames(typeof(PackageParameter)).Contains(reader.Name.ToLower()))
                                    {
                                        if (reader.Value.Contains("disabled"))
                                        {
                                            disabled.Add(msiName);
                                        }

                                        if (reader.Value.Contains("hidden") || (reader.Name.ToLower() == PackageParameter.hidden.ToString() && reader.Value.ToLower() == "true"))
                                        {
                                            hidden.Add(msiName);
                                        }

                                        if (reader.Value.Contains("upgrade") || (reader.Name.ToLower() == PackageParameter.upgrade.ToString() && reader.Value.ToLower() == "true"))
                                        {
                                            upgradeList.Add(msiName);
                                        }
                                        // An update package goes into both updateList and
                                        // upgradeList, so default="upgrade update" puts the name
                                        // into upgradeList twice.
                                        if (reader.Value.Contains("update") || (reader.Name.ToLower() == PackageParameter.update.ToString() && reader.Value.ToLower() == "true"))
                                        {
                                            updateList.Add(msiName);
                                            upgradeList.Add(msiName);
                                        }
                                        if (reader.Value.Contains("replace") || (reader.Name.ToLower() == PackageParameter.replace.ToString() && reader.Value.ToLower() == "true"))
                                        {
                                            replaceList.Add(msiName);
                                        }
                                        if (reader.Value.Contains("mandatory") || (reader.Name.ToLower() == PackageParameter.mandatory.ToString() && reader.Value.ToLower() == "true"))
                                        {
                                            mandatoryList.Add(msiName);
                                        }
                                    }
                                    // The inner loop consumes every remaining attribute and looks
                                    // only at productCode. Attributes such as parent, remove or
                                    // Disk placed after url are therefore never handled by the
                                    // outer checks.
                                    if (reader.Name == "url")
                                    {
                                        string url = reader.Value;
                                        string productCode = "";
                                        while (reader.MoveToNextAttribute())
                                        {
                                            if (reader.Name == "productCode")
                                            {
                                                productCode = reader.Value;
                                            }
                                        }
                                        downloadPackages.Add(new DownloadPackage(msiName, url, productCode));
                                    }
                                    // A duplicate package name throws from Dictionary.Add.
                                    if (reader.Name == "parent")
                                    {
                                        parents.Add(msiName, reader.Value);
                                    }
                                    if (reader.Name == "remove")
                                    {
                                        packages_to_remove.Add(msiName, reader.Value);
                                    }
                                    // The index is bounds-checked: Disk="2" maps to media[0]. Disk
                                    // values below 2, or beyond the declared Media entries, are
                                    // ignored.
                                    if (reader.Name == "Disk" && Util.IsNumber(reader.Value))
                                    {
                                        int diskNumber = Convert.ToInt32(reader.Value) - 2;
                                        if (diskNumber >= 0 && media.Count > diskNumber)
                                        {
                                            media[diskNumber].AddFile(msiName);
                                        }
                                    }
                                }
                                // A package inside an open group is added both to that group and
                                // to the flag lists above.
                                if (group != null)
                                {
                                    group.AddMsiFile(msiName);
                                }
                                if (fullUi) { fullUiList.Add(msiName); }
                                break;
                            // Example: <msiPackage file="a.msi"/> followed by <feature name="Docs"
                            // install="FALSE"/> records a.msi → [Docs]. The install test ignores
                            // case, and features seen before any package, or without a name, are
                            // dropped.
                            case "feature":
                                string feature = "";
                                bool install = true;
                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name)
                                    {
                                        case "name":
                                            feature = reader.Value;
                                            break;
                                        case "install":
                                            if (reader.Value.ToLower() == "false") { install = false; }
                                            break;
                                    }
                                }
                                if (!string.IsNullOrEmpty(msiName) && !string.IsNullOrEmpty(feature))
                                {
                                    if (!install)
                                    {
                                        if (disabledFeatures.ContainsKey(msiName))
                                        {
                                            DisabledFeatures[msiName].Add(feature);
                                        }
                                        else
                                        {
                                            disabledFeatures.Add(msiName, new List<string>() { feature });
                                        }
                                    }
                                }
                                break;
                            // Flags use the name read so far, so name must precede them. A name
                            // derived later from source is not added to disabled, hidden or
                            // mandatoryList.
                            case "libraryManager":
                                string name = "";
                                string source = "";
                                string target = "";
                                string replaceLibManager = "";
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "name")
                                    {
                                        name = reader.Value;
                                    }
                                    if (reader.Name == "source")
                                    {
                                        // source is resolved against baseDir and normalised by
                                        // Util.ConvertPath.
                                        source = Util.ConvertPath( Path.Combine(baseDir, reader.Value ));
                                    }
                                    if (reader.Name == "customDir")
                                    {
                                        target = reader.Value;
                                    }
                                    // replace and remove share one value; when both are present,
                                    // the later attribute wins.
                                    if (reader.Name == "replace" || reader.Name == "remove")
                                    {
                                        replaceLibManager = reader.Value;
                                    }
                                    if (Enum.GetNames(typeof(PackageParameter)).Contains(reader.Name.ToLower()))
                                    {
                                        if (reader.Value.Contains("disabled"))
                                        {
                                            disabled.Add(name);
                                        }
                                        if (reader.Name.ToLower() == PackageParameter.hidden.ToString() && reader.Value.ToLower() == "true")
                                        {
                                            hidden.Add(name);
                                        }
                                        if (reader.Name.ToLower() == PackageParameter.mandatory.ToString() && reader.Value.ToLower() == "true")
                                        {
                                            mandatoryList.Add(name);
                                        }
                                    }
                                }
                                // Without a name attribute, the last segment of the source path is
                                // used as the name.
                                if (string.IsNullOrEmpty(name))
                                {
                                    name = Path.GetFileName(source);
                                }
                                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(source))
                                {
                                    // The library manager is kept only if the source directory
                                    // exists.
                                    if (Directory.Exists(source))
                                    {
                                        LibraryManager newLM = new LibraryManager(name, source, target, replaceLibManager, null);
                                        if (group != null)
                                        {
                                            group.AddLibraryManager(newLM);
                                        }
                                        else
                                        {
                                            libraryManagers.Add(newLM);
                                        }
                                    }
                                }
                                break;
                            // Inside group mode the directory goes to the open group; in any other
                            // mode it sets the global sharedDir.
                            case "sharedDir":
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "dir")
                                    {
                                        if (mode == "group")
                                        {
                                            if (group != null)
                                            {
                                                group.SharedDir = reader.Value;
                                            }
                                        }
                                        else
                                        {
                                            sharedDir = reader.Value;
                                        }
                                    }
                                }
                                break;
                            // Only x86 and x64 in exact case, and arm64 in any case (stored
                            // lowercase), are accepted; other values leave defaultPlatform
                            // unchanged.
                            case "platform":
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "default")
                                    {
                                        if (reader.Value == "x86")
                                        {
                                            defaultPlatform = reader.Value;
                                        }
                                        else if (reader.Value == "x64")
                                        {
                                            defaultPlatform = reader.Value;
                                        }
                                        else if (reader.Value.ToLower() == "arm64")
                                        {
                                            defaultPlatform = "arm64";
                                        }
                                    }
                                }
                                break;
                            // include and exclude only set the mode, which later <path msi> and
                            // <path msp> elements use to choose their list.
                            case "include":
                                mode = reader.Name;
                                break;
                            case "exclude":
                                mode = reader.Name;
                                break;
                            // Volume is accepted only after a positive Disk has been read, so Disk
                            // must come first. An entry is added only when a volume was taken, and
                            // the list is re-sorted so that later Disk references see the sorted
                            // order.
                            case "Media":
                                int mediaNumber = 0;
                                BitmapImage bitmap = null;
                                string mediaVolume = "";
                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name)
                                    {
                                        case "Disk":
                                            if (Util.IsNumber(reader.Value))
                                            {
                                                mediaNumber = Convert.ToInt32(reader.Value);
                                            }
                                            break;
                                        case "Volume":
                                            if (mediaNumber > 0)
                                            {
                                                mediaVolume = reader.Value;
                                            }
                                            break;
                                        case "Picture":
                                            if (File.Exists(Path.Combine(baseDir, reader.Value)))
                                            {
                                                try
                                                {
                                                    // A picture that fails to load leaves the bitmap
                                                    // null; the Media entry is still added.
                                                    bitmap = new BitmapImage(new Uri(Path.Combine(baseDir, reader.Value)));
                                                }
                                                catch (Exception) { };
                                            }
                                            break;
                                    }
                                }
                                if (!string.IsNullOrEmpty(mediaVolume))
                                {
                                    Media.Add(new Media(mediaNumber, mediaVolume, bitmap));
                                    Media.Sort();
                                }
                                break;
                            case "CopyFolder":
                                string copyPackage = "";
                                string copyTarget = "";
                                string copySource = "";
                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name)
                                    {
                                        case "source":
                                            copySource = reader.Value;
                                            break;
                                        case "package":
                                            copyPackage = reader.Value;
                                            break;
                                        case "target":
                                            copyTarget = reader.Value;
                                            break;
                                    }
                                }
                                if ((!string.IsNullOrEmpty(copySource)) && (!string.IsNullOrEmpty(copyTarget)) && (!string.IsNullOrEmpty(copyPackage)))
                                {
                                    copyFolders.Add(new CopyFolder(copyPackage, copyTarget, copySource));
                                }
                                break;
                            // Both elements share this parsing; the element name only chooses the
                            // type. A run is kept only when it has both a path and a package.
                            case "postrun":
                            case "prerun":
                                pre_or_post_run_type type = pre_or_post_run_type.pre;
                                string corresponding_msi = "";
                                string path = "";
                                string param = "";
                                bool ignore_return = false;
                                bool wait = true;
                                if (reader.Name == "postrun")
                                {
                                    type = pre_or_post_run_type.post;
                                }
                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name)
                                    {
                                        case "package":
                                            corresponding_msi = reader.Value;
                                            break;
                                        case "prerun":
                                        case "run":
                                            string tempPath = reader.Value;
                                            // A postrun path starting with [targetdir] is kept
                                            // unresolved. Other paths starting with "[" are
                                            // expanded through Util.ResolvePathVariables, and the
                                            // rest are taken relative to baseDir.
                                            if (!((tempPath.StartsWith("[targetdir]") && (type == pre_or_post_run_type.post))))
                                            {
                                                if (tempPath.StartsWith("["))
                                                {
                                                    path = Util.ConvertPath(Util.ResolvePathVariables(tempPath));
                                                }
                                                else
                                                {
                                                    path = Util.ConvertPath(Path.Combine(baseDir, tempPath));
                                                }
                                                // If the exact file is missing, the first match for
                                                // its file name in the same folder found by
                                                // Util.GetFilesFromFolder is used; with no match,
                                                // the missing path is kept.
                                                if (!File.Exists(path))
                                                {
                                                    string[] pathArr = Util.GetFilesFromFolder(Path.GetDirectoryName(path), Path.GetFileName(path), false);
                                                    if (pathArr.Length > 0)
                                                    {
                                                        path = pathArr[0];
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                path = tempPath;
                                            }
                                            break;
                                        case "parameter":
                                            param = reader.Value;
                                            break;
                                        case "wait":
                                            if (reader.Value == "false")
                                            {
                                                wait = false;
                                            }
                                            break;
                                        case "ignore_return":
                                            if (reader.Value == "true")
                                            {
                                                ignore_return = true;
                                            }
                                            break;
                                    }
                                }
                                if (!(string.IsNullOrEmpty(path) || string.IsNullOrEmpty(corresponding_msi)))
                                {
                                    pre_or_post_runs.Add(new Pre_or_post_run(type, path, param, corresponding_msi, wait, ignore_return));
                                }
                                break;
                            // Each attribute of a path element is handled on its own, and one path
                            // element may carry several of them.
                            case "path":
                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name)
                                    {
                                        case "msi":
                                            // msi and msp entries are added only inside include or
                                            // exclude mode; in any other mode they are ignored.
                                            if (mode == "include")
                                            {
                                                includes.Add(Util.ConvertPath(reader.Value));
                                            }
                                            else if (mode == "exclude")
                                            {
                                                excludes.Add(Util.ConvertPath(reader.Value));
                                            }
                                            break;
                                        case "msp":
                                            if (mode == "include")
                                            {
                                                includes.Add(Util.ConvertPath(reader.Value));
                                            }
                                            else if (mode == "exclude")
                                            {
                                                excludes.Add(Util.ConvertPath(reader.Value));
                                            }
                                            break;
                                        // The value is stored without a check; getExternalBitmaps
                                        // and getBillboardBitmaps later combine it with baseDir.
                                        case "graphics":
                                            bitmapPath = Util.ConvertPath(reader.Value);
                                            break;
                                        case "license":
                                            // The folder is accepted only if it contains
                                            // License_eng.rtf; otherwise licenseDir keeps its
                                            // previous value.
                                            string licensePath = Path.Combine(baseDir, Util.ConvertPath(reader.Value));
                                            if (File.Exists(Path.Combine(licensePath, "License_eng.rtf")))
                                            {
                                                licenseDir = licensePath;
                                            }
                                            break;
                                        // Kept only if the resolved file exists. A pre-run from
                                        // artifactinfo that passes getPrerunFromArtifactInfo
                                        // replaces it after parsing.
                                        case "prerun":
                                            string prePath = reader.Value;
                                            if (prePath.StartsWith("["))
                                            {
                                                prePath = Util.ConvertPath(Util.ResolvePathVariables(prePath));
                                            }
                                            else
                                            {
                                                prePath = Util.ConvertPath(Path.Combine(baseDir, prePath));
                                            }
                                            if (File.Exists(prePath))
                                            {
                                                prerun = prePath;
                                            }
                                            break;
                                        case "prerunparam":
                                            prerunparam = reader.Value;
                                            break;
                                    }
                                }
                                break;
                        }

                        break;
                    // read endelement
                    case XmlNodeType.EndElement:
                        switch (mode)
                        {
                            case "group":
                                if (group != null)
                                {
                                    groups.Add(group);
                                    group = null;
                                    mode = "";
                                }
                                break;
                            case "groupTitle":
                                mode = "group";
                                break;
                        }
                        
                        break;

                    // Text is used only for titles: the product title becomes setupTitle, and a
                    // group title is written to the open group.
                    case XmlNodeType.Text:
                        switch (mode)
                        {
                            case "productTitle":
                                setupTitle = reader.Value;
                                break;
                            case "groupTitle":
                                if (group != null)
                                {
                                    group.Title = reader.Value;
                                }
                                break;
                        }
                        
                        break;
                }
            }
        }

    }

}
