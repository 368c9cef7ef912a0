/*
 * Checks the text parsers that turn command output into models: netstat port rows, scheduled-task
 * CSV rows and their state mapping, defragmentation reports, and component-store servicing output.
 * Each test passes fixed English and Turkish samples, including malformed, error and empty input,
 * straight into the static parser methods and checks the parsed fields. No command runs and the
 * tests share no state.
 */
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Tests;

public class CoreParserTests
{
    [Fact]
    public void Netstat_ParsesTcpUdpIpv6AndTurkishListeningState()
    {
        // There are five data rows, but the last one has a local address with no port, and the
        // expected count of four shows that such a row is skipped rather than failing the whole
        // parse.
        const string output = """
            Active Connections

              Proto  Local Address          Foreign Address        State           PID
              TCP    127.0.0.1:19488        0.0.0.0:0              LISTENING       13824
              TCP    [::]:135               [::]:0                 DINLEMEDE       1044
              TCP    10.0.0.5:50123         93.184.216.34:443      ESTABLISHED     4400
              UDP    0.0.0.0:59066          *:*                                    21304
              TCP    bad-address            0.0.0.0:0              LISTENING       1
            """;

        List<NetstatPortRow> rows = NetstatParser.Parse(output);

        Assert.Equal(4, rows.Count);
        Assert.Equal(("TCP", "127.0.0.1", 19488, "LISTENING", 13824),
            (rows[0].Protocol, rows[0].LocalAddress, rows[0].LocalPort, rows[0].State, rows[0].Pid));
        // An IPv6 wildcard keeps its brackets in LocalAddress, and 135 still comes out as the
        // port.
        Assert.Equal(("[::]", 135, 1044), (rows[1].LocalAddress, rows[1].LocalPort, rows[1].Pid));
        // A UDP row has no State column, so State is an empty string rather than null and the PID
        // still lands in Pid.
        Assert.Equal(("UDP", 59066, "", 21304), (rows[3].Protocol, rows[3].LocalPort, rows[3].State, rows[3].Pid));
        // Both English LISTENING and Turkish DINLEMEDE count as listening; ESTABLISHED and the
        // empty UDP state do not.
        Assert.Equal(new[] { true, true, false, false }, rows.Select(r => NetstatParser.IsListening(r.State)));
        // Whitespace-only output yields an empty list rather than an exception.
        Assert.Empty(NetstatParser.Parse("  "));
    }

    [Fact]
    public void ScheduledTaskParser_ResolvesEnglishAndTurkishHeadersAndQuotedFields()
    {
        const string en = """
            "HostName","TaskName","Next Run Time","Status","Logon Mode"
            "PC","\BravoTo.WeeklyMaintenance","12/14/2026 9:00:00 AM","Ready","Interactive/Background"
            """;
        // Sütun sırası farklı, alanda virgül ve "" kaçışı var.
        const string tr = "\"Durum\",\"Görev Adı\",\"Sonraki Çalıştırma Zamanı\"\r\n"
                          + "\"Kapalı\",\"\\Bakım, \"\"haftalık\"\"\",\"Yok\"\r\n\r\n";

        // Fields are matched by header name, so the English sample's extra HostName and Logon Mode
        // columns are ignored.
        var enRows = ScheduledTaskParser.Parse(en);
        var trRows = ScheduledTaskParser.Parse(tr);

        // The raw status text is kept next to the mapped Ready state, and the next-run time passes
        // through as the original string.
        Assert.Equal(new ScheduledTaskStatus(@"\BravoTo.WeeklyMaintenance", ScheduledTaskState.Ready, "Ready", "12/14/2026 9:00:00 AM"), Assert.Single(enRows));
        // The quoted task name keeps its embedded comma, doubled quotes collapse to one, the
        // trailing blank lines add no row, and Kapalı maps to Disabled.
        Assert.Equal(new ScheduledTaskStatus("\\Bakım, \"haftalık\"", ScheduledTaskState.Disabled, "Kapalı", "Yok"), Assert.Single(trRows));
        // Output with no recognisable header, such as an error message, gives no rows.
        Assert.Empty(ScheduledTaskParser.Parse("ERROR: The system cannot find the file specified."));
        Assert.Equal(ScheduledTaskState.Running, ScheduledTaskParser.MapState("Çalışıyor"));
        Assert.Equal(ScheduledTaskState.Queued, ScheduledTaskParser.MapState("sırada"));
        // A null status is accepted and maps to Unknown.
        Assert.Equal(ScheduledTaskState.Unknown, ScheduledTaskParser.MapState(null));
    }

    [Fact]
    public void DefragParser_ReadsEnglishAndTurkishFragmentation()
    {
        // The report holds a whole-number total (12%) and a comma-decimal file figure (7,5 %); the
        // expected 7.5 rather than 12 shows which line is reported and that the comma is read as a
        // decimal point.
        var en = DefragOutputParser.Analyze("Post Defragmentation Report:\r\n  Total fragmented space = 12%\r\n  File fragmentation : 7,5 %\r\n");
        var trSuffix = DefragOutputParser.Analyze("Birim bilgileri:\n  Toplam parçalılık = %3\n");
        // The percent sign may stand before the number, as in this sample, or after it, as in the
        // English one.
        var trPrefix = DefragOutputParser.Analyze("Birim: %4 parçalılık\n");
        var doneOnly = DefragOutputParser.Analyze("Invoking optimization...\nOptimization complete.\n");
        var refused = DefragOutputParser.Analyze("The disk defragmenter cannot start.\nAccess is denied. (0x89000004)\n");

        Assert.Equal((true, 7.5), (en.CompletionMarkerFound, en.FragmentationPercent));
        // With the completion marker found, LastLine stays empty; the refused run below, which has
        // no marker, carries its last non-empty line instead.
        Assert.Equal(string.Empty, en.LastLine);
        Assert.Equal(3, trSuffix.FragmentationPercent);
        Assert.Equal(4, trPrefix.FragmentationPercent);
        // A completion marker with no percentage line gives a null percent rather than zero.
        Assert.Equal((true, (double?)null), (doneOnly.CompletionMarkerFound, doneOnly.FragmentationPercent));
        Assert.Equal((false, "Access is denied. (0x89000004)"), (refused.CompletionMarkerFound, refused.LastLine));
        // Null output is accepted and equals a result with no marker, no percent and an empty last
        // line.
        Assert.Equal((false, (double?)null, ""), DefragOutputParser.Analyze(null));
    }

    [Fact]
    public void ComponentStoreParser_DetectsSuccessInBothLanguagesAndTruncatesSummary()
    {
        var ok = ComponentStoreOutputParser.Parse("Deployment Image Servicing\r\n[====100.0%====]\r\nThe operation completed successfully.\r\n");
        var tr = ComponentStoreOutputParser.Parse("İşlem başarıyla tamamlandı.");
        // An error code, a blank line, then a 130-character line: there is no success sentence, so
        // the run is a failure, and the summary is that last line cut to 120 characters plus an
        // ellipsis.
        var failed = ComponentStoreOutputParser.Parse("Error: 740\n\n" + new string('x', 130));

        // On success the summary is the success sentence itself, not the earlier progress-bar
        // line.
        Assert.Equal((true, "The operation completed successfully."), ok);
        Assert.True(tr.CompletedSuccessfully);
        Assert.False(failed.CompletedSuccessfully);
        Assert.Equal(new string('x', 120) + "…", failed.Summary);
        // Empty output is a failure with an empty summary.
        Assert.Equal((false, ""), ComponentStoreOutputParser.Parse(""));
    }
}
