using System;
using System.IO;
using System.IO.Compression;

namespace SetupBootstrapper
{
    /// <summary>
    /// The setup log: one text file, each line time-stamped. Without a path it lives in its own
    /// folder under the temp folder. The packages' MSI logs, when asked for, go to its folder.
    /// </summary>
    public class Log : IDisposable
    {
        private readonly object sync = new object();
        private readonly string file;
        private bool disposed;

        public Log(string name) : this(name, "", false)
        {
        }

        public Log(string name, string logFile, bool verbose)
        {
            if (string.IsNullOrEmpty(logFile))
            {
                logFile = Path.Combine(Path.GetTempPath(), "SetupLogs", name, name + ".log");
            }
            file = Path.GetFullPath(logFile);
            Verbose = verbose;
            System.IO.Directory.CreateDirectory(Directory);
        }

        /// <summary>
        /// The folder that holds the log file.
        /// </summary>
        public string Directory { get { return Path.GetDirectoryName(file); } }

        public bool Verbose { get; private set; }

        public void Write(string text)
        {
            lock (sync)
            {
                if (!disposed)
                {
                    System.IO.File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Packs the log folder into a zip file; false when that fails.
        /// </summary>
        public bool PackTo(string zipFile)
        {
            try
            {
                lock (sync)
                {
                    System.IO.File.Delete(zipFile);
                    ZipFile.CreateFromDirectory(Directory, zipFile);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Write("log closed");
            lock (sync)
            {
                disposed = true;
            }
        }
    }
}
