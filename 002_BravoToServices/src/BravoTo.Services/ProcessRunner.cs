using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace BravoTo.Services;

/// <summary>Bir komut satırı aracının sonucu: başlatılabildi mi, çıkış kodu ve birleşik çıktı.</summary>
public sealed record ProcessRunResult(bool Started, int ExitCode, string Output)
{
    public bool Succeeded => Started && ExitCode == 0;
}

/// <summary>
/// Windows araçlarını (netstat, ipconfig, netsh, schtasks, defrag, DISM, PowerShell) gizli pencerede,
/// argüman listesiyle çalıştırır ve çıktısını toplar. Başlatılamayan araç istisna değil,
/// başarısız sonuç döndürür.
/// </summary>
public static class ProcessRunner
{
    // Konsol araçları (schtasks, defrag, DISM, netstat) OEM kod sayfasıyla yazar (Türkçe Windows'ta 857).
    static ProcessRunner() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public static async Task<ProcessRunResult> RunAsync(
        string fileName,
        IEnumerable<string> arguments,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default,
        Encoding? outputEncoding = null)
    {
        var encoding = outputEncoding ?? (OperatingSystem.IsWindows()
            ? Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage)
            : Encoding.UTF8);
        var startInfo = new ProcessStartInfo(fileName)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = encoding,
            StandardErrorEncoding = encoding
        };
        foreach (var argument in arguments) startInfo.ArgumentList.Add(argument);

        var output = new StringBuilder();
        using var process = new Process { StartInfo = startInfo };
        DataReceivedEventHandler collect = (_, e) =>
        {
            if (e.Data is null) return;
            lock (output) output.AppendLine(e.Data);
            progress?.Report(e.Data);
        };
        process.OutputDataReceived += collect;
        process.ErrorDataReceived += collect;

        try
        {
            process.Start();
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            return new ProcessRunResult(false, -1, ex.Message);
        }

        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        try
        {
            await process.WaitForExitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            try { process.Kill(entireProcessTree: true); } catch { /* zaten bitmiş olabilir */ }
            throw;
        }

        lock (output) return new ProcessRunResult(true, process.ExitCode, output.ToString());
    }

    /// <summary>Windows PowerShell betiği; çıktısı UTF-8 olarak okunur.</summary>
    public static Task<ProcessRunResult> RunPowerShellAsync(string script)
        => RunAsync("powershell.exe",
            new[] { "-NoProfile", "-NonInteractive", "-ExecutionPolicy", "Bypass", "-Command",
                "[Console]::OutputEncoding = [System.Text.Encoding]::UTF8; " + script },
            outputEncoding: Encoding.UTF8);
}
