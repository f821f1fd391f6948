/*
 * Entry point of the setup bootstrapper. It chooses silent install, console help or the
 * interactive setup from the command line, and a named mutex lets only one instance run at a time.
 * A static constructor hooks assembly resolution before Main runs, so referenced libraries can be
 * loaded from resources embedded in the executable.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Reflection;

namespace SetupBootstrapper
{
    static class Program
    {
        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(Int32 dwProcessId);
        /// <summary>
        /// -1 tells AttachConsole to use the console of the parent process.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;

        /// <summary>
        /// Static constructors run before Main, so the resolver is registered before any embedded
        /// dependency is first needed.
        /// </summary>
        static Program()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Maps a failed load such as "Name, Version=..., Culture=neutral" to "Name.dll" and loads,
        /// from its bytes, the first embedded resource whose name ends with it; returning null lets
        /// the load fail as usual.
        /// </summary>
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            string dllName = new AssemblyName(args.Name).Name + ".dll";
            var assem = Assembly.GetExecutingAssembly();

            var resourceName = System.Array.Find(assem.GetManifestResourceNames(), element => element.EndsWith(dllName));
            if (resourceName == null)
                return null;

            using (var stream = assem.GetManifestResourceStream(resourceName))
            {
                var assemblyData = new Byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            var baseDir = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            bool silent = false;
            bool admin = false;
            bool help = false;
            bool allusers = false;
            string architecture = "";
            bool uninstall = false;

            // The first argument picks the mode: silent, admin, help, or otherwise a folder used
            // as the base directory.
            if (args.Length > 0)
            {
                if (args[0] == "silent")
                {
                    silent = true;
                    // Silent options may appear in any position but must match exactly; for
                    // example, "silent x86 uninstall" sets x86 and uninstall.
                    if (args.Contains("x86"))
                        architecture = "x86";

                    if (args.Contains("uninstall"))
                        uninstall = true;

                    if (args.Contains("allusers") || args.Contains("allusers=1") || args.Contains("Allusers=1") || args.Contains("AllUsers=1"))
                        allusers = true;
                }
                else if (args[0] == "admin")
                {
                    admin = true;
                }
                else if (args[0] == "?" || args[0] == "help")
                {
                    help = true;
                }
                else
                {
                    // Any other first argument replaces the executable folder as the base dir passed
                    // on to the interactive setup.
                    baseDir = args[0];
                }

                // admin in any position sets admin. For example, a folder path followed by admin
                // gives both a custom base directory and admin mode, while silent and help still
                // decide the branch first.
                foreach(var arg in args)
                {
                    if (arg == "admin")
                    {
                        admin = true;
                    }
                }
            }

            bool newMutex;
            // The mutex is requested with initial ownership; when another process already created
            // the name, newMutex is false and this instance exits without doing anything.
            using (Mutex mutex = new Mutex(true, "Setup.exe", out newMutex))
            {
                if (newMutex)
                {
                    if (silent)
                    {
                        // Attaches to the parent's console, if there is one, so output reaches the
                        // prompt that started the program.
                        AttachConsole(ATTACH_PARENT_PROCESS);
                        new RunSilent(baseDir, architecture, uninstall, allusers);
                    }
                    else if (help)
                    {
                        AttachConsole(ATTACH_PARENT_PROCESS);

                        Console.WriteLine("\nCytador Setup");
                        Console.WriteLine("----------------");

                        Console.WriteLine("Setup.exe admin");
                        Console.WriteLine("admin\t\t- open admin mode to create server images from installation packages.");

                        Console.WriteLine("Setup.exe silent ( <x86> <uninstall> )");
                        Console.WriteLine("silent\t\t- install all platform specific packages in silent mode.");
                        Console.WriteLine("  x86\t\t- install/uninstall x86 packages on x64 platform");
                        Console.WriteLine("  uninstall\t- uninstall all platform specific packages.");
                        Console.WriteLine("  allusers\t- install for all users");
                    }
                    else
                    {
                        new SetupBootstrapper.RunApp(baseDir, admin, "");
                    }
                }
            }
        }
    }

    public delegate void selection();
}
