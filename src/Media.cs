using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace SetupBootstrapper
{
    /// <summary>
    /// One installation disk: its number, volume label, picture and the package files it holds.
    /// Media sort by disk number.
    /// </summary>
    public class Media : IComparable
    {
        private readonly int disk;
        private readonly string volumeLabel;
        private readonly BitmapImage picture;
        private readonly List<string> files = new List<string>();

        /// <summary>
        /// Raised when a package of this disk is needed and no drive holds the disk.
        /// </summary>
        public event diskChange DiskChange;

        public Media(int disk, string volumeLabel, BitmapImage picture)
        {
            this.disk = disk;
            this.volumeLabel = volumeLabel;
            this.picture = picture;
        }

        /// <summary>
        /// Where the last requested package was found on this disk.
        /// </summary>
        public string NewPath { get; private set; }

        public void AddFile(string msiName)
        {
            files.Add(msiName);
        }

        public bool Contains(string packageFile)
        {
            return files.Any(f => string.Equals(Path.GetFileName(f), Path.GetFileName(packageFile), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Takes the package file where it was found when it is there; else looks for it on a drive
        /// with this disk's volume label, raising DiskChange until one holds it. NewPath is then the
        /// package file. False when the handler gives up.
        /// </summary>
        public bool RequestDisk(string packageFile, string packageName)
        {
            if (File.Exists(packageFile))
            {
                NewPath = packageFile;
                return true;
            }
            string relative = packageFile.Substring(Path.GetPathRoot(packageFile).Length);
            while (true)
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.IsReady && d.VolumeLabel == volumeLabel))
                {
                    string file = Path.Combine(drive.RootDirectory.FullName, relative);
                    if (File.Exists(file))
                    {
                        NewPath = file;
                        return true;
                    }
                }
                string driveLetter = Path.GetPathRoot(packageFile);
                if (DiskChange == null || !DiskChange(volumeLabel, packageName, driveLetter, picture))
                {
                    return false;
                }
            }
        }

        public int CompareTo(object obj)
        {
            return disk.CompareTo(((Media)obj).disk);
        }
    }
}
