/*
 * Drives LibraryManager against a content folder named Strings, holding two files of 3000 and 1000
 * bytes, and a tool executable signed when the test starts. The constructor places the signed tool
 * under "Library Manager", sets WINTRUST_CA_FILE and CONTENT_LIBRARY_ROOT, and opens a log under
 * dir/log. Library() builds a fresh manager and calls getArchiveInfo, so Installstate and Request
 * are already worked out when the tests read them. Tests cover install, update detection,
 * uninstall, the admin layout a BatchFile reads, an untrusted tool and a tool that stops before
 * reporting completion.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// LibraryManager with the content tool stand-in, signed by a test CA that only
    /// WINTRUST_CA_FILE trusts; the tool keeps its libraries under CONTENT_LIBRARY_ROOT.
    /// </summary>
    public class LibraryManagerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string content;
        private readonly string tool;
        private readonly Log log;

        public LibraryManagerTests()
        {
            content = Path.Combine(dir, "Strings");
            Directory.CreateDirectory(content);
            File.WriteAllBytes(Path.Combine(content, "a.bin"), new byte[3000]);
            File.WriteAllBytes(Path.Combine(content, "b.bin"), new byte[1000]);
            tool = Path.Combine(dir, "Library Manager", "Cytador Library Manager.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(tool));
            // The tool is the LibraryManagerTool assembly. It is copied here unsigned and then
            // signed into the path the manager runs.
            File.Copy(typeof(LibraryManagerTool.Program).Assembly.Location, Path.Combine(dir, "unsigned.exe"));
            TestTools.MakeSigner(dir);
            TestTools.Sign(dir, "unsigned.exe", tool);
            Environment.SetEnvironmentVariable("WINTRUST_CA_FILE", Path.Combine(dir, "ca.crt"));
            Environment.SetEnvironmentVariable("CONTENT_LIBRARY_ROOT", Path.Combine(dir, "root"));
            log = new Log("lm", Path.Combine(dir, "log", "setup.log"), false);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINTRUST_CA_FILE", null);
            Environment.SetEnvironmentVariable("CONTENT_LIBRARY_ROOT", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void InstallCopiesTheContentAndUninstallRemovesIt()
        {
            LibraryManager library = Library(tool);
            Assert.Equal(State.Absent, library.Installstate);
            Assert.Equal(4000, library.NecessaryDiskSpace);
            Assert.Equal(Path.Combine(dir, "root", "libraries").ToLower(), library.DefaultTargetPath);
            Assert.Equal(Request.install, library.Request);
            // A fresh install moves Request from install to done. The tool's progress log, named
            // after the library, must end with "complete".
            Assert.True(library.RunInstallation(false, false));
            Assert.Equal(Request.done, library.Request);
            Assert.Equal(3000, new FileInfo(Path.Combine(library.DefaultTargetPath, "a.bin")).Length);
            Assert.Equal("complete", File.ReadLines(Path.Combine(dir, "log", "Strings_progress.log")).Last());
            // A new manager reading the installed copy compares equal and reports Same.
            Assert.Equal(State.Same, Library(tool).Installstate);

            // Growing a.bin to 3500 bytes makes the source differ from the installed copy. The
            // next read reports Newer and defaults the request to update.
            File.WriteAllBytes(Path.Combine(content, "a.bin"), new byte[3500]);
            LibraryManager changed = Library(tool);
            Assert.Equal(State.Newer, changed.Installstate);
            Assert.Equal(Request.update, changed.Request);

            // SetRequest overrides the default request. After the uninstall the content is gone,
            // and a fresh read reports Absent.
            changed.SetRequest(Request.uninstall);
            Assert.True(changed.RunInstallation(false, false));
            Assert.False(File.Exists(Path.Combine(library.DefaultTargetPath, "b.bin")));
            Assert.Equal(State.Absent, Library(tool).Installstate);
        }

        [Fact]
        public void AdminInstallLaysOutContentAndToolForTheBatchFile()
        {
            LibraryManager library = Library(tool);
            // AdminTargetPath is set before the run. The admin install copies the content there
            // and also puts the tool under admin/Library Manager, which the batch line later runs.
            library.AdminTargetPath = Path.Combine(dir, "admin");
            library.SetRequest(Request.adminInstall);
            Assert.True(library.RunInstallation(false, false));
            Assert.True(File.Exists(Path.Combine(dir, "admin", "a.bin")));
            BatchFile batch = new BatchFile("Product", BatchFileType.Install) { TargetPath = Path.Combine(dir, "batch") };
            Assert.True(batch.Create(new System.Collections.Generic.List<string>(), new System.Collections.Generic.List<LibraryManager> { library }));
            string line = Directory.GetFiles(Path.Combine(dir, "batch")).SelectMany(File.ReadAllLines).Single(l => l.Contains("-copyto"));
            // The executable is the first quoted token of the -copyto line. For a line beginning
            // "\"/t/admin/Library Manager/x.exe\" -copyto", Substring(1, IndexOf('"', 1) - 1)
            // yields /t/admin/Library Manager/x.exe.
            string run = line.Substring(1, line.IndexOf('"', 1) - 1);
            Assert.Equal(Path.Combine(dir, "admin", "Library Manager", "Cytador Library Manager.exe"), run);
            Assert.True(File.Exists(run));
        }

        [Fact]
        public void UntrustedToolLeavesTheLibraryUnknownAndInstallFails()
        {
            // The unsigned copy is not trusted, so the state stays Unknown and the default request
            // is ignore. Forcing install then fails and sets Request to failure.
            LibraryManager library = Library(Path.Combine(dir, "unsigned.exe"));
            Assert.Equal(State.Unknown, library.Installstate);
            Assert.Equal(Request.ignore, library.Request);
            library.SetRequest(Request.install);
            Assert.False(library.RunInstallation(false, false));
            Assert.Equal(Request.failure, library.Request);
        }

        [Fact]
        public void AToolThatEndsBeforeCompleteFailsTheInstall()
        {
            // A small program that writes only "50" to the file named after -progressFile and
            // exits without ever writing "complete".
            File.WriteAllText(Path.Combine(dir, "half.cs"), "class P { static void Main(string[] a) { int i = System.Array.IndexOf(a, \"-progressFile\"); if (i > 0) System.IO.File.WriteAllText(a[i + 1], \"50\\n\"); } }");
            TestTools.Run(dir, "mcs", "-out:half.exe half.cs");
            TestTools.Sign(dir, "half.exe", "signedhalf.exe");
            LibraryManager library = Library(Path.Combine(dir, "signedhalf.exe"));
            library.SetRequest(Request.install);
            // Ends caps the run at a minute, so waiting for a completion that never comes fails
            // the test instead of hanging it. The negation makes success mean that RunInstallation
            // returned false.
            Assert.True(MSIPackageTests.Ends(() => !library.RunInstallation(false, false)));
            Assert.Equal(Request.failure, library.Request);
        }

        /// <summary>
        /// SLMBin is set before getArchiveInfo because the detected state depends on which tool is
        /// used, as the untrusted case shows.
        /// </summary>
        private LibraryManager Library(string bin)
        {
            LibraryManager library = new LibraryManager("Strings", content, "", "", null);
            library.NewMsiMessage += message => { };
            library.MsiProgessUpdate += messages => { };
            library.SLMBin = bin;
            library.getArchiveInfo(log);
            return library;
        }

    }
}
