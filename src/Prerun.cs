/*
 * Runs a prerequisite step, either an executable or a PowerShell script, before packages whose
 * file names match a wildcard pattern. Run checks the pattern, then that the file exists, then its
 * Authenticode trust, and only then calls run, which picks the runner by file extension. Each
 * runner returns an error code where 0 means success and reports failures itself. Unless
 * ignoreReturn is set, failures are passed to the ReportError event with code 230 (missing file or
 * failed run) or 231 (untrusted file). When the step is skipped or fails, Run returns
 * ignoreReturn.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace SetupBootstrapper
{
    public class Prerun
    {
        /// <summary>
        /// Wildcard pattern matched in DependsOnPackage against the file name of the depending
        /// package, such as "*.msi".
        /// </summary>
        private readonly string packageFile;  // Package File
        private readonly string fileToRun; // Filename or powershell script to run
        private readonly string parameter;
        /// <summary>
        /// When true, failures are neither reported nor allowed to make Run return false.
        /// </summary>
        private readonly bool ignoreReturn;

        public Prerun( string fileToRun, string parameter, string packageFile, bool ignoreReturn )
        {
            this.packageFile=packageFile;
            this.fileToRun = fileToRun;
            this.parameter = parameter;
            this.ignoreReturn = ignoreReturn;
        }

        private bool checkFileExists( Log log )
        {
            if( !File.Exists( fileToRun ) )
            {
                log.Write( "Prerun: " + fileToRun + " not found." );
                return false;
            }
            return true;
        }

        public bool DependsOnPackage(WindowsInstallerPackage dependingPackage)
        {
            // Check if it applies for this package
            // '*' stands for any run of characters, '?' for one; the whole file name must match.
            string matchPackageFile = "^" + Regex.Escape( packageFile ).Replace( @"\*", ".*" ).Replace( @"\?", "." ) + "$";
            // Example: "setup*.msi" becomes ^setup.*\.msi$, so "C:\pkgs\Setup_x64.msi" matches,
            // because only the file name is compared and case is ignored.
            if( Regex.IsMatch(Path.GetFileName(dependingPackage.PackageFile), matchPackageFile, RegexOptions.IgnoreCase)==false)
                return false;
            return true;
        }

        /// <summary>
        /// Returns true only if the step actually ran and succeeded. Otherwise it returns
        /// ignoreReturn, which also applies when the package does not match, so a non-matching
        /// package yields false unless ignoreReturn is set.
        /// </summary>
        public bool Run(WindowsInstallerPackage dependingPackage, Log log )
        {
            if( DependsOnPackage(dependingPackage) == false )
                return ignoreReturn;

            if( !checkFileExists( log ))
            {
                if (!ignoreReturn)
                    reportError(dependingPackage.Name, "installation_failed", Path.GetFileName(fileToRun) + ": not found.", 230);
                return ignoreReturn;
            }

            // The trust check comes after the existence check, so a missing file is reported as
            // "not found" (230) rather than "not trusted" (231).
            if( !AuthenticodeTools.IsTrusted(fileToRun) )
            {
                log.Write("Prerun: failed to run " + fileToRun + ". not trusted.");
                if (!ignoreReturn)
                    reportError(dependingPackage.Name, "installation_failed", Path.GetFileName(fileToRun) + ": not trusted.", 231);
                return ignoreReturn;
            }

            // run has already logged the outcome and, for a failed run, reported it, so only the
            // Boolean result is mapped here.
            bool returnValue = run(dependingPackage.Name, log);
            if( returnValue==true )
                return true;
            return ignoreReturn;
        }

        private bool run(string depending_package_name, Log log )
        {
            int errorCode;

            // The suffix test ignores case, so "x.PS1" runs through PowerShell too.
            if (fileToRun.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase))
            {
                errorCode = run_powershell(log, depending_package_name);
            }
            else
            {
                errorCode = run_executeable(log, depending_package_name);
            }
            // Both runners use 0 for success. Any other value, including the 100 they use for
            // exceptions, counts as failure.
            if (errorCode == 0)
            {
                log.Write("Prerun: " + fileToRun + " executed successfully");
                return true;
            }
            log.Write("Prerun: failed " + fileToRun + "  parameter: " + parameter + "  ErrorCode: " + errorCode );
            return false;
        }

        private int run_executeable(Log log, string depending_package_name)
        {
            int errorCode;

            Process proc = new Process();
            // The program runs from its own folder, so relative paths inside it resolve next to
            // the file.
            proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(fileToRun);
            proc.StartInfo.FileName = fileToRun;
            if (!String.IsNullOrEmpty(parameter))
            {
                proc.StartInfo.Arguments = parameter;
            }
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;

            string message = "";
            try
            {
                proc.Start();
                // Standard error is drained in the background and standard output is read to the
                // end before waiting, so the child cannot block on a full pipe while we wait for it
                // to exit.
                proc.BeginErrorReadLine();
                // Only standard output is kept, and it becomes the error text if the exit code is
                // non-zero; standard error lines are read but not collected.
                message = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                errorCode = proc.ExitCode;
                proc.Dispose();
            }
            catch (System.Exception)
            {
                proc.Close();
                proc.Dispose();
                // 100 stands in for an exit code when starting or reading the process throws.
                errorCode = 100;
            }
            if (errorCode != 0 && !ignoreReturn)
            {
                message = Path.GetFileName(fileToRun) + ": " + message;
                reportError(depending_package_name, "installation_failed", message, 230);
            }
            return errorCode;
        }

        private int run_powershell(Log log, string depending_package_name)
        {
            int returnValue = 0;
            string errorMessage = "";

            PowerShell powerShell = PowerShell.Create();
            try
            {
                powerShell.AddScript(File.ReadAllText(fileToRun));
                if (!String.IsNullOrEmpty(parameter))
                {
                    // The parameter string is split on commas into positional arguments: "a,b"
                    // passes "a" and "b" in that order, with no trimming of spaces.
                    powerShell.AddParameters(parameter.Split(new char[]{','}));
                }
                powerShell.Invoke();
                foreach (InformationRecord infoItem in powerShell.Streams.Information)
                    log.Write( "Prerun: " + infoItem.ToString() );
                foreach (WarningRecord warningItem in powerShell.Streams.Warning)
                    log.Write("Prerun: " + warningItem.ToString());
                // Any record in the error stream marks the run as failed with 100, even if the
                // script itself finished. The messages are joined, one per line, into the reported
                // text.
                foreach (ErrorRecord errorItem in powerShell.Streams.Error)
                {
                    log.Write("Prerun: " + errorItem.ToString());
                    errorMessage += errorItem.ToString() + "\n";
                    returnValue = 100;
                }
                powerShell.Dispose();
            }
            catch (System.Exception e)
            {
                // An exception replaces any collected error text with its own message.
                errorMessage = e.Message;
                powerShell.Dispose();
                returnValue = 100; // exception returnValue
            }
            if (returnValue != 0 && !ignoreReturn)
            {
                errorMessage = Path.GetFileName(fileToRun) + ": " + errorMessage;
                reportError(depending_package_name, "installation_failed", errorMessage, 230);
            }
            return returnValue;
        }

        public string LogOut
        {
            get
            {
                // Starts with a line break so that successive entries appear on separate lines in
                // the log.
                return "\r\nprerun: " + fileToRun + "  parameters: " + parameter + "  depends on : " + packageFile + "  ignore_return: " + ignoreReturn.ToString();
            }
        }

        public event msiError ReportError;

        private void reportError(string productName, string error, string message, int errorCode)
        {
            // Every error report goes through this event handler along with the package name.
            ReportError(productName, error, message, errorCode);
        }

    }

}
