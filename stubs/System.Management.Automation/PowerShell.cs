// A stand-in for System.Management.Automation (PowerShell), used when building off Windows. A script
// runs in pwsh (the dotnet tool PowerShell 7) and its information, warning and error streams come
// back as records.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace System.Management.Automation
{
    /// <summary>
    /// Runs the script given to AddScript in a pwsh child process, with the values given to
    /// AddParameters as positional arguments.
    /// </summary>
    public sealed class PowerShell : IDisposable
    {
        /// <summary>
        /// Runs the script file $p with the arguments $a and writes one line per record: a kind letter
        /// and the record's text in base64 (other output is dropped). D marks the end, T a terminating error.
        /// </summary>
        private const string Wrapper =
            "function o($k, $t) { [Console]::Out.WriteLine($k + [Convert]::ToBase64String([Text.Encoding]::UTF8.GetBytes([string]$t))) }\n" +
            "try { & $p @a *>&1 | % {\n" +
            "  if ($_ -is [Management.Automation.InformationRecord]) { o I $_ }\n" +
            "  elseif ($_ -is [Management.Automation.WarningRecord]) { o W $_ }\n" +
            "  elseif ($_ -is [Management.Automation.ErrorRecord]) { o E $_ } } }\n" +
            "catch { o T $_ }\n" +
            "o D ''\n";

        private string script = "";
        private readonly ArrayList arguments = new ArrayList();

        private PowerShell()
        {
        }

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            this.script = script;
            return this;
        }

        public PowerShell AddParameters(IList parameters)
        {
            arguments.AddRange(parameters);
            return this;
        }

        /// <summary>
        /// A terminating error in the script, or a pwsh that cannot start or ends early, throws.
        /// </summary>
        public void Invoke()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ps1");
            File.WriteAllText(file, script, new UTF8Encoding(true));
            try
            {
                string args = string.Join(",", arguments.Cast<object>().Select(a => "'" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToString(a))) + "'"));
                string command = "$p = '" + file.Replace("'", "''") + "'\n" +
                    "$a = @(@(" + args + ") | % { [Text.Encoding]::UTF8.GetString([Convert]::FromBase64String($_)) })\n" + Wrapper;
                string tool = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet", "tools", "pwsh");
                ProcessStartInfo start = new ProcessStartInfo(File.Exists(tool) ? tool : "pwsh",
                    "-NoProfile -NonInteractive -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(command)));
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                bool done = false;
                using (Process process = Process.Start(start))
                {
                    var stderr = process.StandardError.ReadToEndAsync();
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        if (line.Length == 0)
                        {
                            continue;
                        }
                        string text = Encoding.UTF8.GetString(Convert.FromBase64String(line.Substring(1)));
                        switch (line[0])
                        {
                            case 'I': Streams.Information.Add(new InformationRecord(text)); break;
                            case 'W': Streams.Warning.Add(new WarningRecord(text)); break;
                            case 'E': Streams.Error.Add(new ErrorRecord(text)); break;
                            case 'T': throw new InvalidOperationException(text);
                            case 'D': done = true; break;
                        }
                    }
                    process.WaitForExit();
                    if (!done)
                    {
                        throw new InvalidOperationException("pwsh ended with exit code " + process.ExitCode + ": " + stderr.Result);
                    }
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The streams that the last Invoke filled.
    /// </summary>
    public sealed class PSDataStreams
    {
        internal PSDataStreams()
        {
        }

        public PSDataCollection<InformationRecord> Information { get; } = new PSDataCollection<InformationRecord>();
        public PSDataCollection<WarningRecord> Warning { get; } = new PSDataCollection<WarningRecord>();
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
    }

    public class PSDataCollection<T> : Collection<T>
    {
    }

    /// <summary>
    /// A Write-Host or Write-Information message.
    /// </summary>
    public class InformationRecord
    {
        private readonly string text;

        internal InformationRecord(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class WarningRecord
    {
        private readonly string text;

        internal WarningRecord(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// A non-terminating error, as the message that PowerShell shows for it.
    /// </summary>
    public class ErrorRecord
    {
        private readonly string text;

        internal ErrorRecord(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }
}
