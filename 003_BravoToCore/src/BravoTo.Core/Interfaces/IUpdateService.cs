/*
 * Contract for checking whether a newer release is available.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IUpdateService
{
    Task<UpdateCheckResult> CheckForUpdatesAsync();
}
