using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using SetupBootstrapper.Includes;

namespace SetupBootstrapper
{
    /// <summary>
    /// The run without a window. The constructor does all the work and ends the process: 0 on
    /// success, 100 when a package failed (the codes IntuneConfig declares), the SetupErrors code
    /// when the setup itself or the Intune build failed, or the ErrorCode of an output file that
    /// can't be written.
    /// </summary>
    public class RunSilent
    {
        private const int critical = (int)SetupErrors.CriticalErrorOccured;
        private StatusFile statusFile;
        private int exitCode;

        /// <summary>
        /// The older form of Program.cs: installs (or uninstalls) every package for architecture
        /// ("" for the default platform).
        /// </summary>
        public RunSilent(string baseDir, string architecture, bool uninstall, bool allusers)
            : this(new RunSilentOptions { baseDir = baseDir, platform = architecture, uninstall = uninstall, allusers = allusers }, null)
        {
        }

        /// <summary>
        /// Writes to resultXmlPath the packages for the platform and what an install would do to
        /// each, changing nothing.
        /// </summary>
        public RunSilent(string baseDir, string platform, string resultXmlPath)
            : this(new RunSilentOptions { baseDir = baseDir, platform = platform, testMode = true }, resultXmlPath)
        {
        }

        public RunSilent(RunSilentOptions options) : this(options, null)
        {
        }

        private RunSilent(RunSilentOptions options, string resultXmlPath)
        {
            if (!string.IsNullOrEmpty(options.statusFile))
            {
                statusFile = new StatusFile(options.statusFile, options.artifactId);
                if (!statusFile.Create())
                {
                    Environment.Exit((int)ErrorCode.INVALID_STATUSFILE_PATH);
                }
            }
            try
            {
                // The log path goes to Setup through ConfigLoader as given: Setup strips the
                // "verbose" prefix of --logv and then keeps the MSI logs too.
                ConfigLoader config = new ConfigLoader(options.baseDir, options.artifactInfoFile, options.logPath);
                config.SilentMode = true;
                Setup setup = new Setup(options.baseDir, config);
                LocalizedMessages.Initialize(new ResourceManager("SetupBootstrapper.Resources.Resources" + setup.LangSuffix, Assembly.GetExecutingAssembly()));
                setup.MsiStatusUpdate += (status, actuator) => Console.WriteLine(actuator + ": " + LocalizedMessages.Resolve(status));
                setup.NextPackage += (package, group) => package.ReportError += (product, error, message, code) => failed(product, error + " " + message, code, 100);
                setup.GetMsiPackages(null);
                if (!string.IsNullOrEmpty(options.platform))
                {
                    setup.SetPlatform(options.platform);
                }
                if (options.allusers)
                {
                    setup.SwitchUser(true);
                }

                if (options.intunecfg || options.intunewinpackage)
                {
                    // Intune files are made instead of an installation, as in the admin window.
                    if (options.intunecfg && !setup.Create_intune_config(options.target_path))
                    {
                        failed("intune config", options.target_path, critical, critical);
                    }
                    if (options.intunewinpackage)
                    {
                        IntuneBuilder builder = setup.Create_intune_builder(options.target_path);
                        builder.ReportError += (product, error, message, code) => failed(product, error + " " + message, code, code);
                        if (!setup.Run_intune_preparation(builder).GetAwaiter().GetResult() && exitCode == 0)
                        {
                            failed("intune builder", options.target_path, critical, critical);
                        }
                    }
                }
                else
                {
                    // An install becomes an update, as in MSIGroup: absent packages are installed,
                    // older ones updated, the others left as they are.
                    foreach (ICustomizable package in setup.GetPackagesForPlatform(setup.SelectedPlatform).Concat<ICustomizable>(setup.LibraryManagers).Concat(setup.MspPackages))
                    {
                        package.SetRequest(options.uninstall ? Request.uninstall : Request.update);
                    }
                    foreach (var pair in setup.ExecuteList())
                    {
                        Console.WriteLine(pair.Key + ": " + pair.Value);
                    }
                    if (resultXmlPath != null)
                    {
                        try
                        {
                            new XElement("packages", new XAttribute("platform", setup.SelectedPlatform),
                                setup.ExecuteList().Select(pair => new XElement("package", new XAttribute("name", pair.Key), new XAttribute("request", pair.Value)))).Save(resultXmlPath);
                        }
                        catch (Exception e)
                        {
                            failed(resultXmlPath, e.Message, (int)ErrorCode.INVALID_RESULTXML_PATH, (int)ErrorCode.INVALID_RESULTXML_PATH);
                        }
                    }
                    else if (!options.testMode && !setup.RunInstallationSequence(false) && exitCode == 0)
                    {
                        failed(setup.Title, "installation failed", 100, 100);
                    }
                }
                setup.InstallLog.Dispose();
            }
            catch (Exception e)
            {
                failed("setup", e.Message, critical, critical);
            }
            if (statusFile != null)
            {
                statusFile.WriteStatusFile();
            }
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Reports one error on the console and in the status file; the first error sets the exit
        /// code.
        /// </summary>
        private void failed(string package, string message, int code, int exitCode)
        {
            Console.Error.WriteLine(package + ": " + message + " (" + code + ")");
            if (statusFile != null)
            {
                statusFile.AddError(package, code.ToString(), message);
            }
            if (this.exitCode == 0)
            {
                this.exitCode = exitCode;
            }
        }
    }
}
