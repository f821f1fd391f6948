/*
 * Checks MSPPackage on a patch built at test time for the default product of MSIPackageTests. An
 * instance of that class supplies the temp folder, the installed-product store, the MSI builder
 * and the event hooks, and Dispose hands cleanup to it. Patch() assembles fix.msp once per folder:
 * msibuild creates a transform and a patch database, libmsi edits the patch summary, and libgsf
 * rewrites the database as a compound file with the transform as a child storage. Tests check
 * reading the patch, applying it alone and applying it together with its product.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using WixToolset.Dtf.WindowsInstaller;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// MSPPackage on a patch of the wixl product of MSIPackageTests, made at test time, against the
    /// installed products of the Dtf stand-in.
    /// </summary>
    public class MSPPackageTests : IDisposable
    {
        /// <summary>
        /// Constructing MSIPackageTests here creates a fresh folder and sets DTF_INSTALLED_PRODUCTS
        /// for each test of this class.
        /// </summary>
        private readonly MSIPackageTests product = new MSIPackageTests();

        public void Dispose()
        {
            product.Dispose();
        }

        [Fact]
        public void APatchOfTheInstalledProductUpdatesItOnce()
        {
            // The product is installed directly at 1.2.3. The patch, at 1.2.4, then reads as Newer
            // with the default request update, and after it is applied a fresh read reports Same.
            Installer.InstallProduct(product.Msi("demo"), "");
            MSPPackage patch = Patch();
            Assert.Equal("Demo fix", patch.Name);
            Assert.Equal("Cytador Demo", patch.Properties[MSIProperty.TargetProductName]);
            Assert.Equal(new Version(1, 2, 4), patch.Version);
            Assert.Equal(State.Newer, patch.Installstate);
            Assert.Equal(Request.update, patch.Request);

            Assert.True(patch.RunInstallation(true, false));
            Assert.Equal(Request.done, patch.Request);
            Assert.Equal(State.Same, Patch().Installstate);
        }

        [Fact]
        public void APackageWithItsPatchInstallsPatched()
        {
            MSIPackage package = product.Package(product.Msi("demo"));
            package.Patch = Patch();
            // With Patch assigned, installing the package also applies the patch, so a fresh patch
            // reads as Same.
            Assert.True(package.RunInstallation(true, false));
            Assert.Equal(State.Same, Patch().Installstate);
        }

        /// <summary>
        /// Makes fix.msp, the patch "Demo fix" that takes the product from 1.2.3 to 1.2.4: a patch
        /// database and a transform from msibuild, the transform list written into the patch's
        /// summary with libmsi and the transform added as its sub-storage T1 with libgsf.
        /// </summary>
        private MSPPackage Patch()
        {
            // fix.msp is built only when absent, so a second Patch() call in the same test reuses
            // the first file.
            string dir = product.dir, msp = Path.Combine(dir, "fix.msp");
            if (!File.Exists(msp))
            {
                // A tab-separated table file: a row of column names, a row of column types, the
                // table name with its key columns, then two rows with an empty Company.
                File.WriteAllText(Path.Combine(dir, "MsiPatchMetadata.idt"),
                    "Company\tProperty\tValue\nS72\ts72\tl0\nMsiPatchMetadata\tCompany\tProperty\n\tDisplayName\tDemo fix\n\tTargetProductName\tCytador Demo\n");
                string code = MSIPackageTests.Code;
                // Builds T.mst. The quoted list joins the product code with 1.2.3, the product
                // code with 1.2.4, and the upgrade code, separated by semicolons.
                TestTools.Run(dir, "msibuild", "T.mst -s Transform Cytador \"\" \"" + code + "1.2.3;" + code + "1.2.4;" + MSIPackageTests.UpgradeCode + "\"");
                // Creates P.msp for the product code, with a second GUID after it.
                TestTools.Run(dir, "msibuild", "P.msp -s \"Demo fix\" Cytador \"" + code + "\" {66666666-2222-3333-4444-555555555555}");
                // Imports the metadata table into P.msp, where the patch's display name and target
                // product name are read from.
                TestTools.Run(dir, "msibuild", "P.msp -i MsiPatchMetadata.idt");
                IntPtr error;
                IntPtr db = libmsi_database_new(Utf8(Path.Combine(dir, "P.msp")), 4, null, out error);
                IntPtr summary = libmsi_summary_info_new(db, 1, out error);
                Assert.True(libmsi_summary_info_set_string(summary, 8, Utf8(":T1;:#T1"), out error)
                    && libmsi_summary_info_persist(summary, out error) && libmsi_database_commit(db, out error));
                // The summary and database handles are released before P.msp is opened again
                // below.
                g_object_unref(summary);
                g_object_unref(db);

                // The new compound file is written to fix.msp through a stdio sink.
                IntPtr output = gsf_outfile_msole_new(gsf_output_stdio_new(Utf8(msp), out error));
                // The streams of P.msp go into the root of fix.msp, and those of T.mst into the
                // child storage T1, each with its own class id.
                Copy(Path.Combine(dir, "P.msp"), output, "{000C1086-0000-0000-C000-000000000046}");
                IntPtr transform = gsf_outfile_new_child(output, Utf8("T1"), true);
                Copy(Path.Combine(dir, "T.mst"), transform, "{000C1082-0000-0000-C000-000000000046}");
                // The child storage is closed before the outer file. Both closes must succeed for
                // fix.msp to be complete.
                Assert.True(gsf_output_close(transform) && gsf_output_close(output));
            }
            // Hooked through the product so the patch's statuses and errors land in the same
            // events list.
            return product.Hook(new MSPPackage(msp, InstallUIOptions.Silent, new Log("tests", Path.Combine(dir, "patch.log"), false)));
        }

        /// <summary>
        /// Copies the streams of the compound file into the storage output and gives it the class id.
        /// </summary>
        private static void Copy(string file, IntPtr output, string classId)
        {
            // Only top-level children are copied. Each one is read whole into memory and written
            // under its original name as a stream, not a storage.
            IntPtr error;
            IntPtr input = gsf_infile_msole_new(gsf_input_stdio_new(Utf8(file), out error), out error);
            // Guid.ToByteArray gives the class id in the mixed-endian byte order of .NET.
            gsf_outfile_msole_set_class_id(output, new Guid(classId).ToByteArray());
            for (int i = 0; i < gsf_infile_num_children(input); i++)
            {
                IntPtr child = gsf_infile_child_by_index(input, i);
                byte[] data = new byte[gsf_input_size(child)];
                gsf_input_read(child, (UIntPtr)data.Length, data);
                IntPtr stream = gsf_outfile_new_child(output, gsf_input_name(child), false);
                Assert.True(gsf_output_write(stream, (UIntPtr)data.Length, data) && gsf_output_close(stream));
            }
        }

        private static byte[] Utf8(string s)
        {
            return s == null ? null : Encoding.UTF8.GetBytes(s + "\0");
        }

        /// <summary>
        /// These bind to Linux shared library names, so the patch tests need libmsi, libgsf and
        /// libgobject present. bool results use the default 4-byte marshalling, which matches the
        /// int-sized gboolean.
        /// </summary>
        [DllImport("libmsi.so.0")] private static extern IntPtr libmsi_database_new(byte[] path, uint flags, byte[] persist, out IntPtr error);
        [DllImport("libmsi.so.0")] private static extern bool libmsi_database_commit(IntPtr db, out IntPtr error);
        [DllImport("libmsi.so.0")] private static extern IntPtr libmsi_summary_info_new(IntPtr db, uint updateCount, out IntPtr error);
        [DllImport("libmsi.so.0")] private static extern bool libmsi_summary_info_set_string(IntPtr si, int prop, byte[] value, out IntPtr error);
        [DllImport("libmsi.so.0")] private static extern bool libmsi_summary_info_persist(IntPtr si, out IntPtr error);
        [DllImport("libgsf-1.so.114")] private static extern IntPtr gsf_input_stdio_new(byte[] filename, out IntPtr error);
        [DllImport("libgsf-1.so.114")] private static extern IntPtr gsf_infile_msole_new(IntPtr source, out IntPtr error);
        [DllImport("libgsf-1.so.114")] private static extern IntPtr gsf_infile_child_by_index(IntPtr infile, int i);
        [DllImport("libgsf-1.so.114")] private static extern int gsf_infile_num_children(IntPtr infile);
        [DllImport("libgsf-1.so.114")] private static extern IntPtr gsf_input_name(IntPtr input);
        [DllImport("libgsf-1.so.114")] private static extern long gsf_input_size(IntPtr input);
        [DllImport("libgsf-1.so.114")] private static extern IntPtr gsf_input_read(IntPtr input, UIntPtr count, byte[] buffer);
        [DllImport("libgsf-1.so.114")] private static extern IntPtr gsf_output_stdio_new(byte[] filename, out IntPtr error);
        [DllImport("libgsf-1.so.114")] private static extern IntPtr gsf_outfile_msole_new(IntPtr sink);
        [DllImport("libgsf-1.so.114")] private static extern bool gsf_outfile_msole_set_class_id(IntPtr outfile, byte[] classId);
        [DllImport("libgsf-1.so.114")] private static extern IntPtr gsf_outfile_new_child(IntPtr outfile, IntPtr name, bool isDir);
        /// <summary>
        /// The byte[] overload names a child from a managed string such as "T1".
        /// </summary>
        [DllImport("libgsf-1.so.114")] private static extern IntPtr gsf_outfile_new_child(IntPtr outfile, byte[] name, bool isDir);
        [DllImport("libgsf-1.so.114")] private static extern bool gsf_output_write(IntPtr output, UIntPtr count, byte[] data);
        [DllImport("libgsf-1.so.114")] private static extern bool gsf_output_close(IntPtr output);
        [DllImport("libgobject-2.0.so.0")] private static extern void g_object_unref(IntPtr obj);
    }
}
