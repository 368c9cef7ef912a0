/*
 * Contract for the health score, the issue list and slowdown analysis, each accepting an optional
 * reporter for progress text.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IDiagnosticsService
{
    Task<PCHealthScore> CalculateHealthScoreAsync(IProgress<string>? progress = null);
    Task<List<SystemIssue>> ScanIssuesAsync(IProgress<string>? progress = null);
    Task<SlowdownAnalysisResult> AnalyzeSlowdownAsync(IProgress<string>? progress = null);
}
