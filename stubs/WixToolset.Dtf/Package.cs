// Stand-in for WixToolset.Dtf used when building off Windows: InstallPackage and PatchPackage,
// reading MSI/MSP files through Debian's libmsi.
using System;
using System.Collections.Generic;

namespace WixToolset.Dtf.WindowsInstaller.Package
{
    /// <summary>
    /// An installation package (.msi) opened as a database.
    /// </summary>
    public class InstallPackage : Database
    {
        public InstallPackage(string packagePath, DatabaseOpenMode openMode) : base(packagePath, openMode) { }
    }

    /// <summary>
    /// A patch package (.msp) opened as a database.
    /// </summary>
    public class PatchPackage : Database
    {
        public PatchPackage(string packagePath) : base(packagePath, DatabaseOpenMode.ReadOnly, true) { }

        /// <summary>
        /// The product codes the patch applies to, from the summary Template.
        /// </summary>
        public string[] GetTargetProductCodes()
        {
            return SummaryInfo.Template.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The names of the transforms in the patch, from the summary LastSavedBy list (':' prefixes dropped).
        /// </summary>
        public string[] GetTransforms()
        {
            List<string> names = new List<string>();
            foreach (string entry in SummaryInfo.LastSavedBy.Split(';'))
            {
                if (entry.TrimStart(':').Length > 0)
                {
                    names.Add(entry.TrimStart(':'));
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// Writes the transform sub-storage of the patch to extractFile.
        /// </summary>
        public void ExtractTransform(string transform, string extractFile)
        {
            throw new InstallerException(1627, "ExtractTransform is not available in the libmsi stand-in.");
        }
    }
}
