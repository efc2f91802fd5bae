/*
 * Tests the one-time code service against a small SMTP listener on the loopback address. The
 * service reads its mail settings from a copy of the installed configuration file. The tests check
 * the login, the recipient and the code in the mail, and that a code is accepted only for its own
 * address and only once. A second test checks that, with no server set, sending throws and nothing
 * verifies.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using ValbeRio.ResetPassword;
using Xunit;

namespace ValbeRio.Tests
{
    public class OtpServiceTests
    {
        /// <summary>
        /// Bounds both the send and the listener, so a stalled exchange fails the test after 20
        /// seconds rather than hanging it.
        /// </summary>
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(20);

        /// <summary>What the one-mail SMTP listener saw: the login (AUTH LOGIN), the recipient and the DATA.</summary>
        private record Mail(string User, string Password, string Recipient, string Data);

        private static string FromBase64(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));

        /// <summary>A one-mail SMTP listener on 127.0.0.1 that offers AUTH LOGIN and returns what it received.</summary>
        private static async Task<Mail> ReceiveOneMail(TcpListener listener, CancellationToken token)
        {
            using TcpClient client = await listener.AcceptTcpClientAsync(token);
            using NetworkStream stream = client.GetStream();
            // Both wrap one stream, and AutoFlush sends each reply at once, because the client
            // waits for every reply before its next command.
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            // AUTH LOGIN prompts are Base64 text after a 334 code, and the client answers each one
            // with a Base64 line.
            async Task<string> Prompt(string question)
            {
                await writer.WriteLineAsync("334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes(question)));
                return await reader.ReadLineAsync(token);
            }
            string user = null, password = null, recipient = null;
            var data = new StringBuilder();
            // The client waits for this 220 greeting before it sends EHLO.
            await writer.WriteLineAsync("220 localhost ESMTP");
            for (string line; (line = await reader.ReadLineAsync(token)) != null;)
            {
                string[] words = line.Split(' ');
                string verb = words[0].ToUpperInvariant();
                // The "250-" continuation line and the final "250 AUTH LOGIN" advertise the one
                // login method this listener takes.
                if (verb == "EHLO") await writer.WriteLineAsync("250-localhost\r\n250 AUTH LOGIN");
                else if (verb == "AUTH")
                {
                    // "AUTH LOGIN <user>" already carries the user name as a third word; otherwise
                    // it is asked for with a prompt.
                    user = FromBase64(words.Length > 2 ? words[2] : await Prompt("Username:"));
                    password = FromBase64(await Prompt("Password:"));
                    await writer.WriteLineAsync("235 authenticated");
                }
                else if (verb == "RCPT")
                {
                    // Takes the address between the angle brackets of "RCPT TO:<address>".
                    recipient = Regex.Match(line, "<(.*)>").Groups[1].Value;
                    await writer.WriteLineAsync("250 ok");
                }
                else if (verb == "DATA")
                {
                    await writer.WriteLineAsync("354 end with .");
                    // The message ends at a line holding only ".", or when the connection closes.
                    for (string body; (body = await reader.ReadLineAsync(token)) != "." && body != null;)
                        data.AppendLine(body);
                    await writer.WriteLineAsync("250 queued");
                }
                else if (verb == "QUIT") { await writer.WriteLineAsync("221 bye"); break; }
                else await writer.WriteLineAsync("250 ok");
            }
            return new Mail(user, password, recipient, data.ToString());
        }

        [Fact]
        public async Task The_code_goes_through_the_configured_server_and_verifies_once()
        {
            // Port 0 lets the system pick a free port, and LocalEndpoint gives that port once the
            // listener has started.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using var timeout = new CancellationTokenSource(Limit);
            try
            {
                // The mail server as it is set where the program is installed: its configuration file, ValbeRio.dll.config.
                string config = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ValbeRio.dll.config"));
                var values = new Dictionary<string, string>
                {
                    ["SmtpServer"] = "127.0.0.1", ["SmtpPort"] = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(), ["SmtpSsl"] = "False",
                    ["SmtpSender"] = "pos@shop.test", ["SmtpUser"] = "pos-mailer", ["SmtpPassword"] = "s3cret"
                };
                foreach (var setting in values)
                    config = Regex.Replace(config, $"(<setting name=\"{setting.Key}\"[^>]*>\\s*<value>)[^<]*", "${1}" + setting.Value);
                string file = Path.Combine(Path.GetTempPath(), "valberio-" + Guid.NewGuid() + ".config");
                File.WriteAllText(file, config);
                // Points the configuration system at the edited copy before the service is
                // created, so the parameterless constructor gets these values.
                AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", file);

                // Started before sending, so the listener greets and answers while SendOtpAsync
                // runs. Otherwise the send would wait for replies that never come.
                Task<Mail> received = ReceiveOneMail(listener, timeout.Token);
                var service = new OtpService();
                DateTime expiry = await service.SendOtpAsync("user@shop.test").WaitAsync(Limit);
                Mail mail = await received.WaitAsync(Limit);
                // The only code in the test is the six digits after "code is" in the message body.
                string code = Regex.Match(mail.Data, @"code is (\d{6})").Groups[1].Value;

                Assert.Equal(("pos-mailer", "s3cret", "user@shop.test"), (mail.User, mail.Password, mail.Recipient));
                // The expiry must lie at least a minute ahead and no later than the service's
                // Lifetime.
                Assert.InRange(expiry, DateTime.Now.AddMinutes(1), DateTime.Now.Add(OtpService.Lifetime));
                // This always picks a wrong code. If the sent code is 000000 it tries 000001, and
                // otherwise it tries 000000.
                Assert.NotEqual("success", service.VerifyOtp("user@shop.test", code == "000000" ? "000001" : "000000"));
                // The right code under a different address fails, so codes are bound to the
                // recipient.
                Assert.NotEqual("success", service.VerifyOtp("other@shop.test", code));
                Assert.Equal("success", service.VerifyOtp("user@shop.test", code));
                // Reusing a code that has already been accepted fails, so each code is good only
                // once.
                Assert.NotEqual("success", service.VerifyOtp("user@shop.test", code));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task No_code_is_sent_without_a_mail_server()
        {
            // An empty server name with the other settings blank.
            var service = new OtpService("", 25, false, "", "", "");

            await Assert.ThrowsAsync<InvalidOperationException>(() => service.SendOtpAsync("user@shop.test"));
            // A failed send leaves no code that can be verified.
            Assert.NotEqual("success", service.VerifyOtp("user@shop.test", "123456"));
        }
    }
}
