/*
 * Keeps a plain-text status log at a fixed path. Create replaces any existing file with a two-line
 * header and creates the folder if needed; Write then appends one line per call. Both write only
 * while the folder exists, which dirExist checks again on every call.
 */
using System.IO;

namespace SetupBootstrapper.Includes
{
    public class ContextCollectorLog
    {
        private readonly DirectoryInfo di;
        private readonly string filePath;

        public ContextCollectorLog(string filePath)
        {
            this.filePath = filePath;
            this.di = new DirectoryInfo(Path.GetDirectoryName(filePath));
        }

        private bool dirExist
        {
            get
            {
                // Refresh is needed because DirectoryInfo caches Exists after its first query;
                // without it, a folder created or removed later would be misreported.
                this.di.Refresh();
                if (this.di.Exists)
                    return true;
                return false;
            }
        }

        public bool Create()
        {
            try
            {
                if (File.Exists(this.filePath))
                    if (!this.Delete())
                        return false;
                if (!this.dirExist)
                    this.di.Create();
                this.createSetupLog();

                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Delete()
        {
            try
            {
                File.Delete(this.filePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens, appends and closes the file on each call and creates the file if it is missing;
        /// unlike Create, it does not catch exceptions.
        /// </summary>
        public void Write(string text)
        {
            if (this.dirExist)
            {
                using (StreamWriter sw = new StreamWriter(this.filePath, true))
                    sw.WriteLine(text);

            }
        }

        private void createSetupLog()
        {
            if (this.dirExist)
            {
                using (StreamWriter sw = new StreamWriter(this.filePath))
                {
                    sw.WriteLine("Context Collector Status:");
                    sw.WriteLine("-----------------------------------------------------------");
                }
            }
        }
    }
}
