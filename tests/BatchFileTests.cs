/*
 * Checks the batch files that BatchFile writes: one file per product and type under TargetPath
 * (Product_install.bat, Product_advertise.bat), with one msiexec line per package. The target
 * folder "admin" is not created up front, so Create has to make it. Dispose deletes its parent
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace SetupBootstrapper.Tests
{
    public class BatchFileTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "batchtests_" + Guid.NewGuid().ToString("N"), "admin");

        public BatchFileTests()
        {
            // Only the parent folder is created. The disabled test depends on the admin folder not
            // existing yet.
            Directory.CreateDirectory(Path.GetDirectoryName(dir));
        }

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(dir), true);
        }

        [Fact]
        public void Create_WritesOneMsiexecLinePerPackage()
        {
            BatchFile install = new BatchFile("Product", BatchFileType.Install) { TargetPath = dir, AllUser = true };
            BatchFile advertise = new BatchFile("Product", BatchFileType.Advertise) { TargetPath = dir };
            List<string> files = new List<string> { @"\\server\admin\a.msi", @"\\server\admin\b.msi" };

            Assert.True(install.Create(files, new List<LibraryManager>()));
            Assert.True(advertise.Create(files, new List<LibraryManager>()));

            string[] installLines = File.ReadAllLines(Path.Combine(dir, "Product_install.bat"));
            // Install lines use /i /qr, and ALLUSERS=1 is appended because AllUser is set. The
            // advertise line on 116 uses /Ju /qr and has no ALLUSERS, since that BatchFile leaves
            // AllUser unset.
            Assert.Contains("msiexec /i \"\\\\server\\admin\\b.msi\" /qr ALLUSERS=1", installLines);
            Assert.Contains("msiexec /Ju \"\\\\server\\admin\\a.msi\" /qr", File.ReadAllLines(Path.Combine(dir, "Product_advertise.bat")));
        }

        [Fact]
        public void Create_DisabledWritesNothing()
        {
            BatchFile install = new BatchFile("Product", BatchFileType.Install) { TargetPath = dir, Enabled = false };

            // With Enabled false, Create returns false and does not even create the target folder.
            Assert.False(install.Create(new List<string> { "a.msi" }, new List<LibraryManager>()));
            Assert.False(Directory.Exists(dir));
        }
    }
}
