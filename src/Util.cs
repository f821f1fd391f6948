using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Resources;
using System.Text.RegularExpressions;

namespace SetupBootstrapper
{
    /// <summary>
    /// Path, number and file helpers shared by the setup classes.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The MSI folder properties that [Name] placeholders in Setup.xml paths may use. Others,
        /// such as [INSTALLDIR], are only known from an installed package and stay as they are.
        /// </summary>
        private static readonly Dictionary<string, Environment.SpecialFolder> folderProperties = new Dictionary<string, Environment.SpecialFolder>(StringComparer.OrdinalIgnoreCase)
        {
            { "CommonAppDataFolder", Environment.SpecialFolder.CommonApplicationData },
            { "AppDataFolder", Environment.SpecialFolder.ApplicationData },
            { "LocalAppDataFolder", Environment.SpecialFolder.LocalApplicationData },
            { "PersonalFolder", Environment.SpecialFolder.Personal },
            { "DesktopFolder", Environment.SpecialFolder.DesktopDirectory },
            { "ProgramFilesFolder", Environment.SpecialFolder.ProgramFilesX86 },
            { "ProgramFiles64Folder", Environment.SpecialFolder.ProgramFiles },
            { "CommonFilesFolder", Environment.SpecialFolder.CommonProgramFilesX86 },
            { "CommonFiles64Folder", Environment.SpecialFolder.CommonProgramFiles },
            { "WindowsFolder", Environment.SpecialFolder.Windows },
            { "SystemFolder", Environment.SpecialFolder.System },
            { "StartMenuFolder", Environment.SpecialFolder.StartMenu }
        };

        private static readonly string[] sizeKeys = { "size_bytes", "size_KB", "size_MB", "size_GB", "size_TB", "size_PB", "size_EB" };

        private static readonly string[] platformSuffixes = { "_Arm64EC", "_Arm64", "_64bit", "_32bit" };

        public static bool InternetConnectionExists
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        /// <summary>
        /// Slashes and backslashes both become the separator of this system.
        /// </summary>
        public static string ConvertPath(string path)
        {
            return path.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Replaces the known [Folder] properties; unknown ones are kept for later.
        /// </summary>
        public static string ResolvePathVariables(string path)
        {
            return Regex.Replace(path, @"\[(\w+)\]", m =>
            {
                Environment.SpecialFolder folder;
                return folderProperties.TryGetValue(m.Groups[1].Value, out folder) ? Environment.GetFolderPath(folder) : m.Value;
            });
        }

        public static string ReplaceCaseInsensitive(string input, string oldValue, string newValue)
        {
            return Regex.Replace(input, Regex.Escape(oldValue), (newValue ?? "").Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        public static string SurroundWith(string text, string begin, string end)
        {
            return begin + text + end;
        }

        public static string ReverseString(string text)
        {
            char[] chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        /// <summary>
        /// Strips a platform suffix such as _Arm64 or _64bit from the file name; the extension stays.
        /// </summary>
        public static string RemovePlatformExtension(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            foreach (string suffix in platformSuffixes)
            {
                if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    name = name.Substring(0, name.Length - suffix.Length);
                    break;
                }
            }
            return Path.Combine(Path.GetDirectoryName(path), name + Path.GetExtension(path));
        }

        /// <summary>
        /// Normalises a platform name to x86, x64 or arm64; anything else is returned lower case.
        /// </summary>
        public static string ConformPlatform(string platform)
        {
            string p = platform.Trim().ToLower();
            if (p == "x86" || p == "win32" || p == "intel" || p == "32bit")
            {
                return "x86";
            }
            if (p == "x64" || p == "win64" || p == "amd64" || p == "x86_64" || p == "64bit")
            {
                return "x64";
            }
            return p;
        }

        public static bool IsNumber(string text)
        {
            int number;
            return int.TryParse(text, out number);
        }

        /// <summary>
        /// Missing or unreadable values give 0.
        /// </summary>
        public static int Convert2Int(string text)
        {
            int number;
            return int.TryParse(text.Trim(), out number) ? number : 0;
        }

        public static long Convert2Long(string text)
        {
            long number;
            return long.TryParse(text.Trim(), out number) ? number : 0;
        }

        /// <summary>
        /// Formats a byte count with the largest unit that keeps the number at 1 or more, from the
        /// size_* resources (each takes the number as {0}).
        /// </summary>
        public static string ToFuzzyByteString(long bytes, ResourceManager rm)
        {
            double value = bytes;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < sizeKeys.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return string.Format(rm.GetString(sizeKeys[unit]), value.ToString(unit == 0 ? "0" : "0.##"));
        }

        /// <summary>
        /// A syntax check only: the path need not exist yet.
        /// </summary>
        public static bool IsValidFilePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            try
            {
                Path.GetFullPath(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Splits a path that runs on inside a zip file, such as C:\a\b.zip\sub, into the zip and
        /// the inner path; null when the path holds no existing zip.
        /// </summary>
        private static string[] splitZipPath(string path)
        {
            Match match = Regex.Match(path, @"^(.*?\.zip)[\\/](.*)$", RegexOptions.IgnoreCase);
            if (!match.Success || !File.Exists(match.Groups[1].Value))
            {
                return null;
            }
            return new string[] { match.Groups[1].Value, match.Groups[2].Value.Replace('\\', '/').Trim('/') };
        }

        /// <summary>
        /// A folder, or a folder inside a zip file, counts as a directory.
        /// </summary>
        public static bool IsDirectory(string path)
        {
            return Directory.Exists(path) || splitZipPath(path) != null;
        }

        /// <summary>
        /// True when the folder can be listed, or the file (or the zip that holds the path) can be read.
        /// </summary>
        public static bool HasReadAccessToFolder(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.GetFileSystemEntries(path);
                    return true;
                }
                string[] zip = splitZipPath(path);
                using (File.OpenRead(zip != null ? zip[0] : path))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool DirectoryIsEmpty(string folder)
        {
            return !Directory.EnumerateFileSystemEntries(folder).Any();
        }

        /// <summary>
        /// Copies the folder, overwriting files; with copySubDirs the subfolders too.
        /// </summary>
        public static bool DirectoryCopy(string source, string target, bool copySubDirs)
        {
            if (!Directory.Exists(source))
            {
                return false;
            }
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            if (copySubDirs)
            {
                foreach (string dir in Directory.GetDirectories(source))
                {
                    if (!DirectoryCopy(dir, Path.Combine(target, Path.GetFileName(dir)), true))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Extracts the entries below innerPath of the zip into target, keeping their paths below
        /// innerPath. False when no entry lies there or extraction fails.
        /// </summary>
        public static bool UnzipFolder(string zipPath, string innerPath, string target)
        {
            string prefix = innerPath.Replace('\\', '/').Trim('/') + "/";
            bool found = false;
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string name = entry.FullName.Replace('\\', '/');
                        if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || name.EndsWith("/"))
                        {
                            continue;
                        }
                        string file = Path.Combine(target, ConvertPath(name.Substring(prefix.Length)));
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        entry.ExtractToFile(file, true);
                        found = true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return found;
        }

        /// <summary>
        /// Files of the folder matching any of the |-separated patterns. A pattern without a
        /// wildcard that starts with a dot matches by ending, another one by whole name.
        /// topDirectoryOnly false searches the subfolders too. An unreadable folder gives none.
        /// </summary>
        public static string[] GetFilesFromFolder(string folder, string pattern, bool topDirectoryOnly)
        {
            List<string> files = new List<string>();
            try
            {
                SearchOption option = topDirectoryOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories;
                foreach (string part in pattern.Split('|'))
                {
                    string search = (part.StartsWith(".") && part.IndexOfAny(new char[] { '*', '?' }) < 0) ? "*" + part : part;
                    files.AddRange(Directory.GetFiles(folder, search, option));
                }
            }
            catch (Exception)
            {
            }
            return files.Distinct().ToArray();
        }

        public static bool isUnixHidden(string path)
        {
            return Path.GetFileName(path).StartsWith(".");
        }

        /// <summary>
        /// The full path of the file in the first PATH folder that holds it, or "".
        /// </summary>
        public static string FindFileInPathEnv(string fileName)
        {
            foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
            {
                try
                {
                    string file = Path.Combine(dir.Trim('"'), fileName);
                    if (File.Exists(file))
                    {
                        return file;
                    }
                }
                catch (ArgumentException)
                {
                }
            }
            return "";
        }

        /// <summary>
        /// The executable of the first running process with that name, or "" when none runs.
        /// </summary>
        public static string GetFilePathFromRunningProcess(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                try
                {
                    return process.MainModule.FileName;
                }
                catch (Exception)
                {
                }
            }
            return "";
        }
    }
}
