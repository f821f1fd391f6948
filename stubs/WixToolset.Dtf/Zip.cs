// Stand-in for WixToolset.Dtf (Compression, Compression.Zip) used when building off Windows:
// zip archives unpacked with System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace WixToolset.Dtf.Compression
{
    /// <summary>
    /// An archive file.
    /// </summary>
    public abstract class ArchiveInfo
    {
        internal readonly string FullName;

        protected ArchiveInfo(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        /// <summary>
        /// Extracts all files into destDirectory, keeping their folders and overwriting existing files.
        /// </summary>
        public void Unpack(string destDirectory)
        {
            UnpackTo(Path.GetFullPath(destDirectory));
        }

        internal abstract void UnpackTo(string root);
    }
}

namespace WixToolset.Dtf.Compression.Zip
{
    /// <summary>
    /// A zip archive.
    /// </summary>
    public class ZipInfo : ArchiveInfo
    {
        public ZipInfo(string path) : base(path) { }

        internal override void UnpackTo(string root)
        {
            using (ZipArchive archive = ZipFile.OpenRead(FullName))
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
