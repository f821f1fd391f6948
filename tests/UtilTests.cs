/*
 * Exercises the Util helpers for path tokens, platform suffixes, folders inside zip archives and
 * pattern-based file listing. Each instance creates a fresh, uniquely named temporary folder in
 * its constructor, and Dispose deletes it recursively, so tests never see each other's files.
 */
using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace SetupBootstrapper.Tests
{
    public class UtilTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "utiltests_" + Guid.NewGuid().ToString("N"));

        public UtilTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ResolvePathVariables_ReplacesKnownFoldersAndKeepsInstallDir()
        {
            // Only the known-folder token is replaced; [INSTALLDIR] must stay as literal text.
            string path = Util.ResolvePathVariables("[CommonAppDataFolder]/Content/[INSTALLDIR]");
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/Content/[INSTALLDIR]", path);
        }

        [Fact]
        public void RemovePlatformExtension_StripsTheWholeSuffix()
        {
            // The whole _Arm64EC suffix goes, not only part of it such as _Arm64.
            Assert.Equal(Path.Combine(dir, "Product.msi"), Util.RemovePlatformExtension(Path.Combine(dir, "Product_Arm64EC.msi")));
        }

        [Fact]
        public void PathInsideZip_IsAReadableDirectoryAndUnzipsInPart()
        {
            string zip = Path.Combine(dir, "content.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                archive.CreateEntry("sub/dir/a.txt");
                archive.CreateEntry("other/b.txt");
            }
            // The path runs through the zip file as if it were a folder: dir/content.zip/sub.
            string inner = Path.Combine(zip, "sub");
            Assert.True(Util.IsDirectory(inner));
            Assert.True(Util.HasReadAccessToFolder(inner));
            Assert.False(Util.IsDirectory(Path.Combine(dir, "missing.zip", "sub")));

            string target = Path.Combine(dir, "out");
            // Only entries under sub are extracted, relative to sub, so sub/dir/a.txt lands at
            // out/dir/a.txt and other/b.txt is left out.
            Assert.True(Util.UnzipFolder(zip, "sub", target));
            Assert.True(File.Exists(Path.Combine(target, "dir", "a.txt")));
            Assert.False(File.Exists(Path.Combine(target, "b.txt")));
            Assert.False(Util.UnzipFolder(zip, "nothing", target));
        }

        [Fact]
        public void GetFilesFromFolder_MatchesEndingsAndPatternListsInSubfolders()
        {
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "Setup.exe.config"), "");
            File.WriteAllText(Path.Combine(dir, "sub", "a.msi"), "");
            File.WriteAllText(Path.Combine(dir, "b.msp"), "");
            File.WriteAllText(Path.Combine(dir, "c.txt"), "");

            // A pattern without a wildcard matches as a file-name ending, so only Setup.exe.config
            // counts.
            Assert.Single(Util.GetFilesFromFolder(dir, ".config", false));
            // With false, the pipe-separated patterns also find sub/a.msi, giving 2; with true,
            // only the top-level b.msp matches.
            Assert.Equal(2, Util.GetFilesFromFolder(dir, "*.msi|*.msp", false).Length);
            Assert.Single(Util.GetFilesFromFolder(dir, "*.msi|*.msp", true));
            // A folder that does not exist gives an empty array rather than an exception.
            Assert.Empty(Util.GetFilesFromFolder(Path.Combine(dir, "missing"), "*.msi", false));
        }
    }
}
