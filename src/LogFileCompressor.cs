/*
 * Gathers the ten most recently written .txt logs from each of three folders and packs them, with
 * a SystemInfo.txt report, into a timestamped zip in the user's Documents folder. The folders are
 * the app data directory and the LiveClasses and VideoPlayer log folders under the app's base
 * directory. Two public entry points repeat the same collection and zip steps. One returns the zip
 * path, or an empty string, and can suppress alerts; the other then opens Explorer with the zip
 * selected. The system report reads the Windows registry and WMI, and user-facing messages are
 * Shell alerts run on the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Win32;

namespace VidSafeProject.Utils
{
    public class LogFileCompressor
    {
        /// <summary>
        /// Normal shows alerts for the no-logs and failure cases; Silent shows none and is only
        /// honoured by CompressAndSaveLatestLogsAndReturnPath.
        /// </summary>
        public enum CompressLogMode
        {
            Normal,
            Silent
        }
        #region VidSafe Log Folders
        private readonly string _appDataPath = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
        /// <summary>
        /// Resolved against the executable's directory rather than app data; if this folder is
        /// missing it simply contributes no files.
        /// </summary>
        private readonly string _additionalLiveClassesLogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LiveClasses", "logs");
        private readonly string _additionalVideoPlayerLogFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoPlayer", "logs");
        #endregion

        public LogFileCompressor()
        {
        }

        /// <summary>
        /// Returns the full zip path on success. It returns an empty string when the app data
        /// folder is missing, when no logs exist, or when any step of writing the zip throws, so
        /// callers must check for empty.
        /// </summary>
        public async Task<string> CompressAndSaveLatestLogsAndReturnPath(string userId, CompressLogMode logMode = CompressLogMode.Normal)
        {
            // Only the app data folder is required; if it is absent the method returns before the
            // other two folders are even looked at.
            if (!Directory.Exists(_appDataPath))
            {
                Console.WriteLine("Log directory does not exist.");
                return string.Empty;
            }

            // Fetch multiple latest log files from different directories
            var logFiles = GetLatestLogFiles(_appDataPath, 10) // VidSafe logs
                .Concat(GetLatestLogFiles(_additionalLiveClassesLogFolder, 10)) // LiveClasses logs
                .Concat(GetLatestLogFiles(_additionalVideoPlayerLogFolder, 10)) // VideoPlayer logs
                .ToList();  // Convert to a list for iteration

            // At most 30 files can be collected, ten per folder; the count is zero only when none
            // of the three folders holds a .txt file.
            if (logFiles.Count == 0)
            {
                Console.WriteLine("No log files found.");
                if (logMode == CompressLogMode.Normal)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Shell.Current.DisplayAlert("Information", "No Log files found", "OK");
                    });
                }
                return string.Empty;
            }

            // Save zip to user's Documents folder instead of temp
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            // The name has the form log_<userId>_yyyy-MM-dd_HH.mm.ss.zip, so it is only unique to
            // the second. Two runs within the same second get the same name, and the delete below
            // replaces the earlier zip.
            string zipName = $"log_{userId}_{DateTime.Now:yyyy-MM-dd_HH.mm.ss}.zip";
            string zipPath = Path.Combine(documentsPath, zipName);

            try
            {
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }

                // Create mode writes a fresh archive, and disposing it at the end of this block
                // finalizes it, so zipPath is returned only after the archive is complete.
                using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    foreach (var logFile in logFiles)
                    {
                        // Entries use the bare file name, so same-named logs from different
                        // folders become separate entries that share one name.
                        string fileName = Path.GetFileName(logFile);
                        var entry = zip.CreateEntry(fileName);
                        // FileShare.ReadWrite on the source stream lets logs that a running logger
                        // still holds open for writing be read.
                        using (Stream entryStream = entry.Open())
                        using (FileStream fileStream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            await fileStream.CopyToAsync(entryStream);
                        }
                    }

                    // Append system specification information
                    string systemInfo = GetSystemInfo();
                    // Added inside the same archive block, after the logs, so it is written before
                    // the archive is finalized.
                    var systemInfoEntry = zip.CreateEntry("SystemInfo.txt");
                    using (Stream entryStream = systemInfoEntry.Open())
                    using (StreamWriter writer = new StreamWriter(entryStream))
                    {
                        writer.Write(systemInfo);
                    }
                }
                return zipPath;
            }
            catch (Exception e)
            {
                // In Silent mode the exception is neither shown nor written to the console; the
                // caller only sees the empty return.
                if(logMode == CompressLogMode.Normal)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Shell.Current.DisplayAlert("Warning", e.Message, "OK");
                    });
                    Console.WriteLine(e.Message);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs the same collection and zip steps as the method above but reports no path. On
        /// success it reveals the zip in Explorer, and it shows alerts unconditionally.
        /// </summary>
        public async Task CompressAndSaveLatestLogs(string userId)
        {
            if (!Directory.Exists(_appDataPath))
            {
                Console.WriteLine("Log directory does not exist.");
                return;
            }

            // Fetch multiple latest log files from different directories
            var logFiles = GetLatestLogFiles(_appDataPath, 10) // VidSafe logs
                .Concat(GetLatestLogFiles(_additionalLiveClassesLogFolder, 10)) // LiveClasses logs
                .Concat(GetLatestLogFiles(_additionalVideoPlayerLogFolder, 10)) // VideoPlayer logs
                .ToList();  // Convert to a list for iteration

            if (logFiles.Count == 0)
            {
                Console.WriteLine("No log files found.");
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Shell.Current.DisplayAlert("Information", "No Log files found", "OK");
                    });
                return;
            }

            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            string zipName = $"log_{userId}_{DateTime.Now:yyyy-MM-dd_HH.mm.ss}.zip";
            string zipPath = Path.Combine(documentsPath, zipName);

            try
            {
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }

                using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    foreach (var logFile in logFiles)
                    {
                        string fileName = Path.GetFileName(logFile);
                        var entry = zip.CreateEntry(fileName);
                        using (Stream entryStream = entry.Open())
                        using (FileStream fileStream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            await fileStream.CopyToAsync(entryStream);
                        }
                    }

                    // Append system specification information
                    string systemInfo = GetSystemInfo();
                    var systemInfoEntry = zip.CreateEntry("SystemInfo.txt");
                    using (Stream entryStream = systemInfoEntry.Open())
                    using (StreamWriter writer = new StreamWriter(entryStream))
                    {
                        writer.Write(systemInfo);
                    }
                }

                // Open the file location and highlight the file
                await OpenZipFile(zipPath);
            }
            catch (Exception e)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.DisplayAlert("Warning", e.Message, "OK");
                });
                Console.WriteLine(e.Message);
            }
        }

        private static string GetWindowsVersion()
        {
            // Registry.GetValue yields null when the key is absent and the "Unknown" default when
            // only the value is absent. Because of this, the result can read "Unknown Unknown"
            // rather than falling through to the text below.
            string productName = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", "Unknown")?.ToString();
            string displayVersion = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "DisplayVersion", "Unknown")?.ToString();

            if (!string.IsNullOrEmpty(productName) && !string.IsNullOrEmpty(displayVersion))
            {
                return $"{productName} {displayVersion}";
            }

            return "Unknown Windows Version";
        }

        /// <summary>
        /// Lists only top-level .txt files, newest first by last write time, and keeps at most
        /// maxFiles. A missing folder yields an empty sequence instead of throwing; the query runs
        /// when the caller enumerates it.
        /// </summary>
        IEnumerable<string> GetLatestLogFiles(string folderPath, int maxFiles)
        {
            return Directory.Exists(folderPath) ? Directory.GetFiles(folderPath, "*.txt")
                .OrderByDescending(File.GetLastWriteTime)
                .Take(maxFiles) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Returns megabytes, for example 17179869184 bytes divided by 1024*1024 gives 16384. If
        /// WMI returns no object the result stays 0, and if it returns several, the last one wins.
        /// </summary>
        private static ulong GetTotalRAM()
        {
            ulong memory = 0;
            using (var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    memory = Convert.ToUInt64(obj["TotalPhysicalMemory"]) / (1024 * 1024);
                }
            }

            return memory;
        }

        private string GetSystemInfo()
        {
            // Lines are joined with CRLF; the RAM figure carries no unit in the text but is in
            // megabytes as produced by GetTotalRAM.
            return $"System Info - {DateTime.Now}\r\n" +
              $"---------------------------------\r\n" +
              $"OS: {GetWindowsVersion()}\r\n" +
              $"Machine Name: {Environment.MachineName}\r\n" +
              $"Processor Count: {Environment.ProcessorCount}\r\n" +
              $"System Directory: {Environment.SystemDirectory}\r\n" +
              $"User Name: {Environment.UserName}\r\n" +
              $"RAM: {GetTotalRAM()}\r\n" +              
              $".NET Version: {Environment.Version}\r\n" +
              $"---------------------------------";
        }

        /// <summary>
        /// OpenFolderAndHighlightFile already catches failures to start Explorer, so this catch
        /// only sees exceptions thrown outside that inner try.
        /// </summary>
        private async Task OpenZipFile(string zipPath)
        {
            try
            {
                await OpenFolderAndHighlightFile(zipPath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.DisplayAlert("Warning", e.Message, "OK");
                });
            }
        }

        public async Task OpenFolderAndHighlightFile(string filePath)
        {
            // An empty path or a file that no longer exists ends the call quietly, with only a
            // console message and no alert.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                Console.WriteLine("File not found.");
                return;
            }

            try
            {
                // explorer /select,"path" opens the containing folder with the file selected; the
                // quotes keep paths containing spaces as one argument.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = "explorer",
                    Arguments = $"/select,\"{filePath}\"",
                    UseShellExecute = true
                });
            }
            catch (Exception e)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Shell.Current.DisplayAlert("Warning", e.Message, "OK");
                });
            }
        }
    }
}
