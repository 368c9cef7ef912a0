/*
 * Contract for network checks and repairs: adapter info, ping latency as a nullable time, server
 * and DNS probes, listening ports, DNS cache flush and network stack reset.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface INetworkService
{
    Task<NetworkInfo> GetNetworkInfoAsync();
    Task<long?> TestPingAsync(string host);
    Task<List<ServerLatencyResult>> ProbeServersAsync();
    Task<List<DnsLookupResult>> ProbeDnsAsync();
    Task<List<NetstatPortRow>> GetListeningPortsAsync();
    Task<bool> FlushDnsAsync();
    Task<bool> ResetNetworkStackAsync();
}
