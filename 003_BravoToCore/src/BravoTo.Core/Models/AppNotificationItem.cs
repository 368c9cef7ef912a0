/*
 * Data for one notification: title, message and severity. TimeAgo is stored as ready-made text,
 * not as a time value.
 */
using BravoTo.Core.Enums;
namespace BravoTo.Core.Models;
public class AppNotificationItem
{
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public IssueSeverity Severity { get; set; }
    public string TimeAgo { get; set; } = string.Empty;
}
