/*
 * Ping statistics for one server. The millisecond figures are nullable and Band defaults to
 * "lost", so a result that was never filled in reads as unreachable.
 */
using BravoTo.Core.Enums;
namespace BravoTo.Core.Models;
public sealed class ServerLatencyResult
{
    public string Server { get; set; } = string.Empty;
    public string LabelKey { get; set; } = string.Empty;
    public double? AvgMs { get; set; }
    public double? MinMs { get; set; }
    public double? MaxMs { get; set; }
    public double? JitterMs { get; set; }
    public double LossPercent { get; set; }
    public string Band { get; set; } = "lost";
}
