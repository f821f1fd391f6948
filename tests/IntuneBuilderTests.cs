using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SetupBootstrapper.Includes;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// IntuneBuilder.Build runs the IntuneWinAppUtil.exe stand-in (built with the tests) from the
    /// output folder; the copy there is signed at test time by a test CA that WINTRUST_CA_FILE names.
    /// </summary>
    public class IntuneBuilderTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IntuneWinAppUtil.exe");
        private readonly List<int> errors = new List<int>();

        public IntuneBuilderTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "source", "Installer"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            File.WriteAllText(Path.Combine(dir, "source", "Setup.exe"), "setup");
            File.WriteAllText(Path.Combine(dir, "source", "Installer", "a.msi"), "package");
            File.WriteAllText(Path.Combine(dir, "ext.cnf"), "extendedKeyUsage=codeSigning\n");
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 2 -subj /CN=TestCA -addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign");
            Run("openssl", "req -newkey rsa:2048 -nodes -keyout cs.key -out cs.csr -subj /CN=TestSigner");
            Run("openssl", "x509 -req -in cs.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out cs.crt -days 2 -extfile ext.cnf");
            Environment.SetEnvironmentVariable("WINTRUST_CA_FILE", Path.Combine(dir, "ca.crt"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINTRUST_CA_FILE", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BuildPacksTheSourceFolderWithTheSignedTool()
        {
            Run("osslsigncode", "sign -certs cs.crt -key cs.key -in \"" + tool + "\" -out out/IntuneWinAppUtil.exe");
            Assert.True(NewBuilder().Build());
            Assert.Empty(errors);
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(dir, "out", "App.intunewin")))
            {
                Assert.Equal(new[] { "Installer/a.msi", "Setup.exe" }, zip.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n));
            }
        }

        [Fact]
        public void BuildReportsAnUnsignedToolAsMissing()
        {
            File.Copy(tool, Path.Combine(dir, "out", "IntuneWinAppUtil.exe"));
            Assert.False(NewBuilder().Build());
            Assert.Equal(new[] { (int)SetupErrors.IntuneWinAppUtilMissing }, errors);
            Assert.False(File.Exists(Path.Combine(dir, "out", "App.intunewin")));
        }

        private IntuneBuilder NewBuilder()
        {
            IntuneBuilder builder = new IntuneBuilder(new IntuneBuilder.IntuneWinBuildOptions { Source_folder = Path.Combine(dir, "source"), Setup_file = "Setup.exe", Output_file = Path.Combine(dir, "out", "App.intunewin"), App_name = "App" });
            builder.NewMsiMessage += message => { };
            builder.MsiProgessUpdate += messages => { };
            builder.ReportError += (product, error, message, code) => errors.Add(code);
            return builder;
        }

        private void Run(string file, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + error);
            }
        }
    }
}
