namespace BravoTo.Core.Utilities;

/// <summary>
/// Latency örnek dizisinden min/avg/max + jitter (ardışık fark ortalaması)
/// + kayıp yüzdesi özetler.
/// </summary>
public static class LatencyStats
{
    // Null (timeout) değerleri kayıp sayılır; kayıp yüzdesi örnek sayısından
    // (null + başarılı) türetilir.
    // samples.Count == 0'da tüm değerler nullable null, LossPercent 0.
    // jitter = round(ardışık fark ortalaması, 1).
    public static (double? Avg, double? Min, double? Max, double? Jitter, double LossPercent) Compute(
        IReadOnlyList<double?>? samples)
    {
        if (samples is null || samples.Count == 0)
        {
            return (null, null, null, null, 0);
        }

        List<double> successful = samples.Where(s => s.HasValue).Select(s => s.Value).ToList();
        // Every null sample counts as lost. For example, 4 samples with 1 null give 25.0. Loss is
        // computed before the all-null check, so that case still reports it.
        double lossPercent = Round1((samples.Count - successful.Count) * 100.0 / samples.Count);

        if (successful.Count == 0)
        {
            return (null, null, null, null, lossPercent);
        }

        // Jitter pairs successful samples only, so the two neighbours of a timeout are compared
        // directly. For example, 10, 14, 11 gives (4+3)/2 = 3.5. A single success has no pair, so
        // jitter is 0, not null.
        double jitter = successful.Count >= 2
            ? successful.Zip(successful.Skip(1), (a, b) => Math.Abs(a - b)).Average()
            : 0;

        return (Round1(successful.Average()), Round1(successful.Min()), Round1(successful.Max()), Round1(jitter), lossPercent);
    }

    private static double Round1(double v) => Math.Round(v, 1);
}
