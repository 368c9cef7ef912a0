/*
 * Switches between two fixed palettes by writing SolidColorBrush objects into
 * Application.Current.Resources under the same keys each time. Elements bound with DynamicResource
 * then repaint without reloading views. Apply needs a running Application.
 */
using System.Windows;
using System.Windows.Media;

namespace BravoTo.App.Themes;

/// <summary>
/// Koyu/açık tema: görünümün DynamicResource ile kullandığı fırçaları Application kaynaklarında değiştirir.
/// </summary>
public static class ThemeManager
{
    private static readonly Dictionary<string, string> Dark = new()
    {
        ["BackgroundBrush"] = "#0F172A",
        ["SurfaceBrush"] = "#1E293B",
        ["BorderBrush"] = "#334155",
        ["TextBrush"] = "#F1F5F9",
        ["MutedTextBrush"] = "#94A3B8",
        ["AccentBrush"] = "#06B6D4",
    };

    private static readonly Dictionary<string, string> Light = new()
    {
        ["BackgroundBrush"] = "#F8FAFC",
        ["SurfaceBrush"] = "#FFFFFF",
        ["BorderBrush"] = "#CBD5E1",
        ["TextBrush"] = "#0F172A",
        ["MutedTextBrush"] = "#475569",
        ["AccentBrush"] = "#0891B2",
    };

    public static string Current { get; private set; } = "Dark";

    public static void Apply(string theme)
    {
        // Any value other than a case-insensitive Light, including null or a typo, falls back to
        // Dark, so Current only ever holds one of the two names.
        Current = string.Equals(theme, "Light", StringComparison.OrdinalIgnoreCase) ? "Light" : "Dark";
        var palette = Current == "Light" ? Light : Dark;
        var resources = Application.Current.Resources;
        foreach (var (key, color) in palette)
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            // Frozen brushes are immutable and usable from any thread.
            brush.Freeze();
            resources[key] = brush;
        }
    }
}
