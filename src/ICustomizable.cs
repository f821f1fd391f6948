/*
 * Describes an installable unit: its name, title, State and current Request, the directories and
 * features open to customization, its disk space need, priority, mandatory flag and owning
 * MSIPackage. RunInstallation takes the all-user and verbose choices and returns a bool, while
 * Cancel and AdminTargetPath can also be set.
 */
using System.Collections.Generic;
using WixToolset.Dtf.WindowsInstaller.Package;
using Microsoft.Win32;
using WixToolset.Dtf.WindowsInstaller;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SetupBootstrapper.Includes;
using System.Security.Policy;

namespace SetupBootstrapper
{
    public interface ICustomizable
    {
        State Installstate { get; }
        List<CustomDir> CustomDirs { get; }
        List<MSIFeature> SelectionFeatures { get; }
        void UpdateNecessaryDiskSpace();
        Request Request { get; }
        long NecessaryDiskSpace { get; }
        void SetRequest(Request req);
        string Name { get; }
        bool RunInstallation(bool alluser, bool verbose);
        string Title { get; }
        bool Cancel { get; set; }
        MSIPackage Parent { get; set; }
        bool Mandatory { get;}
        int InstallPrio { get; }
        string AdminTargetPath { get; set; }

    }
}
