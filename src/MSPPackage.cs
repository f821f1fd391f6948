/*
 * Wraps a .msp patch as an installable package. The base constructor calls getProperties, which
 * reads the patch's metadata, its first target product code, and the version and upgrade code from
 * a transform's summary information. SetRequest turns the general requests into update or ignore,
 * depending on Installstate. RunInstallation then applies the patch through the engine, moving
 * request through inProgress to done or failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WixToolset.Dtf.WindowsInstaller;
using WixToolset.Dtf.WindowsInstaller.Package;

namespace SetupBootstrapper
{
    /// <summary>
    /// A patch package (.msp). Its state compares the version it brings with the installed target
    /// product, so a patch whose product is absent is ignored.
    /// </summary>
    public class MSPPackage : WindowsInstallerPackage, ICustomizable
    {
        public MSPPackage(string file, InstallUIOptions uiOptions, Log log) : base(file, uiOptions, log)
        {
        }

        public MSIPackage Parent { get; set; }
        public string AdminTargetPath { get; set; }

        /// <summary>
        /// A patch is never mandatory and offers no features to choose. SelectionFeatures returns a
        /// new empty list on each call, so anything added to it is lost.
        /// </summary>
        public bool Mandatory
        {
            get
            {
                return false;
            }
        }

        public List<MSIFeature> SelectionFeatures
        {
            get
            {
                return new List<MSIFeature>();
            }
        }

        public void UpdateNecessaryDiskSpace()
        {
        }

        /// <summary>
        /// A patch can only update its installed product; any other request but the defaults is
        /// ignored.
        /// </summary>
        public void SetRequest(Request req)
        {
            switch (req)
            {
                case Request.defaultDisable:
                    // The flag is set before setDefaultRequest runs, so that call already sees it.
                    defaultDisabled = true;
                    request = setDefaultRequest();
                    break;
                case Request.setDefault:
                    request = setDefaultRequest();
                    break;
                case Request.install:
                case Request.update:
                    // Only a Newer state gives update. Any other state, Same included, gives
                    // ignore, so an applied patch does not run again.
                    request = Installstate == State.Newer ? Request.update : Request.ignore;
                    break;
                case Request.reinstall:
                case Request.uninstall:
                    request = Request.ignore;
                    break;
                default:
                    // Any other request is kept as given. RunInstallation returns false for it
                    // unless it is already or ignore.
                    request = req;
                    break;
            }
        }

        public bool RunInstallation(bool alluser, bool verbose)
        {
            switch (request)
            {
                case Request.update:
                    statusUpdate("%progrUpdate%", Name);
                    request = Request.inProgress;
                    // The empty command line applies the patch with no extra properties. A
                    // non-null result means the engine failed.
                    InstallerException error = runEngine(() => Installer.ApplyPatch(file, ""), uiOptions, installLog, verbose);
                    if (error != null)
                    {
                        request = Request.failure;
                        reportError(Name, "installation_failed", error.Message, error.ErrorCode);
                        return false;
                    }
                    // Marking the state Same makes a later SetRequest(update) yield ignore instead
                    // of a second run.
                    installState = State.Same;
                    request = Request.done;
                    statusUpdate("%statDone%", Name);
                    return true;
                case Request.already:
                    return true;
                case Request.ignore:
                    // An ignored patch counts as success and is marked done.
                    request = Request.done;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs inside the base constructor. The name and TargetProductName come from
        /// MsiPatchMetadata, the product code from the first target product, and the version and
        /// upgrade code from the first transform's revision number ("{code}old;{code}new;{upgrade}").
        /// </summary>
        protected override void getProperties()
        {
            // Every MSIProperty starts as "", so the lookups below find a key even when the
            // metadata lacks it. Setup's property helper reads "" as no value.
            properties = Enum.GetValues(typeof(MSIProperty)).Cast<MSIProperty>().ToDictionary(p => p, p => "");
            using (PatchPackage patch = new PatchPackage(file))
            {
                if (patch.IsTablePersistent("MsiPatchMetadata"))
                {
                    // The result lists the columns row by row, alternating property and value, so
                    // i steps by two. Names that are not MSIProperty members are skipped.
                    IList<string> metadata = patch.ExecuteStringQuery("SELECT `Property`, `Value` FROM `MsiPatchMetadata`");
                    MSIProperty key;
                    for (int i = 0; i < metadata.Count; i += 2)
                    {
                        if (Enum.TryParse(metadata[i], out key))
                        {
                            properties[key] = metadata[i + 1];
                        }
                    }
                }
                properties[MSIProperty.ProductName] = properties[MSIProperty.DisplayName];
                // Only the first target product code is kept. An empty list throws.
                properties[MSIProperty.ProductCode] = patch.GetTargetProductCodes()[0];
                string transformFile = Path.GetTempFileName();
                try
                {
                    // Transform names beginning with "#" are passed over. First throws when no
                    // other transform exists.
                    patch.ExtractTransform(patch.GetTransforms().First(t => !t.StartsWith("#")), transformFile);
                    using (SummaryInfo transform = new SummaryInfo(transformFile, false))
                    {
                        string[] revision = transform.RevisionNumber.Split(';');
                        // The second field is a braced product code of 38 characters followed by
                        // the version, so Substring(38) leaves only the version, such as "2.1.0".
                        version = new Version(revision[1].Substring(38));
                        properties[MSIProperty.ProductVersion] = version.ToString();
                        properties[MSIProperty.UpgradeCode] = revision[2];
                    }
                }
                finally
                {
                    // The temporary file is removed even when extraction or parsing throws.
                    File.Delete(transformFile);
                }
            }
        }

        protected override string getPlatform()
        {
            return "all";
        }

        protected override long getDiskSpace()
        {
            // The disk space needed is taken as the size of the patch file itself.
            return new FileInfo(file).Length;
        }

        protected override int getInstallPrio()
        {
            return 2;
        }
    }
}
