/*
 * Builds a throwaway download folder and an artifact XML that lists five artifacts, then checks
 * how ArtifactInfo reads that XML and how SavePackages writes a deployable layout from it. The
 * constructor gives each test its own folder and Dispose deletes it. Both tests call read() first,
 * because read() writes the package files and the XML that ArtifactInfo loads.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SetupBootstrapper.Includes;
using Xunit;

namespace SetupBootstrapper.Tests
{
    public class ArtifactInfoTests : IDisposable
    {
        /// <summary>
        /// The Guid suffix keeps every test instance in its own folder, so parallel tests never
        /// share files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "artifacttests_" + Guid.NewGuid().ToString("N"));

        public ArtifactInfoTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "downloads"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string write(string name, string text = "")
        {
            string file = Path.Combine(dir, "downloads", name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// Four artifacts point at files written here. The fifth points at gone.msi, which is never
        /// created, so the assertions show which entries ArtifactInfo drops. Only the Main.msi
        /// entry has hidden and mandatory attributes set.
        /// </summary>
        private ArtifactInfo read()
        {
            string main = write("Main.msi");
            string patch = write("Fix.msp");
            string hidden = write(".Hidden.msi");
            string redist = write("vc_redist.x64.exe");
            string xml = Path.Combine(dir, "artifactinfo.xml");
            File.WriteAllText(xml,
                "<installer-infos><original-installer-path>" + dir + "</original-installer-path>" +
                "<selected-platform>Win64</selected-platform><artifacts>" +
                "<artifact file-format=\"msi\" download-output-path=\"" + main + "\" hidden=\"TRUE\" mandatory=\"false\"/>" +
                "<artifact file-format=\"msp\" download-output-path=\"" + patch + "\"/>" +
                "<artifact file-format=\"msi\" download-output-path=\"" + hidden + "\"/>" +
                "<artifact file-format=\"exe\" download-output-path=\"" + redist + "\"/>" +
                "<artifact file-format=\"msi\" download-output-path=\"" + Path.Combine(dir, "gone.msi") + "\"/>" +
                "</artifacts></installer-infos>");
            return new ArtifactInfo(xml);
        }

        [Fact]
        public void Reading_TakesPackagesPlatformAndPrerun()
        {
            ArtifactInfo info = read();

            Assert.Equal(dir, info.Basedir);
            Assert.Equal("x64", info.Platform);
            // Only Main.msi and Fix.msp count as downloaded packages, in document order. The
            // dot-prefixed msi, the exe and the absent gone.msi are all left out.
            Assert.Equal(new[] { "Main.msi", "Fix.msp" }, info.DownloadedPackages.Select(p => Path.GetFileName(p.PackageFile)));
            // The exe artifact is taken as the pre-run program instead of a package.
            Assert.EndsWith("vc_redist.x64.exe", info.Prerun);
            Assert.Equal(new[] { "Main.msi" }, info.ParameterList(PackageParameter.hidden, true));
            Assert.Empty(info.ParameterList(PackageParameter.mandatory, true));
            // The lookup matches on the file name alone: a different folder and different case
            // (MAIN.msi against Main.msi) still give true.
            Assert.True(info.isDownloaded(Path.Combine("elsewhere", "MAIN.msi")));
        }

        [Fact]
        public void SavePackages_WritesTheDeployableLayout()
        {
            ArtifactInfo info = read();
            string target = Path.Combine(dir, "intune");

            // SavePackages puts the packages under Installer and the assembly holding ArtifactInfo
            // at the target root. It also writes Installer Data/setup.xml with one msiPackage
            // element, and there hidden is written as lowercase "true".
            Assert.True(info.SavePackages(target));

            Assert.True(File.Exists(Path.Combine(target, "Installer", "Main.msi")));
            Assert.True(File.Exists(Path.Combine(target, "Installer", "Fix.msp")));
            Assert.True(File.Exists(Path.Combine(target, Path.GetFileName(typeof(ArtifactInfo).Assembly.Location))));
            XElement package = XDocument.Load(Path.Combine(target, "Installer Data", "setup.xml")).Descendants("msiPackage").Single();
            Assert.Equal("Main.msi", (string)package.Attribute("file"));
            Assert.Equal("true", (string)package.Attribute("hidden"));
        }
    }
}
