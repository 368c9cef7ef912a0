/*
 * A packaged app's name and whether it is marked as removable.
 */
namespace BravoTo.Core.Models;
public sealed class AppxAppInfo
{
    public string Name { get; set; } = string.Empty;
    public bool Removable { get; set; }
}
