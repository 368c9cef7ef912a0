/*
 * Lists and deletes files in a fixed set of Windows cache, temp and log folders, counting and
 * removing only files last written more than an hour ago. ScanCleanupItemsAsync builds one
 * unselected CleanupItem per category with the size and count of files old enough to delete.
 * CleanSelectedAsync takes those items back and cleans only the selected ones. It resolves each
 * folder again from the category and deletes only when the item still carries that same path. Both
 * methods walk folders through the same enumerator, which never follows reparse points, so
 * junctions and symbolic links out of a folder are not entered.
 */
using BravoTo.Core.Enums;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Cleanup;

public class CleanupService : ICleanupService
{
    /// <summary>
    /// Age threshold shared by scanning and cleaning, so the size shown after a scan matches what a
    /// clean can remove.
    /// </summary>
    private const double MinimumFileAgeHours = 1;

    /// <summary>
    /// Folder to clean plus the file pattern applied in it and in every subfolder; "*" means every
    /// file.
    /// </summary>
    private sealed record CleanupTarget(string Path, string SearchPattern = "*");

    public Task<List<CleanupItem>> ScanCleanupItemsAsync(IProgress<string>? progress = null)
    {
        // All file-system work runs on a thread-pool thread; the local function below appends to
        // the captured list and reports through the captured progress.
        return Task.Run(() =>
        {
            var list = new List<CleanupItem>();

            AddScanItem(CleanupCategoryType.TemporaryFiles, "Kullanıcı Geçici Dosyaları", "Bir saatten eski kullanıcı geçici dosyaları.");
            AddScanItem(CleanupCategoryType.WindowsUpdateCache, "Windows Geçici Dosyaları", "Bir saatten eski Windows geçici dosyaları.");
            AddScanItem(CleanupCategoryType.ThumbnailCache, "Küçük Resim Önbelleği", "Windows Gezgini küçük resim önbelleği yeniden oluşturulabilir.");
            AddScanItem(CleanupCategoryType.ErrorReports, "Windows Hata Raporları", "Tanılama için yararlı olabilecek hata raporları.");
            AddScanItem(CleanupCategoryType.CrashDumps, "Uygulama Çökme Dökümleri", "Hata ayıklamada kullanılabilecek döküm dosyaları.");
            AddScanItem(CleanupCategoryType.DirectXShaderCache, "DirectX Gölgelendirici Önbelleği", "Silinirse gerektiğinde yeniden oluşturulur.");
            AddScanItem(CleanupCategoryType.DeliveryOptimization, "Teslim İyileştirme Önbelleği", "Windows güncellemeleri için önbellek; sonraki paylaşım yeniden indirme gerektirebilir.");
            AddScanItem(CleanupCategoryType.WindowsLogs, "Windows Günlük Dosyaları", "Yalnızca Windows Logs klasöründeki .log dosyaları.");
            AddScanItem(CleanupCategoryType.BrowserCache, "Microsoft Edge Önbelleği", "Açık tarayıcıya ait kilitli dosyalar atlanır.");

            void AddScanItem(CleanupCategoryType category, string name, string description)
            {
                var target = GetTarget(category);
                // A category with no mapped folder produces no item at all.
                if (target is null) return;

                progress?.Report($"Taranıyor: {name}...");
                var (size, count) = MeasureDirectory(target.Path, target.SearchPattern);
                var item = new CleanupItem
                {
                    Category = category,
                    Name = name,
                    Description = description,
                    SizeBytes = size,
                    FileCount = count,
                    IsSelected = false,
                    IsSafe = true,
                    SearchPattern = target.SearchPattern
                };
                // DirectoryPaths stays empty when the folder is missing, and CleanSelectedAsync
                // then skips the item even if it is selected.
                if (Directory.Exists(target.Path)) item.DirectoryPaths.Add(target.Path);
                list.Add(item);
            }

            return list;
        });
    }

    public Task<CleanupResult> CleanSelectedAsync(List<CleanupItem> items, IProgress<string>? progress = null)
    {
        return Task.Run(() =>
        {
            var result = new CleanupResult();

            foreach (var item in items.Where(i => i.IsSelected))
            {
                // The folder is resolved from the category again rather than taken from the item,
                // so an item cannot direct deletion to another path.
                var target = GetTarget(item.Category);
                if (target is null
                    || !item.DirectoryPaths.Any(path => SamePath(path, target.Path))
                    || !Directory.Exists(target.Path)) continue;

                progress?.Report($"Temizleniyor: {item.Name}...");

                long cleaned = 0;
                int filesCount = 0;
                // Files written after this moment are kept; for example, at 14:30 the cutoff is
                // 13:30, so a file written at 13:45 survives.
                var cutoff = DateTime.Now.AddHours(-MinimumFileAgeHours);
                foreach (var file in EnumerateFilesWithoutReparsePoints(target.Path, target.SearchPattern))
                {
                    try
                    {
                        // The reparse check is repeated on each file just before it is deleted.
                        if (file.LastWriteTime > cutoff || IsReparsePoint(file)) continue;
                        var size = file.Length;
                        file.Delete();
                        cleaned += size;
                        filesCount++;
                    }
                    catch (Exception ex)
                    {
                        // Locked or denied files, such as cache files held by an open browser, are
                        // logged and skipped without stopping the rest of the category.
                        Logger.Warning($"Cleanup skipped '{file.FullName}': {ex.Message}");
                    }
                }

                result.TotalBytesCleaned += cleaned;
                result.TotalFilesCleaned += filesCount;
                // A category appears in CleanedCategories only when at least one file was actually
                // deleted.
                if (filesCount > 0) result.CleanedCategories.Add(item.Name);

                (item.SizeBytes, item.FileCount) = MeasureDirectory(target.Path, target.SearchPattern);
            }

            Logger.Info($"Cleanup completed: {result.Summary}");
            return result;
        });
    }

    /// <summary>
    /// Paths are built per call from the current user's local application data folder and the
    /// Windows folder.
    /// </summary>
    private static CleanupTarget? GetTarget(CleanupCategoryType category)
    {
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        return category switch
        {
            CleanupCategoryType.TemporaryFiles => new(Path.GetTempPath()),
            CleanupCategoryType.WindowsUpdateCache => new(Path.Combine(windows, "Temp")),
            CleanupCategoryType.ThumbnailCache => new(Path.Combine(local, "Microsoft", "Windows", "Explorer"), "thumbcache_*.db"),
            CleanupCategoryType.ErrorReports => new(Path.Combine(local, "Microsoft", "Windows", "WER")),
            CleanupCategoryType.CrashDumps => new(Path.Combine(local, "CrashDumps")),
            CleanupCategoryType.DirectXShaderCache => new(Path.Combine(local, "D3DSCache")),
            CleanupCategoryType.DeliveryOptimization => new(Path.Combine(windows, "SoftwareDistribution", "DeliveryOptimization")),
            CleanupCategoryType.WindowsLogs => new(Path.Combine(windows, "Logs"), "*.log"),
            CleanupCategoryType.BrowserCache => new(Path.Combine(local, "Microsoft", "Edge", "User Data", "Default", "Cache")),
            _ => null
        };
    }

    /// <summary>
    /// Unreadable entries are logged and left out of the totals, so a scan still returns partial
    /// numbers.
    /// </summary>
    private static (long Size, int Count) MeasureDirectory(string path, string searchPattern)
    {
        long size = 0;
        int count = 0;
        var cutoff = DateTime.Now.AddHours(-MinimumFileAgeHours); // temizliğin silmediği yeni dosyalar sayılmaz
        foreach (var file in EnumerateFilesWithoutReparsePoints(path, searchPattern))
        {
            try
            {
                if (file.LastWriteTime > cutoff) continue;
                size += file.Length;
                count++;
            }
            catch (Exception ex)
            {
                Logger.Warning($"Cleanup scan skipped '{file.FullName}': {ex.Message}");
            }
        }
        return (size, count);
    }

    /// <summary>
    /// Walks the tree depth-first with an explicit stack and yields files lazily, one directory at
    /// a time.
    /// </summary>
    private static IEnumerable<FileInfo> EnumerateFilesWithoutReparsePoints(string root, string searchPattern)
    {
        var pending = new Stack<DirectoryInfo>();
        var start = new DirectoryInfo(root);
        // A missing root, or a root that is itself a reparse point, yields nothing.
        if (!start.Exists || IsReparsePoint(start)) yield break;
        pending.Push(start);

        while (pending.Count > 0)
        {
            var current = pending.Pop();
            FileInfo[] files;
            // A directory whose files cannot be listed contributes no files, but its
            // subdirectories are still tried.
            try { files = current.GetFiles(searchPattern, SearchOption.TopDirectoryOnly); }
            catch { files = Array.Empty<FileInfo>(); }

            foreach (var file in files)
                if (!IsReparsePoint(file)) yield return file;

            DirectoryInfo[] directories;
            // If subdirectories cannot be listed, this directory's branch ends here.
            try { directories = current.GetDirectories(); }
            catch { continue; }
            foreach (var directory in directories)
                if (!IsReparsePoint(directory)) pending.Push(directory);
        }
    }

    private static bool IsReparsePoint(FileSystemInfo entry)
    {
        // An entry whose attributes cannot be read counts as a reparse point, so callers skip it.
        try { return (entry.Attributes & FileAttributes.ReparsePoint) != 0; }
        catch { return true; }
    }

    private static bool SamePath(string left, string right)
    {
        try
        {
            // Compares normalized full paths without trailing separators and without case, so
            // "C:\Temp\" and "c:\temp" match; a path that cannot be normalized never matches.
            return string.Equals(
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(left)),
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(right)),
                StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }
}
