/*
 * One metric's before and after values as display strings, the change text, and a flag for whether
 * the change is an improvement.
 */
namespace BravoTo.Core.Models;
public class OptimizationComparison
{
    public string MetricName { get; set; } = string.Empty;
    public string BeforeValue { get; set; } = string.Empty;
    public string AfterValue { get; set; } = string.Empty;
    public string ChangeDelta { get; set; } = string.Empty;
    public bool IsImprovement { get; set; }
}
