/*
 * The last reset step: it checks that both password boxes are filled and equal, stores the SHA-256
 * hash of the new password, encoded as Base64, in tblusers for the username passed in, and then
 * shows a success page. Cancel closes the whole host window.
 */
using static ValbeRio.DoSql;
using System.Windows.Controls;
using System;
using System.Windows;
using System.Globalization;

namespace ValbeRio.ResetPassword
{
    /// <summary>
    /// Interaction logic for NewPassword.xaml
    /// </summary>
    public partial class NewPassword : Page
    {
        public string userName { get; set; }

        public NewPassword(string _userName)
        {
            InitializeComponent();
            // Used only in the WHERE clause of the UPDATE.
            userName = _userName;

            // Mirrors the layout when the UI culture reads right to left.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                this.FlowDirection = FlowDirection.RightToLeft;
        }

        private void UpdatePassword_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(newPasswordBox.Password) || string.IsNullOrEmpty(confirmPasswordBox.Password))
            {
                NavigationService.Navigate(new ResetMessage("All fields are required"));
                return;
            }

            // An ordinal, case-sensitive comparison.
            if (newPasswordBox.Password != confirmPasswordBox.Password)
            {
                NavigationService.Navigate(new ResetMessage("New passwords dont match"));
                return;
            }

            // Update password
            UpdatePassword();
        }

        private void UpdatePassword()
        {
            // The result of ExecuteNonQuery is not read; the success page follows as soon as the
            // call returns.
            ExecuteNonQuery($"UPDATE tblusers SET UserPassword = '{HashPassword(newPasswordBox.Password)}'" +
                            $" WHERE Username = '{EscapeSql(userName)}';");

            NavigationService.Navigate(new ResetSuccess("Password updated successfully"));
        }

        private static string EscapeSql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        private string HashPassword(string password)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                // The UTF-8 bytes give a 32-byte digest, which Base64 turns into a 44-character
                // string.
                return Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password)));
            }
        }

        private void PasswordBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Tab, with or without Shift, always moves forward: from the new box to the confirm
            // box, and from any other box to the update button. Marking it handled stops the
            // default focus move.
            if (e.Key == System.Windows.Input.Key.Tab)
            {
                if (sender == newPasswordBox)
                {
                    confirmPasswordBox.Focus();
                }
                else
                {
                    btnUpdatePassword.Focus();
                }
                e.Handled = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Close the parent window
            var parentWindow = Window.GetWindow(this);
            // GetWindow returns null when the page is not hosted in a window, and the null check
            // covers that.
            parentWindow?.Close();
        }
    }
}
