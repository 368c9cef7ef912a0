/*
 * Reports a mail send outcome, built through Ok, which leaves Error null, or Fail, which carries
 * the message.
 */
namespace BravoTo.Core.Models;
public class MailSendResult
{
    public bool Success { get; }
    public string? Error { get; }
    private MailSendResult(bool success, string? error) { Success = success; Error = error; }
    public static MailSendResult Ok() => new(true, null);
    public static MailSendResult Fail(string error) => new(false, error);
}
