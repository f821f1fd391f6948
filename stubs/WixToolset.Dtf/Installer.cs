// Stand-in for WixToolset.Dtf used when building off Windows (reads MSIs through libmsi): a plain
// installer engine. Installed products are kept as files in the folder named by the environment
// variable DTF_INSTALLED_PRODUCTS (default: <temp>/dtf-installed-products); files come out with msiextract.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace WixToolset.Dtf.WindowsInstaller
{
    /// <summary>
    /// Installs, removes and patches products.
    /// </summary>
    public static class Installer
    {
        private static InstallUIOptions uiOptions = InstallUIOptions.Default;
        private static ExternalUIHandler uiHandler;
        private static InstallLogModes uiFilter;
        private static InstallLogModes logModes;
        private static string logFile;

        [DllImport("libc")]
        private static extern uint getuid();

        /// <summary>
        /// Sets the internal UI level (kept only: the stand-in shows no UI); returns the previous one.
        /// </summary>
        public static InstallUIOptions SetInternalUI(InstallUIOptions uiOptions)
        {
            InstallUIOptions previous = Installer.uiOptions;
            Installer.uiOptions = uiOptions;
            return previous;
        }

        /// <summary>
        /// Sets the handler that receives the messages selected by messageFilter; returns the previous handler.
        /// </summary>
        public static ExternalUIHandler SetExternalUI(ExternalUIHandler uiHandler, InstallLogModes messageFilter)
        {
            ExternalUIHandler previous = Installer.uiHandler;
            Installer.uiHandler = uiHandler;
            uiFilter = messageFilter;
            return previous;
        }

        /// <summary>
        /// Writes the messages selected by logModes to logFile (emptied first), one line each.
        /// </summary>
        public static void EnableLog(InstallLogModes logModes, string logFile)
        {
            Installer.logModes = logModes;
            Installer.logFile = string.IsNullOrEmpty(logFile) ? null : logFile;
            if (Installer.logFile != null)
            {
                File.WriteAllText(logFile, "");
            }
        }

        /// <summary>
        /// Installs the package, or with ACTION=ADMIN makes an admin image in TARGETDIR, with REMOVE=ALL
        /// removes its product. With PATCH=a.msp;b.msp it installs the product when it is not installed
        /// yet, then records the patches against it.
        /// </summary>
        public static void InstallProduct(string packagePath, string commandLine)
        {
            Dictionary<string, string> cmd = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(commandLine ?? "", "([A-Za-z_][\\w.]*)=(\"(?:[^\"]|\"\")*\"|\\S*)"))
            {
                string value = m.Groups[2].Value;
                cmd[m.Groups[1].Value] = value.StartsWith("\"") ? value.Substring(1, value.Length - 2).Replace("\"\"", "\"") : value;
            }
            Run(() =>
            {
                using (Database db = new Database(packagePath, DatabaseOpenMode.ReadOnly))
                {
                    Dictionary<string, string> props = new Dictionary<string, string>(cmd);
                    IList<string> rows = db.ExecuteStringQuery("SELECT `Property`, `Value` FROM `Property`");
                    for (int i = 0; i + 1 < rows.Count; i += 2)
                    {
                        if (!props.ContainsKey(rows[i]))
                        {
                            props[rows[i]] = rows[i + 1];
                        }
                    }
                    string code = Get(props, "ProductCode");
                    if (Get(cmd, "ACTION").Equals("ADMIN", StringComparison.OrdinalIgnoreCase))
                    {
                        if (Get(cmd, "TARGETDIR") == "")
                        {
                            throw new InstallerException(1603, "An administrative installation needs TARGETDIR.");
                        }
                        Action("InstallAdminPackage", "Copying network install files");
                        string target = Path.GetFullPath(cmd["TARGETDIR"]);
                        CopyFiles(db, packagePath, target, "TARGETDIR", target);
                        File.Copy(packagePath, Path.Combine(target, Path.GetFileName(packagePath)), true);
                    }
                    else if (Get(cmd, "REMOVE").Equals("ALL", StringComparison.OrdinalIgnoreCase))
                    {
                        Uninstall(code);
                    }
                    else
                    {
                        if (Get(cmd, "PATCH") == "" || !new ProductInstallation(code).IsInstalled)
                        {
                            Install(db, packagePath, props, cmd);
                        }
                        foreach (string patch in Get(cmd, "PATCH").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            RecordPatch(code, patch);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Removes the product (InstallState.Absent, the only state there is here); error 1605 when it is not installed.
        /// </summary>
        public static void ConfigureProduct(string productCode, int installLevel, InstallState installState, string commandLine)
        {
            // installLevel, installState and commandLine are ignored here, so every call removes
            // the product. The Windows Installer instead configures the product to the requested
            // state.
            Run(() => Uninstall(productCode));
        }

        /// <summary>
        /// Records the patch against each installed product it targets (error 1642 when there is none).
        /// </summary>
        public static void ApplyPatch(string patchPackage, string commandLine)
        {
            // Only the product record changes here: the patch path and the new version are
            // written, and no installed file is touched. commandLine is ignored. The Windows
            // Installer applies the patch's transforms and files.
            Run(() =>
            {
                string[] targets;
                using (Package.PatchPackage patch = new Package.PatchPackage(patchPackage))
                {
                    targets = patch.GetTargetProductCodes().Where(t => new ProductInstallation(t).IsInstalled).ToArray();
                }
                if (targets.Length == 0)
                {
                    throw new InstallerException(1642, "No installed product is a target of the patch " + patchPackage + ".");
                }
                foreach (string target in targets)
                {
                    RecordPatch(target, patchPackage);
                }
            });
        }

        /// <summary>
        /// The folder of the product records (DTF_INSTALLED_PRODUCTS).
        /// </summary>
        internal static string RegistryFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("DTF_INSTALLED_PRODUCTS");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "dtf-installed-products") : folder;
            }
        }

        internal static string RecordFile(string productCode)
        {
            return Path.Combine(RegistryFolder, productCode.ToUpperInvariant() + ".product");
        }

        private static string Get(Dictionary<string, string> props, string name)
        {
            string value;
            return props.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>
        /// Runs an operation and sends Terminate at its end (unless it was cancelled).
        /// </summary>
        private static void Run(Action operation)
        {
            bool canceled = false;
            try
            {
                operation();
            }
            catch (InstallerException e) when (e.ErrorCode == 1602)
            {
                canceled = true;
                throw;
            }
            finally
            {
                if (!canceled)
                {
                    Message(InstallMessage.Terminate, "");
                }
            }
        }

        /// <summary>
        /// Writes the message to the log and sends it to the external UI handler; a Cancel answer stops the operation (error 1602).
        /// </summary>
        private static void Message(InstallMessage type, string text)
        {
            InstallLogModes bit = (InstallLogModes)(1 << ((int)type >> 24));
            if (logFile != null && (logModes & bit) != 0)
            {
                File.AppendAllText(logFile, text + Environment.NewLine);
            }
            MessageIcon icon = type == InstallMessage.Error ? MessageIcon.Error : MessageIcon.None;
            if (uiHandler != null && (uiFilter & bit) != 0 && uiHandler(type, text, MessageButtons.OK, icon, MessageDefaultButton.Button1) == MessageResult.Cancel)
            {
                throw new InstallerException(1602, "User cancelled installation.");
            }
        }

        /// <summary>
        /// Resets the progress as the engine does: once while it writes its script (field 4 = 1),
        /// then for the execution, whose "1: 2" increments follow.
        /// </summary>
        private static void ResetProgress(long total)
        {
            Message(InstallMessage.Progress, "1: 0 2: " + total + " 3: 0 4: 1");
            Message(InstallMessage.Progress, "1: 0 2: " + total + " 3: 0 4: 0");
        }

        private static void Action(string name, string description)
        {
            Message(InstallMessage.ActionStart, "Action " + DateTime.Now.ToString("HH:mm:ss") + ": " + name + ". " + description);
        }

        /// <summary>
        /// Only launch conditions, removal of older related products, file copying and the product
        /// record run here. The Windows Installer runs the package's full execute sequence,
        /// including registry entries and custom actions.
        /// </summary>
        private static void Install(Database db, string packagePath, Dictionary<string, string> props, Dictionary<string, string> cmd)
        {
            string code = Get(props, "ProductCode").ToUpperInvariant();
            Version version = new Version(Get(props, "ProductVersion"));
            Action("LaunchConditions", "Evaluating launch conditions");
            IList<string> conditions = db.IsTablePersistent("LaunchCondition")
                ? db.ExecuteStringQuery("SELECT `Condition`, `Description` FROM `LaunchCondition`") : new string[0];
            for (int i = 0; i + 1 < conditions.Count; i += 2)
            {
                if (!Evaluate(conditions[i], props))
                {
                    Message(InstallMessage.Error, conditions[i + 1]);
                    throw new InstallerException(1603, "Fatal error during installation: " + conditions[i + 1]);
                }
            }
            string upgradeCode = Get(props, "UpgradeCode");
            // Every recorded product with the same UpgradeCode and a lower version is removed. The
            // package's Upgrade table is not consulted, unlike the Windows Installer, whose
            // FindRelatedProducts follows that table.
            foreach (ProductInstallation old in ProductInstallation.GetRelatedProducts(upgradeCode).ToList())
            {
                if (old.ProductCode != code && old.ProductVersion < version)
                {
                    Action("RemoveExistingProducts", "Removing applications");
                    Uninstall(old.ProductCode);
                }
            }
            string defaultFolder = Path.Combine(RegistryFolder, code.Trim('{', '}'));
            string dirKey = new[] { "INSTALLDIR", "TARGETDIR", "INSTALLLOCATION" }.FirstOrDefault(cmd.ContainsKey);
            string target = dirKey != null ? Path.GetFullPath(cmd[dirKey]) : defaultFolder;
            if (dirKey == null)
            {
                IList<string> dirs = db.ExecuteStringQuery("SELECT `Directory` FROM `Directory`");
                dirKey = new[] { "INSTALLDIR", "INSTALLLOCATION" }.FirstOrDefault(dirs.Contains) ?? "TARGETDIR";
            }
            List<string> files = CopyFiles(db, packagePath, target, dirKey, defaultFolder);
            Action("RegisterProduct", "Registering product");
            Directory.CreateDirectory(RegistryFolder);
            List<string> lines = new List<string>
            {
                "ProductCode=" + code, "ProductName=" + Get(props, "ProductName"), "ProductVersion=" + version,
                "UpgradeCode=" + upgradeCode, "InstallLocation=" + target,
                "UserSid=" + (Get(props, "ALLUSERS") == "1" ? "" : "S-1-22-1-" + getuid())
            };
            File.WriteAllLines(RecordFile(code), lines.Concat(files.Select(f => "File=" + f)));
        }

        /// <summary>
        /// Evaluates the simple condition forms: 1, 0, PROP, NOT PROP, PROP="v", PROP&lt;&gt;"v" (other forms count as true).
        /// </summary>
        private static bool Evaluate(string condition, Dictionary<string, string> props)
        {
            string c = condition.Trim();
            bool not = c.StartsWith("NOT ", StringComparison.OrdinalIgnoreCase);
            c = not ? c.Substring(4).Trim() : c;
            Match m = Regex.Match(c, "^(\\w+)\\s*(=|<>)\\s*\"(.*)\"$");
            int number;
            bool result = m.Success ? (Get(props, m.Groups[1].Value) == m.Groups[3].Value) == (m.Groups[2].Value == "=")
                : int.TryParse(c, out number) ? number != 0
                : Regex.IsMatch(c, "^\\w+$") ? Get(props, c) != "" : true;
            return result != not;
        }

        /// <summary>
        /// Extracts the package's files with msiextract and copies them: those under the directory dirKey
        /// into target, the others into outside (keeping their path). Returns the copied files.
        /// </summary>
        private static List<string> CopyFiles(Database db, string packagePath, string target, string dirKey, string outside)
        {
            string temp = Path.Combine(Path.GetTempPath(), "dtf-" + Guid.NewGuid().ToString("N"));
            List<string> copied = new List<string>();
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo("msiextract", "-C \"" + temp + "\" \"" + Path.GetFullPath(packagePath) + "\"")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
                };
                List<string> extracted = new List<string>();
                string errors;
                using (Process p = Process.Start(psi))
                {
                    System.Threading.Tasks.Task<string> stderr = p.StandardError.ReadToEndAsync();
                    for (string line = p.StandardOutput.ReadLine(); line != null; line = p.StandardOutput.ReadLine())
                    {
                        extracted.Add(line);
                    }
                    p.WaitForExit();
                    errors = stderr.Result;
                    if (p.ExitCode != 0)
                    {
                        throw new InstallerException(1603, "msiextract failed: " + errors);
                    }
                }
                string prefix = dirKey == "TARGETDIR" ? "" : FindPrefix(db, dirKey, extracted);
                Action("InstallFiles", "Copying new files");
                ResetProgress(extracted.Sum(f => new FileInfo(Path.Combine(temp, f)).Length));
                foreach (string file in extracted)
                {
                    string dest = prefix != null && file.StartsWith(prefix) ? Path.Combine(target, file.Substring(prefix.Length)) : Path.Combine(outside, file);
                    long size = new FileInfo(Path.Combine(temp, file)).Length;
                    Message(InstallMessage.ActionData, "File: " + Path.GetFileName(dest) + ",  Directory: " + Path.GetDirectoryName(dest) + ",  Size: " + size);
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    File.Copy(Path.Combine(temp, file), dest, true);
                    copied.Add(dest);
                    Message(InstallMessage.Progress, "1: 2 2: " + size + " 3: 0 4: 0");
                }
                return copied;
            }
            catch
            {
                // roll back the files copied so far
                copied.ForEach(File.Delete);
                throw;
            }
            finally
            {
                if (Directory.Exists(temp))
                {
                    Directory.Delete(temp, true);
                }
            }
        }

        /// <summary>
        /// The part of msiextract's paths that stands for the directory dirKey: found from a file under
        /// it, whose path below dirKey comes from the File, Component and Directory tables. Null when none.
        /// </summary>
        private static string FindPrefix(Database db, string dirKey, List<string> extracted)
        {
            Func<string, string> longName = n => n.Substring(n.IndexOf('|') + 1);
            Dictionary<string, string[]> dirs = new Dictionary<string, string[]>();
            IList<string> rows = db.ExecuteStringQuery("SELECT `Directory`, `Directory_Parent`, `DefaultDir` FROM `Directory`");
            for (int i = 0; i + 2 < rows.Count; i += 3)
            {
                dirs[rows[i]] = new[] { rows[i + 1], longName(rows[i + 2].Split(':')[0]) };
            }
            rows = db.ExecuteStringQuery("SELECT `File`.`FileName`, `Component`.`Directory_` FROM `File`, `Component` WHERE `File`.`Component_` = `Component`.`Component`");
            for (int i = 0; i + 1 < rows.Count; i += 2)
            {
                string rel = longName(rows[i]);
                for (string d = rows[i + 1]; d != dirKey; d = dirs[d][0])
                {
                    rel = !dirs.ContainsKey(d) || dirs[d][0] == d ? null : dirs[d][1] == "." ? rel : dirs[d][1] + "/" + rel;
                    if (rel == null)
                    {
                        break;
                    }
                }
                string match = rel == null ? null : extracted.FirstOrDefault(f => f == rel || f.EndsWith("/" + rel));
                if (match != null)
                {
                    return match.Substring(0, match.Length - rel.Length);
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes the product's recorded files, empty folders and record (error 1605 when not installed).
        /// </summary>
        private static void Uninstall(string productCode)
        {
            ProductInstallation product = new ProductInstallation(productCode);
            if (!product.IsInstalled)
            {
                throw new InstallerException(1605, "This action is only valid for products that are currently installed: " + productCode);
            }
            Action("RemoveFiles", "Removing files");
            List<string> files = product.Files.Where(File.Exists).ToList();
            ResetProgress(files.Sum(f => new FileInfo(f).Length));
            string defaultFolder = Path.Combine(RegistryFolder, product.ProductCode.Trim('{', '}'));
            foreach (string file in files)
            {
                long size = new FileInfo(file).Length;
                Message(InstallMessage.ActionData, "File: " + Path.GetFileName(file) + ", Directory: " + Path.GetDirectoryName(file));
                File.Delete(file);
                foreach (string root in new[] { product.InstallLocation, defaultFolder })
                {
                    for (string dir = Path.GetDirectoryName(file); dir.StartsWith(root) && Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any(); dir = Path.GetDirectoryName(dir))
                    {
                        Directory.Delete(dir);
                    }
                }
                Message(InstallMessage.Progress, "1: 2 2: " + size + " 3: 0 4: 0");
            }
            Action("UnpublishProduct", "Unpublishing product information");
            File.Delete(RecordFile(product.ProductCode));
        }

        private static void RecordPatch(string productCode, string patchPackage)
        {
            if (!new ProductInstallation(productCode).IsInstalled)
            {
                throw new InstallerException(1605, "This action is only valid for products that are currently installed: " + productCode);
            }
            // The product takes the version that the patch's first transform brings: the part after
            // the product code in the second entry of its revision number ("{code}old;{code}new;{upgrade}").
            string version;
            string transformFile = Path.GetTempFileName();
            try
            {
                using (Package.PatchPackage patch = new Package.PatchPackage(patchPackage))
                {
                    patch.ExtractTransform(patch.GetTransforms().First(t => !t.StartsWith("#")), transformFile);
                }
                using (SummaryInfo transform = new SummaryInfo(transformFile, false))
                {
                    version = transform.RevisionNumber.Split(';')[1].Substring(38);
                }
            }
            finally
            {
                File.Delete(transformFile);
            }
            Action("PublishProduct", "Publishing product information");
            string line = "Patch=" + Path.GetFullPath(patchPackage);
            List<string> lines = File.ReadAllLines(RecordFile(productCode))
                .Select(l => l.StartsWith("ProductVersion=") ? "ProductVersion=" + version : l).ToList();
            if (!lines.Contains(line))
            {
                lines.Add(line);
            }
            File.WriteAllLines(RecordFile(productCode), lines);
        }
    }

    /// <summary>
    /// A product as recorded by the stand-in installer; IsInstalled is false when it is not recorded.
    /// </summary>
    public class ProductInstallation
    {
        private readonly List<KeyValuePair<string, string>> values;

        public ProductInstallation(string productCode) : this(Read(Installer.RecordFile(productCode)))
        {
            ProductCode = productCode;
        }

        private ProductInstallation(List<KeyValuePair<string, string>> values)
        {
            this.values = values;
            ProductCode = Get("ProductCode");
        }

        private static List<KeyValuePair<string, string>> Read(string recordFile)
        {
            return !File.Exists(recordFile) ? new List<KeyValuePair<string, string>>()
                : File.ReadAllLines(recordFile).Where(l => l.Contains('='))
                    .Select(l => new KeyValuePair<string, string>(l.Substring(0, l.IndexOf('=')), l.Substring(l.IndexOf('=') + 1))).ToList();
        }

        /// <summary>
        /// All recorded products.
        /// </summary>
        public static IEnumerable<ProductInstallation> AllProducts
        {
            get
            {
                return !Directory.Exists(Installer.RegistryFolder) ? new ProductInstallation[0]
                    : Directory.GetFiles(Installer.RegistryFolder, "*.product").Select(f => new ProductInstallation(Read(f))).ToArray();
            }
        }

        /// <summary>
        /// The recorded products with the given UpgradeCode.
        /// </summary>
        public static IEnumerable<ProductInstallation> GetRelatedProducts(string upgradeCode)
        {
            return AllProducts.Where(p => string.Equals(p.Get("UpgradeCode"), upgradeCode, StringComparison.OrdinalIgnoreCase));
        }

        public string ProductCode { get; private set; }

        public bool IsInstalled { get { return values.Count > 0; } }

        public string ProductName { get { return Get("ProductName"); } }

        public Version ProductVersion { get { return IsInstalled ? new Version(Get("ProductVersion")) : null; } }

        public string InstallLocation { get { return Get("InstallLocation"); } }

        /// <summary>
        /// The user the product is installed for; "" when installed for all users.
        /// </summary>
        public string UserSid { get { return Get("UserSid"); } }

        internal IEnumerable<string> Files
        {
            get { return values.Where(v => v.Key == "File").Select(v => v.Value); }
        }

        private string Get(string key)
        {
            return values.Where(v => v.Key == key).Select(v => v.Value).FirstOrDefault();
        }
    }
}
