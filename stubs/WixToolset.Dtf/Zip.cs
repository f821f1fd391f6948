// Stand-in for WixToolset.Dtf (Compression.Zip) used when building off Windows:
// zip archives unpacked with System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace WixToolset.Dtf.Compression.Zip
{
    /// <summary>
    /// A zip archive.
    /// </summary>
    public class ZipInfo
    {
        private readonly string path;

        public ZipInfo(string path)
        {
            this.path = Path.GetFullPath(path);
        }

        /// <summary>
        /// Extracts all files into destDirectory, keeping their folders and overwriting existing files.
        /// </summary>
        public void Unpack(string destDirectory)
        {
            string root = Path.GetFullPath(destDirectory);
            using (ZipArchive archive = ZipFile.OpenRead(path))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/')));
                    if (!target.StartsWith(root.TrimEnd('/') + "/"))
                    {
                        throw new IOException("Zip entry outside the target folder: " + entry.FullName);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(target, true);
                    }
                }
            }
        }
    }
}
