using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SetupBootstrapper.Includes;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// The artifact info that Setup reads its downloaded packages from and fills the Intune
    /// source folder with.
    /// </summary>
    public class ArtifactInfoTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ArtifactInfoTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "zip"));
            File.WriteAllText(Path.Combine(dir, "App.msi"), "msi");
            File.WriteAllText(Path.Combine(dir, "zip", "Inner.msi"), "inner");
            ZipFile.CreateFromDirectory(Path.Combine(dir, "zip"), Path.Combine(dir, "Bundle.zip"));
            File.WriteAllText(Path.Combine(dir, "artifactinfo.xml"), "<installer-infos><artifacts>"
                + "<artifact file-format=\"msi\" download-output-path=\"" + Path.Combine(dir, "App.msi") + "\" hidden=\"True\" upgrade=\"false\" />"
                + "<artifact file-format=\"zip\" download-output-path=\"" + Path.Combine(dir, "Bundle.zip") + "\" />"
                + "</artifacts></installer-infos>");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PackagesAreUnpackedListedAndSaved()
        {
            ArtifactInfo info = new ArtifactInfo(Path.Combine(dir, "artifactinfo.xml"));
            info.UnpackPackages();
            Assert.Equal(new[] { "App.msi", "Inner.msi" }, info.GetPackages(".msi").Select(Path.GetFileName));
            Assert.Equal(new[] { "App.msi" }, info.ParameterList(PackageParameter.hidden, true));
            Assert.Equal(new[] { "App.msi" }, info.ParameterList(PackageParameter.upgrade, false));

            Assert.True(info.SavePackages(Path.Combine(dir, "source")));
            Assert.Equal("inner", File.ReadAllText(Path.Combine(dir, "source", "Installer", "Bundle", "Inner.msi")));
            string setupXml = File.ReadAllText(Path.Combine(dir, "source", "Installer Data", "setup.xml"));
            Assert.Contains("<msiPackage file=\"App.msi\" hidden=\"true\" upgrade=\"false\" />", setupXml);
        }
    }
}
