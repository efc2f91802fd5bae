/*
 * Looks up the typed username in tblusers and compares the stored password with a hash of the
 * typed one. On success it copies the user's print preferences, plus the shop's currency and
 * refund limit, into MainWindow's static fields. It then keeps the user row in UserRow and closes
 * with DialogResult true, which App.ShowLogin reads.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace ValbeRio
{
    /// <summary>
    /// Checks the username and password against tblusers and sets up the session of the user who logs in.
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Stays null until a login succeeds.
        /// </summary>
        public DataRow UserRow { get; private set; }

        public LoginWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtUsername.Focus();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtUsername.Text) || string.IsNullOrEmpty(txtPassword.Password))
            {
                ShowError("Username and password are required.");
                return;
            }
            DataTable dt = DoSql.ExecuteReader("SELECT * FROM tblusers WHERE Username='" + Inventory.Inventory.EscapeSql(txtUsername.Text.Trim()) + "';");
            // Exactly one user row must match; an unknown name and a wrong password give the same
            // message.
            if (dt == null || dt.Rows.Count != 1 || dt.Rows[0]["UserPassword"].ToString() != HashPassword(txtPassword.Password))
            {
                ShowError("Wrong username or password.");
                txtPassword.Password = "";
                txtPassword.Focus();
                return;
            }

            UserRow = dt.Rows[0];
            MainWindow.ActiveUser = UserRow["Username"].ToString();
            MainWindow.PaperSize = UserRow["PaperSize"].ToString();
            MainWindow.ThermalSize = UserRow["ThermalSize"].ToString();
            MainWindow.PrintHeader = UserRow["PrintHeader"].ToString();
            MainWindow.PrintFooter = UserRow["PrintFooter"].ToString();

            DataTable settings = DoSql.ExecuteReader("SELECT * FROM tblsettings ORDER BY SettingsID;");
            // With fewer than two settings rows, the currency and refund limit keep their current
            // values.
            if (settings != null && settings.Rows.Count > 1)
            {
                // Settings row 1 holds the currency text, and row 2 the value read into
                // MaxDayToRefund.
                MainWindow.Currency = settings.Rows[0]["SettingValue"].ToString();
                MainWindow.MaxDayToRefund = settings.Rows[1]["SettingInt"].ToString();
            }
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void ShowError(string message)
        {
            txtError.Text = message;
            txtError.Visibility = Visibility.Visible;
        }

        private void Database_Click(object sender, RoutedEventArgs e)
        {
            new DatabaseFile { Owner = this }.ShowDialog();
        }

        private void Forgot_Click(object sender, RoutedEventArgs e)
        {
            new ResetPassword.MainResetWin { Owner = this }.ShowDialog();
        }

        private string HashPassword(string password)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                // Stored passwords must be the Base64 of the SHA-256 of the UTF-8 password: 32
                // bytes, so 44 characters.
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                return Convert.ToBase64String(hash);
            }
        }
    }
}
