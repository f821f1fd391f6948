/*
 * Holds one downloaded package file, its declared format and its lowercased parameters, and can
 * turn a zip package into the installer inside it. Unpack changes PackageFile, so every later
 * reader of it, Dispose included, sees the extracted installer instead of the zip.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using WixToolset.Dtf.Compression.Zip;

namespace SetupBootstrapper.Includes{
    public class DownloadedPackage{
        private string packageFile;
        private readonly string fileFormat;
        private Dictionary<PackageParameter,String> parameters;

        public string PackageFile{get{return this.packageFile;}}
        public string FileFormat {get{return this.fileFormat;}}
        public Dictionary<PackageParameter,String> Parameters {get{return this.parameters;}}
        
        public DownloadedPackage(string file, string fileFormat, Dictionary<PackageParameter,String> parameters){
            this.packageFile = file;
            this.fileFormat = fileFormat;
            this.parameters = parameters;
        }

        public void Dispose(){
            try{
                File.Delete(this.packageFile);
                // For the zip format the whole folder that contains PackageFile is removed; after
                // Unpack that is the extracted folder, not the download folder.
                if(this.fileFormat.ToLower() == "zip"){
                    if(Directory.Exists(Path.GetDirectoryName(this.packageFile)))
                        Directory.Delete(Path.GetDirectoryName(this.packageFile), true);
                }
            }catch(Exception){}
        }

        /// <summary>
        /// MSI and MSP files need no work and return true. A zip such as C:\dl\tool.zip is
        /// extracted to C:\dl\tool, the zip is deleted, and PackageFile becomes the first msi or
        /// msp there that Util.isUnixHidden does not flag. Any other extension, or a zip with no
        /// such installer, returns false, and in that case PackageFile still names the deleted zip.
        /// </summary>
        public bool Unpack(){
            if(Path.GetExtension(this.packageFile).ToLower() == ".msi" || Path.GetExtension(this.packageFile).ToLower() == ".msp")
                return true;
            if(Path.GetExtension(this.packageFile).ToLower() == ".zip"){
                string targetFolder = Path.Combine(Path.GetDirectoryName(this.packageFile), Path.GetFileNameWithoutExtension(this.packageFile));
                ZipInfo zipPackage= new ZipInfo(this.packageFile);
                zipPackage.Unpack(targetFolder);
                try{File.Delete(this.packageFile);}catch(Exception){}
                string[] installers = Util.GetFilesFromFolder(targetFolder, "*.msi|*.msp", false);
                string[] visibleInstallers = installers.Where(path => !Util.isUnixHidden(path)).ToArray();
                if(visibleInstallers != null && visibleInstallers.Length > 0){
                    this.packageFile = visibleInstallers[0];
                    return true;
                }  
            }   

            return false;
        }

        public bool IsParameterAvailable(PackageParameter parameter){
            return this.parameters.ContainsKey(parameter);
        }
        public bool IsParameterTrue(PackageParameter parameter){
            if(this.IsParameterAvailable(parameter)){
                // This is an exact match, relying on ArtifactInfo having lowercased the value.
                if(this.parameters[parameter] == "true"){
                    return true;
                }
            }
            return false;
        }
        public bool IsAnyParameterAvailable{
            get {
               if(this.parameters.Count() > 0){
                    return true;
                }
               return false;
            }
        }
    }
}
