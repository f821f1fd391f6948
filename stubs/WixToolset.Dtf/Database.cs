// Stand-in for WixToolset.Dtf used when building off Windows: Database and SummaryInfo,
// reading MSI/MSP files through Debian's libmsi.
using System;
using System.Collections.Generic;

namespace WixToolset.Dtf.WindowsInstaller
{
    /// <summary>
    /// An MSI (or MSP) database, opened read-only (the only mode the project uses).
    /// </summary>
    public class Database : IDisposable
    {
        internal IntPtr Handle;
        private SummaryInfo summaryInfo;

        public Database(string filePath, DatabaseOpenMode mode) : this(filePath, false) { }

        internal Database(string filePath, bool patch)
        {
            IntPtr error;
            Handle = Native.libmsi_database_new(Native.Utf8(filePath), patch ? 9u : 1u, null, out error);
            try
            {
                Native.Check(Handle != IntPtr.Zero, error, "Opening " + filePath);
            }
            catch (InstallerException e)
            {
                throw new InstallerException(1619, "This installation package could not be opened: " + e.Message);
            }
        }

        /// <summary>
        /// The summary information of the database.
        /// </summary>
        public SummaryInfo SummaryInfo { get { return summaryInfo ?? (summaryInfo = new SummaryInfo(this, false)); } }

        /// <summary>
        /// Whether the table exists in the database (and is not a temporary one).
        /// </summary>
        public bool IsTablePersistent(string table)
        {
            IntPtr error;
            bool result = Native.libmsi_database_is_table_persistent(Handle, Native.Utf8(table), out error);
            return !Native.FreeError(error) && result;
        }

        /// <summary>
        /// Runs the query; returns all fields of all rows as strings ("" for a null field).
        /// </summary>
        public IList<string> ExecuteStringQuery(string sql)
        {
            IntPtr error;
            IntPtr query = Native.libmsi_query_new(Handle, Native.Utf8(sql), out error);
            Native.Check(query != IntPtr.Zero, error, "Query \"" + sql + "\"");
            List<string> result = new List<string>();
            try
            {
                Native.Check(Native.libmsi_query_execute(query, IntPtr.Zero, out error), error, "Executing the query");
                for (IntPtr row = Native.libmsi_query_fetch(query, out error); row != IntPtr.Zero; row = Native.libmsi_query_fetch(query, out error))
                {
                    for (uint i = 1; i <= Native.libmsi_record_get_field_count(row); i++)
                    {
                        result.Add(Native.FromUtf8(Native.libmsi_record_get_string(row, i), true) ?? "");
                    }
                    Native.g_object_unref(row);
                }
                // libmsi reports the end of the rows as an error too
                Native.FreeError(error);
                Native.libmsi_query_close(query, out error);
                Native.FreeError(error);
            }
            finally
            {
                Native.g_object_unref(query);
            }
            return result;
        }

        public void Dispose()
        {
            if (summaryInfo != null)
            {
                summaryInfo.Close();
                summaryInfo = null;
            }
            if (Handle != IntPtr.Zero)
            {
                Native.g_object_unref(Handle);
                Handle = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// The summary information stream of a package, patch or transform.
    /// </summary>
    public class SummaryInfo : IDisposable
    {
        private IntPtr handle;
        private Database ownDatabase;

        /// <summary>
        /// Opens the summary information of the file at packagePath, read-only (the stand-in sets no property).
        /// </summary>
        public SummaryInfo(string packagePath, bool enableWrite) : this(new Database(packagePath, false), true) { }

        internal SummaryInfo(Database database, bool ownsDatabase)
        {
            IntPtr error;
            handle = Native.libmsi_summary_info_new(database.Handle, 0, out error);
            Native.Check(handle != IntPtr.Zero, error, "Reading the summary information");
            ownDatabase = ownsDatabase ? database : null;
        }

        public string Template { get { return GetString(7); } }
        public string LastSavedBy { get { return GetString(8); } }
        public string RevisionNumber { get { return GetString(9); } }
        public int CharacterCount { get { return GetInt(16); } }

        private string GetString(int property)
        {
            IntPtr error;
            if (Native.libmsi_summary_info_get_property_type(handle, property, out error) != 2)
            {
                Native.Check(true, error, "Reading the summary information");
                return "";
            }
            IntPtr value = Native.libmsi_summary_info_get_string(handle, property, out error);
            Native.Check(true, error, "Reading the summary information");
            return Native.FromUtf8(value, false) ?? "";
        }

        private int GetInt(int property)
        {
            IntPtr error;
            if (Native.libmsi_summary_info_get_property_type(handle, property, out error) != 1)
            {
                Native.Check(true, error, "Reading the summary information");
                return 0;
            }
            int value = Native.libmsi_summary_info_get_int(handle, property, out error);
            Native.Check(true, error, "Reading the summary information");
            return value;
        }

        public void Close()
        {
            if (handle != IntPtr.Zero)
            {
                Native.g_object_unref(handle);
                handle = IntPtr.Zero;
            }
            if (ownDatabase != null)
            {
                ownDatabase.Dispose();
                ownDatabase = null;
            }
        }

        public void Dispose() { Close(); }
    }
}
