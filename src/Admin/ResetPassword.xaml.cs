/*
 * Lets an admin set a new password for a named user: once the two entries match and exactly one
 * tblusers row has that username, that row's UserPassword is replaced by the Base64 SHA-256 hash
 * of the new password.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace ValbeRio.Admin
{
    /// <summary>
    /// Interaction logic for ResetPassword.xaml
    /// </summary>
    public partial class ResetPassword : Window
    {
        public ResetPassword()
        {
            InitializeComponent();
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtPassword.Password != txtRetypePassword.Password)
                {
                    MessageBox.Show("Passwords don't match. Please try again.", "Admin", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // Single quotes are doubled to keep the username inside the SQL literal; zero
                // matches and more than one match both lead to the error message.
                var count = DoSql.ExecuteScalar<int>($"SELECT COUNT(*) FROM tblusers WHERE Username = '{txtUsername.Text.Replace("'", "''")}';");
                if (count == 1)
                {
                    DoSql.ExecuteNonQuery($"UPDATE tblusers SET UserPassword='{HashPassword(txtPassword.Password)}' WHERE Username='{txtUsername.Text.Replace("'", "''")}';");
                    btnCancel.Content = "Close";
                    txtNotify.Text = "Password has been modified successfully.";
                    // The continuation runs on a thread-pool thread, so clearing the notice after
                    // two seconds goes back through the Dispatcher.
                    System.Threading.Tasks.Task.Delay(2000).ContinueWith(_ => { Dispatcher.Invoke(() => { txtNotify.Text = ""; }); });
                }
                else
                {
                    MessageBox.Show("Please check username and try again.", "Admin", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256 and encodes the 32-byte digest as Base64, which is
        /// always 44 characters. Equal passwords always give equal strings, and an empty password
        /// is hashed like any other.
        /// </summary>
        private string HashPassword(string password)
        {
            using (var sha256 = SHA256.Create())
            {
                var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                return Convert.ToBase64String(bytes);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
