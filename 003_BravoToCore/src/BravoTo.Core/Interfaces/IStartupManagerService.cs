/*
 * Contract for listing startup entries and enabling or disabling one of them.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IStartupManagerService
{
    Task<List<StartupItem>> GetStartupItemsAsync();
    Task<bool> ToggleStartupItemAsync(StartupItem item, bool enable);
}
