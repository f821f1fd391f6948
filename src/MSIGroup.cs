using System.Collections.Generic;
using System.Linq;

namespace SetupBootstrapper
{
    /// <summary>
    /// A named group of MSI packages and content libraries, chosen as one row. Its state, request,
    /// folders and disk space come from its members for the group's platform.
    /// </summary>
    public class MSIGroup : ICustomizable
    {
        #region [ privates ]

        private readonly string name;
        private readonly string platform;
        private string title;
        private bool cancel;
        private readonly List<string> msiFiles = new List<string>();
        private readonly List<ICustomizable> packages = new List<ICustomizable>();
        private readonly List<LibraryManager> libraryManagers = new List<LibraryManager>();

        #endregion

        public MSIGroup(string name, string platform)
        {
            this.name = name;
            this.platform = platform;
        }

        public string Name { get { return name; } }
        /// <summary>
        /// The group's title from Setup.xml; its name when none was given.
        /// </summary>
        public string Title { get { return title ?? name; } set { title = value; } }
        public string SharedDir { get; set; }
        public Media Media { get; set; }
        public MSIPackage Parent { get; set; }
        public string AdminTargetPath { get; set; }
        /// <summary>
        /// The file names that Setup.xml put in the group.
        /// </summary>
        public List<string> MsiFiles { get { return msiFiles; } }
        public List<LibraryManager> LibraryManagers { get { return libraryManagers; } }
        public bool Empty { get { return packages.Count == 0 && libraryManagers.Count == 0; } }

        public void AddMsiFile(string msiName)
        {
            msiFiles.Add(msiName);
        }

        public void AddPackage(ICustomizable package)
        {
            packages.Add(package);
        }

        public void AddLibraryManager(LibraryManager lm)
        {
            libraryManagers.Add(lm);
        }

        /// <summary>
        /// The packages and content libraries for the platform, "all" for every one. A package of
        /// another platform comes along where it runs and has no sibling for this platform: x86 on
        /// x64 and arm64 without a _64bit sibling, x64 on arm64 without an _Arm64 sibling.
        /// </summary>
        public List<ICustomizable> Packages(string platform)
        {
            return packages.Concat(libraryManagers).Where(p =>
            {
                WindowsInstallerPackage w = p as WindowsInstallerPackage;
                return platform == "all" || w == null || w.Platform == platform
                    || (w.Platform == "x86" && !w.X86X64PlatformPairAvail) || (w.Platform == "x64" && platform == "arm64" && !w.X64Arm64PlatformPairAvail);
            }).ToList();
        }

        public List<MSIPackage> MsiPackages(string platform)
        {
            return Packages(platform).OfType<MSIPackage>().ToList();
        }

        private List<ICustomizable> members
        {
            get
            {
                return Packages(platform);
            }
        }

        /// <summary>
        /// Absent when no member is installed, Newer when some member is absent or older, Same when
        /// every member is installed at its version or later.
        /// </summary>
        public State Installstate
        {
            get
            {
                if (members.All(m => m.Installstate == State.Absent))
                {
                    return State.Absent;
                }
                return members.Any(m => m.Installstate == State.Absent || m.Installstate == State.Newer) ? State.Newer : State.Same;
            }
        }

        /// <summary>
        /// The request the members share; else the first member request that has work to do.
        /// </summary>
        public Request Request
        {
            get
            {
                List<Request> requests = members.Select(m => m.Request).Distinct().ToList();
                return requests.Count == 1 ? requests[0] : requests.FirstOrDefault(r => r != Request.already && r != Request.ignore && r != Request.done);
            }
        }

        /// <summary>
        /// Each member takes the request as its state allows; an install becomes an update, which
        /// installs the absent members and updates the older ones.
        /// </summary>
        public void SetRequest(Request req)
        {
            foreach (ICustomizable m in members)
            {
                m.SetRequest(req == Request.install ? Request.update : req);
            }
        }

        /// <summary>
        /// Runs the members in install priority order and stops at the first failure.
        /// </summary>
        public bool RunInstallation(bool alluser, bool verbose)
        {
            return members.OrderBy(m => m.InstallPrio).All(m => m.RunInstallation(alluser, verbose));
        }

        public List<CustomDir> CustomDirs
        {
            get
            {
                return members.Where(m => m.CustomDirs != null).SelectMany(m => m.CustomDirs).ToList();
            }
        }

        public List<MSIFeature> SelectionFeatures
        {
            get
            {
                return members.SelectMany(m => m.SelectionFeatures).ToList();
            }
        }

        public long NecessaryDiskSpace
        {
            get
            {
                return members.Sum(m => m.NecessaryDiskSpace);
            }
        }

        public void UpdateNecessaryDiskSpace()
        {
            members.ForEach(m => m.UpdateNecessaryDiskSpace());
        }

        public bool Cancel
        {
            get
            {
                return cancel;
            }
            set
            {
                cancel = value;
                members.ForEach(m => m.Cancel = value);
            }
        }

        public bool Mandatory
        {
            get
            {
                return members.Any(m => m.Mandatory);
            }
        }

        public int InstallPrio
        {
            get
            {
                return members.Count == 0 ? 0 : members.Min(m => m.InstallPrio);
            }
        }
    }
}
