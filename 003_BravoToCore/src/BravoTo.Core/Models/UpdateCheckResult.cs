/*
 * Outcome of an update check: whether the check worked, whether a newer version exists, both
 * version strings, release notes and a download link.
 */
namespace BravoTo.Core.Models;
public class UpdateCheckResult
{
    public bool CheckSucceeded { get; set; }
    public bool IsUpdateAvailable { get; set; }
    public string CurrentVersion { get; set; } = string.Empty;
    public string LatestVersion { get; set; } = string.Empty;
    public string ReleaseNotes { get; set; } = string.Empty;
    public string DownloadUrl { get; set; } = string.Empty;
}
