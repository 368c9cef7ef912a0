/*
 * Contract for reading storage devices and the overall hardware specification.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IHardwareService
{
    Task<List<StorageDeviceInfo>> GetStorageDevicesAsync();
    Task<HardwareSpecs> GetHardwareSpecsAsync();
}
