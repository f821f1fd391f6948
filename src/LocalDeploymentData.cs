/*
 * Decides which transforms inside an MSI patch apply to a given MSI package, and holds plain
 * settings for a silent run. MSIPatch keeps a patch file with its version and opens it as an
 * MSPPackage when built. GetValidTransforms reads the list of transforms from the patch summary,
 * extracts each one to a temporary file and hands it to isTransformValid. That check compares the
 * transform summary's product code, upgrade code and version against the MSI package's properties,
 * and the temporary file is deleted afterwards. RunSilentOptions is a set of settable properties
 * with no logic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using WixToolset.Dtf.WindowsInstaller;
using WixToolset.Dtf.WindowsInstaller.Package;

namespace SetupBootstrapper
{
    public class MSIPatch
    {
        private string url;
        public string MspFile
        {
            get { return mspFile; }
        }

        private string mspFile;
        private System.Version version;
        public System.Version Version
        {
            get { return version; }
        }

        public string Name
        {
            get { return package.Name;}
        }

        private MSPPackage package;

        /// <summary>
        /// The package is opened at once with silent UI and a log named "patch", so Name works
        /// right after construction; url is only stored.
        /// </summary>
        public MSIPatch(string url, string file, System.Version version)
        {
            this.url = url;
            this.mspFile = file;
            this.version = version;
            this.package = new MSPPackage(file, InstallUIOptions.Silent, new Log("patch"));
        }


        /// <summary>
        /// Returns the passing transform names in the order they are listed; if no entry passes, or
        /// all are skipped, the result is an empty array.
        /// </summary>
        public string[] GetValidTransforms(PatchPackage patchPackage, MSIPackage msiPackage)
        {
            System.Collections.ArrayList validTransforms = new System.Collections.ArrayList();

            string transforms = patchPackage.SummaryInfo.LastSavedBy;
            // Splitting on both separators means "A;:B" gives "A", "", "B"; the empty piece is
            // skipped below.
            foreach (string entry in transforms.Split(';', ':'))
            {
                // Entries starting with "#" are never extracted or checked, so "#B" can never
                // appear in the result.
                if (entry.Length == 0 || entry.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                // List the valid transforms
                string tempTransformFile = null;
                try
                {
                    // GetTempFileName creates the file, so once this call succeeds the finally
                    // block finds it and deletes it, even if extraction or validation throws.
                    tempTransformFile = System.IO.Path.GetTempFileName();
                    patchPackage.ExtractTransform(entry, tempTransformFile);

                    if (isTransformValid(tempTransformFile, msiPackage))
                    {
                        validTransforms.Add(entry);
                    }
                }
                finally
                {
                    //delete our temp transform file
                    if (null != tempTransformFile && System.IO.File.Exists(tempTransformFile))
                    {
                        try
                        {
                            System.IO.File.Delete(tempTransformFile);
                        }
                        catch (System.IO.IOException)
                        {
                            // we'll be unable to change the file until the MP.msi exits, ignore this
                        }
                    }
                }
            }
            return (string[])validTransforms.ToArray(typeof(string));
        }

        /// <summary>
        /// Returns false as soon as one enabled condition fails to match; if no condition flag is
        /// set, any transform passes.
        /// </summary>
        private bool isTransformValid(string transformFile, MSIPackage msiPackage)
        {
            SummaryInfo transformSummaryInfo = new SummaryInfo(transformFile, false);
            if (transformSummaryInfo == null)
            {
                throw new ArgumentNullException("transformSummaryInfo");
            }

            // <previous product upgrade code>;<updated product version>;<updated product upgrade code>
            string[] productGuids = transformSummaryInfo.RevisionNumber.Split(new char[] { ';' }, 3);
            // The first part is a 38-character braced GUID followed directly by a version, so
            // "{...}1.2.3" gives the code "{...}" and the version "1.2.3".
            string targetProductCode = productGuids[0].Substring(0, 38);
            string targetProductVersion = productGuids[0].Substring(38);
            string targetUpgradeCode = productGuids[2];

            string productCodesAndVersions = transformSummaryInfo.Template;
            string[] productCodes = productCodesAndVersions.Split(new char[] { ';' }, 2);

            // Read before Close so the flags are still available once the summary is released.
            int validationFlags = transformSummaryInfo.CharacterCount;
            // Closed here, so that the caller can delete the transform file.
            transformSummaryInfo.Close();
            // Only the upper 16 bits are tested; for 0x000A0000 the shift gives 0xA, which turns
            // on the product code check (0x2) and the major version check (0x8).
            int errorConditionsFlags = validationFlags >> 16;

            // See http://msdn.microsoft.com/library/en-us/msi/setup/summary_list_of_transform_error_conditions.asp?frame=true
            int validProduct = 0x2;
            int validMajorVersion = 0x8;
            int validMajorAndMinorVersion = 0x10;
            int validUpdateMajorMinorAndBuildVersion = 0x20;
            int validTargetProductCode = 0x800;

            string msiPackageProductCode = msiPackage.Properties[MSIProperty.ProductCode];

            string msiPackageUpgradeCode = msiPackage.Properties[MSIProperty.UpgradeCode];

            // Product and upgrade codes are compared as exact, case-sensitive strings.
            if (((errorConditionsFlags & validProduct) != 0) && (msiPackageProductCode != targetProductCode) ) return false;
            if (((errorConditionsFlags & validTargetProductCode) != 0) && (msiPackageUpgradeCode != targetUpgradeCode)) return false;

            System.Version currentVersion = msiPackage.Version;

            System.Version targetVersion = new System.Version(targetProductVersion);

            // Only the strictest version flag that is set applies: with 0x20 set, major, minor and
            // build must match even if 0x8 is also set, and the revision is never compared.
            if ((errorConditionsFlags & validUpdateMajorMinorAndBuildVersion) != 0)
            {
                if (currentVersion.Major != targetVersion.Major) return false;
                if (currentVersion.Minor != targetVersion.Minor) return false;
                if (currentVersion.Build != targetVersion.Build) return false;
            }
            else if ((errorConditionsFlags & validMajorAndMinorVersion) != 0)
            {
                if (currentVersion.Major != targetVersion.Major) return false;
                if (currentVersion.Minor != targetVersion.Minor) return false;
            }
            else if ((errorConditionsFlags & validMajorVersion) != 0)
            {
                if (currentVersion.Major != targetVersion.Major) return false;
            }

            return true;

        }
    }

    /// <summary>
    /// Options for a silent run, each a plain auto-property that defaults to null or false.
    /// </summary>
    public class RunSilentOptions
    {
        public string baseDir { get; set; }
        public string platform { get; set; }
        public bool uninstall{ get; set; }
        public bool allusers { get; set; }
        public bool testMode { get; set; }
        public string artifactInfoFile { get; set; }
        public string logPath  { get; set; }
        public string statusFile { get; set; }
        public string artifactId { get; set; }
        public bool intunecfg { get; set; }
        public bool intunewinpackage { get; set; }
        public string target_path { get; set; }
    }
}
