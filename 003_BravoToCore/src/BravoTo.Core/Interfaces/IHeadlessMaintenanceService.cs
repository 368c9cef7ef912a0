/*
 * Contract for a maintenance run without UI that returns its outcome as text.
 */
namespace BravoTo.Core.Interfaces;

public interface IHeadlessMaintenanceService
{
    Task<string> RunHeadlessMaintenanceAsync();
}
