/*
 * Sends a random 6-digit reset code by SMTP and keeps it in memory per email address until it is
 * matched or found expired. SendOtpAsync records a code only after the mail goes out, replacing
 * any earlier code for that address. VerifyOtp must be called on the same instance, since the
 * codes live only in its dictionary.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ValbeRio.ResetPassword
{
    /// <summary>
    /// The emailed reset code: a random 6-digit code, valid for a few minutes, mailed by SMTP with the server, port,
    /// sender and credentials of the settings.
    /// </summary>
    public class OtpService
    {
        public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Keys compare ignoring case, so a code sent to an address verifies when that address is
        /// typed in other letter case.
        /// </summary>
        private readonly Dictionary<string, (string Code, DateTime Expiry)> codes = new Dictionary<string, (string, DateTime)>(StringComparer.OrdinalIgnoreCase);
        private readonly string server, sender, user, password;
        private readonly int port;
        private readonly bool ssl;

        public OtpService() : this(Properties.Settings.Default.SmtpServer, int.Parse(Properties.Settings.Default.SmtpPort), bool.Parse(Properties.Settings.Default.SmtpSsl),
            Properties.Settings.Default.SmtpSender, Properties.Settings.Default.SmtpUser, Properties.Settings.Default.SmtpPassword)
        {
        }

        public OtpService(string server, int port, bool ssl, string sender, string user, string password)
        {
            this.server = server;
            this.port = port;
            this.ssl = ssl;
            this.sender = sender;
            this.user = user;
            this.password = password;
        }

        /// <summary>Mails a new code to the address and returns the time it expires.</summary>
        public async Task<DateTime> SendOtpAsync(string email)
        {
            if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(sender))
                throw new InvalidOperationException("No mail server is set up in the settings.");
            // The upper bound is exclusive, so values run 0 to 999999; D6 pads with zeros, e.g.
            // 4271 becomes 004271.
            string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            DateTime expiry = DateTime.Now + Lifetime;

            using (var client = new SmtpClient(server, port) { EnableSsl = ssl })
            using (var mail = new MailMessage(sender, email, "Password reset code",
                $"Your password reset code is {code}. It is valid for {Lifetime.TotalMinutes} minutes."))
            {
                if (!string.IsNullOrEmpty(user))
                    client.Credentials = new NetworkCredential(user, password);
                await client.SendMailAsync(mail);
            }
            // Stored only after SendMailAsync finishes, so a failed send leaves any previous code
            // in place.
            codes[email] = (code, expiry);
            return expiry;
        }

        /// <summary>"success" for the right code in time; otherwise what is wrong.</summary>
        public string VerifyOtp(string email, string code)
        {
            if (!codes.TryGetValue(email, out var sent))
                return "No code was sent to this email address.";
            // An expired code is removed, so a second try reports that no code was sent.
            if (DateTime.Now > sent.Expiry)
            {
                codes.Remove(email);
                return "The code has expired. Please send a new one.";
            }
            // A wrong code leaves the entry, so retries stay possible until expiry; only a match
            // or expiry removes it.
            if (sent.Code != code)
                return "The code is not correct.";
            codes.Remove(email);
            return "success";
        }
    }
}
