using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// IsTrusted on a copy of this test assembly, signed with osslsigncode by a code-signing
    /// certificate of a test CA that openssl makes; the CA is trusted only through WINTRUST_CA_FILE.
    /// </summary>
    public class AuthenticodeToolsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public AuthenticodeToolsTests()
        {
            Directory.CreateDirectory(dir);
            File.Copy(typeof(AuthenticodeToolsTests).Assembly.Location, Path.Combine(dir, "unsigned.exe"));
            File.WriteAllText(Path.Combine(dir, "ext.cnf"), "extendedKeyUsage=codeSigning\n");
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 2 -subj /CN=TestCA -addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign");
            Run("openssl", "req -newkey rsa:2048 -nodes -keyout cs.key -out cs.csr -subj /CN=TestSigner");
            Run("openssl", "x509 -req -in cs.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out cs.crt -days 2 -extfile ext.cnf");
            Run("osslsigncode", "sign -certs cs.crt -key cs.key -in unsigned.exe -out signed.exe");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINTRUST_CA_FILE", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SignedFileIsTrustedWithItsCA()
        {
            Environment.SetEnvironmentVariable("WINTRUST_CA_FILE", Path.Combine(dir, "ca.crt"));
            Assert.True(AuthenticodeTools.IsTrusted(Path.Combine(dir, "signed.exe")));
        }

        [Fact]
        public void SignedFileOfAnUnknownCAIsNotTrusted()
        {
            Assert.False(AuthenticodeTools.IsTrusted(Path.Combine(dir, "signed.exe")));
        }

        [Fact]
        public void UnsignedFileIsNotTrusted()
        {
            Environment.SetEnvironmentVariable("WINTRUST_CA_FILE", Path.Combine(dir, "ca.crt"));
            Assert.False(AuthenticodeTools.IsTrusted(Path.Combine(dir, "unsigned.exe")));
        }

        private void Run(string file, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + error);
            }
        }
    }
}
