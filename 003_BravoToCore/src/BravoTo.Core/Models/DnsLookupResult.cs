/*
 * Outcome of one DNS lookup: the host, a success flag and the median milliseconds.
 */
using BravoTo.Core.Enums;
namespace BravoTo.Core.Models;
public sealed class DnsLookupResult
{
    public bool Success { get; set; }
    public double MedianMs { get; set; }
    public string Host { get; set; } = string.Empty;
}
