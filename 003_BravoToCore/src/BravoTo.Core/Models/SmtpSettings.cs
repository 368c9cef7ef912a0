/*
 * Mail server and address settings. Validate gathers one catalog key per bad field instead of
 * throwing, so a caller can report every problem at once.
 */
using System.Net.Mail;
namespace BravoTo.Core.Models;
public class SmtpSettings
{
    public string Host { get; set; } = string.Empty;
    public int Port { get; set; } = 587;
    public bool UseTls { get; set; } = true;
    public string FromAddress { get; set; } = string.Empty;
    public string ToAddress { get; set; } = string.Empty;

    /// <summary>Eksik/geçersiz alanların katalog anahtarları (Mail_Err*); boş liste = geçerli.</summary>
    public List<string> Validate()
    {
        var problems = new List<string>();
        if (string.IsNullOrWhiteSpace(Host)) problems.Add("Mail_ErrHost");
        // Valid ports run from 1 to 65535, so the default 587 passes, while 0 or 70000 add
        // Mail_ErrPort.
        if (Port < 1 || Port > 65535) problems.Add("Mail_ErrPort");
        if (!IsAddress(FromAddress)) problems.Add("Mail_ErrFrom");
        if (!IsAddress(ToAddress)) problems.Add("Mail_ErrTo");
        return problems;
    }

    private static bool IsAddress(string? value)
        => !string.IsNullOrWhiteSpace(value) && MailAddress.TryCreate(value.Trim(), out _);
}
