/*
 * Windows security and maintenance state: Defender, firewall and System Restore flags, a pending
 * reboot flag, the last update date as text and a pending update count.
 */
namespace BravoTo.Core.Models;
public class WindowsHealthStatus
{
    public bool DefenderEnabled { get; set; }
    public bool FirewallEnabled { get; set; }
    public bool SystemRestoreEnabled { get; set; }
    public bool PendingReboot { get; set; }
    public string LastUpdateDate { get; set; } = string.Empty;
    public int PendingUpdatesCount { get; set; }
}
