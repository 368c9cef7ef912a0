/*
 * Holds one volume's size, free space and fragmentation analysis result for the disk optimization
 * list, with IsOptimizing marking a run in progress.
 */
namespace BravoTo.Core.Models;
public sealed class DiskOptimizationRow
{
    public string Drive { get; set; } = string.Empty;
    public long TotalBytes { get; set; }
    public long FreeBytes { get; set; }
    /// <summary>Null until analysis has run for this volume.</summary>
    public double? FragmentationPercent { get; set; }
    public bool AnalysisOk { get; set; }
    public string AnalysisNote { get; set; } = string.Empty;
    public bool IsOptimizing { get; set; }
}
