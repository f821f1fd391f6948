using System;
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
            TestTools.MakeSigner(dir);
            TestTools.Sign(dir, "unsigned.exe", "signed.exe");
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

    }
}
