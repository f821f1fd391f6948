// Stand-in for WixToolset.Dtf used when building off Windows: PatchPackage, reading MSP files
// through Debian's libmsi (and its libgsf for the transforms in a patch).
using System;
using System.Collections.Generic;

namespace WixToolset.Dtf.WindowsInstaller.Package
{
    /// <summary>
    /// A patch package (.msp) opened as a database.
    /// </summary>
    public class PatchPackage : Database
    {
        private readonly string path;

        public PatchPackage(string packagePath) : base(packagePath, true)
        {
            path = packagePath;
        }

        /// <summary>
        /// The product codes the patch applies to, from the summary Template.
        /// </summary>
        public string[] GetTargetProductCodes()
        {
            return SummaryInfo.Template.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The names of the transforms in the patch, from the summary LastSavedBy list (':' prefixes dropped).
        /// </summary>
        public string[] GetTransforms()
        {
            List<string> names = new List<string>();
            foreach (string entry in SummaryInfo.LastSavedBy.Split(';'))
            {
                if (entry.TrimStart(':').Length > 0)
                {
                    names.Add(entry.TrimStart(':'));
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// Writes the transform (a sub-storage of the patch file) to extractFile, read and written with
        /// libgsf, the compound-file library of libmsi.
        /// </summary>
        public void ExtractTransform(string transform, string extractFile)
        {
            IntPtr error;
            IntPtr input = Native.gsf_input_stdio_new(Native.Utf8(path), out error);
            Native.Check(input != IntPtr.Zero, error, "Opening " + path);
            IntPtr infile = Native.gsf_infile_msole_new(input, out error);
            IntPtr storage = infile == IntPtr.Zero ? IntPtr.Zero : Native.gsf_infile_child_by_name(infile, Native.Utf8(transform));
            IntPtr sink = IntPtr.Zero, outfile = IntPtr.Zero;
            try
            {
                Native.Check(infile != IntPtr.Zero, error, "Reading " + path);
                if (storage == IntPtr.Zero || Native.gsf_infile_num_children(storage) < 0)
                {
                    throw new InstallerException(1627, "The patch " + path + " has no transform " + transform + ".");
                }
                sink = Native.gsf_output_stdio_new(Native.Utf8(extractFile), out error);
                Native.Check(sink != IntPtr.Zero, error, "Creating " + extractFile);
                outfile = Native.gsf_outfile_msole_new(sink);
                CopyStorage(storage, outfile);
                Native.Check(Native.gsf_output_close(outfile), IntPtr.Zero, "Writing " + extractFile);
            }
            finally
            {
                foreach (IntPtr o in new[] { outfile, sink, storage, infile, input })
                {
                    if (o != IntPtr.Zero)
                    {
                        Native.g_object_unref(o);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the class id, streams and sub-storages of a storage.
        /// </summary>
        private static void CopyStorage(IntPtr input, IntPtr output)
        {
            byte[] classId = new byte[16];
            Native.gsf_infile_msole_get_class_id(input, classId);
            Native.gsf_outfile_msole_set_class_id(output, classId);
            for (int i = 0; i < Native.gsf_infile_num_children(input); i++)
            {
                IntPtr child = Native.gsf_infile_child_by_index(input, i);
                bool isStorage = Native.gsf_infile_num_children(child) >= 0;
                IntPtr outChild = Native.gsf_outfile_new_child(output, Native.gsf_input_name(child), isStorage);
                if (isStorage)
                {
                    CopyStorage(child, outChild);
                }
                else
                {
                    byte[] data = new byte[Native.gsf_input_size(child)];
                    if (data.Length > 0 && Native.gsf_input_read(child, (UIntPtr)data.Length, data) == IntPtr.Zero
                        || !Native.gsf_output_write(outChild, (UIntPtr)data.Length, data))
                    {
                        throw new InstallerException(1627, "Copying the transform stream failed.");
                    }
                }
                Native.gsf_output_close(outChild);
                Native.g_object_unref(outChild);
                Native.g_object_unref(child);
            }
        }
    }
}
