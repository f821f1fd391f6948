/*
 * Describes one program or PowerShell script that runs before or after the installation of
 * packages whose file name matches a wildcard pattern. Run checks the match, resolves a leading
 * [targetdir] from the installed product's location, and requires the file to exist and pass
 * AuthenticodeTools.IsTrusted. It then starts the file as a process or runs the script in-process.
 * Failures are logged and, when ignoreReturn is false, raised through ReportError with code 230 or
 * 231; an exception while starting a process is raised in either case. Run returns true for any
 * step with ignoreReturn set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WixToolset.Dtf.WindowsInstaller;

namespace SetupBootstrapper
{
    public class Pre_or_post_run
    {
        #region [ privates ]

        /// <summary>
        /// Pre or post, used in every log prefix and exposed through Type.
        /// </summary>
        private readonly pre_or_post_run_type type;
        private readonly string packageFile;
        /// <summary>
        /// Not readonly because resolve_filetorun_path rewrites a [targetdir] prefix in place, so
        /// later Run calls see the resolved path.
        /// </summary>
        private string fileToRun;
        private readonly string parameter;
        private readonly bool ignoreReturn;
        private readonly bool wait;

        #endregion

        public pre_or_post_run_type Type { get { return type; } }
        

        public event msiError ReportError;

        public Pre_or_post_run(pre_or_post_run_type type, string fileToRun, string parameter, string packageFile, bool wait, bool ignoreReturn)
        {
            this.type = type;
            this.packageFile = packageFile;
            this.fileToRun = fileToRun;
            this.parameter = parameter;
            this.wait = wait;
            // A step that does not wait has no exit code to check, so its result is always
            // ignored.
            if (!wait)
            {
                this.ignoreReturn = true;
            }
            else{
                this.ignoreReturn = ignoreReturn;
            }
        }
        private bool checkFileExists(Log log)
        {
            if(File.Exists(fileToRun))
            {
                return true;
            }
            log.Write(type.ToString() + "run: " + fileToRun + " not found.");
            return false;
        }
        public bool DependsOnPackage(WindowsInstallerPackage dependingPackage)
        {
            // '*' stands for any run of characters, '?' for one; the whole file name must match.
            string pattern_packageFile = "^" + Regex.Escape(packageFile).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            if (Regex.IsMatch(Path.GetFileName(dependingPackage.PackageFile), pattern_packageFile, RegexOptions.IgnoreCase))
            {
                return true;
            }
            return false;
        }
        public bool Run(WindowsInstallerPackage dependingPackage,Log log)
        {
            // A non-matching package returns ignoreReturn. A step with ignoreReturn false
            // therefore yields false here without running or logging anything.
            if (! DependsOnPackage(dependingPackage))
            {
                return ignoreReturn;
            }
            if(!resolve_filetorun_path(dependingPackage))
            {
                // The log records error code 10, while the reported error uses 230.
                log.Write(type.ToString() + "run: failed, file missing! " + fileToRun + "  parameter: " + parameter + "  ErrorCode: " + 10.ToString());
                // A missing file, or a failed [targetdir] lookup, fails like a failed run.
                if (!ignoreReturn)
                {
                    reportError(dependingPackage.Name, "installation_failed", Path.GetFileName(fileToRun) + ": not found.", 230);
                }
                return ignoreReturn;
            }
            // The trust check runs after path resolution, so it applies to the resolved file.
            if (!AuthenticodeTools.IsTrusted(fileToRun))
            {
                log.Write(type.ToString() + "run: failed to run " + fileToRun + ". not trusted.");
                if (!ignoreReturn)
                {
                    reportError(dependingPackage.Name, "installation_failed", Path.GetFileName(fileToRun) + ": not trusted.", 231);
                }
                return ignoreReturn;
            }
            return (run(dependingPackage, log) || ignoreReturn);
        }

        private bool run(WindowsInstallerPackage dependingPackage, Log log)
        {
            int exitCode;
            if (fileToRun.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase))
            {
                exitCode = run_powershell(log, dependingPackage.Name);
            }else{
                exitCode = run_executeable(log, dependingPackage.Name, wait);
            }
            if (exitCode == 0)
            {
                log.Write(type.ToString() + "run: " + fileToRun + " executed successfully");
                return true;
            }
            log.Write(type.ToString() + "run: failed " + fileToRun + "  parameter: " + parameter + "  ErrorCode: " + exitCode.ToString());
            return false;
        }
        private bool resolve_filetorun_path(WindowsInstallerPackage dependingPackage)
        {
            // The prefix match is case-sensitive. "]\" is collapsed first, so both
            // "[targetdir]\tool.exe" and "[targetdir]tool.exe" become the install location plus
            // "\tool.exe". A failed product lookup returns false.
            if(fileToRun.StartsWith("[targetdir]"))
            {
                try
                {
                    ProductInstallation pi = new ProductInstallation(dependingPackage.Properties[MSIProperty.ProductCode]);
                    fileToRun = fileToRun.Replace("]\\", "]");
                    fileToRun = fileToRun.Replace("[targetdir]", pi.InstallLocation + "\\");
                }catch{
                    return false;
                }
            }
            return File.Exists(fileToRun);
        }

        /// <summary>
        /// With waiting, the output and error streams are captured and the real exit code is
        /// returned. Without waiting, it returns 0 right after start, and EnableRaisingEvents lets
        /// the Exited handler dispose the process later. Blank parameters pass null arguments.
        /// </summary>
        private int run_executeable(Log log, string dependingPackageName, bool waitForExit)
        {
            try
            {
                Process process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = fileToRun,
                        WorkingDirectory = Path.GetDirectoryName(fileToRun),
                        Arguments = string.IsNullOrWhiteSpace(parameter) ? null : parameter,
                        RedirectStandardOutput = waitForExit,
                        RedirectStandardError = waitForExit,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    },
                    EnableRaisingEvents = !waitForExit
                };
                process.Start();
                if(!waitForExit)
                {
                    process.Exited += (_, __) => { process.Dispose(); };
                    return 0;
                }

                // Standard error is read in the background while standard output is read to the
                // end, so a child that fills either pipe cannot block.
                Task<string> errorRead = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                string error = errorRead.Result;
                process.WaitForExit();
                int exitCode = process.ExitCode;
                process.Dispose();

                // The reported message carries the captured standard output and error text.
                if (exitCode != 0 && !ignoreReturn)
                {
                    reportError(dependingPackageName , "installation_failed", Path.GetFileName(fileToRun) + ":\n" + output + "\n" + error, 230);
                }
                return exitCode;
            }catch(Exception ex)
            {
                // Reported regardless of ignoreReturn, and returned as exit code 230.
                reportError(dependingPackageName, "execution_exception", ex.ToString(), 230);
                return 230;
            }
        }
        /// <summary>
        /// Runs the script text in an in-process PowerShell instance. The parameter string is split
        /// on commas into positional arguments, so "a,b" passes "a" and "b". Information and
        /// warning records are only logged, while any error record sets exit code 100; so does an
        /// exception, whose message becomes the error text.
        /// </summary>
        private int run_powershell(Log log, string depending_package_name)
        {
            int exitCode = 0;
            string error = "";
            PowerShell ps = PowerShell.Create();
            try
            {
                ps.AddScript(File.ReadAllText(fileToRun));
                if(!string.IsNullOrEmpty(parameter))
                {
                    ps.AddParameters(parameter.Split(','));
                }
                ps.Invoke();
                foreach (var info in ps.Streams.Information)
                {
                    log.Write(type.ToString() + "run: " + info.ToString());
                }
                foreach (var warning in ps.Streams.Warning)
                {
                    log.Write(type.ToString() + "run: " + warning.ToString());
                }
                foreach (var e in ps.Streams.Error)
                {
                    log.Write(type.ToString() + "run: " + e.ToString());
                    error += e.ToString() + "\n";
                    exitCode = 100;
                }
                ps.Dispose();
            }catch(Exception ex)
            {
                error = ex.Message;
                ps.Dispose();
                exitCode =  100;
            }
            if (exitCode != 0 && !ignoreReturn)
            {
                reportError(depending_package_name, "installation_failed", Path.GetFileName(fileToRun) + ": " + error, 230);
            }
            return exitCode;
        }
        /// <summary>
        /// A one-line summary of the step's settings for the log.
        /// </summary>
        public string Log_info { get { return "type: " + type.ToString() + "  run: " + fileToRun + "  depends on : " + packageFile + "  parameters: " + parameter + "  ignore return: " + ignoreReturn.ToString() + "  wait: " + wait.ToString(); } }
        /// <summary>
        /// Invokes ReportError directly, so a subscriber must exist whenever an error is reported.
        /// </summary>
        private void reportError(string productName, string error, string message, int errorCode)
        {
            ReportError(productName, error, message, errorCode);
        }
    }
}
