/*
 * Lets the user point the application at a MySQL server, list and pick a database on it, create or
 * drop one, and save the chosen connection. Page_Loaded fills the fields back in from the saved
 * connection string by position, and SaveMySQLDB writes that string in the same Server, Port,
 * Database, Uid order, so the two must change together. GetDBList refills the database combo box,
 * and create, drop, the Get button and Enter in the password box all lead to it. The changes flag
 * and the Cancel button's caption together decide what Cancel does, and saving always goes through
 * the stackSave Yes/No prompt first.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;

namespace ValbeRio.Database
{
    public partial class MySQLPage : Page
    {
        /// <summary>
        /// Set after a database is created and cleared after a successful save; btnCancel_Click
        /// reads it to offer saving before leaving.
        /// </summary>
        private bool changes;

        public MySQLPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The saved string is split on semicolons and read by position, so a string
                // "Server=h;Port=3306;Database=d;Uid=u;Pwd=p; SslMode=Preferred;" gives host "h",
                // port "3306", database "d" and user "u".
                string[] dbstring = Properties.Settings.Default.MySQLString.Split(';');

                // Fewer than four parts means nothing usable was saved, and indexing below would
                // throw, so the fields are left empty.
                if (dbstring.Length < 4)
                    return;

                txtServer.Text = dbstring[0].Replace("Server=", "");
                txtPort.Text = dbstring[1].Replace("Port=", "");
                txtDB.Items.Add(dbstring[2].Replace("Database=", ""));
                if (txtDB.Items.Count > 0)
                    txtDB.SelectedIndex = 0;
                txtUid.Text = dbstring[3].Replace("Uid=", "");
                // The stored password is never put back into the form, so it must be typed again
                // before listing, creating or saving.
                txtPassword.Password = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // With unsaved changes, Yes goes to btnOK_Click, which only shows the save prompt; No
            // closes the window without saving.
            if (changes)
            {
                if (MessageBox.Show("Save changes?", "Database Tool", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    btnOK_Click(sender, e);
                    return;
                }
                else
                {
                    Window.GetWindow(this)?.Close();
                    return;
                }
            }

            var control = (Button)sender;

            // The caption is "Close" only after SaveMySQLDB succeeds; otherwise it is "Cancel" and
            // the page navigates back.
            if (control.Content?.ToString() == "Close")
            {
                Window.GetWindow(control)?.Close();
            }
            else if (control.Content?.ToString() == "Cancel")
            {
                NavigationService?.GoBack();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            stackSave.Visibility = Visibility.Visible;
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only server, port and password are checked here; the user field is passed
                // through as typed.
                if (txtServer.Text == "" || txtPort.Text == "" || txtPassword.Password == "")
                {
                    mbx dbMessage = new mbx() { Height = 200 };
                    dbMessage.ShowMessage("All fields are required!", "Database Tool", mbx.buttons.Ok);
                    return;
                }
                else
                {
                    mbx dbMessage = new mbx() { Height = 200 };
                    dbMessage.ShowMessage("This will create a new database or modify the selected one. Continue?", "Database Tool", mbx.buttons.YesNo);
                    if (dbMessage.result == mbx.results.No)
                        return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                DateTime d = DateTime.Now;
                // The name is the fixed prefix plus day, month, two-digit year, hour and minute,
                // so GetDBList's prefix filter will list it.
                string dbDate = "poslite_" + d.ToString("ddMMyy") + d.ToString("HH") + d.ToString("mm");
                // CreateMySQLDatabase.Main takes these values by position: server, port, new name,
                // user, password.
                string[] data = { txtServer.Text, txtPort.Text, dbDate, txtUid.Text, txtPassword.Password };
                var createDatabase = new CreateMySQLDatabase();
                createDatabase.Main(data);
                // Reloads the list so the new name is there to be selected and saved.
                btnGet_Click(sender, e);
                txtDB.SelectedItem = dbDate;
                changes = true;
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                mbx dbMessage = new mbx();
                dbMessage.ShowMessage(ex.Message, "Database Tool", mbx.buttons.Ok);
            }
        }

        private void hypYes_Click(object sender, RoutedEventArgs e)
        {
            SaveMySQLDB();
        }

        private void SaveMySQLDB()
        {

            if (txtServer.Text == "" || txtDB.Text == "" || txtPort.Text == "" || txtUid.Text == "" || txtPassword.Password == "")
            {
                mbx dbMessage = new mbx();
                dbMessage.ShowMessage("All fields are required!", "Database Tool", mbx.buttons.Ok);
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // txtDB.Text holds the selected or typed name, so a name not in the list can still
                // be saved.
                string db = txtDB.Text;
                string mySqlString = "Server=" + txtServer.Text + ";" + "Port=" + txtPort.Text + ";" + "Database=" + db + ";" + "Uid=" + txtUid.Text + ";" + "Pwd=" + txtPassword.Password + "; SslMode=Preferred;";
                var conn = new MySqlConnection(mySqlString);
                // Opening the connection is the test: the settings are only saved when it reaches
                // the Open state, and a failure is caught below as invalid data.
                conn.Open();
                if (conn.State == ConnectionState.Open)
                {
                    Properties.Settings.Default.MySQLString = mySqlString;
                    Properties.Settings.Default.DBType = "MySQL";
                    Properties.Settings.Default.Save();
                    changes = false;
                    btnCancel.Content = "Close";
                    btnSave.Content = "Saved";
                    // After one second the caption goes back to "Save"; Dispatcher.Invoke brings
                    // the change onto the UI thread for the delayed continuation.
                    Task.Delay(1000).ContinueWith(_ => this.Dispatcher.Invoke(() =>
                    {
                        btnSave.Content = "Save";
                    }), TaskScheduler.Current);
                    stackSave.Visibility = Visibility.Collapsed;
                }
                else
                {
                    MessageBox.Show("Invalid connection!", "Database Tool", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception)
            {
                Mouse.OverrideCursor = null;
                mbx dbMessage = new mbx() { Height = 260 };
                dbMessage.ShowMessage("Invalid data!\nPlease check and try again.", "Database Tool", mbx.buttons.Ok);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void hypNo_Click(object sender, RoutedEventArgs e)
        {
            stackSave.Visibility = Visibility.Collapsed;
        }

        private void btnGet_Click(object sender, RoutedEventArgs e)
        {
            GetDBList();
        }

        private void GetDBList()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                string SQL = "select SCHEMA_NAME from information_schema.SCHEMATA;";
                // No database is named, so the query lists every schema on the server; uint.Parse
                // throws on a non-numeric port, and that is caught and shown.
                string mySqlString = new MySqlConnectionStringBuilder { Server = txtServer.Text, Port = uint.Parse(txtPort.Text), UserID = txtUid.Text, Password = txtPassword.Password }.ConnectionString;
                using var conn = new MySqlConnection(mySqlString);
                using var cmd = new MySqlCommand(SQL, conn);

                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                DataTable DT = new DataTable();
                MySqlDataAdapter SDA = new MySqlDataAdapter(cmd);
                SDA.Fill(DT);

                txtDB.Items.Clear();
                for (int i = 0; i < DT.Rows.Count; i++)
                {
                    string dbname = DT.Rows[i]["SCHEMA_NAME"].ToString();
                    // The length check keeps Substring(0, 7) from throwing on names of six
                    // characters or fewer.
                    if (dbname.Length > 6)
                    {
                        if (dbname.Substring(0, 7) == "poslite")
                            txtDB.Items.Add(DT.Rows[i]["SCHEMA_NAME"].ToString());
                    }
                }
                if (txtDB.Items.Count > 0)
                    txtDB.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                mbx dbMessage = new mbx() { Height = 240 };
                // MySQL error 1045 means access was denied, so it gets a plainer message; any
                // other error shows its own text.
                dbMessage.ShowMessage(ex is MySqlException { Number: 1045 } ? "Username or password is incorrect.\nPlease check and try again." : ex.Message, "Database Tool", mbx.buttons.Ok);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void btnDrop_Click(object sender, RoutedEventArgs e)
        {
            mbx dbMessage = new mbx();
            dbMessage.ShowMessage("Drop database '" + txtDB.Text + "' from server?", "Database Tool", mbx.buttons.YesNo);
            if (dbMessage.result == mbx.results.No)
                return;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Backticks in the name are doubled so the name stays inside the quoted
                // identifier; a name a`b becomes `a``b`.
                string SQL = "DROP DATABASE `" + txtDB.Text.Replace("`", "``") + "`;";
                string mySqlString = new MySqlConnectionStringBuilder { Server = txtServer.Text, Port = uint.Parse(txtPort.Text), UserID = txtUid.Text, Password = txtPassword.Password }.ConnectionString;
                using var conn = new MySqlConnection(mySqlString);
                using var cmd = new MySqlCommand(SQL, conn);

                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                cmd.ExecuteNonQuery();
                // Refreshes the list so the dropped database disappears and the first remaining
                // one is selected.
                GetDBList();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                mbx errorMessage = new mbx();
                errorMessage.ShowMessage(ex.Message, "Database Tool", mbx.buttons.Ok);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }

        private void hypDownloadMySQL_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.mysql.com/downloads/") { UseShellExecute = true });
        }

        private void txtPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Marking the key handled stops Enter from reaching other handlers after the list
                // is loaded.
                GetDBList();
                e.Handled = true;
            }
        }
    }
}
