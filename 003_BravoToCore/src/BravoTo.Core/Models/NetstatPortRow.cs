/*
 * One row of a port listing: protocol, local address and port, connection state, and the owning
 * process's id and name.
 */
namespace BravoTo.Core.Models;
public sealed class NetstatPortRow
{
    public string Protocol { get; set; } = string.Empty;
    public string LocalAddress { get; set; } = string.Empty;
    public int LocalPort { get; set; }
    public string State { get; set; } = string.Empty;
    public int Pid { get; set; }
    public string ProcessName { get; set; } = string.Empty;
}
