/*
 * A re-authentication dialog that prefills the active user name from MainWindow and asks for the
 * password again. Closing it shuts down the whole application unless the shutdown flag was cleared
 * first. Only a successful login or a log-off clears that flag. Login reads the user's rows from
 * tblusers. It then checks the user name and the Base64 SHA-256 hash of the typed password against
 * the UserPassword column. Log-off sets MainWindow.processLogOff to true instead.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Text;
using MySql.Data.MySqlClient;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Linq;
using System.Data;
using ValbeRio.Properties;

namespace ValbeRio
{
    /// <summary>
    /// Interaction logic for Relogin.xaml
    /// </summary>
    public partial class Relogin : Window
    {
        /// <summary>
        /// Guards Window_Closing. While it is true, any close, including the title-bar button, ends
        /// the application. The two paths back to the main window set it false before calling
        /// Close.
        /// </summary>
        bool shutdown = true;
        public Relogin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtUsername.Text = MainWindow.ActiveUser;
            txtPassword.Focus();
        }

        private void btnLogOff_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close, so the flag is already true when the dialog is gone. Clearing
            // shutdown makes Window_Closing return early.
            MainWindow.processLogOff = true;
            shutdown = false;
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (shutdown == false)
                return;

            MySqlConnection connection = new MySqlConnection(Settings.Default.MySQLString);

            if (connection.State == ConnectionState.Open)
            {
                connection.Close();
            }

            // This shuts down the entire application, not only this dialog.
            Application.Current.Shutdown();
        }

        private void btnLogIn_Click(object sender, RoutedEventArgs e)
        {
            // The typed name is escaped for the SQL string literal, and a null name becomes an
            // empty string.
            string selectCommand = "SELECT * FROM tblusers WHERE Username = '" + MySqlHelper.EscapeString(txtUsername.Text ?? "") + "';";
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Reset to false at the start of every attempt, before the query runs.
                MainWindow.processLogOff = false;
                DataTable dt = DoSql.ExecuteReader(selectCommand);

                // DataTable.Select has its own expression syntax, so quotes are doubled here:
                // O'Brien becomes 'O''Brien'. Login succeeds only when exactly one row matches
                // both name and hash. Zero rows or duplicate rows both count as failure.
                var loginSuccess = dt.Select("Username='" + (txtUsername.Text ?? "").Replace("'", "''") + "' AND UserPassword='" + HashPassword(txtPassword.Password) + "'").Count() == 1;
                if (loginSuccess)
                {
                    shutdown = false;
                    this.Close();
                }
                else
                {
                    // Focus returns to the password box at once. The error label appears only
                    // later, from the delayed task below.
                    txtPassword.Focus();
                    // pause for 2s and then run an Action to update the label
                    Task.Delay(2000)
                    .ContinueWith(_ =>
                    {
                        // delayed back on the UI thread to update the label
                        this.Dispatcher.Invoke(() => TxtError.Visibility = Visibility.Visible);
                    });
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs whether the attempt succeeded, failed or threw, so the wait cursor never
                // stays.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Returns the Base64 form of the SHA-256 digest of the password's UTF-8 bytes. The digest
        /// is 32 bytes, so the text is always 44 characters, which is the form compared with
        /// UserPassword.
        /// </summary>
        private string HashPassword(string password)
        {
            using (var sha256 = SHA256.Create())
            {
                var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                return Convert.ToBase64String(hashBytes);
            }
        }
    }
}
