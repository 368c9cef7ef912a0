namespace BravoTo.Core.Utilities;

/// <summary>
/// Pure safety rule for AppxRemover: Microsoft.Windows.* are protected system
/// apps (Shell, Speech, ...); removing one risks a DISM restorehealth
/// corruption spiral. Lifted verbatim from AppxRemover.SystemPrefixes so it is
/// unit-testable.
/// </summary>
public static class AppxClassifier
{
    public static readonly IReadOnlyList<string> ProtectedPrefixes = new[] { "Microsoft.Windows." };

    public static bool IsRemovable(string? name)
    {
        // Null, empty or whitespace names are never removable. Matching ignores case, so
        // "microsoft.windows.shell" is protected too.
        return !string.IsNullOrWhiteSpace(name)
               && ProtectedPrefixes.All(p => !name.StartsWith(p, StringComparison.OrdinalIgnoreCase));
    }
}
