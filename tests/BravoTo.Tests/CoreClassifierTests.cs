/*
 * Pins the thresholds and edge cases of the Core classifiers and number helpers: drive health,
 * Defender signature age, latency bands, package protection, latency statistics, median, and CPU
 * usage from tick counters.
 */
using BravoTo.Core.Utilities;

namespace BravoTo.Tests;

public class CoreClassifierTests
{
    [Fact]
    public void DriveHealth_ExplicitFailureWinsThenThresholdsThenStatusKeyword()
    {
        // An explicit failure status wins even at 100 percent. Then 59 is critical and 89 is
        // degraded, so the cut points are below 60 and below 90.
        Assert.Equal(("critical", "Health_Critical"), DriveHealthClassifier.Classify(100, "PredFail"));
        Assert.Equal(("critical", "Health_Critical"), DriveHealthClassifier.Classify(59, "OK"));
        Assert.Equal(("degraded", "Health_Degraded"), DriveHealthClassifier.Classify(89, "OK"));
        // At 95 percent, a "Warning" status still downgrades the drive to degraded.
        Assert.Equal(("degraded", "Health_Degraded"), DriveHealthClassifier.Classify(95, "Warning"));
        Assert.Equal(("healthy", "Health_Healthy"), DriveHealthClassifier.Classify(90, "Healthy"));
        // With no percent, the status text alone decides: "Degraded" gives degraded, no text gives
        // healthy, and an unrecognized text gives unknown.
        Assert.Equal(("degraded", "Health_Degraded"), DriveHealthClassifier.Classify(null, "Degraded"));
        Assert.Equal(("healthy", "Health_Healthy"), DriveHealthClassifier.Classify(null, null));
        Assert.Equal(("unknown", "Health_Unknown"), DriveHealthClassifier.Classify(null, "Lost Communication"));
        Assert.Equal(new[] { "HDD", "SSD", "HDD", "Unknown" }, new long?[] { 3, 4, 12, null }.Select(DriveHealthClassifier.MapMediaType));
    }

    [Fact]
    public void DefenderAge_BandsAndDayCount()
    {
        var now = new DateTime(2026, 12, 10, 8, 0, 0);
        Assert.Equal(("unknown", "Def_Sig_Unknown"), DefenderAgeClassifier.Classify(null));
        // Bands: up to 3 days is fresh, 4 to 13 is aged, 14 or more is stale.
        Assert.Equal("fresh", DefenderAgeClassifier.Classify(3).Level);
        Assert.Equal("aged", DefenderAgeClassifier.Classify(4).Level);
        Assert.Equal("aged", DefenderAgeClassifier.Classify(13).Level);
        Assert.Equal(("stale", "Def_Sig_Stale"), DefenderAgeClassifier.Classify(14));
        // Only one minute before midnight, 8 hours and 1 minute earlier, still counts as one day,
        // so calendar days are counted, not elapsed time.
        Assert.Equal(1, DefenderAgeClassifier.AgeInDays(new DateTime(2026, 12, 9, 23, 59, 0), now));
        // A timestamp in the future is clamped to zero days.
        Assert.Equal(0, DefenderAgeClassifier.AgeInDays(now.AddDays(2), now));
        Assert.Null(DefenderAgeClassifier.AgeInDays(null, now));
    }

    [Fact]
    public void LatencyBand_LossAndAverageBands()
    {
        Assert.Equal("lost", LatencyBandClassifier.Classify(null, 0));
        // 50 percent loss counts as lost even with a 10 ms average.
        Assert.Equal("lost", LatencyBandClassifier.Classify(10, 50));
        // Bands: below 50 ms is good, 50 up to 150 is fair, 150 or more is poor.
        Assert.Equal("good", LatencyBandClassifier.Classify(49.9, 25));
        Assert.Equal("fair", LatencyBandClassifier.Classify(50, 0));
        Assert.Equal("poor", LatencyBandClassifier.Classify(150, 0));
    }

    [Fact]
    public void Appx_ProtectsWindowsPackagesAndBlankNames()
    {
        Assert.True(AppxClassifier.IsRemovable("Microsoft.BingWeather"));
        // The protected prefix is matched regardless of case. A blank name is never removable.
        Assert.False(AppxClassifier.IsRemovable("microsoft.windows.ShellExperienceHost"));
        Assert.False(AppxClassifier.IsRemovable(" "));
    }

    [Fact]
    public void LatencyStatsAndMedian_SummariseSamples()
    {
        var stats = LatencyStats.Compute(new double?[] { 10, null, 20, 16 });
        // Non-null samples 10, 20, 16: the average 46/3 rounds to 15.3, the minimum is 10 and the
        // maximum 20. Jitter is the mean of |20−10| and |16−20|, that is 7, and the single null
        // out of four gives 25 percent loss.
        Assert.Equal(((double?)15.3, (double?)10, (double?)20, (double?)7, 25.0), stats);
        // All samples lost gives 100 percent loss. No samples at all gives 0 percent.
        Assert.Equal(((double?)null, (double?)null, (double?)null, (double?)null, 100.0), LatencyStats.Compute(new double?[] { null, null }));
        Assert.Equal(((double?)null, (double?)null, (double?)null, (double?)null, 0.0), LatencyStats.Compute(Array.Empty<double?>()));
        Assert.Equal(0, LatencyStats.Compute(new double?[] { 12 }).Jitter);

        Assert.Equal(5, Median.Of(new double[] { 9, 1, 5 }));
        // An even count averages the two middle values of 2, 3, 5, 6: (3+5)/2 = 4.
        Assert.Equal(4, Median.Of(new double[] { 6, 2, 3, 5 }));
        Assert.Null(Median.Of(Array.Empty<double>()));
    }

    [Fact]
    public void CpuUsageMath_CombinesCounterWordsAndGuardsBadDeltas()
    {
        // The high word is shifted left by 32 bits and OR-ed with the low word.
        Assert.Equal((1L << 32) | 0xFFFFFFFFL, CpuUsageMath.TicksToLong(uint.MaxValue, 1));
        // Idle rises by 25 while total rises by 100, so the CPU was busy 75 percent of the time.
        Assert.Equal(75, CpuUsageMath.UsagePercent(100, 1000, 125, 1100));
        // A zero or backward delta gives 0 instead of dividing by zero or going negative.
        Assert.Equal(0, CpuUsageMath.UsagePercent(100, 1000, 150, 1000));
        Assert.Equal(0, CpuUsageMath.UsagePercent(100, 1000, 90, 1100));
        // idle 10→20, kernel 30→60, user 0→10: 10 boşta / 40 toplam → %75
        Assert.Equal(75, CpuUsageMath.UsagePercent(10, 0, 30, 0, 0, 0, 20, 0, 60, 0, 10, 0));
    }
}
