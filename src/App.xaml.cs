/*
 * Starts the setup program. A static constructor hooks assembly resolution so that libraries
 * stored as manifest resources can be loaded from this executable. OnStartup turns the
 * command-line arguments into a RunSilentOptions object and a few mode flags. An invalid path
 * argument ends the process at once with an ErrorCode-based exit code, before anything else runs.
 * A named mutex then lets only the first running instance act. That instance picks one mode, in
 * this priority: silent install, result-XML generation, console help, then the interactive RunApp.
 * It shuts the WPF application down afterwards unless it ran silently.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace SetupBootstrapper
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application
    {
        // P/Invoke constants
        private const int ATTACH_PARENT_PROCESS = -1;

        // P/Invoke declarations
        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);
       
        /// <summary>
        /// Registering the handler in the static constructor puts it in place before any instance
        /// code runs, so references to embedded libraries made during startup can already be
        /// resolved.
        /// </summary>
        static App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
        }

        /// <summary>
        /// The runtime calls this when it cannot locate an assembly; returning null lets the usual
        /// load failure go on.
        /// </summary>
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly thisAssembly = Assembly.GetExecutingAssembly();

            //Get the Name of the AssemblyFile
            var assemblyName = new AssemblyName(args.Name);
            var dllName = assemblyName.Name + ".dll";

            //Load form Embedded Resources - This Function is not called if the Assembly is in the Application Folder
            var resources = thisAssembly.GetManifestResourceNames().Where(s => s.EndsWith(dllName));
            // When several resource names end with the same file name, the first one in
            // enumeration order is used.
            if (resources.Any())
            {
                //Take the first Resource that matches the AssemblyName
                var resourceName = resources.First();
                using (var stream = thisAssembly.GetManifestResourceStream(resourceName))
                {
                    // The resource is read into a byte array and loaded from memory, so no file is
                    // written next to the executable.
                    var block = new byte[stream.Length];
                    stream.Read(block, 0, block.Length);
                    return Assembly.Load(block);
                }
            }
            return null;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Defaults: baseDir is the folder of the running executable, every other string is
            // empty and every switch is off until an argument changes it.
            var options = new RunSilentOptions
            {
                baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                platform = "",
                uninstall = false,
                allusers = false,
                testMode = false,
                artifactInfoFile = "",
                logPath = "",
                statusFile = "",
                artifactId = "",
                target_path = "",
                intunecfg = false,
                intunewinpackage = false
            };
            string xmlpath = "";
            bool silent = false;
            bool admin = false;
            bool help = false;
            bool externalXML = false;

            if (e.Args.Length != 0)
            {
                // Only the first argument turns on silent mode, and "-Args" counts as silent too;
                // the keywords below are exact, case-sensitive matches anywhere in the list.
                if (e.Args[0] == "silent" || e.Args[0] == "--silent" || e.Args[0] == "/s" || e.Args[0] == "-Args")
                {
                    silent = true;
                    if (e.Args.Contains("x86"))
                    {
                        options.platform = "x86";
                    }
                    // The platform checks run in order and overwrite each other, so with both
                    // "x86" and "Arm64" present the result is "arm64".
                    if (e.Args.Contains("x64"))
                    {
                        options.platform = "x64";
                    }
                    if (e.Args.Contains("Arm64"))
                    {
                        options.platform = "arm64";
                    }
                    if (e.Args.Contains("uninstall"))
                    {
                        options.uninstall = true;
                    }
                    // Only these four exact spellings select an all-users install.
                    if (e.Args.Contains("allusers") || e.Args.Contains("allusers=1") || e.Args.Contains("Allusers=true") || e.Args.Contains("AllUsers=1"))
                    {
                        options.allusers = true;
                    }
                    if (e.Args.Contains("--test"))
                    {
                        options.testMode = true;
                    }
                }
                else if (e.Args[0] == "?" || e.Args[0] == "--?" || e.Args[0] == "help" || e.Args[0] == "--help")
                {
                    // Help is recognised only as the first argument, and the silent branch above
                    // takes precedence.
                    help = true;
                }

                // i is the position of arg, so the value after a flag is e.Args[i + 1]; that value
                // is visited by the loop too but changes nothing unless it spells a flag.
                int i = 0;
                foreach (string arg in e.Args)
                {
                    // The admin flag may appear anywhere; only the interactive RunApp mode uses
                    // it.
                    if (arg == "admin" || arg == "--admin")
                    {
                        admin = true;
                    }
                    if (arg == "--installerDir")
                    {
                        if (e.Args.Length > (i + 1) && Util.IsValidFilePath(e.Args[i + 1]))
                        {
                            options.baseDir = e.Args[(i + 1)];
                        }
                        else
                        {
                            // A missing or invalid directory after --installerDir ends the process
                            // here, before the mutex is taken.
                            Environment.Exit(ErrorCode.INVALID_INSTALLER_DIRECTORY.GetHashCode());
                        }
                    }
                    if (arg == "--intunecfg")
                    {
                        if (e.Args.Length > (i + 1) && Util.IsValidFilePath(e.Args[(i + 1)]))
                        {
                            // Both intune flags write the same target_path, so when both are given
                            // the later one on the command line wins, while both switches stay
                            // set.
                            options.target_path = Path.GetFullPath(e.Args[(i + 1)]);
                            options.intunecfg = true;
                        }
                        else
                        {
                            Console.WriteLine("\nerror, targetpath mismatch");
                            Environment.Exit(ErrorCode.INTUNE_TARGETPATH_MISMATCH.GetHashCode());
                        }
                    }
                    if (arg == "--intunewinpackage")
                    {
                        if (e.Args.Length > (i + 1) && Util.IsValidFilePath(e.Args[(i + 1)]))
                        {
                            options.target_path = Path.GetFullPath(e.Args[(i + 1)]);
                            options.intunewinpackage = true;
                        }
                        else
                        {
                            Console.WriteLine("\nerror, targetpath mismatch");
                            Environment.Exit(ErrorCode.INTUNE_TARGETPATH_MISMATCH.GetHashCode());
                        }
                    }
                    else if (arg == "--resultXML")
                    {
                        // A missing value becomes an empty string, which the validation below
                        // rejects; the path must also have a file extension.
                        string resultXMLpath = Util.ConvertPath(e.Args.Length > (i + 1) ? e.Args[i + 1] : "");
                        if (Util.IsValidFilePath(resultXMLpath) && Path.HasExtension(resultXMLpath))
                        {
                            xmlpath = resultXMLpath;
                            externalXML = true;
                        }
                        else
                        {
                            Environment.Exit(ErrorCode.INVALID_RESULTXML_PATH.GetHashCode());
                        }
                    }
                    else if (arg == "--artifactInfo")
                    {
                        string infoFile = Util.ConvertPath(e.Args.Length > (i + 1) ? e.Args[i + 1] : "");
                        if (Util.IsValidFilePath(infoFile))
                        {
                            // A valid path to a file that does not exist is silently ignored, and
                            // artifactInfoFile stays empty.
                            if (File.Exists(infoFile))
                            {
                                options.artifactInfoFile = infoFile;
                            }
                        }
                        else
                        {
                            Environment.Exit(ErrorCode.INVALID_ARTIFACTINFO_PATH.GetHashCode());
                        }
                    }
                    if (arg == "--status-file")
                    {
                      string statusFile = Util.ConvertPath(e.Args.Length > (i + 1) ? e.Args[(i + 1)] : "");
                      if (Util.IsValidFilePath(statusFile))
                      {
                        options.statusFile = statusFile;
                      }
                      else
                      {
                        Environment.Exit(ErrorCode.INVALID_STATUSFILE_PATH.GetHashCode());
                      }
                    }
                    // The artifact ID is taken without checks; a trailing --artifact-id with no
                    // value is ignored.
                    if(arg == "--artifact-id" && e.Args.Length > (i + 1))
                    {
                        options.artifactId = e.Args[(i + 1)];
                    }
                    if (arg == "--log" || arg == "--logv")
                    {
                        if (e.Args.Length > (i + 1) && Util.IsValidFilePath(e.Args[(i + 1)]))
                        {
                            options.logPath = e.Args[(i + 1)];
                            if (arg == "--logv")
                            {
                                // The verbose choice travels inside the path string: "--logv
                                // C:\logs" gives logPath "verboseC:\logs".
                                options.logPath = "verbose" + options.logPath;
                            }
                        }
                        else
                        {
                            Environment.Exit(ErrorCode.INVALID_LOG_PATH.GetHashCode());
                        }
                    }
                    // i advances on every pass, including the pass that visits a value consumed by
                    // the flag before it.
                    i++;
                }
            }
            bool isNewInstance;
            // The mutex is requested as initially owned; isNewInstance is false when another
            // process already holds the same name, and then OnStartup does nothing more.
            using (Mutex lockProcess = new Mutex(true, "Setup.exe", out isNewInstance))
            {
                if (isNewInstance)
                {
                    if (silent)
                    {
                        // A WPF process has no console of its own; attaching to the parent's
                        // console lets Console output reach the calling command prompt.
                        AttachConsole(ATTACH_PARENT_PROCESS);
                        new RunSilent(options);
                    }
                    else if (externalXML)
                    {
                        // The platform is set only inside the silent branch, and that branch comes
                        // first, so here it is always the initial empty string.
                        new RunSilent(options.baseDir, options.platform, xmlpath);
                    }
                    else if (help)
                    {
                        AttachConsole(ATTACH_PARENT_PROCESS);
                        Console.WriteLine("\nSetup");
                        Console.WriteLine("----------------");
                        Console.WriteLine("Setup.exe --admin");
                        Console.WriteLine("adminmode\t- open admin mode to create server images from installation packages.");
                        Console.WriteLine("Setup.exe --silent ( <x86> <uninstall> <allusers> <test>)");
                        Console.WriteLine("--silent\t- install all platform specific packages in silent mode.");
                        Console.WriteLine("  x86\t\t- install/uninstall x86 packages on x64 platform");
                        Console.WriteLine("  x64\t\t- install/uninstall x64 packages on Arm64 platform");
                        Console.WriteLine("  uninstall\t- uninstall all platform specific packages.");
                        Console.WriteLine("  allusers\t- install for all users");
                        Console.WriteLine("  --test\t- run installation in testmode (no systemchanges)");
                        Console.WriteLine("  --status-file\t- absolute path for statusfile when running silent (SDA)");
                        Console.WriteLine("  --artifact-id\t- ID for SDA artifact assignment");
                        Console.WriteLine("  --intunecfg <path>\t- create intune json configfile in path");
                        Console.WriteLine("  --intunewinpackage <path>\t- create intunewin container file in path");
                        Console.WriteLine("Setup.exe --resultXML <path to Result.xml> --installerDir <working directory>");
                        Console.WriteLine("  create installation xml list");
                        Console.WriteLine("Setup.exe --log || --logv <path to logFiles>");
                        Console.WriteLine("  create installation log files. use --logv for verbose log output including msi log files");
                    }
                    else
                    {
                        // Default interactive mode; it is the only mode that receives the admin
                        // flag and the artifact info file.
                        new RunApp(options.baseDir, admin, options.artifactInfoFile);
                    }

                    // Silent mode skips this shutdown, while every other mode, help included, ends
                    // the application once its work returns.
                    if (!silent && App.Current != null)
                    {
                        App.Current.Shutdown();
                    }
                }
            }
        }
    }
}
