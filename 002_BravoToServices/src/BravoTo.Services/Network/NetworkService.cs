/*
 * Collects network diagnostics: the main adapter's addresses, ICMP latency to a configurable
 * server list, and DNS resolution time for a host list. It also lists listening TCP ports from
 * netstat and runs repair commands through ProcessRunner. Latency and DNS probes run all targets
 * in parallel but repeat each target's attempts in sequence, then reduce the samples with
 * LatencyStats or Median. Windows-only commands return false or an empty list elsewhere.
 */
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Network;

/// <summary>
/// Ağ bilgisi, ping, sunucu gecikme ve DNS çözüm ölçümleri, dinlenen portlar (netstat) ve onarım araçları
/// (ipconfig, netsh). Sunucu ve DNS listeleri kurucu ayarıdır; varsayılanlar katalogdaki genel adreslerdir.
/// </summary>
public class NetworkService : INetworkService
{
    /// <summary>
    /// Each entry pairs a target address with a localization key for its display label.
    /// </summary>
    public static readonly IReadOnlyList<(string Address, string LabelKey)> DefaultServers = new[]
    {
        ("1.1.1.1", "Net_Srv_Cloudflare"),
        ("8.8.8.8", "Net_Srv_Google"),
        ("9.9.9.9", "Net_Srv_Quad9"),
        ("195.175.39.39", "Net_Srv_TT"),
    };

    public static readonly IReadOnlyList<string> DefaultDnsHosts = new[] { "www.google.com", "www.cloudflare.com", "www.microsoft.com" };

    /// <summary>
    /// Each server gets four echoes of up to 1500 ms, so one server's probe can take about 6
    /// seconds when every echo times out.
    /// </summary>
    private const int EchoCount = 4;
    private const int EchoTimeoutMs = 1500;
    private const int DnsAttempts = 3;

    private readonly IReadOnlyList<(string Address, string LabelKey)> _servers;
    private readonly IReadOnlyList<string> _dnsHosts;

    public NetworkService(IReadOnlyList<(string Address, string LabelKey)>? servers = null, IReadOnlyList<string>? dnsHosts = null)
    {
        // Null arguments fall back to the defaults; an empty list passed in probes nothing.
        _servers = servers ?? DefaultServers;
        _dnsHosts = dnsHosts ?? DefaultDnsHosts;
    }

    public Task<NetworkInfo> GetNetworkInfoAsync()
    {
        return Task.Run(() =>
        {
            var info = new NetworkInfo();
            try
            {
                // Only adapters that are up and are neither loopback nor tunnel qualify. Adapters
                // with a usable IPv4 gateway sort first, and the stable sort keeps enumeration
                // order among ties.
                var adapter = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up
                                && n.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel))
                    .Select(n => (Nic: n, Props: n.GetIPProperties()))
                    .OrderByDescending(a => a.Props.GatewayAddresses.Any(g => IsUsableIPv4(g.Address)))
                    .FirstOrDefault();
                // The pair is a value tuple, so when no adapter qualifies FirstOrDefault gives a
                // null Nic and the empty info is returned.
                if (adapter.Nic is null) return info;

                // Fields are filled in order, so an exception partway through leaves the earlier
                // fields set in the returned info.
                info.AdapterName = adapter.Nic.Name;
                info.IPv4Address = adapter.Props.UnicastAddresses
                    .Select(u => u.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;
                info.Gateway = adapter.Props.GatewayAddresses
                    .Select(g => g.Address).FirstOrDefault(IsUsableIPv4)?.ToString() ?? string.Empty;
                info.DnsServers = string.Join(", ", adapter.Props.DnsAddresses);
            }
            catch (Exception ex)
            {
                Logger.Warning($"Ağ bağdaştırıcısı okunamadı: {ex.Message}");
            }
            return info;
        });
    }

    public async Task<long?> TestPingAsync(string host)
    {
        var rtt = await EchoAsync(host);
        // Rounds the echo time to a long; null means a timeout or an error.
        return rtt.HasValue ? (long)Math.Round(rtt.Value) : null;
    }

    public async Task<List<ServerLatencyResult>> ProbeServersAsync()
    {
        var results = await Task.WhenAll(_servers.Select(async server =>
        {
            var samples = new List<double?>();
            // Lost echoes are stored as null so LatencyStats can count them toward loss.
            for (int i = 0; i < EchoCount; i++) samples.Add(await EchoAsync(server.Address));
            var stats = LatencyStats.Compute(samples);
            return new ServerLatencyResult
            {
                Server = server.Address,
                LabelKey = server.LabelKey,
                AvgMs = stats.Avg,
                MinMs = stats.Min,
                MaxMs = stats.Max,
                JitterMs = stats.Jitter,
                LossPercent = stats.LossPercent,
                Band = LatencyBandClassifier.Classify(stats.Avg, stats.LossPercent)
            };
        }));
        return results.ToList();
    }

    public async Task<List<DnsLookupResult>> ProbeDnsAsync()
    {
        var results = await Task.WhenAll(_dnsHosts.Select(async host =>
        {
            var times = new List<double>();
            for (int i = 0; i < DnsAttempts; i++)
            {
                var watch = Stopwatch.StartNew();
                try
                {
                    // Only lookups that return at least one address are timed, and failures are
                    // skipped. Success is true when any attempt worked.
                    if ((await Dns.GetHostAddressesAsync(host)).Length > 0) times.Add(watch.Elapsed.TotalMilliseconds);
                }
                catch (Exception ex) when (ex is SocketException or ArgumentException)
                {
                    // Çözülemeyen deneme ortancaya girmez.
                }
            }
            // The median of the successful times is rounded to one decimal, so times 12.4, 30.1
            // and 15.0 give 15.0; with no success it reports 0.
            return new DnsLookupResult { Host = host, Success = times.Count > 0, MedianMs = Math.Round(Median.Of(times) ?? 0, 1) };
        }));
        return results.ToList();
    }

    public async Task<List<NetstatPortRow>> GetListeningPortsAsync()
    {
        if (!OperatingSystem.IsWindows()) return new List<NetstatPortRow>();
        var run = await ProcessRunner.RunAsync("netstat", new[] { "-ano" });
        if (!run.Succeeded) return new List<NetstatPortRow>();

        // Only TCP rows in a listening state are kept. Process names are then looked up by PID one
        // at a time, and a row whose process has exited or is inaccessible keeps its default name.
        var rows = NetstatParser.Parse(run.Output)
            .Where(r => r.Protocol == "TCP" && NetstatParser.IsListening(r.State))
            .ToList();
        foreach (var row in rows)
        {
            try
            {
                using var process = Process.GetProcessById(row.Pid);
                row.ProcessName = process.ProcessName;
            }
            catch
            {
                // Süreç bitmiş veya erişim yok: ad en iyi çabayla eşlenir.
            }
        }
        return rows;
    }

    public async Task<bool> FlushDnsAsync()
    {
        if (!OperatingSystem.IsWindows()) return false;
        var run = await ProcessRunner.RunAsync("ipconfig", new[] { "/flushdns" });
        Logger.Info($"ipconfig /flushdns çıkış kodu: {run.ExitCode}");
        return run.Succeeded;
    }

    public async Task<bool> ResetNetworkStackAsync()
    {
        if (!OperatingSystem.IsWindows()) return false;
        var winsock = await ProcessRunner.RunAsync("netsh", new[] { "winsock", "reset" });
        // Both resets run in order even if the first fails, and the result is true only when both
        // succeed.
        var ip = await ProcessRunner.RunAsync("netsh", new[] { "int", "ip", "reset" });
        Logger.Info($"netsh winsock reset: {winsock.ExitCode}, netsh int ip reset: {ip.ExitCode}");
        return winsock.Succeeded && ip.Succeeded;
    }

    /// <summary>Tek ICMP yankısı; gidiş-dönüş ms, zaman aşımı/hata durumunda null.</summary>
    private static async Task<double?> EchoAsync(string host)
    {
        try
        {
            using var ping = new Ping();
            var reply = await ping.SendPingAsync(host, EchoTimeoutMs);
            // RoundtripTime is whole milliseconds widened to double. Non-success statuses such as
            // timeouts give null, as do the caught exceptions.
            return reply.Status == IPStatus.Success ? reply.RoundtripTime : null;
        }
        catch (Exception ex) when (ex is PingException or SocketException or ArgumentException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// IPAddress.Any is rejected so an unset gateway entry is never chosen as the gateway.
    /// </summary>
    private static bool IsUsableIPv4(IPAddress address)
        => address.AddressFamily == AddressFamily.InterNetwork && !address.Equals(IPAddress.Any);
}
