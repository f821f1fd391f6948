/*
 * Finds an optional installer video under a base folder, takes a playback volume from its file
 * name, and can switch to a temporary copy for playing. SearchFile scans two subfolders and hands
 * the first match to FilePath, whose setter accepts only existing files and then calls
 * getVolumeFromFile. CopyFileToTemp points filePath at a copy in the temp folder or clears it,
 * which makes Available false. Delete and Dispose remove the file only when its path contains the
 * temp folder path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SetupBootstrapper
{
    public class VideoFile
    {
        /// <summary>
        /// Full path of the chosen video; null or empty means none, and CopyFileToTemp clears it
        /// after a skipped or failed copy.
        /// </summary>
        private string filePath;
        private int volume;
        private string baseDir;
        public bool Disabled;

        public VideoFile(string baseDir)
        {
            this.baseDir = baseDir;
            this.volume = 0;
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                // Path.Combine returns value unchanged when value is rooted, so the full paths
                // from SearchFile pass through as they are. A path that does not exist is ignored,
                // and the previous filePath and volume stay.
                string newPath = Path.Combine(baseDir, value);
                if (File.Exists(newPath)) {
                    filePath = newPath;
                    getVolumeFromFile();
                }
            }
        }

        public bool Available
        {
            get
            {
                // To get avaialbe, a filepath has to be given, there can't be a manual disable and file must exist
                if (!Disabled && !String.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    return true;
                }
                return false;
            }
        }

        public int Volume
        {
            get
            {
                return volume;
            }
            set
            {
                // Clamps to 0..100, so 150 stores 100 and -5 stores 0.
                if (value > 100)
                    volume = 100;
                else if (value < 0)
                    volume = 0;
                else
                    volume = value;
            }
        }

        #region searchMethodes
        public void SearchFile()
        {
            if (!Disabled && String.IsNullOrEmpty(filePath))
            {
                List<string> paths = new List<string>();
                paths.Add(Path.Combine(baseDir, "Installer Data"));
                paths.Add(Path.Combine(baseDir, @"Additional Content\Installer Data"));

                string[] extensions = { "*.mp4", "*.mpg", "*.mpeg", "*.wmv", "*.mov", "*.avi", "*.m4v" };

                foreach (string path in paths)
                {
                    if (Directory.Exists(path))
                    {
                        // Patterns are searched in array order, so files[0] is an .mp4 whenever
                        // the folder holds one.
                        var files = extensions.SelectMany(f => Directory.GetFiles(path, f)).ToArray();
                        if (files.Length > 0 && (!String.IsNullOrEmpty(files[0])) && File.Exists(files[0]))
                        {
                            // The loop does not stop here, so a video in the second folder
                            // replaces one found in the first.
                            FilePath = files[0];
                        }
                    }
                }
            }
        }

        private void getVolumeFromFile()
        {
            // Runs only while volume is still 0, so a volume set earlier is kept.
            if ((volume == 0) && !String.IsNullOrEmpty(filePath))
            {
                string file = Path.GetFileNameWithoutExtension(filePath);
                // For "intro_vol40" the parts are "intro" and "40", giving volume 40; a name like
                // "_vol40" yields a single part and no volume.
                string[] parts = file.Split(new string[] { "_vol" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 1 && Util.IsNumber(parts[1]))
                {
                    Volume = Convert.ToInt32(parts[1]);
                }
            }
        }
        #endregion

        public void CopyFileToTemp()
        {
            if (!String.IsNullOrEmpty(filePath))
            {
                FileInfo fi = new FileInfo(filePath);
                // Only files below 100 MiB (104,857,600 bytes) are copied.
                if(fi.Length < 100L * 1024L * 1024L)
                {
                    string newPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(filePath));
                    if (File.Exists(newPath))
                    {
                        try
                        {
                            File.Delete(newPath);
                        }
                        catch (Exception) { }
                    }
                    try
                    {
                        File.Copy(filePath, newPath, true);
                    }
                    catch (Exception)
                    {
                        filePath = "";
                    }

                    // Whether filePath ends up on the copy is decided by the temp file existing
                    // afterwards, not by the copy call alone.
                    if (File.Exists(newPath)) {
                        filePath = newPath;
                    }
                    else
                    {
                        filePath = "";
                    }

                }
                else
                {// Video too big, dont play it
                    filePath = "";
                }                
            }
        }
        public bool Delete()
        {
            // The temp path check keeps a video outside the temp folder from being deleted; any
            // failure returns false.
            if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath) && filePath.Contains(Path.GetTempPath()))
            {
                try
                {
                    File.Delete(filePath);
                    return true;
                }
                catch
                {
                    return false;
                }
                
            }
            return false;
        }

        public void Dispose()
        {
            Delete();
        }
    }
}
