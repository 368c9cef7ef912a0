/*
 * Runs the storage, diagnostics and process services against real files and a real child process
 * inside the redirected test folders. Sparse files give the scans the large, old files they look
 * for without taking disk space. The first test checks the 15-point storage-score drop and junk
 * issue caused by a large old temp file. The second checks that a large-file scan lists and
 * deletes only files in user folders, and the third that a started process is listed and can be
 * killed.
 */
using System.Diagnostics;
using BravoTo.Core.Models;
using BravoTo.Services.Cleanup;
using BravoTo.Services.Diagnostics;
using BravoTo.Services.Hardware;
using BravoTo.Services.Optimization;
using BravoTo.Services.Storage;

namespace BravoTo.Tests;

[Collection(TempFolderCollection.Name)]
public class ScanLargeFilesAndProcessTests
{
    // Seyrek dosya: boyutu gerçek, diskte yer kaplamaz.
    private static string SparseFile(string path, long size, DateTime lastWrite)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // SetLength extends the new file without writing any data.
        using (var stream = File.Create(path)) stream.SetLength(size);
        File.SetLastWriteTime(path, lastWrite);
        return path;
    }

    [Fact]
    public async Task ScanMyPc_ReportsJunkAndLowersStorageScoreOnlyWhenALargeOldFileSitsInTemp()
    {
        // App.ConfigureServices'teki gibi birleştirilir.
        var diagnostics = new DiagnosticsService(new HardwareService(), new SystemMonitorService(), new CleanupService(), new StartupManagerService());
        // An issue is matched by its Turkish category and title suffix.
        bool HasJunkIssue(List<SystemIssue> issues) => issues.Any(i => i.Category == "Temizlik" && i.Title.EndsWith("Gereksiz Dosya Bulundu"));

        // A baseline is taken before the junk file exists, so the drop can be measured exactly.
        var cleanScore = await diagnostics.CalculateHealthScoreAsync();
        Assert.False(HasJunkIssue(await diagnostics.ScanIssuesAsync()));

        // 6L << 30 is 6 GiB, dated 30 days back so it counts as both large and old.
        string junk = SparseFile(Path.Combine(Path.GetTempPath(), "scan", "old-setup.tmp"), 6L << 30, DateTime.Now.AddDays(-30));
        try
        {
            var junkScore = await diagnostics.CalculateHealthScoreAsync();
            Assert.True(HasJunkIssue(await diagnostics.ScanIssuesAsync()));
            // The storage score must fall by exactly 15 points.
            Assert.Equal(cleanScore.StorageScore - 15, junkScore.StorageScore);
        }
        finally
        {
            // Deleting the file in finally leaves the temp folder clean for the other tests in the
            // collection.
            File.Delete(junk);
        }
    }

    [Fact]
    public async Task LargeFiles_ListsAFileInAUserFolderDeletesItAndRefusesAPathOutsideThoseFolders()
    {
        var storage = new StorageAnalyzerService();
        string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // 200L << 20 is 200 MiB, above the 100 MiB threshold passed to the scan.
        string video = SparseFile(Path.Combine(profile, "Downloads", "film.mkv"), 200L << 20, DateTime.Now);
        string outside = SparseFile(Path.Combine(profile, "outside.mkv"), 200L << 20, DateTime.Now);

        // The scan starts at the profile's drive root and falls back to C:\ when there is no root.
        var files = await storage.ScanLargeFilesAsync(Path.GetPathRoot(profile) ?? "C:\\", 100 * 1024 * 1024);

        var found = Assert.Single(files);
        // Only the Downloads file is listed and it is categorised as Videolar; the same-sized file
        // in the profile root is not.
        Assert.Equal((video, 200L << 20, "Videolar"), (found.FullPath, found.SizeBytes, found.Category));
        // A path that climbs out of Downloads through ".." is refused and the file stays.
        Assert.False(await storage.DeleteLargeFileSafelyAsync(Path.Combine(profile, "Downloads", "..", "outside.mkv")));
        Assert.True(File.Exists(outside));
        Assert.True(await storage.DeleteLargeFileSafelyAsync(found.FullPath));
        Assert.False(File.Exists(video));
    }

    [Fact]
    public async Task Processes_ListsAChildProcessAndKillEndsIt()
    {
        var processes = new ProcessService();
        // UseShellExecute = false starts the process directly, so its Id is the sleep process
        // itself.
        using var child = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false })!;
        try
        {
            Assert.Contains(await processes.GetProcessesAsync(), p => p.Id == child.Id && p.Name == "sleep" && !p.IsSystemProcess);
            Assert.True(await processes.KillProcessAsync(child.Id));
            Assert.True(child.WaitForExit(10_000));
        }
        finally
        {
            // Kills the child in finally so a failed assertion cannot leave it running for 60
            // seconds.
            if (!child.HasExited) child.Kill();
        }
    }
}

/// <summary>Geçici klasörü dolduran ve temizleyen testler aynı anda çalışmasın.</summary>
[CollectionDefinition(Name)]
public class TempFolderCollection
{
    public const string Name = "Temp folder";
}
