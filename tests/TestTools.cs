using System.Diagnostics;
using System.IO;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// Runs the command-line tools that the tests make their data with.
    /// </summary>
    internal static class TestTools
    {
        /// <summary>
        /// Runs the program in dir; the test fails when the program does.
        /// </summary>
        public static void Run(string dir, string file, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + error);
            }
        }

        /// <summary>
        /// Makes a test CA (ca.crt) and a code-signing certificate of it (cs.crt, cs.key) in dir.
        /// </summary>
        public static void MakeSigner(string dir)
        {
            File.WriteAllText(Path.Combine(dir, "ext.cnf"), "extendedKeyUsage=codeSigning\n");
            Run(dir, "openssl", "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 2 -subj /CN=TestCA -addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign");
            Run(dir, "openssl", "req -newkey rsa:2048 -nodes -keyout cs.key -out cs.csr -subj /CN=TestSigner");
            Run(dir, "openssl", "x509 -req -in cs.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out cs.crt -days 2 -extfile ext.cnf");
        }

        /// <summary>
        /// Signs input into output with the certificate that MakeSigner made in dir.
        /// </summary>
        public static void Sign(string dir, string input, string output)
        {
            Run(dir, "osslsigncode", "sign -certs cs.crt -key cs.key -in \"" + input + "\" -out \"" + output + "\"");
        }
    }
}
