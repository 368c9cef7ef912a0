using BravoTo.Core.Interfaces;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Maintenance;

/// <summary>
/// Haftalık planlı görevin (--maintenance) penceresiz çalıştırması: güvenli temizlik öğelerini
/// gerçekten temizler ve sonucu %APPDATA%\BravoTo\maintenance.log dosyasına bir satır olarak ekler.
/// </summary>
public class HeadlessMaintenanceService : IHeadlessMaintenanceService
{
    private readonly ICleanupService _cleanupService;

    public HeadlessMaintenanceService(ICleanupService cleanupService)
    {
        _cleanupService = cleanupService;
    }

    // App.OnStartup bu metodu UI iş parçacığında GetResult() ile bekler; await'ler o bağlama dönmemeli.
    public async Task<string> RunHeadlessMaintenanceAsync()
    {
        var items = await _cleanupService.ScanCleanupItemsAsync().ConfigureAwait(false);
        foreach (var item in items) item.IsSelected = item.IsSafe;

        var result = await _cleanupService.CleanSelectedAsync(items).ConfigureAwait(false);
        string line = MaintenanceLogFormat.BuildLogLine(DateTime.Now, result.TotalBytesCleaned, result.TotalFilesCleaned,
            string.Join(", ", result.CleanedCategories));

        string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BravoTo");
        Directory.CreateDirectory(directory);
        await File.AppendAllTextAsync(Path.Combine(directory, "maintenance.log"), line + Environment.NewLine).ConfigureAwait(false);
        return line;
    }
}
