/*
 * Checks that the email sender logs in with AUTH PLAIN before the envelope starts. A background
 * task runs a scripted SMTP server on a free loopback port and records every line the client
 * sends, including the message data. After the send, the recorded lines are searched for the
 * encoded credentials, the envelope order, the Reply-To header and the handling of the Bcc
 * address.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Calritix.Platform.Common.Email;

namespace Calritix.Backup.Tests.Infrastructure.Notifications;

/// <summary>
/// The sender's authentication branch, against a minimal SMTP dialog on 127.0.0.1 that offers
/// AUTH PLAIN (the SMTP sink of tests/servers.sh offers no authentication).
/// </summary>
public sealed class MailKitEmailSenderTests
{
    [Fact]
    public async Task UsernamePassword_mode_authenticates_before_sending()
    {
        // Port 0 lets the OS pick a free port; the sender's options are pointed at it below.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var dialog = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            using var stream = client.GetStream();
            using var reader = new StreamReader(stream, Encoding.ASCII);
            using var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            var commands = new List<string>();
            // The server speaks first, as SMTP requires, before reading any command.
            await writer.WriteLineAsync("220 test");
            while (await reader.ReadLineAsync() is { } line)
            {
                commands.Add(line);
                if (line.StartsWith("EHLO", StringComparison.Ordinal))
                {
                    // The EHLO reply has two lines: a "250-" continuation and a final "250" line
                    // advertising AUTH PLAIN, which is the mechanism the client then uses.
                    await writer.WriteLineAsync("250-test\r\n250 AUTH PLAIN");
                }
                else if (line == "AUTH PLAIN")
                {
                    // A 334 reply with an empty challenge asks the client to send its credentials
                    // on the next line.
                    await writer.WriteLineAsync("334 ");
                }
                else if (line.StartsWith("AUTH", StringComparison.Ordinal) || commands.Count > 1 && commands[^2] == "AUTH PLAIN")
                {
                    await writer.WriteLineAsync("235 ok");
                }
                else if (line == "DATA")
                {
                    await writer.WriteLineAsync("354 go");
                    // Records message lines up to the lone "." that ends DATA, so the headers can
                    // be checked afterwards.
                    while (await reader.ReadLineAsync() is { } data && data != ".")
                    {
                        commands.Add(data);
                    }

                    await writer.WriteLineAsync("250 stored");
                }
                else if (line == "QUIT")
                {
                    await writer.WriteLineAsync("221 bye");
                    // QUIT ends the dialog; the loop also ends if the client closes and
                    // ReadLineAsync returns null.
                    break;
                }
                else
                {
                    await writer.WriteLineAsync("250 ok");
                }
            }

            return commands;
        });

        var options = new EmailOptions
        {
            FromAddress = "backup@calritix.test",
            ReplyToAddress = "destek@calritix.test",
            Smtp = new SmtpEmailSettings
            {
                Host = TestServers.Host,
                Port = port,
                SecurityMode = EmailSecurityMode.None,
                AuthenticationMode = EmailAuthenticationMode.UsernamePassword,
                UserName = "kullanici",
                Password = "parola",
            },
        };
        var message = new EmailMessage
        {
            Subject = "Deneme",
            Body = "Merhaba",
            Recipients = [new EmailRecipient("a@calritix.test"), new EmailRecipient("b@calritix.test", null, EmailRecipientKind.Bcc)],
        };

        await new MailKitEmailSender().SendAsync(options, message);
        var commands = await dialog;
        listener.Stop();

        // AUTH PLAIN credentials are the base64 of NUL, user name, NUL, password.
        var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0kullanici\0parola"));
        var auth = commands.FindIndex(command => command.EndsWith(credentials, StringComparison.Ordinal));
        // The credentials' index must be found (at least 0) and come before MAIL FROM, so the
        // login precedes the envelope.
        Assert.InRange(auth, 0, commands.IndexOf("MAIL FROM:<backup@calritix.test>") - 1);
        Assert.Contains("RCPT TO:<b@calritix.test>", commands);
        Assert.Contains("Reply-To: destek@calritix.test", commands);
        // The Bcc address may appear only in its RCPT TO line, never in a header or in the body.
        Assert.DoesNotContain(commands, command => command.Contains("b@calritix.test", StringComparison.Ordinal) && !command.StartsWith("RCPT", StringComparison.Ordinal));
    }
}
