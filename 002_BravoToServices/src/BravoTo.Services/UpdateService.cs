/*
 * Checks for a newer release by fetching a small JSON manifest, with a 5-second timeout.
 * CurrentVersion comes from the first three parts of the entry assembly's version and falls back
 * to "1.0.0". The other fields are filled, the versions compared and CheckSucceeded set only when
 * the manifest has a non-blank version. Any network, timeout or parse failure is logged, and the
 * partly filled result is returned.
 */
using System.Net.Http.Json;
using System.Reflection;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services;

/// <summary>
/// Üreticinin sitesindeki küçük JSON bildiriminden (version, releaseNotes, downloadUrl) son sürümü okur.
/// Çevrimdışı, HTTP hatası veya bozuk bildirim: CheckSucceeded = false, istisna fırlatılmaz.
/// </summary>
public class UpdateService : IUpdateService
{
    /// <summary>
    /// Used when the constructor gets no address of its own.
    /// </summary>
    public const string DefaultManifestUrl = "https://vendor-site.example/bravoto/version.json";

    private readonly string _manifestUrl;
    /// <summary>
    /// One client per service instance, reused across checks; the timeout caps each request, which
    /// then fails into the catch below.
    /// </summary>
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(5) };

    public UpdateService(string manifestUrl = DefaultManifestUrl)
    {
        _manifestUrl = manifestUrl;
    }

    public async Task<UpdateCheckResult> CheckForUpdatesAsync()
    {
        var result = new UpdateCheckResult
        {
            CurrentVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0"
        };
        try
        {
            // GetFromJsonAsync uses web defaults, so keys match case-insensitively and a key of
            // "version" fills Version.
            var manifest = await _http.GetFromJsonAsync<UpdateManifest>(_manifestUrl);
            if (string.IsNullOrWhiteSpace(manifest?.Version))
            {
                Logger.Warning($"Güncelleme bildirimi geçersiz: {_manifestUrl}");
                return result;
            }
            result.LatestVersion = manifest.Version.Trim();
            result.ReleaseNotes = manifest.ReleaseNotes ?? string.Empty;
            result.DownloadUrl = manifest.DownloadUrl ?? string.Empty;
            // The trimmed manifest version is compared with the assembly version by
            // VersionUtils.IsNewer, which decides whether an update is offered.
            result.IsUpdateAvailable = VersionUtils.IsNewer(result.LatestVersion, result.CurrentVersion);
            result.CheckSucceeded = true;
        }
        catch (Exception ex)
        {
            Logger.Warning($"Güncelleme denetimi başarısız ({_manifestUrl}): {ex.Message}");
        }
        return result;
    }

    private sealed record UpdateManifest(string? Version, string? ReleaseNotes, string? DownloadUrl);
}
