namespace BravoTo.Core.Utilities;

/// <summary>
/// Sayı dizisinin medyanını hesaplar (sıralı dizide ortanca; çift sayıda
/// iki ortanın ortalaması). Boş dizide null — güvenli boş durum. Pure:
/// test edilebilir, dış bağımlılık yok.
/// </summary>
public static class Median
{
    public static double? Of(IReadOnlyList<double> values)
    {
        if (values is null || values.Count == 0)
        {
            return null;
        }

        List<double> sorted = values.OrderBy(v => v).ToList();
        int mid = sorted.Count / 2;
        // An odd count takes the middle element and an even count averages the two middle ones.
        // For example, {9,1,5,3} sorts to {1,3,5,9} and gives 4.
        return sorted.Count % 2 == 1
            ? sorted[mid]
            : (sorted[mid - 1] + sorted[mid]) / 2.0;
    }
}
