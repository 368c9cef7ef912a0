/*
 * Turns netstat -ano text into port rows. Only TCP or UDP lines whose local endpoint splits into
 * an address and an integer port are kept. Parse walks the text line by line and token by token,
 * SplitAddrPort splits the endpoint, and IsListening interprets the State text a row carries. No
 * state is shared between calls.
 */
using BravoTo.Core.Models;
using BravoTo.Core.Utilities;

namespace BravoTo.Core.Utilities;

/// <summary>
/// <c>netstat -ano</c> çıktısını saf metin işlemeyle ayrıştırır — pure, dış
/// bağımlılık yok.
///
/// TCP satırı: "TCP    127.0.0.1:19488     0.0.0.0:0   LISTENING  13824"
/// UDP satırı (State sütunu YOK): "UDP    0.0.0.0:59066   *:* 21304".
/// Türkçe Windows'ta dinleme durumu "DINLEMEDE" olarak görünür.
/// </summary>
public static class NetstatParser
{
    public static List<NetstatPortRow> Parse(string output)
    {
        List<NetstatPortRow> rows = new();
        if (string.IsNullOrWhiteSpace(output))
        {
            return rows;
        }

        // Splitting on '\n' alone leaves a trailing '\r' on the last token of CRLF text.
        // int.TryParse's default style accepts trailing white space, so a PID such as "13824\r"
        // still parses.
        foreach (string line in output.Split('\n'))
        {
            string[] tokens = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length < 4)
            {
                continue;
            }

            string protocol = tokens[0];
            if (protocol != "TCP" && protocol != "UDP")
            {
                continue;
            }

            (string localAddress, int localPort)? addr = SplitAddrPort(tokens[1]);
            if (addr is null)
            {
                continue;
            }

            NetstatPortRow row = new()
            {
                Protocol = tokens[0],
                LocalAddress = addr.Value.localAddress,
                LocalPort = addr.Value.localPort,
            };

            // Five or more tokens means a TCP line with a State column, so the PID moves to index
            // 4. Four tokens is the UDP shape, where index 3 is the PID and State stays unset.
            int idx = 3;
            if (tokens.Length >= 5)
            {
                row.State = tokens[idx];
                idx++;
            }

            if (idx < tokens.Length && int.TryParse(tokens[idx], out int pid))
            {
                row.Pid = pid;
            }

            rows.Add(row);
        }

        return rows;
    }

    public static bool IsListening(string? state) =>
        state is not null
        && (state.Equals("LISTENING", StringComparison.OrdinalIgnoreCase)
            || state.Equals("DINLEMEDE", StringComparison.OrdinalIgnoreCase));

    // "[::]:135" (IPv6) veya "0.0.0.0:135" — sonuncu ':'dan böl.
    // Geçersiz port → null.
    private static (string localAddress, int localPort)? SplitAddrPort(string token)
    {
        // Splitting at the last ':' keeps IPv6 colons in the address, so "[::]:135" gives "[::]"
        // and 135. No colon, a leading colon or an empty port yields null, and the line is
        // skipped.
        int idx = token.LastIndexOf(':');
        if (idx <= 0 || idx == token.Length - 1)
        {
            return null;
        }

        if (!int.TryParse(token.AsSpan(idx + 1), out int port))
        {
            return null;
        }

        return (token[..idx], port);
    }
}
