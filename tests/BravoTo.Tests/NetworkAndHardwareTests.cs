/*
 * Checks the hardware and network services against the live machine and loopback only. Storage
 * devices must match the fixed, ready drives, put the system drive first and report usage as the
 * rounded used share. The network service is built with loopback as its only probe server and DNS
 * host, so no outside traffic is needed.
 */
using BravoTo.Services.Hardware;
using BravoTo.Services.Network;

namespace BravoTo.Tests;

public class NetworkAndHardwareTests
{
    [Fact]
    public async Task Hardware_ListsThisMachinesFixedDrivesWithConsistentSizesMainDriveFirst()
    {
        var drives = await new HardwareService().GetStorageDevicesAsync();
        var fixedRoots = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => d.Name).ToHashSet();

        Assert.NotEmpty(drives);
        Assert.Equal(fixedRoots, drives.Select(d => d.DriveLetter).ToHashSet());
        // The system drive's root is taken from SystemDirectory on Windows and is "/" elsewhere.
        Assert.Equal(OperatingSystem.IsWindows() ? Path.GetPathRoot(Environment.SystemDirectory) : "/", drives[0].DriveLetter);
        Assert.All(drives, d =>
        {
            Assert.InRange(d.FreeSizeBytes, 0, d.TotalSizeBytes);
            // For example, 1000 total bytes with 250 free gives 750 / 1000 × 100 = 75.0, rounded
            // to one decimal.
            Assert.Equal(Math.Round((double)(d.TotalSizeBytes - d.FreeSizeBytes) / d.TotalSizeBytes * 100, 1), d.UsagePercent);
        });

        var specs = await new HardwareService().GetHardwareSpecsAsync();
        // The specs call must list the same disks in the same order as the storage call.
        Assert.Equal(drives.Select(d => d.DriveLetter), specs.Disks.Select(d => d.DriveLetter));
    }

    [Fact]
    public async Task Network_PingsProbesAndResolvesOnlyLoopback()
    {
        var service = new NetworkService(new[] { ("127.0.0.1", "Net_Srv_Local") }, new[] { "localhost" });

        Assert.NotNull(await service.TestPingAsync("127.0.0.1"));

        var server = Assert.Single(await service.ProbeServersAsync());
        // Loopback is expected in the "good" band with 0% loss and an average between its minimum
        // and maximum.
        Assert.Equal(("127.0.0.1", "Net_Srv_Local", "good", 0.0), (server.Server, server.LabelKey, server.Band, server.LossPercent));
        Assert.NotNull(server.AvgMs);
        Assert.InRange(server.AvgMs!.Value, server.MinMs!.Value, server.MaxMs!.Value);

        var dns = Assert.Single(await service.ProbeDnsAsync());
        Assert.Equal(("localhost", true), (dns.Host, dns.Success));
        Assert.True(dns.MedianMs >= 0);
    }
}
