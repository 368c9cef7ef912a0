/*
 * Sends a report from the configured sender to the configured recipient through the injected
 * IMailSender. It logs either success or the error text with host and port, and returns the
 * sender's result unchanged.
 */
using BravoTo.Core.Interfaces;
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Services.Mail;

/// <summary>Raporu ayarlardaki gönderen/alıcı adresleriyle IMailSender üzerinden iletir ve sonucu günlüğe yazar.</summary>
public class MailService : IMailService
{
    private readonly IMailSender _sender;

    public MailService(IMailSender sender)
    {
        _sender = sender;
    }

    public async Task<MailSendResult> SendReportAsync(SmtpSettings settings, string subject, string body)
    {
        var result = await _sender.SendAsync(settings, settings.FromAddress, settings.ToAddress, subject, body);
        if (result.Success)
            Logger.Info($"Rapor e-postası gönderildi: {settings.ToAddress} ({settings.Host}:{settings.Port})");
        else
            Logger.Warning($"Rapor e-postası gönderilemedi ({settings.Host}:{settings.Port}): {result.Error}");
        return result;
    }
}
