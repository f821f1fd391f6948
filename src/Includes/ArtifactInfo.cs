/*
 * Reads an artifact description XML into a list of DownloadedPackage objects, a base folder, a
 * platform string and an optional prerun installer, then lets callers query, unpack, copy and
 * finally delete those packages. The constructor parses the file once, so every later query sees
 * only what that single read found. The order of calls matters: UnpackPackages repoints zip
 * packages at the installer inside their extracted folder, and SavePackages and writeSetupXml then
 * work from those new paths. Dispose removes the package files and the XML file, then deletes any
 * of their folders left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace SetupBootstrapper.Includes{
    public class ArtifactInfo{
        /// <summary>
        /// Set only from original-installer-path text that names an existing directory, otherwise
        /// null; SavePackages searches it for a fallback .config file.
        /// </summary>
        private string baseDir;
        private string platform;
        private List<DownloadedPackage> downloadedPackages;
        private readonly string xmlPath;
        /// <summary>
        /// Path of the last artifact whose file name contains vc_redist.; such a file is kept out
        /// of downloadedPackages and gets the fixed arguments stored in prerunparam.
        /// </summary>
        private string prerun;
        private string prerunparam;

        public string Basedir{get{return this.baseDir;}}
        public string Platform{get{return this.platform;}}
        public List<DownloadedPackage> DownloadedPackages {get{return this.downloadedPackages;}}
        public string Prerun{get{return this.prerun;}}
        public string Prerunparam{get{return this.prerunparam;}}


        /// <summary>
        /// Distinct folders to consider for cleanup: each existing folder that holds a package
        /// file, plus the XML file's folder, which is added without an existence check. It is
        /// rebuilt on every read, so once packages are disposed, folders they deleted no longer
        /// appear.
        /// </summary>
        private List<string> artifactFolders{
            get{
                var folders = new List<string>();
                foreach(DownloadedPackage downloadedPackage in this.downloadedPackages){
                    string folder = Path.GetDirectoryName(downloadedPackage.PackageFile);
                    if(Directory.Exists(folder) && !folders.Contains(folder))
                        folders.Add(Path.GetDirectoryName(downloadedPackage.PackageFile));
                }
                if(!string.IsNullOrEmpty(this.xmlPath)){
                    if(!folders.Contains(Path.GetDirectoryName(this.xmlPath)))
                        folders.Add(Path.GetDirectoryName(this.xmlPath));
                }
                return folders;
            }
        }


        /// <summary>
        /// Parsing happens here; a null, empty, missing or unreadable path leaves an empty package
        /// list and a null base folder, platform and prerun instead of throwing.
        /// </summary>
        public ArtifactInfo(string xmlPath){
            this.xmlPath = xmlPath;
            this.downloadedPackages = new List<DownloadedPackage>();
            this.readXmlFile(xmlPath);
        }
        private void readXmlFile(string xmlPath){
            if(!string.IsNullOrEmpty(xmlPath)){
                if(File.Exists(xmlPath)){
                    // Any exception while reading, from malformed XML to a failed Enum.Parse,
                    // lands in the empty catch and ends the read, keeping the packages and values
                    // collected so far.
                    try{
                        using(XmlTextReader reader = new XmlTextReader(xmlPath)){
                            // A null resolver stops the reader from fetching external DTDs or
                            // entities that the file refers to.
                            reader.XmlResolver = null;
                            // Holds the last recognised element name; end tags do not reset it,
                            // and unrecognised elements leave it unchanged, so text nodes are
                            // attributed to the most recent of the four names seen.
                            string currentElement = "";
                            while(reader.Read()){
                                switch(reader.NodeType){
                                    case XmlNodeType.Element:
                                        switch(reader.Name){
                                            case "installer-infos":
                                                currentElement = reader.Name;
                                                break;
                                            case "original-installer-path":
                                                currentElement = reader.Name;
                                                break;
                                            case "selected-platform":
                                                currentElement = reader.Name;
                                                break;
                                            case "artifacts":
                                                currentElement = reader.Name;
                                                break;
                                            // An artifact counts only while the last recognised
                                            // element is artifacts; artifact itself does not
                                            // change currentElement, so sibling artifacts all pass
                                            // this test.
                                            case "artifact":
                                                if(currentElement == "artifacts"){
                                                    string fileFormat = "";
                                                    string downloadPath = "";
                                                    var parameters = new System.Collections.Generic.Dictionary<PackageParameter,String>();
                                                    // Attribute names are lowercased before each
                                                    // comparison, and the PackageParameter test matches
                                                    // that lowercased name against the enum names as
                                                    // declared. Values are lowercased too, which
                                                    // IsParameterTrue relies on when it compares with
                                                    // "true".
                                                    while (reader.MoveToNextAttribute()) { // Read the attributes.
                                                        if (reader.Name.ToLower() == "file-format"){
                                                            fileFormat = reader.Value;
                                                        }else if(reader.Name.ToLower() == "download-output-path"){
                                                            downloadPath = reader.Value;
                                                        }else if(Enum.GetNames(typeof(PackageParameter)).Contains(reader.Name.ToLower())){
                                                            parameters.Add((PackageParameter) Enum.Parse(typeof(PackageParameter),reader.Name.ToLower()), reader.Value.ToLower());
                                                        }
                                                    }
                                                    // Artifacts with no download path, or whose file is
                                                    // not on disk, are dropped without notice.
                                                    if(!string.IsNullOrEmpty(downloadPath)){
                                                        if(File.Exists(downloadPath)){
                                                            // Example: C:\dl\VC_redist.x64.exe matches after
                                                            // lowercasing and becomes the prerun with /install
                                                            // /passive; if several files match, the last one
                                                            // wins. Any other file becomes a package unless
                                                            // Util.isUnixHidden flags it.
                                                            if(Path.GetFileName(downloadPath).ToLower().Contains("vc_redist.")){
                                                                this.prerun = downloadPath;
                                                                this.prerunparam = "/install /passive";
                                                            }else if(!Util.isUnixHidden(downloadPath)){
                                                                this.downloadedPackages.Add(new DownloadedPackage(downloadPath, fileFormat, parameters));
                                                            }
                                                        }
                                                    }
                                                    
                                                }
                                                break;
                                        }
                                        break;
                                    case XmlNodeType.Text:
                                        switch(currentElement){
                                            case "original-installer-path":
                                                // Text is taken only if it names an existing
                                                // directory, so a path that is not on disk leaves
                                                // baseDir as it was.
                                                if(Directory.Exists(reader.Value))
                                                    this.baseDir = reader.Value;
                                                break;
                                            case "selected-platform":
                                                // The raw text is passed through
                                                // Util.ConformPlatform before it is stored.
                                                this.platform = Util.ConformPlatform(reader.Value);
                                                break;
                                        }
                                        break;
                                    case XmlNodeType.EndElement: 
                                        break;
                                }
                            }
                        }
                    }catch(Exception){}
                }
            }
        }

        /// <summary>
        /// Matches by file name alone, ignoring case and folders: a package at C:\dl\Tool.MSI
        /// matches the argument D:\x\tool.msi. A zip package is compared by the zip's name before
        /// unpacking and by the chosen installer's name after.
        /// </summary>
        public bool isDownloaded(string packageFile){
            foreach(DownloadedPackage package in this.downloadedPackages){
                if(Path.GetFileName(package.PackageFile).ToLower() == Path.GetFileName(packageFile).ToLower()){
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The extension must include the leading dot, as Path.GetExtension returns it, for example
        /// ".msi"; case is ignored, and full paths are returned in list order.
        /// </summary>
        public List<string> GetPackages(string extension){
            var packageFiles = new List<string>();
            foreach(DownloadedPackage package in this.downloadedPackages){
                if(Path.GetExtension(package.PackageFile).ToLower() == extension.ToLower()){
                    packageFiles.Add(package.PackageFile);
                }
            }
            return packageFiles;
        }
        
        /// <summary>
        /// Each package unpacks in place, and zip packages are repointed to the installer found
        /// inside; an exception from an extraction stops the loop and propagates to the caller.
        /// </summary>
        public void UnpackPackages(){
            foreach(DownloadedPackage package in this.downloadedPackages){
                package.Unpack();
            }
        }

        /// <summary>
        /// With condition true this returns the file names of packages whose stored value for the
        /// parameter is exactly "true"; with condition false it returns those whose stored value is
        /// anything else. Packages that lack the parameter appear in neither list.
        /// </summary>
        public List<string> ParameterList(PackageParameter parameter, bool condition){
           var fileNames = new List<string>();
           foreach(DownloadedPackage package in this.downloadedPackages){
                if(package.IsParameterAvailable(parameter) && package.IsParameterTrue(parameter) == condition){
                    fileNames.Add(Path.GetFileName(package.PackageFile));
                }
            } 
            return fileNames;
        }

        /// <summary>
        /// Builds an output tree: packages go under targetfolder\Installer, the running assembly
        /// and a .config file go into targetfolder, and the package list goes into
        /// targetfolder\Installer Data\setup.xml. Existing files are overwritten. Any exception, or
        /// a failed XML write, returns false and leaves the files copied so far in place.
        /// </summary>
        public bool SavePackages(string targetfolder){
            try{
                // create Installer folder
                string targetInstallerFolder = Path.Combine(targetfolder, "Installer");
                if(!Directory.Exists(targetInstallerFolder))
                    Directory.CreateDirectory(targetInstallerFolder);
                // copy files to installer folder
                foreach(DownloadedPackage package in this.downloadedPackages){
                    // The branch follows the file-format attribute, not the extension. After
                    // UnpackPackages a zip package's PackageFile lies inside its extracted folder,
                    // so the top-level files of that folder are copied into Installer\<folder
                    // name>; subfolders are not copied.
                    if(package.FileFormat.ToLower() == "zip"){
                        // copy the unpacked package folder
                        DirectoryInfo packageFolder = new DirectoryInfo(Path.GetDirectoryName(package.PackageFile));
                        string targetPackageFolder = Path.Combine(targetInstallerFolder, packageFolder.Name);
                        if(!Directory.Exists(targetPackageFolder))
                            Directory.CreateDirectory(targetPackageFolder);
                        foreach(string file in Directory.GetFiles(Path.GetDirectoryName(package.PackageFile))){
                            System.IO.File.Copy(file, Path.Combine(targetPackageFolder, Path.GetFileName(file)), true);
                        }
                    }else{
                        System.IO.File.Copy(package.PackageFile, Path.Combine(targetInstallerFolder,Path.GetFileName(package.PackageFile)), true);
                    }
                }
                // copy setup exe and config
                string setupFile = System.Reflection.Assembly.GetExecutingAssembly().Location;
                if(System.IO.File.Exists(setupFile)){
                    System.IO.File.Copy(setupFile, Path.Combine(targetfolder,Path.GetFileName(setupFile)), true);
                    // Prefers <assembly>.config next to the running assembly; if that file is
                    // absent, it falls back to the first .config file that Util.GetFilesFromFolder
                    // returns for baseDir, then copies whichever path exists.
                    string configFile = setupFile+".config";
                    if(!System.IO.File.Exists(configFile)){
                        string[] config_files = Util.GetFilesFromFolder(this.baseDir, ".config", false);
                        if(config_files.Count() >= 1)
                            configFile = config_files[0];
                    }
                    if(!string.IsNullOrEmpty(configFile)){
                        if(System.IO.File.Exists(configFile))
                            System.IO.File.Copy(configFile, Path.Combine(targetfolder,Path.GetFileName(configFile)), true);
                    }
                }
                // write package list
                if(!this.writeSetupXml(targetfolder))
                    return false;
             }catch{
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes &lt;Setup&gt;&lt;include&gt; with one msiPackage element for each package that
        /// has at least one parameter. The file attribute holds the bare file name, and each
        /// parameter becomes an attribute named after its enum member. Packages without parameters
        /// are left out, and any exception returns false.
        /// </summary>
        private bool writeSetupXml(string targetfolder){
            try{
                // create Installer Data folder
                string targetDataFolder = Path.Combine(targetfolder, "Installer Data");
                if(!Directory.Exists(targetDataFolder))
                    Directory.CreateDirectory(targetDataFolder);
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = "    ";
                settings.NewLineOnAttributes = false;
                using(XmlWriter writer = XmlWriter.Create(Path.Combine(targetDataFolder, "setup.xml"), settings)){
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Setup");
                    writer.WriteStartElement("include");
                    foreach(DownloadedPackage package in this.downloadedPackages){
                        if(package.IsAnyParameterAvailable){
                            writer.WriteStartElement("msiPackage");
                            writer.WriteAttributeString("file", Path.GetFileName(package.PackageFile));
                            foreach(KeyValuePair<PackageParameter,String> parameter in package.Parameters){
                                writer.WriteAttributeString(parameter.Key.ToString(), parameter.Value);
                            }
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                return true;
            }catch{
                return false;
            }
        }

        /// <summary>
        /// Order matters: package files are deleted first and the XML file next, so the folders
        /// that artifactFolders then lists can be empty and removed. A folder that still holds
        /// other files is kept, and any exception ends the cleanup silently.
        /// </summary>
        public void Dispose(){
            try{
                foreach(DownloadedPackage downloadedPackage in this.downloadedPackages){
                    downloadedPackage.Dispose();
                }
                if(!string.IsNullOrEmpty(this.xmlPath)){
                    File.Delete(this.xmlPath);
                }
                // delete artifactFolders, if empty
                foreach(string folder in this.artifactFolders){
                    if(Directory.Exists(folder))
                        if(Util.DirectoryIsEmpty(folder))
                             Directory.Delete(folder, true);
                }
            }catch(Exception){}
        }
    }
}
