/*
 * Holds one file's name, path, byte size, category and last write time, plus a display size
 * derived from the byte count.
 */
namespace BravoTo.Core.Models;
public class LargeFileInfo
{
    public string FileName { get; set; } = string.Empty;
    public string FullPath { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public string Category { get; set; } = string.Empty;
    public DateTime LastModified { get; set; }
    /// <summary>
    /// Computed on every read, so it always follows later changes to SizeBytes.
    /// </summary>
    public string SizeFormatted => SystemMetrics.FormatBytes(SizeBytes);
}
