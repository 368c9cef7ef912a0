/*
 * Snapshot of one process: id, name, working set in bytes, publisher, executable path, a
 * system-process flag and a CPU percentage.
 */
namespace BravoTo.Core.Models;
public class ProcessItem
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public long WorkingSetBytes { get; set; }
    public string Publisher { get; set; } = string.Empty;
    public string ExecutablePath { get; set; } = string.Empty;
    public bool IsSystemProcess { get; set; }
    public double CpuPercent { get; set; }
}
