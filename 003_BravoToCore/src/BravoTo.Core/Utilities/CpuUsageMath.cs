/*
 * Turns two GetSystemTimes samples into a CPU busy percentage. Each low/high 32-bit pair becomes a
 * 64-bit tick count, the total is kernel plus user time, and usage is one minus the idle delta
 * over the total delta. The twelve-argument overload only assembles the longs and hands them to
 * the four-argument one.
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BravoTo.Tests")]

namespace BravoTo.Core.Utilities;

/// <summary>
/// Pure CPU-usage math used by <c>GetSystemTimes</c>-based sampling: counter-pair → percent.
/// Extracted verbatim from <c>SystemMonitorService</c> (behavior lock) so the
/// counter math is unit-testable without touching the Win32 call.
/// </summary>
public static class CpuUsageMath
{
    public static long TicksToLong(uint low, uint high)
    {
        // Example: high 1 and low 5 give 4294967296 + 5 = 4294967301.
        return ((long)high << 32) | (low & 0xFFFFFFFFL);
    }

    public static double UsagePercent(long prevIdle, long prevTotal, long currIdle, long currTotal)
    {
        long dIdle = currIdle - prevIdle;
        long dTotal = currTotal - prevTotal;
        // A total that has not advanced, or a negative idle delta, reports 0 instead of dividing
        // by zero or going negative.
        if (dTotal <= 0 || dIdle < 0)
            return 0;
        // Example: dIdle 250 and dTotal 1000 give 75.0; capping dIdle at dTotal keeps the result
        // from dropping below 0.
        return Math.Clamp(Math.Round(100.0 * (1.0 - (double)Math.Min(dIdle, dTotal) / dTotal), 1), 0, 100);
    }

    public static double UsagePercent(
        uint prevIdleLo, uint prevIdleHi, uint prevKernelLo, uint prevKernelHi, uint prevUserLo, uint prevUserHi,
        uint currIdleLo, uint currIdleHi, uint currKernelLo, uint currKernelHi, uint currUserLo, uint currUserHi)
    {
        long prevTotal = TicksToLong(prevKernelLo, prevKernelHi) + TicksToLong(prevUserLo, prevUserHi);
        long currTotal = TicksToLong(currKernelLo, currKernelHi) + TicksToLong(currUserLo, currUserHi);
        return UsagePercent(
            TicksToLong(prevIdleLo, prevIdleHi),
            prevTotal,
            TicksToLong(currIdleLo, currIdleHi),
            currTotal);
    }
}
