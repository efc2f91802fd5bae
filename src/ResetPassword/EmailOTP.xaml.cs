/*
 * Checks that a username and email pair matches exactly one row in tblusers, then asks the OTP
 * service to send a code to that email and shows a countdown to the expiry time the service
 * returns. Verifying the typed code then opens NewPassword for the stored username; any failure
 * message is shown on a ResetMessage page instead. _username and _email are set only after a send
 * succeeds, so sending must come before verifying for NewPassword to get a username. The timer and
 * the expiry time are shared between the send handler and each tick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static ValbeRio.DoSql;

namespace ValbeRio.ResetPassword
{
    public partial class EmailOTP : Page
    {
        /// <summary>
        /// One instance serves both the send and the verify calls for as long as the page lives.
        /// </summary>
        private readonly OtpService _otpService = new OtpService();

        /// <summary>
        /// Replaced on every successful send; StartCountdown stops the old one first.
        /// </summary>
        private DispatcherTimer _countdownTimer;
        private DateTime _expiryTime;
        // the account and address the last code was sent for
        private string _username, _email;

        public EmailOTP()
        {
            InitializeComponent();
        }

        // Utility to show messages
        private void Message(string message)
        {
            // Messages navigate away from this page rather than appearing inline.
            NavigationService.Navigate(new ResetMessage(message));
        }

        private async void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            string username = txtUsername.Text.Trim();
            string email = txtEmail.Text.Trim();

            // Basic validation
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(email))
            {
                Message("All fields are required");
                return;
            }

            // True only when exactly one row matches; zero rows, duplicates or a database error
            // all lead to the "No data exists" page.
            if (ValidateLogin(username, email))
            {
                // Disabled while the send is awaited so a second click cannot start another send;
                // the finally block re-enables it whatever the outcome.
                btnSend.IsEnabled = false;
                txtStatus.Text = "Sending auth code...";

                try
                {
                    // Service handles logic
                    _expiryTime = await _otpService.SendOtpAsync(email);
                    // Stored only after SendOtpAsync returns without throwing, so a failed send
                    // keeps the values from any earlier send.
                    _username = username;
                    _email = email;

                    // UI handles timer
                    StartCountdown();

                    txtStatus.Text = "Authentication Code Sent";
                    txtOtp.Focus();
                }
                catch (Exception ex)
                {
                    Message(ex.Message);
                }
                finally
                {
                    btnSend.IsEnabled = true;
                }
            }
            else
                NavigationService.Navigate(new ResetMessage("No data exists for the given username"));
        }

        private void BtnVerify_Click(object sender, RoutedEventArgs e)
        {
            // Uses the address the code was sent to when one exists, otherwise the typed address.
            string email = _email ?? txtEmail.Text.Trim();
            string userCode = txtOtp.Text.Trim();

            // Service handles verification logic
            string result = _otpService.VerifyOtp(email, userCode);

            // Only the exact string "success" proceeds; any other string from the service is shown
            // as the message.
            if (result == "success")
            {
                NavigationService.Navigate(new NewPassword(_username));
            }
            else
            {
                NavigationService.Navigate(new ResetMessage(result));
            }
        }

        // Countdown timer
        private void StartCountdown()
        {
            // Stopping the previous timer keeps repeated sends from leaving two timers writing to
            // txtTimer.
            _countdownTimer?.Stop();
            _countdownTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

            _countdownTimer.Tick += (s, e) =>
            {
                // Example: expiry at 10:05:00 and now 10:03:30 gives 90 seconds, shown as "01:30";
                // the mm\:ss format drops hours.
                var remaining = _expiryTime - DateTime.Now;
                // Only the label changes here; verification itself is left to the service.
                if (remaining.TotalSeconds <= 0)
                {
                    txtTimer.Text = "OTP Expired";
                    _countdownTimer.Stop();
                }
                else
                {
                    txtTimer.Text = "Code expires in: " + remaining.ToString(@"mm\:ss");
                }
            };
            _countdownTimer.Start();
        }

        // Login validation
        private bool ValidateLogin(string username, string email)
        {
            try
            {
                // Both inputs go through EscapeSql before they are placed in the query text.
                int result = ExecuteScalar<int>($"SELECT count(UserID) FROM tblusers WHERE Username = '{EscapeSql(username)}' AND UserEmail = '{EscapeSql(email)}';");
                return result == 1;
            }
            catch (Exception ex)
            {
                // After the box is closed the caller sees false and also shows the "No data
                // exists" page.
                MessageBox.Show(ex.Message + "\n");
                return false;
            }
        }

        private static string EscapeSql(string value)
        {
            // Backslashes are doubled, then single quotes, so O'Neil becomes O''Neil; a null input
            // returns null.
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
