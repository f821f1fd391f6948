/*
 * Copies or extracts a source path, located relative to an installer package, into a target
 * folder, but only for packages whose file name matches a wildcard pattern. Copy runs the steps in
 * a fixed order: it matches the pattern, resolves the source against the package's directory, and
 * resolves the target by expanding path variables, substituting [INSTALLDIR], checking validity
 * and deleting any existing target folder. Only then does it copy. The resolve methods overwrite
 * the source and target fields, so a second Copy call on the same object starts from the already
 * resolved paths. A failing step logs a message and makes Copy return false.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using WixToolset.Dtf.WindowsInstaller;
using WixToolset.Dtf.Compression.Zip;

namespace SetupBootstrapper
{
    public class CopyFolder
    {
        #region [ privates ]

        /// <summary>
        /// Wildcard pattern for the file name of the package that triggers this copy.
        /// DependsOnPackage matches it case-insensitively against the whole name.
        /// </summary>
        private string packageFile;
        /// <summary>
        /// Holds the raw target path until resolveTargetFolder replaces it with the expanded,
        /// substituted path.
        /// </summary>
        private string target;
        /// <summary>
        /// Relative to the depending package's folder until resolveSourceFolder turns it into a
        /// full path. It may name a directory, a file, a .zip archive, or a directory path that
        /// contains ".zip".
        /// </summary>
        private string source;

        #endregion

        public CopyFolder(string packageFile, string target, string source)
        {
            this.packageFile = packageFile;
            this.target = target;
            this.source = source;
        }

        /// <summary>
        /// Path variables are expanded before the [INSTALLDIR] token is replaced, matched in any
        /// letter case. The existing target folder is then deleted, so a successful copy replaces
        /// the old contents rather than merging into them.
        /// </summary>
        private bool resolveTargetFolder(WindowsInstallerPackage dependingPackage, Log log)
        {
            target = Util.ResolvePathVariables(target);

            if (target.ToUpper().Contains("[INSTALLDIR]")) {
                target = Util.ReplaceCaseInsensitive(target, "[INSTALLDIR]", installDir(dependingPackage));
            }

            if (!Util.IsValidFilePath(target))
            {
                log.Write("CopyFolder: failed! target directory not valid: " + target);
                return false;
            }
            if (!cleanupTargetFolder(log)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the package's InstalledLocation unless it is an empty string. In that case it asks
        /// the installed product registered under the package's ProductCode for its
        /// InstallLocation.
        /// </summary>
        private string installDir(WindowsInstallerPackage package)
        {
            string tdir = package.InstalledLocation;
            if (package.InstalledLocation == "")
            {
                ProductInstallation pi = new ProductInstallation(package.Properties[MSIProperty.ProductCode]);
                tdir = pi.InstallLocation;
            }
            return tdir;
        }
        /// <summary>
        /// Path.Combine returns source unchanged when it is already rooted, so an absolute source
        /// ignores the package directory. The check passes for a directory with read access or for
        /// any existing file.
        /// </summary>
        private bool resolveSourceFolder(WindowsInstallerPackage dependingPackage, Log log)
        {
            string packageDir = Path.GetDirectoryName(dependingPackage.PackageFile);
            source = Path.Combine(packageDir, source);
            source = Path.GetFullPath(source);

            if ((Util.IsDirectory(source) && Util.HasReadAccessToFolder(source)) || File.Exists(source)) {
                return true;
            }

            log.Write("CopyFolder: failed! no read access or missing sourcefolder: " + source);
            return false;
        }
        /// <summary>
        /// A missing target counts as success. An existing one is deleted recursively, and any
        /// exception from the delete is logged and returned as false.
        /// </summary>
        private bool cleanupTargetFolder(Log log)
        {
            bool returnValue;

            if (Directory.Exists(target))
            {
                try
                {
                    Directory.Delete(target, true);
                    returnValue = true;
                }
                catch (Exception)
                {
                    log.Write("CopyFolder: delete old target directory failed! : " + target);
                    returnValue = false;
                }
            }
            else
            {
                return true;
            }
            return returnValue;
        }

        #region [ public ]

        public bool DependsOnPackage(WindowsInstallerPackage dependingPackage)
        {
            // The pattern is matched against the whole file name: '*' stands for any run of
            // characters, '?' for one, and all else is literal. For example, "App*.msi" matches
            // "App_1.2.msi" but not "MyApp.msi".
            string pattern_packageFile = "^" + Regex.Escape(packageFile).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            // Only the file name of the package is compared, never its directory.
            if (Regex.IsMatch(System.IO.Path.GetFileName(dependingPackage.PackageFile), pattern_packageFile, RegexOptions.IgnoreCase))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns false both when the package does not match and when a step fails. Only step
        /// failures are logged.
        /// </summary>
        public bool Copy(WindowsInstallerPackage dependingPackage, Log log)
        {
            if (!DependsOnPackage(dependingPackage))
            {
                return false;
            }
            if (!resolveSourceFolder(dependingPackage, log))
            {
                return false;
            }
            if (!resolveTargetFolder(dependingPackage, log))
            {
                return false;
            }
            if (!copyToTarget(log))
            {
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Branch order decides the mode. A source ending in ".zip" is unpacked whole, and any
        /// other non-directory is copied as a file. A directory path containing ".zip" is split
        /// into an archive and an inner path; otherwise the directory is copied recursively. Any
        /// exception is logged and returned as false.
        /// </summary>
        private bool copyToTarget(Log log)
        {
            try
            {
                if (Path.GetExtension(source).ToLower() == ".zip")
                {
                    ZipInfo zipInfo = new ZipInfo(source);
                    zipInfo.Unpack(target);
                }
                else if (!Util.IsDirectory(source))
                {
                    // cleanupTargetFolder only deletes directories, so an existing file at target
                    // makes File.Copy throw, and the catch turns that into false.
                    File.Copy(source, target);
                }
                else if (source.ToLower().Contains(".zip"))
                {
                    //is a zip file content path
                    string[] zip_and_path = Regex.Split(source, @"\.zip", RegexOptions.IgnoreCase);
                    string zipPath = zip_and_path[0] + ".zip";
                    char[] charsToTrim = { '/', '\\' };
                    string zipContantPath = zip_and_path[1].TrimEnd(charsToTrim).TrimStart(charsToTrim);
                    // An empty inner path skips extraction, and the method goes on to log success.
                    if (!string.IsNullOrEmpty(zipPath) && !string.IsNullOrEmpty(zipContantPath) && Util.UnzipFolder(zipPath, zipContantPath, target) == false)
                    {
                        log.Write("CopyFolder: failed to extract " + source + " to " + target);
                        return false;
                    }
                }
                else if (Util.IsDirectory(source) && !Util.DirectoryCopy(source, target, true))
                {
                    log.Write("CopyFolder: failed to copy " + source + " to " + target);
                    return false;
                }

                // Every branch that did not return false ends here.
                log.Write("CopyFolder: source: " + source + " copied successfully to " + target);
                return true;
            }
            catch (Exception)
            {
                log.Write("CopyFolder: failed to copy " + source + " to " + target);
                return false;
            }
        }
    }
}
