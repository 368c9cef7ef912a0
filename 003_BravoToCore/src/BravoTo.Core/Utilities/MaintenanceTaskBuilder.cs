/*
 * Builds schtasks.exe argument lists to create, query and delete one fixed weekly task that reruns
 * the app with --maintenance. Create combines the day token, an HH:00 start time and the quoted
 * command line, and /F overwrites an existing task of the same name. An invalid day, an hour
 * outside 0..23 or a blank path throws before any list is returned.
 */
using System.Collections.Generic;

namespace BravoTo.Core.Utilities;

/// <summary>
/// Pure builders for BravoTo's weekly maintenance scheduled task using the Windows Task Scheduler CLI (schtasks.exe).
/// </summary>
public static class MaintenanceTaskBuilder
{
    public const string TaskName = "BravoTo.WeeklyMaintenance";
    public const string MaintenanceFlag = "--maintenance";

    public static string DayToken(DayOfWeek day) => day switch
    {
        DayOfWeek.Monday => "MON",
        DayOfWeek.Tuesday => "TUE",
        DayOfWeek.Wednesday => "WED",
        DayOfWeek.Thursday => "THU",
        DayOfWeek.Friday => "FRI",
        DayOfWeek.Saturday => "SAT",
        DayOfWeek.Sunday => "SUN",
        _ => throw new ArgumentOutOfRangeException(nameof(day), day, "Invalid DayOfWeek")
    };

    public static string HourToken(int hour)
    {
        if (hour < 0 || hour > 23)
        {
            throw new ArgumentOutOfRangeException(nameof(hour), hour, "Hour must be 0..23");
        }

        // Example: 3 becomes "03:00"; the minutes are always zero.
        return $"{hour:00}:00";
    }

    public static string BuildExecutableCommand(string executablePath)
    {
        if (string.IsNullOrWhiteSpace(executablePath))
        {
            throw new ArgumentException("Executable path is required.", nameof(executablePath));
        }

        // The path is quoted so that a path containing spaces stays a single program name inside
        // the /TR value.
        return $"\"{executablePath}\" {MaintenanceFlag}";
    }

    public static IReadOnlyList<string> BuildCreateArguments(string executablePath, DayOfWeek day, int hour)
    {
        return new[]
        {
            "/Create",
            "/F",
            "/SC",
            "WEEKLY",
            "/D",
            DayToken(day),
            "/ST",
            HourToken(hour),
            "/TN",
            TaskName,
            "/TR",
            BuildExecutableCommand(executablePath)
        };
    }

    public static IReadOnlyList<string> BuildQueryArguments()
    {
        // /FO CSV together with /V requests verbose output in CSV form.
        return new[] { "/Query", "/TN", TaskName, "/FO", "CSV", "/V" };
    }

    public static IReadOnlyList<string> BuildDeleteArguments()
    {
        return new[] { "/Delete", "/F", "/TN", TaskName };
    }
}
