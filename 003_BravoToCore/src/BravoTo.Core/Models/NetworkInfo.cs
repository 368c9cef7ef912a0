namespace BravoTo.Core.Models;
public class NetworkInfo
{
    public string AdapterName { get; set; } = string.Empty;
    public string IPv4Address { get; set; } = string.Empty;
    public string Gateway { get; set; } = string.Empty;
    public string DnsServers { get; set; } = string.Empty;
    /// <summary>Son ping gidiş-dönüş süresi (ms); null = ping başarısız.</summary>
    public long? CurrentPingMs { get; set; }
}
