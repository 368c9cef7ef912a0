/*
 * Tests mail sending and update checks against local servers only. An in-process netDumbster SMTP
 * server receives a report, and an HttpListener serves manifest bodies by path. Each test also
 * points its service at a freed port with nothing listening and expects a failure result that is
 * returned, not an exception.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using BravoTo.Core.Models;
using BravoTo.Services;
using BravoTo.Services.Mail;
using netDumbster.smtp;

namespace BravoTo.Tests;

public class MailAndUpdateTests
{
    private static int FreePort()
    {
        // Binding to port 0 lets the OS pick a free port; stopping the listener at once releases
        // it for the test to reuse.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private static SmtpSettings Smtp(int port) => new()
    { Host = "127.0.0.1", Port = port, UseTls = false, FromAddress = "pc@example.com", ToAddress = "me@example.com" };

    [Fact]
    public async Task Mail_ReportArrivesAtLocalSmtpServerAndUnreachableServerFails()
    {
        using var server = SimpleSmtpServer.Start(FreePort());
        var mail = new MailService(new SmtpSender());

        var result = await mail.SendReportAsync(Smtp(server.Configuration.Port), "Quadarel PC Doctor - Report", "PC Health Score: 72 / 100");

        // Passing result.Error as the message shows the cause if the send failed.
        Assert.True(result.Success, result.Error);
        // Waits up to 50 × 100 ms = 5 s, because the server may record the message after the send
        // call has returned.
        for (int i = 0; i < 50 && server.ReceivedEmailCount == 0; i++) await Task.Delay(100);
        var message = Assert.Single(server.ReceivedEmail);
        Assert.Equal("Quadarel PC Doctor - Report", message.Subject);
        Assert.Equal("me@example.com", message.ToAddresses.Single().ToString());
        Assert.Contains("PC Health Score: 72 / 100", message.MessageParts[0].BodyData);

        // Nothing listens on a freshly freed port, so the connection fails and the result must
        // carry a non-empty error text.
        var failed = await mail.SendReportAsync(Smtp(FreePort()), "s", "b");
        Assert.False(failed.Success);
        Assert.False(string.IsNullOrEmpty(failed.Error));
    }

    [Fact]
    public async Task UpdateCheck_NewerSameUnreachableAndBadManifest()
    {
        int port = FreePort();
        string baseUrl = $"http://127.0.0.1:{port}/";
        var bodies = new Dictionary<string, string>
        {
            ["/new.json"] = """{"version":"999.0.0","releaseNotes":"Yeni sürüm","downloadUrl":"https://downloads.example/bravoto.exe"}""",
            ["/bad.json"] = "<html>not json</html>",
        };
        using var listener = new HttpListener();
        listener.Prefixes.Add(baseUrl);
        listener.Start();
        // A background loop answers every request: known paths get 200 and their body, unknown
        // paths get 404 and an empty body. GetContextAsync throwing once the listener is disposed
        // ends the loop.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // A throwing GetContextAsync returns from the loop instead of faulting the
                // discarded task.
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                byte[] data = Encoding.UTF8.GetBytes(bodies.GetValueOrDefault(ctx.Request.Url!.AbsolutePath, ""));
                ctx.Response.StatusCode = bodies.ContainsKey(ctx.Request.Url.AbsolutePath) ? 200 : 404;
                await ctx.Response.OutputStream.WriteAsync(data);
                ctx.Response.Close();
            }
        });

        var newer = await new UpdateService(baseUrl + "new.json").CheckForUpdatesAsync();
        Assert.Equal((true, true, "999.0.0", "Yeni sürüm", "https://downloads.example/bravoto.exe"),
            (newer.CheckSucceeded, newer.IsUpdateAvailable, newer.LatestVersion, newer.ReleaseNotes, newer.DownloadUrl));

        // This manifest is added after the first check and uses the running version that check
        // reported, so an equal version must not count as an update. With $$ the single braces
        // stay literal JSON.
        bodies["/same.json"] = $$"""{"version":"{{newer.CurrentVersion}}"}""";
        var same = await new UpdateService(baseUrl + "same.json").CheckForUpdatesAsync();
        Assert.Equal((true, false), (same.CheckSucceeded, same.IsUpdateAvailable));

        // Malformed JSON, a 404 and an unreachable port each give CheckSucceeded false.
        Assert.False((await new UpdateService(baseUrl + "bad.json").CheckForUpdatesAsync()).CheckSucceeded);
        Assert.False((await new UpdateService(baseUrl + "missing.json").CheckForUpdatesAsync()).CheckSucceeded);
        Assert.False((await new UpdateService($"http://127.0.0.1:{FreePort()}/v.json").CheckForUpdatesAsync()).CheckSucceeded);
    }
}
