namespace BravoTo.Core.Utilities;

/// <summary>
/// <c>LatencyBar</c>'ın dörtlü bandını sınıflandıran pure yardımcı.
///
/// Good 50ms altı, Fair 150ms altı, 150ms ve üstü "poor". AvgMs yok VEYA
/// kayıp ≥ %50 (50 DAHİL) ise "lost".
/// </summary>
public static class LatencyBandClassifier
{
    public const double GoodMaxMs = 50;
    public const double FairMaxMs = 150;
    public const double LostMinLossPercent = 50;

    public static string Classify(double? avgMs, double lossPercent)
    {
        // Loss is checked before the average, so a fast link with 50% or more loss is still
        // "lost". For example, 20 ms at 50% loss gives "lost".
        if (avgMs is null || lossPercent >= LostMinLossPercent)
        {
            return "lost";
        }

        if (avgMs.Value < GoodMaxMs)
        {
            return "good";
        }

        if (avgMs.Value < FairMaxMs)
        {
            return "fair";
        }

        return "poor";
    }
}
