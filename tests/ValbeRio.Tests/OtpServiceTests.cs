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
        /// <summary>A one-mail SMTP listener on 127.0.0.1 that returns the DATA it received.</summary>
        private static async Task<string> ReceiveOneMail(TcpListener listener)
        {
            using TcpClient client = await listener.AcceptTcpClientAsync();
            using NetworkStream stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            var data = new StringBuilder();
            await writer.WriteLineAsync("220 localhost ESMTP");
            for (string line; (line = await reader.ReadLineAsync()) != null;)
            {
                string verb = line.Split(' ')[0].ToUpperInvariant();
                if (verb == "EHLO" || verb == "HELO") await writer.WriteLineAsync("250 localhost");
                else if (verb == "DATA")
                {
                    await writer.WriteLineAsync("354 end with .");
                    for (string body; (body = await reader.ReadLineAsync()) != "." && body != null;)
                        data.AppendLine(body);
                    await writer.WriteLineAsync("250 queued");
                }
                else if (verb == "QUIT") { await writer.WriteLineAsync("221 bye"); break; }
                else await writer.WriteLineAsync("250 ok");
            }
            return data.ToString();
        }

        [Fact]
        public async Task The_mailed_code_verifies_and_others_do_not()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                Task<string> mail = ReceiveOneMail(listener);
                var service = new OtpService("127.0.0.1", port, false, "pos@shop.test", "", "");

                DateTime expiry = await service.SendOtpAsync("user@shop.test");
                string code = Regex.Match(await mail, @"code is (\d{6})").Groups[1].Value;

                Assert.InRange(expiry, DateTime.Now.AddMinutes(1), DateTime.Now.Add(OtpService.Lifetime));
                Assert.NotEqual("success", service.VerifyOtp("user@shop.test", code == "000000" ? "000001" : "000000"));
                Assert.NotEqual("success", service.VerifyOtp("other@shop.test", code));
                Assert.Equal("success", service.VerifyOtp("user@shop.test", code));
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
            var service = new OtpService("", 25, false, "", "", "");

            await Assert.ThrowsAsync<InvalidOperationException>(() => service.SendOtpAsync("user@shop.test"));
            Assert.NotEqual("success", service.VerifyOtp("user@shop.test", "123456"));
        }
    }
}
