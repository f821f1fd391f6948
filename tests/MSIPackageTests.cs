/*
 * Builds small MSIs with wixl from one WiX template and checks how MSIPackage and MSIGroup read,
 * install, administratively install and group them. Installed products are kept in dir/installed
 * through DTF_INSTALLED_PRODUCTS, so every test starts with nothing installed, and Dispose clears
 * that variable and WINTRUST_CA_FILE. Msi, Package, Hook, Ends and dir are internal so that
 * MSPPackageTests and LibraryManagerTests can reuse them. Hook sends package status strings and
 * error reports into events, which several tests compare in exact order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WixToolset.Dtf.WindowsInstaller;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// MSIPackage and MSIGroup on small MSIs that wixl builds, against the installed products of the
    /// Dtf stand-in, kept in a folder of each test (DTF_INSTALLED_PRODUCTS).
    /// </summary>
    public class MSIPackageTests : IDisposable
    {
        /// <summary>
        /// Product code of every MSI built with the default code argument. UpgradeCode on 406 is
        /// shared by every MSI built here.
        /// </summary>
        internal const string Code = "{11111111-2222-3333-4444-555555555555}";
        internal const string UpgradeCode = "{AAAAAAAA-2222-3333-4444-555555555555}";
        /// <summary>
        /// string.Format fills {0} with the product code, {1} with the version, {2} with the
        /// upgrade code and {3} with extra elements. The component GUID braces are doubled so
        /// Format emits single ones. Main holds a.txt and contains Extra with b.txt; Hidden is not
        /// displayed; Optional has level 3.
        /// </summary>
        private const string Wxs = @"<?xml version='1.0' encoding='utf-8'?>
<Wix xmlns='http://schemas.microsoft.com/wix/2006/wi'>
  <Product Id='{0}' Name='Cytador Demo' Version='{1}' Manufacturer='Cytador' UpgradeCode='{2}' Language='1033'>
    <Package Compressed='yes' InstallScope='perMachine'/>
    <Media Id='1' Cabinet='a.cab' EmbedCab='yes'/>
    <Property Id='BUILD' Value='42'/>
    {3}
    <Directory Id='TARGETDIR' Name='SourceDir'>
      <Directory Id='ProgramFilesFolder'>
        <Directory Id='INSTALLDIR' Name='Demo'>
          <Component Id='C1' Guid='{{11111111-0000-0000-0000-000000000001}}'><File Id='F1' Name='a.txt' Source='a.txt'/></Component>
          <Component Id='C2' Guid='{{11111111-0000-0000-0000-000000000002}}'><File Id='F2' Name='b.txt' Source='b.txt'/></Component>
        </Directory>
      </Directory>
    </Directory>
    <Feature Id='Main' Title='Main part' Level='1' ConfigurableDirectory='INSTALLDIR'>
      <ComponentRef Id='C1'/>
      <Feature Id='Extra' Title='Extra part' Level='1'><ComponentRef Id='C2'/></Feature>
    </Feature>
    <Feature Id='Hidden' Level='1' Display='hidden'/>
    <Feature Id='Optional' Level='3'/>
  </Product>
</Wix>";

        internal readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Log log;
        private readonly List<string> events = new List<string>();

        public MSIPackageTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("DTF_INSTALLED_PRODUCTS", Path.Combine(dir, "installed"));
            log = new Log("tests", Path.Combine(dir, "setup.log"), false);
            // a.txt is 6 bytes and b.txt is 8, giving the 14 bytes of NecessaryDiskSpace. Dropping
            // Extra removes b.txt and leaves 6.
            File.WriteAllText(Path.Combine(dir, "a.txt"), "hello\n");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "world!!\n");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DTF_INSTALLED_PRODUCTS", null);
            Environment.SetEnvironmentVariable("WINTRUST_CA_FILE", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PropertiesVersionPlatformAndFeaturesComeFromTheMsi()
        {
            MSIPackage package = Package(Msi("demo"));
            Assert.Equal("Demo", package.Name);
            Assert.Equal(new Version(1, 2, 3), package.Version);
            Assert.Equal(UpgradeCode, package.Properties[MSIProperty.UpgradeCode]);
            Assert.Equal("42", package.Properties[MSIProperty.BUILD]);
            Assert.Equal("x64", package.Platform);
            Assert.Equal("x86", Package(Msi("demo32", arch: "x86")).Platform);
            // The hidden feature is left out of SelectionFeatures. Optional is listed but, at
            // level 3, is not marked for install.
            Assert.Equal(new[] { "Extra", "Main", "Optional" }, package.SelectionFeatures.Select(f => f.Name).OrderBy(n => n));
            Assert.False(package.SelectionFeatures.Single(f => f.Name == "Optional").Install);
            Assert.Equal(14, package.NecessaryDiskSpace);
            // INSTALLDIR is the only custom directory, being the one ConfigurableDirectory in the
            // template.
            Assert.Equal("INSTALLDIR", package.CustomDirs.Single().Pathname);

            package.DisableFeatures(new List<string> { "Extra" });
            // After Extra is disabled, its 8 bytes leave the total (14 − 8 = 6), and its name
            // appears in InstallOptions.
            Assert.Equal(6, package.NecessaryDiskSpace);
            Assert.Contains("Extra", package.InstallOptions);
        }

        /// <summary>
        /// Rows: nothing installed gives Absent/install. The same code gives Same at an equal
        /// version, Older under an installed 2.0.0 and Newer over an installed 1.0.0, the last
        /// defaulting to update. Another code with the shared upgrade code at 2.0.0 gives
        /// AlreadyUpgraded. All but Newer default to already.
        /// </summary>
        [Theory]
        [InlineData(null, null, State.Absent, Request.install)]
        [InlineData(Code, "1.2.3", State.Same, Request.already)]
        [InlineData(Code, "2.0.0", State.Older, Request.already)]
        [InlineData(Code, "1.0.0", State.Newer, Request.update)]
        [InlineData("{22222222-2222-3333-4444-555555555555}", "2.0.0", State.AlreadyUpgraded, Request.already)]
        public void StateAndDefaultRequestFollowTheInstalledProducts(string installedCode, string installedVersion, State state, Request request)
        {
            if (installedCode != null)
            {
                // Installs a separate MSI with the given code and version. It shares UpgradeCode
                // with demo.msi.
                Installer.InstallProduct(Msi("installed", installedCode, installedVersion), "");
            }
            MSIPackage package = Package(Msi("demo"));
            Assert.Equal(state, package.Installstate);
            Assert.Equal(request, package.Request);
        }

        [Fact]
        public void InstallThenUninstallThroughRunInstallation()
        {
            MSIPackage package = Package(Msi("demo"));
            Assert.True(package.RunInstallation(true, false));
            Assert.Equal(Request.done, package.Request);
            // The install location is read back from the installed-product record.
            Assert.True(File.Exists(Path.Combine(new ProductInstallation(Code).InstallLocation, "a.txt")));

            package.SetRequest(Request.uninstall);
            Assert.True(package.RunInstallation(true, false));
            Assert.False(new ProductInstallation(Code).IsInstalled);
            Assert.Equal(new[] { "%progrInstall%", "%statDone%", "%progrUninstall%", "%statDone%" }, events);
        }

        [Fact]
        public void AdminInstallLeavesTheFilesUnderTheTarget()
        {
            MSIPackage package = Package(Msi("demo"));
            package.SetRequest(Request.adminInstall);
            package.AdminTargetPath = Path.Combine(dir, "admin");
            Assert.True(package.RunInstallation(false, false));
            string[] files = Directory.GetFiles(package.AdminTargetPath, "*", SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();
            Assert.Equal(new[] { "a.txt", "b.txt", "demo.msi" }, files.OrderBy(f => f));
            Assert.False(new ProductInstallation(Code).IsInstalled);
        }

        [Fact]
        public void AFailedInstallReportsThroughReportError()
        {
            // The launch condition FOO is never set, so the install fails. ReportError delivers
            // installation_failed, 1603 and the condition message, and Request becomes failure.
            MSIPackage package = Package(Msi("demo", condition: "<Condition Message='Needs FOO'>FOO</Condition>"));
            Assert.False(package.RunInstallation(true, false));
            Assert.Equal(Request.failure, package.Request);
            Assert.Contains("installation_failed 1603 Needs FOO", events);
            Assert.False(new ProductInstallation(Code).IsInstalled);
        }

        [Fact]
        public void PreRunsRunSignedFilesAndRefuseAnUnsignedOne()
        {
            // A program and a script that write the file named by their argument (the program
            // after more standard error than a pipe holds), signed by a test CA that is trusted
            // only through WINTRUST_CA_FILE.
            File.WriteAllText(Path.Combine(dir, "run.cs"), "class P { static void Main(string[] a) { System.Console.Error.Write(new string('e', 200000)); System.IO.File.WriteAllText(a[0], \"exe\"); } }");
            // The same action as a script, taking the output path as its parameter. unsigned.exe
            // is kept for the refusal check at the end.
            File.WriteAllText(Path.Combine(dir, "run.ps1"), "param($out)\nSet-Content -Path $out -Value ps1\n");
            TestTools.Run(dir, "mcs", "-out:unsigned.exe run.cs");
            TestTools.MakeSigner(dir);
            TestTools.Sign(dir, "unsigned.exe", "signed.exe");
            TestTools.Sign(dir, "run.ps1", "signed.ps1");
            Environment.SetEnvironmentVariable("WINTRUST_CA_FILE", Path.Combine(dir, "ca.crt"));

            MSIPackage package = Package(Msi("demo"));
            package.Add_pre_or_post_run(new Pre_or_post_run(pre_or_post_run_type.pre, Path.Combine(dir, "signed.exe"), Path.Combine(dir, "exe.out"), "de*.msi", true, false));
            package.Add_pre_or_post_run(new Pre_or_post_run(pre_or_post_run_type.pre, Path.Combine(dir, "signed.ps1"), Path.Combine(dir, "ps1.out"), "demo.msi", true, false));
            // Both pre-runs match demo.msi, one by the wildcard "de*.msi" and one by exact name.
            // Ends caps the run at a minute, so a child stuck on a full standard-error pipe fails
            // the test instead of blocking it.
            Assert.True(Ends(() => package.RunInstallation(true, false)));
            Assert.Equal("exe", File.ReadAllText(Path.Combine(dir, "exe.out")));
            Assert.Equal("ps1", File.ReadAllText(Path.Combine(dir, "ps1.out")).Trim());

            // A standalone Prerun runs directly against the package, outside RunInstallation.
            Prerun prerun = new Prerun(Path.Combine(dir, "signed.exe"), Path.Combine(dir, "prerun.out"), "de*.msi", false);
            Prerun missing = new Prerun(Path.Combine(dir, "missing.exe"), "", "demo.msi", false);
            Pre_or_post_run missingRun = new Pre_or_post_run(pre_or_post_run_type.pre, Path.Combine(dir, "missing.exe"), "", "demo.msi", true, false);
            msiError report = (name, error, message, code) => events.Add(error + " " + code + " " + message);
            prerun.ReportError += report;
            missing.ReportError += report;
            missingRun.ReportError += report;
            Assert.True(Ends(() => prerun.Run(package, log)));
            Assert.Equal("exe", File.ReadAllText(Path.Combine(dir, "prerun.out")));
            Assert.False(missing.Run(package, log));
            Assert.False(missingRun.Run(package, log));
            // The Prerun and the Pre_or_post_run for missing.exe each report installation_failed
            // 230 with "missing.exe: not found." exactly once, so the count is 2.
            Assert.Equal(2, events.Count(e => e == "installation_failed 230 missing.exe: not found."));

            string otherCode = "{33333333-2222-3333-4444-555555555555}";
            MSIPackage other = Package(Msi("other", otherCode));
            other.Add_pre_or_post_run(new Pre_or_post_run(pre_or_post_run_type.pre, Path.Combine(dir, "unsigned.exe"), Path.Combine(dir, "unsigned.out"), "other.msi", true, false));
            Assert.False(other.RunInstallation(true, false));
            Assert.Contains("installation_failed 231 unsigned.exe: not trusted.", events);
            // The unsigned program is refused with code 231, never runs (so no output file
            // appears), and its product is not installed.
            Assert.False(File.Exists(Path.Combine(dir, "unsigned.out")));
            Assert.False(new ProductInstallation(otherCode).IsInstalled);
        }

        [Fact]
        public void CopyFoldersRunIntoTheInstalledFolderAfterTheInstall()
        {
            Directory.CreateDirectory(Path.Combine(dir, "data", "sub"));
            File.WriteAllText(Path.Combine(dir, "data", "sub", "c.txt"), "content");
            MSIPackage package = Package(Msi("demo"));
            package.AddCopyFolder(new CopyFolder("de*.msi", "[INSTALLDIR]/content", "data"));

            // After the install the CopyFolder target [INSTALLDIR]/content resolves to the
            // installed folder. The data folder is copied there with its sub folder intact.
            Assert.True(package.RunInstallation(true, false));
            string target = Path.Combine(new ProductInstallation(Code).InstallLocation, "content");
            Assert.Equal("content", File.ReadAllText(Path.Combine(target, "sub", "c.txt")));
        }

        [Fact]
        public void GroupPackagesFollowThePlatform()
        {
            // Pkg and Pkg_64bit form a pair. The platform filter gives Pkg for x86 and Pkg_64bit
            // for x64 and arm64. Solo has no partner and is returned for every platform, while
            // "all" returns all three.
            MSIGroup group = new MSIGroup("main", "x64");
            group.AddPackage(Package(Msi("Pkg", arch: "x86")));
            group.AddPackage(Package(Msi("Pkg_64bit", "{44444444-2222-3333-4444-555555555555}")));
            group.AddPackage(Package(Msi("Solo", "{55555555-2222-3333-4444-555555555555}", arch: "x86")));
            Func<string, IEnumerable<string>> files = platform => group.Packages(platform).Select(p => Path.GetFileName(((MSIPackage)p).PackageFile)).OrderBy(f => f);
            Assert.Equal(new[] { "Pkg.msi", "Solo.msi" }, files("x86"));
            Assert.Equal(new[] { "Pkg_64bit.msi", "Solo.msi" }, files("x64"));
            Assert.Equal(new[] { "Pkg_64bit.msi", "Solo.msi" }, files("arm64"));
            Assert.Equal(3, group.Packages("all").Count);
            // Nothing is installed, so the group as a whole reads as Absent with the default
            // request install.
            Assert.Equal(State.Absent, group.Installstate);
            Assert.Equal(Request.install, group.Request);
        }

        /// <summary>
        /// Runs the step on a pool thread; false when it has not ended within a minute.
        /// </summary>
        internal static bool Ends(Func<bool> step)
        {
            // Wait gives false on timeout; otherwise Result carries the step's own outcome.
            Task<bool> run = Task.Run(step);
            return run.Wait(TimeSpan.FromMinutes(1)) && run.Result;
        }

        /// <summary>
        /// Builds name.msi with wixl from the template: product code, version, upgrade code,
        /// architecture and extra elements (a launch condition) as given.
        /// </summary>
        internal string Msi(string name, string code = Code, string version = "1.2.3", string arch = "x64", string condition = "")
        {
            // Every call rewrites name.wxs and builds name.msi in dir with wixl for the given
            // architecture. The returned path is what Package() opens.
            File.WriteAllText(Path.Combine(dir, name + ".wxs"), string.Format(Wxs, code, version, UpgradeCode, condition));
            TestTools.Run(dir, "wixl", "-a " + arch + " -o " + name + ".msi " + name + ".wxs");
            return Path.Combine(dir, name + ".msi");
        }

        /// <summary>
        /// Every package uses silent UI and the shared test log, and is hooked before being
        /// returned.
        /// </summary>
        internal MSIPackage Package(string msi)
        {
            return Hook(new MSIPackage(msi, InstallUIOptions.Silent, log));
        }

        /// <summary>
        /// Gives each event of the package a handler, as Setup does; the status and errors go to events.
        /// </summary>
        internal T Hook<T>(T package) where T : MSIInstallation
        {
            package.PackageStatusUpdate += (status, name) => events.Add(status);
            package.NewMsiMessage += message => { };
            package.MsiProgessUpdate += progress => { };
            package.ReportError += (name, error, message, code) => events.Add(error + " " + code + " " + message);
            return package;
        }

    }
}
