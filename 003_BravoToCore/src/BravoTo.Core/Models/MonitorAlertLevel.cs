namespace BravoTo.Core.Models;

// Sıralı: Ok < Warning < Critical (MonitorEvaluator ve MonitorStateMachine karşılaştırır).
public enum MonitorAlertLevel
{
    Ok,
    Warning,
    Critical
}
