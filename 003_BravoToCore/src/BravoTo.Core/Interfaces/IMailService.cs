/*
 * Contract for sending a subject and body with the given SMTP settings, returning a result object.
 */
using BravoTo.Core.Models;
namespace BravoTo.Core.Interfaces;

public interface IMailService
{
    Task<MailSendResult> SendReportAsync(SmtpSettings settings, string subject, string body);
}
