/*
 * Lets the user pick or create a SQLite database file, check that it belongs to this application,
 * and save its path as the active database. btnOK_Click checks the path and shows the Yes/No save
 * prompt, and hypYes_Click checks it again before writing the settings, because the text can still
 * change in between. Both checks go through IsCorrectDatabase, and a failed check shows an inline
 * error panel that Button_Click hides. After a save the Cancel button becomes Close, which offers
 * to restart the application so the new database takes effect.
 */
using System;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using ValbeRio.Dialogs;

namespace ValbeRio.Database
{
    public partial class SQLitePage : Page
    {
        public SQLitePage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtDB.Text = Properties.Settings.Default.DBFile;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // The folder is created if missing so the dialog can open in it as its starting
            // directory.
            string sFolder = System.Environment.ExpandEnvironmentVariables("%AppData%\\ZallaNix\\Database\\");
            dlg.InitialDirectory = sFolder;
            if (!System.IO.Directory.Exists(sFolder))
            {
                System.IO.Directory.CreateDirectory(sFolder);
            }
            dlg.Filter = "SQLite Database|*.db";
            if (dlg.ShowDialog() == true)
                txtDB.Text = dlg.FileName;
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            var createDatabase = new CreateSQLiteDatabase();
            DateTime d = DateTime.Now;
            // The file name is a fixed prefix, an underscore, then day, month, two-digit year,
            // hour, minute and second, so names made a second apart differ.
            string dbName = "ZallaNix" + d.ToString("_ddMMyyHHmmss") + ".db";
            createDatabase.Main(dbName);
            // The path shown joins the same folder btnOpen_Click uses with the generated name.
            txtDB.Text = System.Environment.ExpandEnvironmentVariables("%AppData%\\ZallaNix\\Database\\" + dbName);
        }

        private void hypYes_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtDB.Text))
            {
                mbx dbMessage = new mbx();
                dbMessage.ShowMessage("The path field is required!", "Database Tool", mbx.buttons.Ok);
                return;
            }

            // Checked again here because the path may have been edited after btnOK_Click showed
            // the prompt.
            if (!IsCorrectDatabase(txtDB.Text))
            {
                ShowErrorMessage();
                return;
            }

            Properties.Settings.Default.DBFile = txtDB.Text;
            Properties.Settings.Default.DBType = "SQLite";
            Properties.Settings.Default.Save();

            stackSave.Visibility = Visibility.Collapsed;
            // Switching the caption makes btnCancel_Click offer a restart instead of navigating
            // back.
            btnCancel.Content = "Close";
        }

        private void hypNo_Click(object sender, RoutedEventArgs e)
        {
            stackSave.Visibility = Visibility.Collapsed;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(txtDB.Text))
            {
                MyMessageBox.Show("The path field is required!", "Database Tool", "Information", MessageBoxButton.OK);
                return;
            }

            if (!IsCorrectDatabase(txtDB.Text))
            {
                ShowErrorMessage();
                return;
            }

            stackSave.Visibility = Visibility.Visible;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            var control = (Button)sender;

            if (control.Content?.ToString() == "Close")
            {
                // The saved path is only used after a restart, so Yes relaunches and No just
                // closes the window.
                if (MyMessageBox.Show("The changes will take effect after restarting the application.\nRestart now?", "Database", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    restartApplication();
                    return;
                }

                Window.GetWindow(control)?.Close();
            }
            else if (control.Content?.ToString() == "Cancel")
            {
                NavigationService?.GoBack();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            HideErrorMessage();
        }

        private void ShowErrorMessage()
        {
            borderError.Visibility = Visibility.Visible;
            stackError.Visibility = Visibility.Visible;
        }

        private void HideErrorMessage()
        {
            borderError.Visibility = Visibility.Collapsed;
            stackError.Visibility = Visibility.Collapsed;
        }

        private void restartApplication()
        {
            // Starts a new copy from the current executable's path before shutting this one down.
            System.Diagnostics.Process.Start(Environment.ProcessPath);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Opens the file read-only and reads SchemaVersion from the AppInfo row matching the name
        /// in the query. No row gives null and false, a version of 0 or below gives false, and 1 or
        /// more gives true. Any exception, such as a missing table or a file that is not a
        /// database, also returns false.
        /// </summary>
        private bool IsCorrectDatabase(string filePath)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + filePath + ";Read Only=True;"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT SchemaVersion FROM AppInfo WHERE AppName='ZallaNix';", conn))
                    {
                        object appSchemaVersion = cmd.ExecuteScalar();
                        return appSchemaVersion != null && !(Convert.ToInt32(appSchemaVersion) < 1);
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
