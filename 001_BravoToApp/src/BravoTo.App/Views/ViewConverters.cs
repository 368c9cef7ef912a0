using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using BravoTo.App.Localization;
using BravoTo.Core.Models;

namespace BravoTo.App.Views
{
    /// <summary>Sekme adı CurrentTab'a eşitse (ConverterParameter) sayfa görünür.</summary>
    public sealed class TabVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Ordinal and case-sensitive. Two nulls compare equal, so a missing tab and a missing
        /// parameter give Visible.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => string.Equals(value as string, parameter as string, StringComparison.Ordinal) ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Değer "boş" ise (null, false, 0, boş metin) görünür; Invert ile tersi. Boş liste / veri yok
    /// mesajları ve "kilitli / korunuyor" gibi değil-durumları için.
    /// </summary>
    public sealed class FalsyToVisibilityConverter : IValueConverter
    {
        public bool Invert { get; set; }

        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Only null, bool, int and string can be falsy. long, double, collections and any
            // other value count as not falsy.
            bool falsy = value switch
            {
                null => true,
                bool b => !b,
                int i => i == 0,
                string s => s.Length == 0,
                _ => false
            };
            // XOR with Invert. For example, falsy with Invert=true gives Collapsed.
            return falsy != Invert ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Yüzde geçmişini (0–100) 300×100'lük çizim alanında Polyline noktalarına çevirir.</summary>
    public sealed class ChartPointsConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var points = new PointCollection();
            if (value is not IReadOnlyList<double> values || values.Count == 0) return points;
            // x spreads evenly over 0–300. With 4 values, step is 100 and x is 0, 100, 200, 300. A
            // single value sits at x=0.
            double step = values.Count > 1 ? 300.0 / (values.Count - 1) : 0;
            for (int i = 0; i < values.Count; i++)
                points.Add(new Point(i * step, 100 - Math.Clamp(values[i], 0, 100)));
            return points;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Bayt sayısını okunur boyuta çevirir (SystemMetrics.FormatBytes).</summary>
    public sealed class BytesConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed long is formatted; an int or any other type gives an empty string.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is long bytes ? SystemMetrics.FormatBytes(bytes) : string.Empty;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Satırdaki katalog anahtarını (StateKey, LabelKey...) o anki dilde metne çevirir. İkinci bağlama
    /// (AppStrings.Language) dil değişince metnin yenilenmesini sağlar.
    /// </summary>
    public sealed class LocalizedKeyConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[1] (the language) is never read; it is bound only so this runs again when the
        /// language changes.
        /// </summary>
        public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
            => values.Length > 0 && values[0] is string { Length: > 0 } key ? AppStrings.Shared[key] : string.Empty;

        public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Liste anlık kopyası: satırları yerinde değişen listelerde (görev etkinliği, optimizasyon durumu)
    /// aynı liste için gelen PropertyChanged'de de satırların yeniden çizilmesini sağlar.
    /// </summary>
    public sealed class SnapshotConverter : IValueConverter
    {
        /// <summary>
        /// A new List instance every time means the target sees a changed reference and rebuilds
        /// its rows. Anything that is not enumerable gives null.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is IEnumerable items ? items.Cast<object>().ToList() : null;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
