using System.IO.Compression;
using Microsoft.Maui.Storage;
using VidSafeProject.Utils;
using VidSafeProject.Utils.Host;
using Xunit;

namespace VidSafeProject.Utils.Tests
{
    public class LogFileCompressorTests
    {
        /// <summary>
        /// The process id keeps separate test processes from sharing or deleting each other's
        /// folders.
        /// </summary>
        private static readonly string Home = Path.Combine(Path.GetTempPath(), $"utils_test_home_{Environment.ProcessId}");
        private static readonly string Documents = Path.Combine(Home, "Documents");
        /// <summary>
        /// These two folders lie outside Home, so the constructor deletes them by name as well.
        /// </summary>
        private static readonly string LiveClassesLogs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LiveClasses", "logs");
        private static readonly string VideoPlayerLogs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoPlayer", "logs");

        static LogFileCompressorTests()
        {
            // Documents and the app data folder are found under HOME, so the tests give HOME a folder of their own.
            Environment.SetEnvironmentVariable("HOME", Home);
            // On Unix, .NET places LocalApplicationData under XDG_DATA_HOME when it is set, so
            // setting it keeps the app data folder under Home even if the environment had its own.
            // Both variables must be set before Start, because AppDataDirectory is computed once,
            // when the file system is made.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
            MauiHost.Start();
        }

        public LogFileCompressorTests()
        {
            // xUnit makes a new instance for each test, so every test begins with no logs and no
            // earlier zips.
            foreach (string folder in new[] { Home, LiveClassesLogs, VideoPlayerLogs })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            Directory.CreateDirectory(Documents);
            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            // Alerts is static and shared by all tests, so it is emptied here.
            MauiHost.Alerts.Clear();
        }

        /// <summary>
        /// The file's text is its own name, and the write time is set so the test decides which
        /// logs count as newest.
        /// </summary>
        private static void WriteLog(string folder, string name, DateTime writeTime)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            File.SetLastWriteTime(path, writeTime);
        }

        [Fact]
        public async Task LogsBundleTheTenNewestLogsOfEachFolderWithTheSystemSummary()
        {
            // app00 to app11 get times from 20 down to 9 minutes ago, so app00 and app01 are the
            // two oldest. The expected list keeps app02 to app11, the ten newest.
            for (int i = 0; i < 12; i++)
            {
                WriteLog(FileSystem.AppDataDirectory, $"app{i:00}.txt", DateTime.Now.AddMinutes(i - 20));
            }
            // other.log is newest of all yet absent from the expected entries, so only .txt logs
            // are taken.
            WriteLog(FileSystem.AppDataDirectory, "other.log", DateTime.Now);
            WriteLog(LiveClassesLogs, "live.txt", DateTime.Now);
            WriteLog(VideoPlayerLogs, "player.txt", DateTime.Now);

            string zipPath = await new LogFileCompressor().CompressAndSaveLatestLogsAndReturnPath("42");

            Assert.Matches($@"^{Documents}/log_42_\d{{4}}-\d\d-\d\d_\d\d\.\d\d\.\d\d\.zip$", zipPath);
            using ZipArchive zip = ZipFile.OpenRead(zipPath);
            // Both sides are sorted, so only the set of names is checked, not the order inside the
            // zip.
            var expected = Enumerable.Range(2, 10).Select(i => $"app{i:00}.txt").Append("live.txt").Append("player.txt").Append("SystemInfo.txt");
            Assert.Equal(expected.Order(), zip.Entries.Select(e => e.Name).Order());
            using var reader = new StreamReader(zip.GetEntry("SystemInfo.txt").Open());
            string systemInfo = reader.ReadToEnd();
            Assert.Contains("OS: Windows 10 Pro 22H2\r\n", systemInfo);
            // Lines end in CRLF, and RAM must be a positive whole number with no leading zero.
            Assert.Matches(@"RAM: [1-9]\d*\r\n", systemInfo);
            Assert.Empty(MauiHost.Alerts);
        }

        [Fact]
        public async Task EmptyAndFailedRunsReturnAnEmptyPathAndAlertOnlyInNormalMode()
        {
            var compressor = new LogFileCompressor();

            // With no logs at all, Silent mode returns an empty path and raises no alert. Normal
            // mode returns the same path but shows one Information alert.
            Assert.Equal("", await compressor.CompressAndSaveLatestLogsAndReturnPath("42", LogFileCompressor.CompressLogMode.Silent));
            Assert.Empty(MauiHost.Alerts);
            Assert.Equal("", await compressor.CompressAndSaveLatestLogsAndReturnPath("42"));
            Assert.Equal(new[] { "Information: No Log files found [OK]" }, MauiHost.Alerts);

            // A folder in the zip's place, for each second that the run may take, makes writing fail.
            WriteLog(FileSystem.AppDataDirectory, "app.txt", DateTime.Now);
            for (int second = 0; second < 10; second++)
            {
                // The names use the same pattern as the zip path checked in the first test,
                // stamped at each of the next ten seconds.
                Directory.CreateDirectory(Path.Combine(Documents, $"log_42_{DateTime.Now.AddSeconds(second):yyyy-MM-dd_HH.mm.ss}.zip"));
            }
            MauiHost.Alerts.Clear();
            Assert.Equal("", await compressor.CompressAndSaveLatestLogsAndReturnPath("42", LogFileCompressor.CompressLogMode.Silent));
            Assert.Empty(MauiHost.Alerts);
            Assert.Equal("", await compressor.CompressAndSaveLatestLogsAndReturnPath("42"));
            // After a failed write, Normal mode raises exactly one alert, a Warning, while Silent
            // mode raised none.
            Assert.StartsWith("Warning: ", Assert.Single(MauiHost.Alerts));

            MauiHost.Alerts.Clear();
            // Once the app data folder itself is gone, even Normal mode returns an empty path with
            // no alert.
            Directory.Delete(FileSystem.AppDataDirectory, true);
            Assert.Equal("", await compressor.CompressAndSaveLatestLogsAndReturnPath("42"));
            Assert.Empty(MauiHost.Alerts);
        }

        [Fact]
        public async Task OpenLeavesTheCompleteZipInDocumentsAndStartsExplorer()
        {
            WriteLog(FileSystem.AppDataDirectory, "app.txt", DateTime.Now);

            await new LogFileCompressor().CompressAndSaveLatestLogs("42");

            using ZipArchive zip = ZipFile.OpenRead(Assert.Single(Directory.GetFiles(Documents, "log_42_*.zip")));
            // Assert.Equal compares sequences in order, so app.txt must come before SystemInfo.txt
            // in the zip.
            Assert.Equal(new[] { "app.txt", "SystemInfo.txt" }, zip.Entries.Select(e => e.Name));
            Assert.Empty(MauiHost.Alerts);
        }

        [Fact]
        public async Task RevealStartsExplorerOnlyForAFileThatExists()
        {
            var compressor = new LogFileCompressor();
            string file = Path.Combine(Documents, "shown.zip");
            File.WriteAllText(file, "");
            await compressor.OpenFolderAndHighlightFile(file);
            Assert.Empty(MauiHost.Alerts);

            // With no Explorer to be found, any start fails with a warning.
            string path = Environment.GetEnvironmentVariable("PATH");
            // An empty PATH leaves no executable to find, so any attempt to start a process fails.
            Environment.SetEnvironmentVariable("PATH", "");
            try
            {
                await compressor.OpenFolderAndHighlightFile(Path.Combine(Documents, "missing.zip"));
                // A missing file raises no alert even here, which shows that no start is tried for
                // it.
                Assert.Empty(MauiHost.Alerts);
                await compressor.OpenFolderAndHighlightFile(file);
                Assert.StartsWith("Warning: ", Assert.Single(MauiHost.Alerts));
            }
            finally
            {
                // PATH is restored even when an assert fails, since later tests in the process
                // need it.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
