/*
 * Contract for finding large files and deleting one. By default it scans C:\ for files of at least
 * 104857600 bytes, which is 100 × 1024 × 1024, or 100 MiB.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IStorageAnalyzerService
{
    Task<List<LargeFileInfo>> ScanLargeFilesAsync(string driveLetter = "C:\\", long minSizeBytes = 104857600, IProgress<string>? progress = null);
    Task<bool> DeleteLargeFileSafelyAsync(string fullPath);
}
