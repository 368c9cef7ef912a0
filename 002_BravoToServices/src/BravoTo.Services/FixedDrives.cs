/*
 * Lists fixed, ready drives with name, total and free bytes in DriveInfo's order. A drive whose
 * type, readiness or size query throws is logged and skipped, so one failing drive never empties
 * the list.
 */
using BravoTo.Core.Utilities;

namespace BravoTo.Services;

/// <summary>Hazır sabit sürücüler ve boyutları (DriveInfo); okunamayan sürücü atlanır ve günlüğe yazılır.</summary>
internal static class FixedDrives
{
    public static List<(string Name, long TotalBytes, long FreeBytes)> Read()
    {
        var drives = new List<(string, long, long)>();
        foreach (var drive in DriveInfo.GetDrives())
        {
            try
            {
                if (drive.DriveType != DriveType.Fixed || !drive.IsReady) continue;
                drives.Add((drive.Name, drive.TotalSize, drive.TotalFreeSpace));
            }
            catch (Exception ex)
            {
                Logger.Warning($"Sürücü okunamadı ({drive.Name}): {ex.Message}");
            }
        }
        return drives;
    }
}
