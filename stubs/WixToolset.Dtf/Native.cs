// Stand-in for WixToolset.Dtf used when building off Windows: the calls into Debian's libmsi
// (msitools), through which the stand-in reads MSI databases.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WixToolset.Dtf.WindowsInstaller
{
    internal static class Native
    {
        private const string Msi = "libmsi.so.0";
        private const string GObject = "libgobject-2.0.so.0";
        private const string GLib = "libglib-2.0.so.0";
        private const string Gsf = "libgsf-1.so.114";

        [DllImport(Msi)] internal static extern IntPtr libmsi_database_new(byte[] path, uint flags, byte[] persist, out IntPtr error);
        [DllImport(Msi)] internal static extern bool libmsi_database_is_table_persistent(IntPtr db, byte[] table, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_query_new(IntPtr db, byte[] query, out IntPtr error);
        [DllImport(Msi)] internal static extern bool libmsi_query_execute(IntPtr query, IntPtr record, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_query_fetch(IntPtr query, out IntPtr error);
        [DllImport(Msi)] internal static extern bool libmsi_query_close(IntPtr query, out IntPtr error);
        [DllImport(Msi)] internal static extern uint libmsi_record_get_field_count(IntPtr record);
        [DllImport(Msi)] internal static extern IntPtr libmsi_record_get_string(IntPtr record, uint field);
        [DllImport(Msi)] internal static extern IntPtr libmsi_summary_info_new(IntPtr db, uint updateCount, out IntPtr error);
        [DllImport(Msi)] internal static extern int libmsi_summary_info_get_property_type(IntPtr si, int prop, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_summary_info_get_string(IntPtr si, int prop, out IntPtr error);
        [DllImport(Msi)] internal static extern int libmsi_summary_info_get_int(IntPtr si, int prop, out IntPtr error);
        [DllImport(Gsf)] internal static extern IntPtr gsf_input_stdio_new(byte[] filename, out IntPtr error);
        [DllImport(Gsf)] internal static extern IntPtr gsf_infile_msole_new(IntPtr source, out IntPtr error);
        [DllImport(Gsf)] internal static extern IntPtr gsf_infile_child_by_name(IntPtr infile, byte[] name);
        [DllImport(Gsf)] internal static extern IntPtr gsf_infile_child_by_index(IntPtr infile, int i);
        [DllImport(Gsf)] internal static extern int gsf_infile_num_children(IntPtr infile);
        [DllImport(Gsf)] internal static extern bool gsf_infile_msole_get_class_id(IntPtr infile, byte[] classId);
        [DllImport(Gsf)] internal static extern IntPtr gsf_input_name(IntPtr input);
        [DllImport(Gsf)] internal static extern long gsf_input_size(IntPtr input);
        [DllImport(Gsf)] internal static extern IntPtr gsf_input_read(IntPtr input, UIntPtr count, byte[] buffer);
        [DllImport(Gsf)] internal static extern IntPtr gsf_output_stdio_new(byte[] filename, out IntPtr error);
        [DllImport(Gsf)] internal static extern IntPtr gsf_outfile_msole_new(IntPtr sink);
        [DllImport(Gsf)] internal static extern bool gsf_outfile_msole_set_class_id(IntPtr outfile, byte[] classId);
        [DllImport(Gsf)] internal static extern IntPtr gsf_outfile_new_child(IntPtr outfile, IntPtr name, bool isDir);
        [DllImport(Gsf)] internal static extern bool gsf_output_write(IntPtr output, UIntPtr count, byte[] data);
        [DllImport(Gsf)] internal static extern bool gsf_output_close(IntPtr output);
        [DllImport(GObject)] internal static extern void g_object_unref(IntPtr obj);
        [DllImport(GLib)] internal static extern void g_free(IntPtr mem);
        [DllImport(GLib)] internal static extern void g_error_free(IntPtr error);

        /// <summary>
        /// A zero-terminated UTF-8 copy of s for a gchar* parameter (null stays null).
        /// </summary>
        internal static byte[] Utf8(string s)
        {
            return s == null ? null : Encoding.UTF8.GetBytes(s + "\0");
        }

        /// <summary>
        /// Reads a zero-terminated UTF-8 string; frees it with g_free when owned.
        /// </summary>
        internal static string FromUtf8(IntPtr p, bool owned)
        {
            if (p == IntPtr.Zero)
            {
                return null;
            }
            int n = 0;
            while (Marshal.ReadByte(p, n) != 0)
            {
                n++;
            }
            byte[] bytes = new byte[n];
            Marshal.Copy(p, bytes, 0, n);
            if (owned)
            {
                g_free(p);
            }
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Frees the GError when one is set; true when it was.
        /// </summary>
        internal static bool FreeError(IntPtr error)
        {
            if (error != IntPtr.Zero)
            {
                g_error_free(error);
            }
            return error != IntPtr.Zero;
        }

        /// <summary>
        /// Throws an InstallerException carrying the GError message when error is set or result is false.
        /// </summary>
        internal static void Check(bool result, IntPtr error, string what)
        {
            if (error != IntPtr.Zero)
            {
                // GError: guint32 domain, gint code, gchar *message
                string message = FromUtf8(Marshal.ReadIntPtr(error, 8), false);
                g_error_free(error);
                // Every GError becomes an InstallerException with error number 1627 and the GError
                // message, whatever the GError's domain or code, whereas Dtf on Windows builds its
                // InstallerException from the error number that Windows Installer itself returns.
                throw new InstallerException(1627, what + ": " + message);
            }
            if (!result)
            {
                throw new InstallerException(1627, what + " failed.");
            }
        }
    }
}
