// Stand-in for WixToolset.Dtf used when building off Windows: Database, View, Record and SummaryInfo,
// reading MSI/MSP files through Debian's libmsi.
using System;
using System.Collections;
using System.Collections.Generic;

namespace WixToolset.Dtf.WindowsInstaller
{
    /// <summary>
    /// An open MSI (or MSP) database.
    /// </summary>
    public class Database : IDisposable
    {
        internal IntPtr Handle;
        private readonly DatabaseOpenMode mode;
        private SummaryInfo summaryInfo;

        public Database(string filePath) : this(filePath, DatabaseOpenMode.ReadOnly) { }

        public Database(string filePath, DatabaseOpenMode mode) : this(filePath, mode, false) { }

        internal Database(string filePath, DatabaseOpenMode mode, bool patch)
        {
            if (!System.IO.File.Exists(filePath) && mode != DatabaseOpenMode.Create && mode != DatabaseOpenMode.CreateDirect)
            {
                throw new InstallerException(1619, "This installation package could not be opened: " + filePath);
            }
            this.mode = mode;
            uint flags = mode == DatabaseOpenMode.ReadOnly ? 1u : mode == DatabaseOpenMode.Transact ? 4u
                : mode == DatabaseOpenMode.Create ? 6u : mode == DatabaseOpenMode.CreateDirect ? 2u : 0u;
            IntPtr error;
            Handle = Native.libmsi_database_new(Native.Utf8(filePath), flags | (patch ? 8u : 0u),
                mode == DatabaseOpenMode.ReadOnly ? null : Native.Utf8(filePath), out error);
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
            if (error != IntPtr.Zero)
            {
                Native.g_error_free(error);
                return false;
            }
            return result;
        }

        /// <summary>
        /// Opens a view; the values in args are bound to the '?' markers when it runs.
        /// </summary>
        public View OpenView(string sql, params object[] args)
        {
            return new View(this, sql, args != null && args.Length > 0 ? new Record(args) : null);
        }

        /// <summary>
        /// Runs the query with the args bound to its '?' markers; returns all fields of all rows.
        /// </summary>
        public IList ExecuteQuery(string sql, params object[] args)
        {
            return ExecuteQuery(sql, args != null && args.Length > 0 ? new Record(args) : null);
        }

        /// <summary>
        /// Runs the query with the record bound to its '?' markers; returns all fields of all rows.
        /// </summary>
        public IList ExecuteQuery(string sql, Record record)
        {
            ArrayList result = new ArrayList();
            ForEachRow(sql, record, r => { for (int i = 1; i <= r.FieldCount; i++) result.Add(r[i]); });
            return result;
        }

        /// <summary>
        /// Like ExecuteQuery, with every field as a string.
        /// </summary>
        public IList<string> ExecuteStringQuery(string sql, params object[] args)
        {
            return ExecuteStringQuery(sql, args != null && args.Length > 0 ? new Record(args) : null);
        }

        public IList<string> ExecuteStringQuery(string sql, Record record)
        {
            List<string> result = new List<string>();
            ForEachRow(sql, record, r => { for (int i = 1; i <= r.FieldCount; i++) result.Add(r.GetString(i)); });
            return result;
        }

        /// <summary>
        /// The first field of the first row, or null when there is no row.
        /// </summary>
        public object ExecuteScalar(string sql, params object[] args)
        {
            return ExecuteScalar(sql, args != null && args.Length > 0 ? new Record(args) : null);
        }

        public object ExecuteScalar(string sql, Record record)
        {
            using (View view = new View(this, sql, null))
            {
                view.Execute(record);
                using (Record r = view.Fetch())
                {
                    return r == null ? null : r[1];
                }
            }
        }

        private void ForEachRow(string sql, Record record, Action<Record> action)
        {
            using (View view = new View(this, sql, null))
            {
                view.Execute(record);
                for (Record r = view.Fetch(); r != null; r = view.Fetch())
                {
                    using (r)
                    {
                        action(r);
                    }
                }
            }
        }

        public void Close()
        {
            if (summaryInfo != null)
            {
                summaryInfo.Close();
                summaryInfo = null;
            }
            if (Handle != IntPtr.Zero)
            {
                IntPtr error = IntPtr.Zero;
                bool ok = mode != DatabaseOpenMode.Direct && mode != DatabaseOpenMode.CreateDirect
                    || Native.libmsi_database_commit(Handle, out error);
                Native.g_object_unref(Handle);
                Handle = IntPtr.Zero;
                Native.Check(ok, error, "Committing the database");
            }
        }

        public void Dispose() { Close(); }
    }

    /// <summary>
    /// A query on a database.
    /// </summary>
    public class View : IDisposable
    {
        private IntPtr handle;
        private readonly Record args;
        private string[] columnTypes;

        internal View(Database database, string sql, Record args)
        {
            IntPtr error;
            handle = Native.libmsi_query_new(database.Handle, Native.Utf8(sql), out error);
            Native.Check(handle != IntPtr.Zero, error, "Query \"" + sql + "\"");
            this.args = args;
        }

        public void Execute() { Execute(args); }

        /// <summary>
        /// Runs the query with the record's fields bound to the '?' markers.
        /// </summary>
        public void Execute(Record executeParams)
        {
            IntPtr error;
            bool ok = Native.libmsi_query_execute(handle, executeParams == null ? IntPtr.Zero : executeParams.Handle, out error);
            Native.Check(ok, error, "Executing the query");
            IntPtr info = Native.libmsi_query_get_column_info(handle, 1, out error);
            if (error != IntPtr.Zero)
            {
                Native.g_error_free(error);
            }
            if (info != IntPtr.Zero)
            {
                using (Record types = new Record(info))
                {
                    columnTypes = new string[types.FieldCount + 1];
                    for (int i = 1; i <= types.FieldCount; i++)
                    {
                        columnTypes[i] = types.GetString(i);
                    }
                }
            }
        }

        /// <summary>
        /// The next row, or null at the end.
        /// </summary>
        public Record Fetch()
        {
            IntPtr error;
            IntPtr record = Native.libmsi_query_fetch(handle, out error);
            if (error != IntPtr.Zero)
            {
                // libmsi reports the end of the rows as an error too
                Native.g_error_free(error);
            }
            return record == IntPtr.Zero ? null : new Record(record) { ColumnTypes = columnTypes };
        }

        public void Close()
        {
            if (handle != IntPtr.Zero)
            {
                IntPtr error;
                Native.libmsi_query_close(handle, out error);
                if (error != IntPtr.Zero)
                {
                    Native.g_error_free(error);
                }
                Native.g_object_unref(handle);
                handle = IntPtr.Zero;
            }
        }

        public void Dispose() { Close(); }
    }

    /// <summary>
    /// A row of fields, numbered from 1.
    /// </summary>
    public class Record : IDisposable
    {
        internal IntPtr Handle;
        internal string[] ColumnTypes;

        public Record(int fieldCount)
        {
            Handle = Native.libmsi_record_new((uint)fieldCount);
        }

        public Record(params object[] fields) : this(fields.Length)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                this[i + 1] = fields[i];
            }
        }

        internal Record(IntPtr handle)
        {
            Handle = handle;
        }

        public int FieldCount { get { return (int)Native.libmsi_record_get_field_count(Handle); } }

        /// <summary>
        /// The field value: null, an int for integer columns, else a string.
        /// </summary>
        public object this[int field]
        {
            get
            {
                if (IsNull(field))
                {
                    return null;
                }
                string type = ColumnTypes != null && field < ColumnTypes.Length ? ColumnTypes[field] : null;
                if (type != null && (type.StartsWith("i") || type.StartsWith("I")))
                {
                    return GetInteger(field);
                }
                return GetString(field);
            }
            set
            {
                if (value is int || value is short || value is byte)
                {
                    SetInteger(field, Convert.ToInt32(value));
                }
                else
                {
                    SetString(field, value == null ? null : value.ToString());
                }
            }
        }

        public bool IsNull(int field)
        {
            return Native.libmsi_record_is_null(Handle, (uint)field);
        }

        /// <summary>
        /// The field as a string; "" for a null field.
        /// </summary>
        public string GetString(int field)
        {
            return Native.FromUtf8(Native.libmsi_record_get_string(Handle, (uint)field), true) ?? "";
        }

        /// <summary>
        /// The field as an integer; 0 for a null field.
        /// </summary>
        public int GetInteger(int field)
        {
            return IsNull(field) ? 0 : Native.libmsi_record_get_int(Handle, (uint)field);
        }

        public void SetString(int field, string value)
        {
            Native.libmsi_record_set_string(Handle, (uint)field, Native.Utf8(value));
        }

        public void SetInteger(int field, int value)
        {
            Native.libmsi_record_set_int(Handle, (uint)field, value);
        }

        public void Dispose()
        {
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
        /// Opens the summary information of the file at packagePath.
        /// </summary>
        public SummaryInfo(string packagePath, bool enableWrite)
        {
            ownDatabase = new Database(packagePath, enableWrite ? DatabaseOpenMode.Direct : DatabaseOpenMode.ReadOnly);
            Open(ownDatabase, enableWrite);
        }

        internal SummaryInfo(Database database, bool enableWrite)
        {
            Open(database, enableWrite);
        }

        private void Open(Database database, bool enableWrite)
        {
            IntPtr error;
            handle = Native.libmsi_summary_info_new(database.Handle, enableWrite ? 20u : 0u, out error);
            Native.Check(handle != IntPtr.Zero, error, "Reading the summary information");
        }

        public string Title { get { return GetString(2); } }
        public string Subject { get { return GetString(3); } }
        public string Author { get { return GetString(4); } }
        public string Keywords { get { return GetString(5); } }
        public string Comments { get { return GetString(6); } }
        public string Template { get { return GetString(7); } }
        public string LastSavedBy { get { return GetString(8); } }
        public string RevisionNumber { get { return GetString(9); } }
        public int PageCount { get { return GetInt(14); } }
        public int WordCount { get { return GetInt(15); } }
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
                ownDatabase.Close();
                ownDatabase = null;
            }
        }

        public void Dispose() { Close(); }
    }
}
