/*
 * Contract for building the text report from health, hardware, issue and slowdown data, and for
 * saving given text to a path.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IReportService
{
    Task<string> GenerateTextReportAsync(PCHealthScore health, HardwareSpecs hardware, List<SystemIssue> issues, SlowdownAnalysisResult slowdown);
    Task ExportReportToFileAsync(string filePath, string reportText);
}
