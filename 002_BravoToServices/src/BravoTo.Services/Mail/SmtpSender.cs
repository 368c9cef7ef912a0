/*
 * Builds a plain-text UTF-8 message and sends it over a short-lived SmtpClient, turning every
 * outcome into a MailSendResult instead of throwing.
 */
using System.Net.Mail;
using System.Text;
using BravoTo.Core.Models;

namespace BravoTo.Services.Mail;

/// <summary>System.Net.Mail ile düz metin (UTF-8) e-posta gönderir.</summary>
public class SmtpSender : IMailSender
{
    public async Task<MailSendResult> SendAsync(SmtpSettings settings, string from, string to, string subject, string body, CancellationToken ct = default)
    {
        try
        {
            using var message = new MailMessage(from, to, subject, body)
            {
                IsBodyHtml = false,
                BodyEncoding = Encoding.UTF8,
                SubjectEncoding = Encoding.UTF8
            };
            // UseTls maps to EnableSsl, and both the message and the client are disposed after
            // each send.
            using var client = new SmtpClient(settings.Host, settings.Port) { EnableSsl = settings.UseTls };
            await client.SendMailAsync(message, ct);
            return MailSendResult.Ok();
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns the key Mail_ErrCancelled rather than a message, while other
            // failures carry the exception's own text.
            return MailSendResult.Fail("Mail_ErrCancelled");
        }
        catch (Exception ex)
        {
            return MailSendResult.Fail(ex.Message);
        }
    }
}
