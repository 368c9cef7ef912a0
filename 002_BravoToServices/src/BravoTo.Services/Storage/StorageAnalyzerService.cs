/*
 * Finds large files in the user's Downloads, Videos, Documents and Desktop folders and deletes a
 * chosen one. ScanLargeFilesAsync keeps only the folders on the selected drive and walks each one
 * with an explicit stack that never follows reparse points. It returns matches sorted largest
 * first, each with a category taken from the extension sets. DeleteLargeFileSafelyAsync accepts
 * any path and deletes it only if it resolves to an existing, non-reparse file under one of the
 * same four folders, with no reparse point along the way. Errors on single files or folders are
 * logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Storage
{
    public class StorageAnalyzerService : IStorageAnalyzerService
    {
        /// <summary>
        /// The sets compare case-insensitively, so ".MP4" matches. The scan checks video first,
        /// then archive, then installer; an extension in none of them keeps the default category.
        /// </summary>
        private static readonly HashSet<string> VideoExtensions = new(StringComparer.OrdinalIgnoreCase)
            { ".mp4", ".mkv", ".avi", ".mov", ".wmv", ".flv" };

        private static readonly HashSet<string> GameArchiveExtensions = new(StringComparer.OrdinalIgnoreCase)
            { ".iso", ".zip", ".rar", ".7z", ".tar", ".gz", ".vmdk", ".vhd" };

        private static readonly HashSet<string> InstallerExtensions = new(StringComparer.OrdinalIgnoreCase)
            { ".exe", ".msi", ".pkg" };

        /// <summary>
        /// The default minimum of 104857600 is 100 × 1024 × 1024 bytes. A negative minimum is
        /// clamped to 0, which lets every file match.
        /// </summary>
        public Task<List<LargeFileInfo>> ScanLargeFilesAsync(
            string driveLetter = "C:\\",
            long minSizeBytes = 104857600,
            IProgress<string>? progress = null)
        {
            return Task.Run(() =>
            {
                var foundFiles = new List<LargeFileInfo>();
                // The root is normalized through GetFullPath, so "C:\\" yields "C:\\". An
                // unparsable path gives null and an empty result.
                var selectedRoot = GetDriveRoot(driveLetter);
                if (selectedRoot is null)
                {
                    progress?.Report("Sürücü yolu geçersiz.");
                    return foundFiles;
                }
                minSizeBytes = Math.Max(0, minSizeBytes);

                progress?.Report($"'{selectedRoot}' sürücüsündeki kullanıcı klasörlerinde {SystemMetrics.FormatBytes(minSizeBytes)} üzeri dosyalar taranıyor...");

                foreach (var targetDir in GetUserFolders())
                {
                    // A folder is skipped if it is on another drive, is missing, or is itself a
                    // reparse point. The root comparison ignores case, so "c:\\" equals "C:\\".
                    if (!string.Equals(GetDriveRoot(targetDir), selectedRoot, StringComparison.OrdinalIgnoreCase)
                        || !Directory.Exists(targetDir)
                        || IsReparsePoint(new DirectoryInfo(targetDir)))
                        continue;

                    progress?.Report($"Taranıyor: {Path.GetFileName(targetDir)}...");

                    // Enumeration is lazy. Reading Length can still throw if a file disappears in
                    // between, so each file has its own try.
                    foreach (var file in EnumerateFilesWithoutReparsePoints(targetDir))
                    {
                        try
                        {
                            if (file.Length < minSizeBytes) continue;
                            var ext = file.Extension;
                            var category = "Diğer kullanıcı dosyaları";
                            if (VideoExtensions.Contains(ext)) category = "Videolar";
                            else if (GameArchiveExtensions.Contains(ext)) category = "Arşivler / ISO";
                            else if (InstallerExtensions.Contains(ext)) category = "Kurulum dosyaları";

                            foundFiles.Add(new LargeFileInfo
                            {
                                FileName = file.Name,
                                FullPath = file.FullName,
                                SizeBytes = file.Length,
                                Category = category,
                                LastModified = file.LastWriteTime
                            });
                        }
                        catch (Exception ex)
                        {
                            Logger.Warning($"Large file scan skipped '{file.FullName}': {ex.Message}");
                        }
                    }
                }
                progress?.Report($"Tarama tamamlandı: gerçek dosya sisteminde {foundFiles.Count} büyük dosya bulundu.");
                // Sorted by size descending; files of equal size keep no defined order relative to
                // each other.
                return foundFiles.OrderByDescending(r => r.SizeBytes).ToList();
            });
        }

        public Task<bool> DeleteLargeFileSafelyAsync(string fullPath)
        {
            return Task.Run(() =>
            {
                try
                {
                    // GetFullPath resolves ".." segments first, so a path like "Downloads\\..\\x"
                    // is judged by where it actually lands.
                    var candidate = Path.GetFullPath(fullPath);
                    var roots = GetUserFolders();
                    if (!roots.Any(root => IsContainedRegularFile(root, candidate)))
                        return false;

                    // Delete failures, such as a locked or read-only file, are caught below and
                    // return false.
                    new FileInfo(candidate).Delete();
                    Logger.Info($"Large user file deleted after confirmation: {candidate}");
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Large file deletion failed: {fullPath}", ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// Yields nothing if the profile path is empty. Folders are not checked for existence here;
        /// both callers do that check.
        /// </summary>
        private static IEnumerable<string> GetUserFolders()
        {
            var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (string.IsNullOrWhiteSpace(profile)) yield break;

            yield return Path.Combine(profile, "Downloads");
            yield return Path.Combine(profile, "Videos");
            yield return Path.Combine(profile, "Documents");
            yield return Path.Combine(profile, "Desktop");
        }

        /// <summary>
        /// Depth-first walk using a stack. An unreadable folder is logged and skipped. A folder's
        /// files are yielded before its subfolders are listed, so if GetDirectories fails, those
        /// files still come out but the subtree is dropped silently.
        /// </summary>
        private static IEnumerable<FileInfo> EnumerateFilesWithoutReparsePoints(string root)
        {
            var pending = new Stack<DirectoryInfo>();
            pending.Push(new DirectoryInfo(root));

            while (pending.Count > 0)
            {
                var current = pending.Pop();
                FileInfo[] files;
                DirectoryInfo[] directories;
                try
                {
                    files = current.GetFiles("*", SearchOption.TopDirectoryOnly);
                }
                catch (Exception ex)
                {
                    Logger.Warning($"Large file scan could not read '{current.FullName}': {ex.Message}");
                    continue;
                }

                foreach (var file in files)
                {
                    if (!IsReparsePoint(file))
                        yield return file;
                }

                try
                {
                    directories = current.GetDirectories();
                }
                catch
                {
                    continue;
                }

                foreach (var directory in directories)
                {
                    if (!IsReparsePoint(directory))
                        pending.Push(directory);
                }
            }
        }

        private static bool IsContainedRegularFile(string root, string candidate)
        {
            try
            {
                var rootPath = Path.GetFullPath(root);
                if (!Directory.Exists(rootPath) || IsReparsePoint(new DirectoryInfo(rootPath)))
                    return false;
                // The trailing separator stops a sibling such as "Downloads2\\a" from passing as
                // inside "Downloads".
                if (!candidate.StartsWith(Path.TrimEndingDirectorySeparator(rootPath) + Path.DirectorySeparatorChar,
                    StringComparison.OrdinalIgnoreCase))
                    return false;
                var relative = Path.GetRelativePath(rootPath, candidate);
                // Rejects the root itself, any path that climbs above the root, and any relative
                // result that is still rooted.
                if (relative == "." || relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                    || Path.IsPathRooted(relative))
                    return false;
                var current = rootPath;
                // Every intermediate folder is checked, which means all segments except the last
                // (the file name). For example, "a\\b\\f.iso" checks root\\a and then root\\a\\b.
                var segments = relative.Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar]);
                for (var i = 0; i < segments.Length - 1; i++)
                {
                    current = Path.Combine(current, segments[i]);
                    if (!Directory.Exists(current) || IsReparsePoint(new DirectoryInfo(current)))
                        return false;
                }
                var file = new FileInfo(candidate);
                return file.Exists && !IsReparsePoint(file);
            }
            catch { return false; }
        }

        private static string? GetDriveRoot(string path)
        {
            try { return Path.GetPathRoot(Path.GetFullPath(path)); }
            catch { return null; }
        }

        /// <summary>
        /// If attributes cannot be read, the entry is treated as a reparse point, which excludes it
        /// from both scanning and deletion.
        /// </summary>
        private static bool IsReparsePoint(FileSystemInfo entry)
        {
            try { return entry.Attributes.HasFlag(FileAttributes.ReparsePoint); }
            catch { return true; }
        }
    }
}
