/*
 * Checks the step-by-step and formatting helpers of Core: onboarding navigation, loose version
 * comparison, schtasks arguments for the weekly maintenance task, SMTP validation keys,
 * health-score bands, and the log buffer, path and line formats.
 */
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Tests;

public class CoreFlowTests
{
    [Fact]
    public void Onboarding_WalksFourStepsAndFinishes()
    {
        var flow = new OnboardingFlow();
        // Back on the first step fails and leaves the index unchanged.
        Assert.False(flow.Back());
        Assert.Equal("Onb_WelcomeTitle", OnboardingFlow.StepTitleKey(flow.Index));

        // Three Next calls reach the fourth and last step, the only one where CanFinish is true.
        flow.Next(); flow.Next(); flow.Next();
        Assert.True(flow.CanFinish);
        Assert.Equal("Onb_ReadyBody", OnboardingFlow.StepBodyKey(flow.Index));
        Assert.True(flow.Back());
        Assert.False(flow.CanFinish);

        flow.Finish();
        Assert.True(flow.IsComplete);
        // Once finished, Next no longer moves.
        Assert.False(flow.Next());
        // An index out of range is clamped to the last step's keys.
        Assert.Equal("Onb_ReadyTitle", OnboardingFlow.StepTitleKey(99));
    }

    [Fact]
    public void VersionUtils_LenientComparison()
    {
        // The leading "v" is ignored and parts compare as numbers, so 10 beats 9.
        Assert.True(VersionUtils.IsNewer("v1.10.0", "1.9.9"));
        // A missing part counts as 0, so "1.2" equals "1.2.0".
        Assert.False(VersionUtils.IsNewer("1.2", "1.2.0"));
        // The non-numeric "x" counts as 0, so 1.2.0 is lower than 1.2.1. Null parses as all zeros.
        Assert.Equal(-1, VersionUtils.Compare("1.2.x", "1.2.1"));
        Assert.Equal((0, 0, 0), VersionUtils.Parse(null));
    }

    [Fact]
    public void MaintenanceTaskBuilder_BuildsSchtasksArguments()
    {
        // The executable path is quoted, --maintenance is appended, and hour 9 is padded to
        // "09:00".
        Assert.Equal(
            new[] { "/Create", "/F", "/SC", "WEEKLY", "/D", "MON", "/ST", "09:00", "/TN", "BravoTo.WeeklyMaintenance", "/TR", "\"C:\\Apps\\BravoTo.exe\" --maintenance" },
            MaintenanceTaskBuilder.BuildCreateArguments(@"C:\Apps\BravoTo.exe", DayOfWeek.Monday, 9));
        Assert.Equal(new[] { "/Query", "/TN", "BravoTo.WeeklyMaintenance", "/FO", "CSV", "/V" }, MaintenanceTaskBuilder.BuildQueryArguments());
        Assert.Equal(new[] { "/Delete", "/F", "/TN", "BravoTo.WeeklyMaintenance" }, MaintenanceTaskBuilder.BuildDeleteArguments());
        Assert.Equal("SUN", MaintenanceTaskBuilder.DayToken(DayOfWeek.Sunday));
        // Hour 24 is out of range, and a blank path is rejected.
        Assert.Throws<ArgumentOutOfRangeException>(() => MaintenanceTaskBuilder.HourToken(24));
        Assert.Throws<ArgumentException>(() => MaintenanceTaskBuilder.BuildExecutableCommand(" "));
        // The flag is matched regardless of case. Null arguments mean normal mode.
        Assert.True(MaintenanceMode.IsMaintenanceMode(new[] { "--MAINTENANCE" }));
        Assert.False(MaintenanceMode.IsMaintenanceMode(null));
    }

    [Fact]
    public void SmtpSettings_ValidateReturnsCatalogKeysOfEveryProblem()
    {
        Assert.Empty(new SmtpSettings { Host = "smtp.example.com", Port = 587, FromAddress = "me@example.com", ToAddress = "you@example.com" }.Validate());
        // Every problem is reported together, in the fixed order host, port, from, to.
        Assert.Equal(new[] { "Mail_ErrHost", "Mail_ErrPort", "Mail_ErrFrom", "Mail_ErrTo" },
            new SmtpSettings { Host = " ", Port = 0, FromAddress = "", ToAddress = "not an address" }.Validate());
        // A port beyond 65535 is rejected just like 0.
        Assert.Equal(new[] { "Mail_ErrPort" }, new SmtpSettings { Host = "h", Port = 70000, FromAddress = "a@b.c", ToAddress = "a@b.c" }.Validate());
    }

    [Fact]
    public void HealthScore_StatusBandsFollowOverallScore()
    {
        // Pairs straddle each boundary: 85, 70, 50 and 30 each start a new color band.
        string[] colors = new[] { 85, 84, 70, 69, 50, 49, 30, 29 }
            .Select(s => new PCHealthScore { OverallScore = s }.StatusColor).ToArray();
        Assert.Equal(new[] { "#10B981", "#06B6D4", "#06B6D4", "#F59E0B", "#F59E0B", "#F97316", "#F97316", "#EF4444" }, colors);
        Assert.Equal("Kritik (Critical)", new PCHealthScore { OverallScore = 0 }.StatusText);
    }

    [Fact]
    public void LogHelpers_RingBufferDailyFileAndMaintenanceLine()
    {
        var buffer = new LogBuffer(2);
        // With capacity 2, the third Add drops the oldest entry.
        buffer.Add("a"); buffer.Add("b"); buffer.Add("c");
        Assert.Equal(new[] { "b", "c" }, buffer.ToList());
        Assert.Throws<ArgumentOutOfRangeException>(() => new LogBuffer(0));

        // The daily file name takes the date as yyyyMMdd and ignores the time of day.
        Assert.Equal(Path.Combine("logs", "quadarel_doctor_20261210.log"), LogPath.GetDailyLogPath("logs", new DateTime(2026, 12, 10, 23, 59, 0)));
        var when = new DateTime(2026, 12, 10, 3, 0, 0);
        Assert.Equal("2026-12-10 03:00:00 maintenance complete: 4 item(s), 3 MB freed - Temp",
            MaintenanceLogFormat.BuildLogLine(when, 3L * 1024 * 1024 + 1000, 4, " Temp "));
        // With no categories, the " - " suffix is left off entirely.
        Assert.Equal("2026-12-10 03:00:00 maintenance complete: 0 item(s), 0 MB freed", MaintenanceLogFormat.BuildLogLine(when, 0, 0, null));
    }
}
