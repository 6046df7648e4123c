/*
 * Sends one mail through SmtpMailSender to a minimal SMTP server on the loopback address, once for
 * each SMTP client option. RunSmtpSink answers a single session and returns every command and data
 * line it received. The test starts the sink before sending, so the accept is already pending. It
 * awaits the sink after Send returns, then checks the recipients, the encoded subject and the
 * archived file named in message.Filename.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using Xunit;

namespace Backend.Tests.Templates
{
    public class SmtpMailSenderTests
    {
        /// <summary>Accepts one SMTP session on 127.0.0.1 and returns the commands and the message as sent.</summary>
        internal static async Task<string> RunSmtpSink(TcpListener listener)
        {
            // Disposing the client, stream, reader and writer ends the connection once the session
            // is over.
            using (var client = await listener.AcceptTcpClientAsync())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream))
            using (var writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true })
            {
                var received = new List<string>();
                // The 220 greeting has to come before the client sends anything.
                await writer.WriteLineAsync("220 sink ready");
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    received.Add(line);
                    // Commands are compared by their first four characters, upper-cased so
                    // lower-case clients work; a shorter line is compared whole and gets 250.
                    var command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                    if (command == "DATA")
                    {
                        await writer.WriteLineAsync("354 go ahead");
                        // Stores message lines until the lone dot that ends DATA, without storing
                        // the dot; a closed connection ends this loop and the outer one.
                        while ((line = await reader.ReadLineAsync()) != null && line != ".")
                            received.Add(line);
                        await writer.WriteLineAsync("250 queued");
                    }
                    else if (command == "QUIT")
                    {
                        await writer.WriteLineAsync("221 bye");
                        // Leaves the loop after QUIT without waiting for the client to close.
                        break;
                    }
                    else
                    {
                        await writer.WriteLineAsync("250 ok");
                    }
                }
                // Joined into one string so the test can search it with Contains.
                return string.Join("\n", received);
            }
        }

        [Theory]
        [InlineData(StmpClientEnum.MailKit)]
        [InlineData(StmpClientEnum.Default)]
        public async Task SendsOverSmtpAndArchivesTheMail(StmpClientEnum smtpClient)
        {
            // Port 0 lets the system choose a free port, which the settings read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var archiveDir = Path.Combine(Path.GetTempPath(), "cyvivan-mailarchive-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Not awaited yet: the sink waits for the connection while Send runs.
                var sink = RunSmtpSink(listener);
                var settings = new Settings
                {
                    SmtpConfig = new SmtpConfig { Server = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, Timeout = 10000 },
                    NotificationOptions = new NotificationOptions { SmtpClient = smtpClient, MailArchiveDirectory = archiveDir },
                    TestOptions = new TestOptions()
                };
                var sender = new SmtpMailSender(new ConfigurationManager(null, null, null, null, null) { Settings = settings });
                // To holds two addresses joined by a semicolon, which must become two RCPT TO
                // commands. The subject has a non-ASCII character, so it must be sent as an
                // encoded header.
                var message = new EmailMessage { From = "info@musterfirma.example", To = "anna@example.org; ben@example.org", Subject = "Buchungsbestätigung", Body = "Ihre Buchung ist eingegangen." };

                sender.Send(message, true);

                var session = await sink;
                Assert.Contains("RCPT TO:<anna@example.org>", session);
                Assert.Contains("RCPT TO:<ben@example.org>", session);
                // The case-insensitive check tolerates the charset name in either case.
                Assert.Contains("Subject: =?utf-8?", session, StringComparison.OrdinalIgnoreCase);
                // The sender sets Filename to the archive file it wrote under
                // MailArchiveDirectory.
                Assert.StartsWith(archiveDir, message.Filename);
                Assert.Contains("Ihre Buchung ist eingegangen.", File.ReadAllText(message.Filename));
            }
            finally
            {
                // Stopping the listener frees the port even if the sink never got a connection.
                listener.Stop();
                if (Directory.Exists(archiveDir))
                    Directory.Delete(archiveDir, true);
            }
        }
    }
}
