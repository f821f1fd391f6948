/*
 * Checks IntuneBuilder.Build on a small source folder holding Setup.exe and Installer/a.msi. The
 * builder runs IntuneWinAppUtil.exe from the output folder and accepts only a copy signed by the
 * test certificate. The constructor creates that signer and points WINTRUST_CA_FILE at its ca.crt,
 * and Dispose clears the variable again. Every error the builder reports is collected as a code in
 * errors.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// The unsigned tool in the test binary folder. Each test places either a signed or a plain
        /// copy of it into out.
        /// </summary>
        private readonly string tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IntuneWinAppUtil.exe");
        /// <summary>
        /// Holds the code of each ReportError call, so a clean run leaves it empty.
        /// </summary>
        private readonly List<int> errors = new List<int>();

        public IntuneBuilderTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "source", "Installer"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            File.WriteAllText(Path.Combine(dir, "source", "Setup.exe"), "setup");
            File.WriteAllText(Path.Combine(dir, "source", "Installer", "a.msi"), "package");
            TestTools.MakeSigner(dir);
            Environment.SetEnvironmentVariable("WINTRUST_CA_FILE", Path.Combine(dir, "ca.crt"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINTRUST_CA_FILE", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BuildPacksTheSourceFolderWithTheSignedToolAndReplacesAnEarlierBuild()
        {
            // Writes the signed copy of the tool to out/IntuneWinAppUtil.exe inside dir, where the
            // builder looks for it.
            TestTools.Sign(dir, tool, "out/IntuneWinAppUtil.exe");
            Assert.True(NewBuilder().Build());
            // A second build over an existing App.intunewin must also succeed without errors. The
            // result is named after Output_file, so no Setup.intunewin appears beside it.
            Assert.True(NewBuilder().Build());
            Assert.Empty(errors);
            Assert.False(File.Exists(Path.Combine(dir, "out", "Setup.intunewin")));
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(dir, "out", "App.intunewin")))
            {
                // Entry names are normalised to '/' and sorted, so the check does not depend on
                // the separator or order the archive uses.
                Assert.Equal(new[] { "Installer/a.msi", "Setup.exe" }, zip.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n));
            }
        }

        [Fact]
        public void BuildReportsAnUnsignedToolAsMissing()
        {
            // A plain copy without a signature is reported as IntuneWinAppUtilMissing, as if the
            // tool were absent, and no output file is written.
            File.Copy(tool, Path.Combine(dir, "out", "IntuneWinAppUtil.exe"));
            Assert.False(NewBuilder().Build());
            Assert.Equal(new[] { (int)SetupErrors.IntuneWinAppUtilMissing }, errors);
            Assert.False(File.Exists(Path.Combine(dir, "out", "App.intunewin")));
        }

        /// <summary>
        /// Gives every builder event a handler; only ReportError records anything.
        /// </summary>
        private IntuneBuilder NewBuilder()
        {
            IntuneBuilder builder = new IntuneBuilder(new IntuneBuilder.IntuneWinBuildOptions { Source_folder = Path.Combine(dir, "source"), Setup_file = "Setup.exe", Output_file = Path.Combine(dir, "out", "App.intunewin"), App_name = "App" });
            builder.NewMsiMessage += message => { };
            builder.MsiProgessUpdate += messages => { };
            builder.ReportError += (product, error, message, code) => errors.Add(code);
            return builder;
        }

    }
}
