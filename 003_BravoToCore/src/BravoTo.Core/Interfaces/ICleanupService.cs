/*
 * Cleanup contract: a scan returns candidate items, and chosen items are passed to
 * CleanSelectedAsync. Both calls can report progress text.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface ICleanupService
{
    Task<List<CleanupItem>> ScanCleanupItemsAsync(IProgress<string>? progress = null);
    Task<CleanupResult> CleanSelectedAsync(List<CleanupItem> items, IProgress<string>? progress = null);
}
