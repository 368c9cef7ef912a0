namespace BravoTo.Core.Models;
/// <summary>
/// Outcome of the WinSxS cleanup (DISM /StartComponentCleanup). A run that
/// only lacked elevation is not shown as a failure.
/// </summary>
public sealed class ComponentStoreResult
{
    public bool Completed { get; set; }
    public bool Success { get; set; }
    public bool ElevationRequired { get; set; }
    public string Message { get; set; } = string.Empty;
    public TimeSpan Duration { get; set; }
    /// <summary>
    /// True only for a finished run that failed for a reason other than missing elevation.
    /// </summary>
    public bool ShowFailure => Completed && !Success && !ElevationRequired;
}
