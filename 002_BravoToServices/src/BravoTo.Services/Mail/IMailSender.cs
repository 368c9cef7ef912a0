/*
 * Declares an asynchronous mail send using SMTP settings that returns a send result.
 */
using BravoTo.Core.Models;

namespace BravoTo.Services.Mail;

public interface IMailSender
{
    Task<MailSendResult> SendAsync(SmtpSettings settings, string from, string to, string subject, string body, CancellationToken ct = default);
}
