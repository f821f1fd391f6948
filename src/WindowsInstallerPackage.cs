/*
 * Base class for Windows Installer packages. At construction it gathers what is needed to decide
 * what to do with one package: its properties, product code, installed state on this machine, disk
 * space, platform, default request and the products listed for removal. Derived classes supply the
 * data through getProperties, getPlatform, getDiskSpace and getInstallPrio, which the constructor
 * calls in a fixed order. Installed state is read through the WixToolset DTF ProductInstallation
 * API, including related products found by upgrade code. Helpers run copy folders, pre- and
 * post-runs and the uninstalls of replaced products, each stopping at the first failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WixToolset.Dtf.WindowsInstaller;

namespace SetupBootstrapper
{
    public abstract class WindowsInstallerPackage : MSIInstallation
    {
        protected string file;
        protected State installState;
        protected InstallUIOptions uiOptions;
        public bool SilentRun;
        protected int installPrio;
        protected Log installLog;
        protected string productCode;
        protected long necessaryDiskSpace;
        private List<InstalledProduct> packagesToUninstall;
        private string platform;
        protected Request request;
        protected Dictionary<MSIProperty, string> properties;
        /// <summary>
        /// Set when the product code is installed, or when productAlreadyUpgraded finds a newer
        /// related product.
        /// </summary>
        private bool alreadyInstalled;
        private Version installedVersion = new Version("0.0.0.0");
        protected string installedLocation = "";
        protected string userSid;
        protected Version version;
        protected bool defaultDisabled;
        protected List<CustomDir> customDirs;
        private bool alreadyUpgraded = false;
        private ProductInstallation oldVersionToUpgrade;
        protected List<CopyFolder> copyFolders;
        protected List<Pre_or_post_run> pre_or_post_runs;

        public WindowsInstallerPackage(string file, InstallUIOptions uiOptions, Log log, string removes = "")
        {
            this.file = file;
            SilentRun = false;
            this.uiOptions = uiOptions;
            // Only Silent sets SilentRun; Reduced is also run with Silent UI options, but
            // SilentRun stays false.
            if (uiOptions == InstallUIOptions.Silent)
            {
                SilentRun = true;
            }
            else if(uiOptions == InstallUIOptions.Reduced)
            {
                this.uiOptions = InstallUIOptions.Silent;
            }
            // All four abstract overrides run here, before the derived class's constructor body;
            // getInstallPrio runs even before getProperties, so it cannot use properties.
            this.installPrio = getInstallPrio();
            this.installLog = log;
            // getProperties must fill properties (product code, name, upgrade code) and version,
            // because getProductCode and getProductInfo read them next.
            getProperties();
            productCode = getProductCode();
            getProductInfo();
            this.necessaryDiskSpace = getDiskSpace();
            this.platform = getPlatform();
            // setDefaultRequest switches on installState, so it must follow getProductInfo.
            this.request = setDefaultRequest();
            copyFolders = new List<CopyFolder>();
            pre_or_post_runs = new List<Pre_or_post_run>();
            // removes is a comma-separated list of product codes; only those installed now are
            // kept.
            packagesToUninstall = getPackagesToUninstall(removes);
        }

        /// <summary>
        /// get file
        /// </summary>
        public string PackageFile
        {
            get
            {
                return file;
            }
        }

        public State Installstate
        {
            get
            {
                return installState;
            }
        }

        public int InstallPrio
        {
            get
            {
                return this.installPrio;
            }
            set
            {
                // The priority can only be lowered: from 5, setting 3 gives 3, while setting 7
                // leaves 5.
                if (value < this.installPrio)
                {
                    this.installPrio = value;
                }
            }
        }

        public long NecessaryDiskSpace
        {
            get
            {
                return necessaryDiskSpace;
            }
        }

        public string Platform
        {
            get
            {
                return platform;
            }
        }

        /// <summary>
        /// get request
        /// </summary>
        public Request Request
        {
            get
            {
                return request;
            }
        }

        public Dictionary<MSIProperty, string> Properties
        {
            get
            {
                return properties;
            }
        }

        public string Title
        {
            get
            {
                return Name;
            }
        }

        public Version InstalledVersion
        {
            get
            {
                return installedVersion;
            }
        }

        public string InstalledLocation
        {
            get
            {
                return installedLocation;
            }
        }

        public Version Version
        {
            get
            {
                return version;
            }
        }

        protected string sourceDir
        {
            get
            {
                // The source directory is the parent folder of the package file.
                return Directory.GetParent(this.PackageFile).FullName;
            }
        }

        public List<CustomDir> CustomDirs
        {
            get
            {
                return customDirs;
            }
        }

        public ProductInstallation OldVersionToUpgrade
        {
            get
            {
                return oldVersionToUpgrade;
            }
        }

        /// <summary>
        /// Maps the install state to the request first proposed for the package. Installing is
        /// proposed only for an absent MSIPackage or LibraryManager that is not disabled by default
        /// and is not an update package.
        /// </summary>
        protected Request setDefaultRequest()
        {
            switch (Installstate)
            {
                case State.Absent:
                    bool update = false;
                    if (this is MSIPackage)
                    {
                        MSIPackage package = this as MSIPackage;
                        update = package.Update;
                    }
                    if (defaultDisabled || update)
                    {
                        return Request.ignore;
                    }
                    else if (this is MSIPackage || this is LibraryManager)
                    {
                        return Request.install;
                    }
                    else
                    {
                        return Request.ignore;
                    }
                // Newer means the package is newer than what is installed, or an older related
                // version was found; it is proposed as an update unless disabled by default.
                case State.Newer:
                    if (defaultDisabled)
                    {
                        return Request.ignore;
                    }
                    else
                    {
                        return Request.update;
                    }
                case State.Older:
                    // Older means the installed version is above the package; this,
                    // AlreadyUpgraded and Same all report that the product is already present.
                    return Request.already;
                case State.AlreadyUpgraded:
                    return Request.already;
                case State.Same:
                    return Request.already;
                case State.Unknown:
                    return Request.ignore;
                default:
                    return Request.ignore;
            }

        }

        public string CompressedGuid
        {
            get
            {
                // Builds the packed form of the product code from its five dash-separated groups;
                // the first three go through Util.ReverseString and the last two are swapped pair
                // by pair.
                string[] components = productCode.Split(new char[] { '-' });
                string result = Util.ReverseString(components[0]) + Util.ReverseString(components[1]) + Util.ReverseString(components[2]);

                result += swapTwoChars(components[3]) + swapTwoChars(components[4]);
                return result;
            }
        }

        private string swapTwoChars(string group)
        {
            String swapped = "";
            // Each two-character pair is swapped: "6789AB" becomes "7698BA". With an odd length
            // the last character is dropped, so "ABC" gives "BA".
            for (int c = 0; c <= ((group.Length / 2) - 1); c++)
            {
                String twochars = group.Substring(c * 2, 2);
                swapped += twochars.Substring(1, 1) + twochars.Substring(0, 1);
            }
            return swapped;
        }

        private void getProductInfo()
        {
            // The lookup uses the product code as stored in properties, braces included.
            ProductInstallation productToCheck = new ProductInstallation(properties[MSIProperty.ProductCode]);
            alreadyInstalled = productToCheck.IsInstalled;

            //if product is not installed, look for a newer version of that package
            ProductInstallation newProduct = productAlreadyUpgraded(productToCheck);
            // When a newer related product exists, its user SID, version and location are reported
            // in place of this product code's.
            if (newProduct != null)
            {
                productToCheck = newProduct;
            }

            userSid = productToCheck.UserSid;
            // The SID is replaced only while the checked product is installed, and then by the
            // last entry in AllProducts with the same product name.
            foreach (ProductInstallation p in ProductInstallation.AllProducts)
            {
                if (productToCheck.IsInstalled && p.ProductName == productToCheck.ProductName)
                {
                    userSid = p.UserSid;
                }
            }

            // Version and location are copied only for an installed product; otherwise the
            // defaults remain.
            if (alreadyInstalled)
            {
                this.installedVersion = productToCheck.ProductVersion;
                this.installedLocation = productToCheck.InstallLocation;
            }

            // Passing null compares against the package's own version.
            installState = CheckInstallState(null);
        }

        private ProductInstallation productAlreadyUpgraded(ProductInstallation product)
        {
            ProductInstallation newProduct = null;

            //check if product is for real upgradable MSI
            if (!alreadyInstalled && this is MSIPackage)
            {
                // Only MSIPackage instances whose product code is not installed search their
                // upgrade family. With package 2.0 and related 1.0 then 3.0, 1.0 becomes
                // oldVersionToUpgrade and 3.0 marks the package as already upgraded; once a newer
                // product is found, only related products above it are examined.
                foreach (ProductInstallation p in ProductInstallation.GetRelatedProducts(properties[MSIProperty.UpgradeCode]))
                {
                    if (p.ProductVersion != null)
                    {
                        if (newProduct == null || p.ProductVersion > newProduct.ProductVersion)
                        {
                            if (p.ProductVersion > this.version)
                            {
                                alreadyInstalled = true;
                                newProduct = p;
                                alreadyUpgraded = true;
                            }
                            else if (p.ProductVersion < this.version)
                            {
                                oldVersionToUpgrade = p;
                            }
                        }
                    }
                }
            }
            return newProduct;
        }

        private string getProductCode()
        {
            // Strips the braces, so "{A-B}" becomes "A-B"; CompressedGuid relies on this form.
            string prodCode = properties[MSIProperty.ProductCode].Replace("{", "");
            return prodCode.Replace("}", "");
        }

        public override string Name
        {
            get
            {
                string name;
                // Replace removes every occurrence of the two fixed prefixes, not only a leading
                // one.
                name = properties[MSIProperty.ProductName].Replace("Ralleria ", "");
                return name.Replace("Cytador ", "");
            }
        }

        /// <summary>
        /// Compares the installed version with the package version, or with patchVersion when one
        /// is given.
        /// </summary>
        protected State CheckInstallState(Version patchVersion)
        {
            if (alreadyInstalled)
            {
                Version installedVersionLocal = installedVersion;
                if (installedVersionLocal.Revision == -1)
                {
                    installedVersionLocal = new Version(installedVersionLocal.Major, installedVersionLocal.Minor, installedVersionLocal.Build, 0);
                }

                Version versionLocal = version;
                if (patchVersion != null)
                {
                    versionLocal = patchVersion;
                }

                if (versionLocal.Revision == -1)
                {
                    versionLocal = new Version(versionLocal.Major, versionLocal.Minor, versionLocal.Build, 0);
                }

                // AlreadyUpgraded is returned only when the higher installed version came from a
                // related product found by upgrade code.
                if (installedVersionLocal > versionLocal)
                {
                    if(alreadyUpgraded)
                    {
                        return State.AlreadyUpgraded;
                    }
                    return State.Older;
                }
                else if (installedVersionLocal < versionLocal)
                {
                    return State.Newer;
                }
                else if (installedVersionLocal == versionLocal)
                {
                    return State.Same;
                }
                else
                {
                    return State.Unknown;
                }
            }
            else if(oldVersionToUpgrade != null)
            {
                // Nothing with this product code is installed, but an older related version is, so
                // the package counts as Newer and is offered as an update.
                return State.Newer;
            }
            else
            {
                return State.Absent;
            }
        }
        
        private List<InstalledProduct> getPackagesToUninstall(string removes)
        {
            List<InstalledProduct> returnList = new List<InstalledProduct>();
            // Empty entries are dropped, so "A,,B" yields two codes and the default empty string
            // yields none.
            string[] packages = removes.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string package in packages)
            {
                // Braces are added around each code for the lookup, and products that are not
                // installed are skipped.
                ProductInstallation prodToUninstall = new ProductInstallation(Util.SurroundWith(package, "{", "}"));
                if (prodToUninstall.IsInstalled)
                {
                    InstalledProduct instPac = new InstalledProduct(prodToUninstall, installLog);
                    returnList.Add(instPac);
                }
            }
            return returnList;
        }

        /// <summary>
        /// Builds a multi-line description of the package for the setup log, one "name: value" line
        /// per field, then the replaced products and the pre- and post-runs.
        /// </summary>
        public virtual string WriteLog()
        {
            string log = "\r\nmsi Package: " + Name;
            if (this is LibraryManager)
            {
                log = "\r\nSLM Package: " + Name;
            }
            log += "\r\n-----------------------------------------------------------";
            log += "\r\ncancel: " + cancel;
            log += "\r\ndefaultDisabled: " + defaultDisabled;
            log += "\r\nfile: " + file;
            log += "\r\ninstalledLocation: " + installedLocation;
            log += "\r\ninstalledVersion: " + installedVersion;
            log += "\r\ninstallPrio: " + installPrio;
            log += "\r\ninstallState: " + installState;
            log += "\r\nnecessaryDiskSpace: " + necessaryDiskSpace;
            log += "\r\nplatform: " + platform;
            log += "\r\nproductCode: " + productCode;
            // The dictionary indexer needs both VERSION and BUILD in properties, or this throws.
            log += "\r\nVERSION: " + properties[MSIProperty.VERSION];
            log += "\r\nBUILD: " + properties[MSIProperty.BUILD];
            log += "\r\nrequest: " + request;
            log += "\r\nsourceDir: " + sourceDir;
            log += "\r\nuiOptions: " + uiOptions;
            log += "\r\nversion: " + version;
            log += "\r\npackages to uninstall: ";
            foreach (InstalledProduct prod in packagesToUninstall)
            {
                log += "\r\n" + prod.Name;
            }
            log += "\r\npre- and postruns: ";
            foreach (Pre_or_post_run run in pre_or_post_runs)
            {
                log += "\r\n - " + run.Log_info;
            }
            return log;
        }


        public bool X86X64PlatformPairAvail
        {
            get
            {
                // Fallback names, checked when neither platform rule below applies.
                string validX86 = "platformdepending";
                string validX64 = "platformdepending2";

                // For x64 "C:\p\Tool_64bit.msi" the candidates are "C:\p\Tool.msi" and
                // "C:\p\Tool_32bit.msi".
                if (Platform == "x64" && PackageFile.Contains("_64bit"))
                {
                    validX86 = PackageFile.Replace("_64bit", "");
                    validX64 = PackageFile.Replace("_64bit", "_32bit");
                }
                else if (Platform == "x86")
                {
                    // For x86 "C:\p\Tool.msi" the candidate is "C:\p\Tool_64bit.msi"; the second
                    // candidate changes only when the name contains "_32bit".
                    validX86 = PackageFile.Replace(".msi", "_64bit.msi");
                    if (PackageFile.Contains("_32bit"))
                    {
                        validX64 = PackageFile.Replace("_32bit.msi", "_64bit.msi");
                    }
                }
                if (File.Exists(validX86) || File.Exists(validX64))
                {
                    return true;
                }
                return false;
            }
        }

        public bool X64Arm64PlatformPairAvail
        {
            get
            {
                string validArm64 = "platformdepending";
                string validX64 = "platformdepending2";

                // Both candidates start from the name returned by Util.RemovePlatformExtension:
                // arm64 looks for that name and its "_64bit.msi" form, and x64 looks for its
                // "_Arm64.msi" and "_Arm64EC.msi" forms.
                if (Platform == "arm64")
                {
                    validArm64 = Util.RemovePlatformExtension(PackageFile);
                    validX64 = Util.RemovePlatformExtension(PackageFile).Replace(".msi", "_64bit.msi");
                }
                else if (Platform == "x64")
                {
                    validArm64 = Util.RemovePlatformExtension(PackageFile).Replace(".msi", "_Arm64.msi");
                    validX64 = Util.RemovePlatformExtension(PackageFile).Replace(".msi", "_Arm64EC.msi");
                }
                if (File.Exists(validArm64) || File.Exists(validX64))
                {
                    return true;
                }
                return false;
            }
        }

        public bool PlatformPairAvailable
        {
            get
            {
                // True when either pairing finds a sibling file for another platform next to this
                // package.
                return X64Arm64PlatformPairAvail || X86X64PlatformPairAvail;
            }
        }

        public void AddCopyFolder(CopyFolder copyFolder)
        {
            copyFolders.Add(copyFolder);
        }

        public void Add_pre_or_post_run(Pre_or_post_run pre_or_post_run)
        {
            this.pre_or_post_runs.Add(pre_or_post_run);
        }

        /// <summary>
        /// Copy folders run in list order before the post-runs; the first failing step ends the
        /// sequence and returns false.
        /// </summary>
        protected bool runCopyFolders_and_postruns()
        {
            foreach (CopyFolder copy in copyFolders)
            {
                if (!copy.Copy(this, installLog))
                {
                    return false;
                }
            }

            if (!run_pre_or_post_runs(pre_or_post_run_type.post))
            {
                return false;
            }
            return true;
        }

        protected abstract void getProperties();

        protected abstract string getPlatform();

        protected abstract long getDiskSpace();

        protected abstract int getInstallPrio();

        /// <summary>
        /// Runs only the entries of the given type, in list order, and stops at the first one that
        /// fails.
        /// </summary>
        protected bool run_pre_or_post_runs(pre_or_post_run_type type)
        {
            foreach (Pre_or_post_run run in pre_or_post_runs)
            {
                if (run.Type == type)
                {
                    // The handler is added on each call, so errors from a run go to this package's
                    // reportError.
                    run.ReportError += reportError;
                    if (!run.Run(this, installLog))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        protected bool uninstallReplacePackages()
        {
            bool result = true;
            foreach (InstalledProduct package in packagesToUninstall)
            {
                package.PackageStatusUpdate += statusUpdate;
                package.NewMsiMessage += msiMessage;
                package.MsiProgessUpdate += progressUpdate;
                package.ReportError += reportError;

                // Each replaced product is uninstalled with this package's UI options, its events
                // routed to this package's handlers, and the first failure returns false at once.
                result &= package.Uninstall(uiOptions, false);
                if (!result)
                {
                    return false;
                }
            }
            return result;
        }

    }
}
