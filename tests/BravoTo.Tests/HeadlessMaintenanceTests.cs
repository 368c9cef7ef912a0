/*
 * Runs headless maintenance end to end against real temp files and the maintenance log in the
 * redirected application-data folder, from a thread whose synchronization context never runs
 * posted work. A file two hours old must be deleted while a freshly written one is kept. Exactly
 * one audit line must be appended, and it must equal the line the call returns.
 */
using BravoTo.Services.Cleanup;
using BravoTo.Services.Maintenance;

namespace BravoTo.Tests;

[Collection(TempFolderCollection.Name)]
public class HeadlessMaintenanceTests
{
    // App.OnStartup'taki gibi: gönderilen işi hiç çalıştırmayan bir bağlamda GetResult() ile bekler.
    private sealed class BlockedUiContext : SynchronizationContext
    {
        /// <summary>
        /// Dropping every posted callback means any await in the service that tries to resume on
        /// this context never finishes, so only code that avoids the captured context can complete.
        /// </summary>
        public override void Post(SendOrPostCallback d, object? state) { }
    }

    [Fact]
    public void HeadlessRun_DeletesOldTempFilesKeepsNewOnesAndAppendsOneAuditLine()
    {
        string dir = Path.Combine(Path.GetTempPath(), "headless");
        Directory.CreateDirectory(dir);
        string oldFile = Path.Combine(dir, "old.tmp");
        string newFile = Path.Combine(dir, "new.tmp");
        File.WriteAllBytes(oldFile, new byte[4096]);
        File.SetLastWriteTime(oldFile, DateTime.Now.AddHours(-2));
        File.WriteAllBytes(newFile, new byte[10]);
        string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BravoTo", "maintenance.log");
        // Counting the existing lines first keeps the check independent of entries left by earlier
        // runs.
        int linesBefore = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

        string? line = null;
        var ui = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new BlockedUiContext());
            line = new HeadlessMaintenanceService(new CleanupService()).RunHeadlessMaintenanceAsync().GetAwaiter().GetResult();
        }) { IsBackground = true };
        ui.Start();

        Assert.True(ui.Join(TimeSpan.FromSeconds(60)), "headless run hung on the caller's context");

        Assert.False(File.Exists(oldFile));
        Assert.True(File.Exists(newFile));
        var lines = File.ReadAllLines(log);
        Assert.Equal(linesBefore + 1, lines.Length);
        // The returned line must be the last line of the log, which ties the return value to the
        // write.
        Assert.Equal(line, lines[^1]);
        Assert.Contains("maintenance complete:", line);
        // The summary names the user temp-files category by its Turkish label.
        Assert.Contains("Kullanıcı Geçici Dosyaları", line);
    }
}
