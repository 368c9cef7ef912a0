/*
 * Contract for listing processes and ending one by its process id.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IProcessService
{
    Task<List<ProcessItem>> GetProcessesAsync();
    Task<bool> KillProcessAsync(int processId);
}
