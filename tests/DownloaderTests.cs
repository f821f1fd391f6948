/*
 * Runs Downloader and BootstrapDownloader through their events. Each test starts a download and
 * blocks on a ManualResetEvent until the DownloadReady handler sets it, then checks the
 * DownloadState that handler recorded. Sources are file: URIs into a temp folder, so the tests
 * need no network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// The downloader that Setup.Download gives, fetching from file URLs.
    /// </summary>
    public class DownloaderTests : IDisposable
    {
        /// <summary>
        /// A per-instance temp folder holds the served file and is deleted in Dispose.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public DownloaderTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "served.msi"), "package");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PackagesAreDownloadedInTurn()
        {
            // The random package name keeps the downloaded copy from clashing with other runs.
            // That copy is deleted here because Dispose only clears dir.
            DownloadPackage package = new DownloadPackage(Guid.NewGuid().ToString("N") + ".msi", new Uri(Path.Combine(dir, "served.msi")).AbsoluteUri, "");
            Assert.Equal(DownloadState.Success, Download(package));
            Assert.Equal("package", File.ReadAllText(package.FilePath));
            File.Delete(package.FilePath);
        }

        [Fact]
        public void AMissingPackageFailsTheDownload()
        {
            // missing.msi is never written, so fetching its URI fails and the downloader reports
            // Failed.
            DownloadPackage package = new DownloadPackage(Guid.NewGuid().ToString("N") + ".msi", new Uri(Path.Combine(dir, "missing.msi")).AbsoluteUri, "");
            Assert.Equal(DownloadState.Failed, Download(package));
        }

        [Fact]
        public void ABootstrapDownloaderThatCannotRunIsReportedAsFailed()
        {
            // An empty tool path fails before the process (and its heartbeat stopwatch) starts.
            DownloadState result = DownloadState.Unknown;
            ManualResetEvent ready = new ManualResetEvent(false);
            // The empty tool path is what makes this downloader unable to start its process.
            BootstrapDownloader downloader = new BootstrapDownloader("x64", "", "client");
            downloader.CompletedownloadProgessUpdate += (percent, received, total) => { };
            downloader.DownloadReady += state => { result = state; ready.Set(); return true; };
            // StartDownload still returns true. The failure arrives only through DownloadReady,
            // which is why the test waits on the event instead.
            Assert.True(downloader.StartDownload());
            // The 30-second bound turns a downloader that never reports into a test failure
            // instead of a hang.
            Assert.True(ready.WaitOne(30000));
            Assert.Equal(DownloadState.Failed, result);
        }

        /// <summary>
        /// Shared helper: wraps one package in a Downloader, attaches both handlers before
        /// starting, and returns the state that DownloadReady delivers.
        /// </summary>
        private static DownloadState Download(DownloadPackage package)
        {
            DownloadState result = DownloadState.Unknown;
            ManualResetEvent ready = new ManualResetEvent(false);
            Downloader downloader = new Downloader(new List<DownloadPackage> { package });
            downloader.CompletedownloadProgessUpdate += (percent, received, total) => { };
            downloader.DownloadReady += state => { result = state; ready.Set(); return true; };
            Assert.True(downloader.StartDownload());
            Assert.True(ready.WaitOne(30000));
            return result;
        }
    }
}
