/*
 * Contract for turning automatic start on or off, returning a bool result.
 */
namespace BravoTo.Core.Interfaces;

public interface IAutoStartService
{
    Task<bool> SetEnabledAsync(bool enabled);
}
