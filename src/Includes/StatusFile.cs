/*
 * Records the outcome of a run for one artifact id in a text file. Create makes the folder and
 * file, Write appends free text lines, and AddError collects package errors in memory.
 * WriteStatusFile then appends those errors as a JSON object. Every write opens the file in append
 * mode, so earlier content stays. Write and WriteStatusFile silently do nothing once the folder is
 * gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SetupBootstrapper.Includes
{
    public class StatusFile {
        private DirectoryInfo di;
        private readonly string filePath;
        private readonly string artifactId;
        private List<MSIError> MSIErrors;
        /// <summary>
        /// filePath needs a directory part, since the DirectoryInfo for its folder is built from
        /// Path.GetDirectoryName.
        /// </summary>
        public StatusFile(string filePath, string artifactId) {
            this.filePath = filePath;
            this.artifactId = artifactId;
            di = new DirectoryInfo(Path.GetDirectoryName(filePath));
            this.MSIErrors = new List<MSIError>();
        }
        private bool dirExist {
            get {
                // DirectoryInfo caches Exists, so without Refresh a folder made or removed after
                // construction would be misreported.
                di.Refresh();
                return di.Exists ? true : false;
            }
        }
        /// <summary>
        /// Appending an empty line creates the file if absent and leaves an existing one intact;
        /// any exception while creating the folder or file yields false.
        /// </summary>
        public bool Create() {

            try {
                if (!dirExist) {
                    di.Create();
                }
                using(StreamWriter sw = new StreamWriter(filePath, true)) {
                    sw.WriteLine();
                }
                return true;
            }
            catch {
                return false;
            }
        }
        private bool delete() {
            try {
                File.Delete(this.filePath);
                return true;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// Errors are only kept in memory; nothing reaches the file until WriteStatusFile.
        /// </summary>
        public void AddError(string package, string code, string message) {
            this.MSIErrors.Add(new MSIError(package, code, message));
        }
        public void Write(string text) {
            if (dirExist) {
                using (StreamWriter sw = new StreamWriter(filePath, true)) {
                    sw.WriteLine(text);
                }
            }
        }
        /// <summary>
        /// Each call appends a whole new object, so two calls leave two objects in the file;
        /// success is true only when no error was added, e.g. two errors give false plus a
        /// two-entry errors array.
        /// </summary>
        public void WriteStatusFile() {
            if (dirExist) {
                // The timestamp line needs a trailing comma only when an errors array follows it.
                string comma = (this.MSIErrors.Count == 0 ? "" : ",");
                using (StreamWriter sw = new StreamWriter(filePath, true)) {
                    sw.WriteLine("{");
                    sw.WriteLine("    \"artifactId\": \"" + escape(this.artifactId) + "\",");
                    // bool.ToString gives True or False, lowered here to the JSON literals true
                    // and false.
                    sw.WriteLine("    \"success\": " + (this.MSIErrors.Count == 0).ToString().ToLower() + ",");
                    // zzz appends the local UTC offset, such as +02:00.
                    sw.WriteLine("    \"timestamp\": \"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") + "\"" + comma);
                    if (this.MSIErrors.Count > 0) {
                        sw.WriteLine("    \"errors\": [");
                        for (int i = 0; i < this.MSIErrors.Count; i++) {
                            MSIError error = this.MSIErrors[i];
                            sw.WriteLine("        {");
                            sw.WriteLine("            \"package\": \"" + escape(error.Package) + "\",");
                            sw.WriteLine("            \"code\": \"" + escape(error.Code) + "\",");
                            sw.WriteLine("            \"message\": \"" + escape(error.Message) + "\"");
                            // Every error object but the last is followed by a comma.
                            sw.WriteLine("        }" + (i < this.MSIErrors.Count - 1 ? "," : ""));
                        }
                        sw.WriteLine("    ]");
                    }
                    sw.WriteLine("}");
                }
            }
        }
        /// <summary>
        /// Null or empty input is returned as is; a null then concatenates as an empty string
        /// inside the quotes.
        /// </summary>
        private static string escape(string value) {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value) {
                switch (c) {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u" + ((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Holds one reported error; the name field stores the package passed to the constructor.
    /// </summary>
    struct MSIError {
        private readonly string name;
        private string code;
        private string message;
        public MSIError(string package, string code, string message) {
            this.name = package;
            this.code = code;
            this.message = message;
        }
        public string Package {
            get {
                return this.name;
            }
        }
        public string Code {
            get {
                return this.code;
            }
        }
        public string Message {
            get {
                return this.message;
            }
        }
    }
}
