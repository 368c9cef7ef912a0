/*
 * One startup entry: name, publisher, command, impact level, enabled and system-critical flags,
 * and the registry key it was found under.
 */
using BravoTo.Core.Enums;
namespace BravoTo.Core.Models;
public class StartupItem
{
    public string Name { get; set; } = string.Empty;
    public string Publisher { get; set; } = string.Empty;
    public string CommandPath { get; set; } = string.Empty;
    public StartupImpact Impact { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsSystemCritical { get; set; }
    public string RegistryKeyLocation { get; set; } = string.Empty;
}
