/*
 * Lists, adds, opens and deletes file attachments stored as binary data in tblexpenseattachements
 * for the expense code passed to the constructor. LoadDG fills the grid through DoSql. Selecting a
 * row stores its ID and file name in fields that the open and delete buttons then use. New files
 * are read whole into memory and inserted with a parameterized command, on MySQL or, when the
 * DBType setting is "SQLite", on a SQLite database file. Opening writes the stored bytes to a
 * folder under the user's AppData and hands that file to the shell.
 */
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Data.SQLite;
using System.Windows.Media.Animation;

namespace ValbeRio.Expenses
{
    /// <summary>
    /// Interaction logic for ExpenseAttachement.xaml
    /// </summary>
    public partial class ExpenseAttachement : Page
    {
        private string ExpCode;
        /// <summary>
        /// ID of the selected attachment. It stays -1 until the grid selection handler sets it, so
        /// open and delete before any selection query with ID=-1.
        /// </summary>
        private int id = -1;
        /// <summary>
        /// Name under which the selected attachment is written to disk. It holds the text
        /// "FileName" until a row is selected.
        /// </summary>
        private string fileName = "FileName";
        public ExpenseAttachement(string ExpCode)
        {
            InitializeComponent();
            this.ExpCode = ExpCode;
        }

        /// <summary>
        /// Prepares a value for embedding inside single quotes in concatenated SQL by doubling each
        /// single quote, so O'Neil becomes O''Neil. When DBType is "MySQL", backslashes are doubled
        /// too, because MySQL treats them as escape characters in string literals. Null is returned
        /// unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
                return value;
            string escaped = value.Replace("'", "''");
            if (Properties.Settings.Default.DBType == "MySQL")
                escaped = escaped.Replace("\\", "\\\\");
            return escaped;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            txtCode.Text = ExpCode;
            LoadDG();
        }

        void LoadDG()
        {
            // Selects every column, so the selection handler's positional reads (column 0 as ID,
            // column 3 as file name) depend on the table's column order.
            DataTable dt = DoSql.ExecuteReader("SELECT * FROM tblexpenseattachements WHERE ExpenseCode='" +
                EscapeSql(ExpCode) + "';");
            // A null result leaves the grid's current rows in place.
            if (dt != null)
            {
                dgAttachements.ItemsSource = dt.DefaultView;
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // SQLite is handled entirely by SQLiteSaveFile. Every other DBType value falls through
            // to the MySQL path below.
            switch (Properties.Settings.Default.DBType)
            {
                case "SQLite":
                    SQLiteSaveFile();
                    return;
            }

            string strConnection = Properties.Settings.Default.MySQLString;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Files allowed (pdf, bmp, jpg, gif, png, tif)|*.pdf;*.bmp;*.jpg;*.gif;*.png;*.tif|All files|*.*";
            // FilterIndex is 1-based, so the dialog opens on the allowed-types filter rather than
            // All files.
            ofd.FilterIndex = 1;
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    //Read file into a byte array
                    byte[] photo;
                    // The whole file is loaded into memory and sent as a single binary parameter.
                    photo = File.ReadAllBytes(ofd.FileName);
                    using MySqlConnection conn = new MySqlConnection(strConnection);
                    using MySqlCommand cmd = new MySqlCommand("INSERT INTO tblexpenseattachements (ExpenseCode, " +
                        "ExpenseAttachment, FileName) VALUES (@code, @photo, @name)", conn);
                    cmd.Parameters.AddWithValue("@code", ExpCode);
                    cmd.Parameters.Add("@photo", MySqlDbType.Binary).Value = photo;
                    // SafeFileName is only the name and extension without the folder;
                    // btnOpen_Click later uses it as the output file name.
                    cmd.Parameters.AddWithValue("@name", ofd.SafeFileName);
                    //Need to open connection
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    //Execute the query
                    cmd.ExecuteNonQuery();
                    //Close connection any way you prefer
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }

                    // The grid is reloaded so the new row becomes selectable. Its ID is not
                    // supplied by this insert.
                    LoadDG();
                }
                catch (Exception ex)
                {
                    // Read, connection and insert errors all end here. If the file read fails,
                    // nothing is inserted.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Same flow as the MySQL branch of btnNew_Click, but the connection string is built from
        /// the DBFile setting as a SQLite version 3 data source.
        /// </summary>
        void SQLiteSaveFile()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Files allowed (pdf, bmp, jpg, gif, png, tif)|*.pdf;*.bmp;*.jpg;*.gif;*.png;*.tif|All files|*.*";
            ofd.FilterIndex = 1;
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    string strConnection = Properties.Settings.Default.DBFile;
                    //Read file into a byte array
                    byte[] photo;
                    photo = File.ReadAllBytes(ofd.FileName);
                    using SQLiteConnection conn = new SQLiteConnection("Data Source=" + strConnection + ";Version=3");
                    using SQLiteCommand cmd = new SQLiteCommand("INSERT INTO tblexpenseattachements (ExpenseCode, " +
                        "ExpenseAttachment, FileName) VALUES (@code, @photo, @name)", conn);
                    cmd.Parameters.AddWithValue("@code", ExpCode);
                    cmd.Parameters.Add("@photo", System.Data.DbType.Binary).Value = photo;
                    cmd.Parameters.AddWithValue("@name", ofd.SafeFileName);
                    //Need to open connection
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    //Execute the query
                    cmd.ExecuteNonQuery();
                    //Close connection any way you prefer
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }

                    LoadDG();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // %AppData% is expanded from the environment, and the subfolder is created on
                // first use.
                string directory = Environment.ExpandEnvironmentVariables("%AppData%\\ZallaNix\\Attachments");
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
                directory += "\\";

                // The expense code and the selected id together pick the row. With no match,
                // Rows[0] throws and the catch shows the message.
                DataTable dt = DoSql.ExecuteReader(string.Format("SELECT * FROM tblexpenseattachements WHERE ExpenseCode='{0}' AND ID={1};",
                    EscapeSql(ExpCode), id));

                {
                    byte[] buf = (byte[])dt.Rows[0]["ExpenseAttachment"];
                    // FileMode.Create overwrites any earlier copy with the same name, so reopening
                    // an attachment rewrites the file from the database.
                    using (FileStream fs = new FileStream(directory + fileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        fs.Write(buf, 0, buf.Length);
                    }
                }

                // read file
                _ = Process.Start(new ProcessStartInfo(directory + fileName) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than No goes on to delete the row identified by the current id.
            if (MessageBox.Show("Delete selected file?", "Expenses", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                MessageBoxResult.No)
                return;
            DoSql.ExecuteNonQuery(String.Format("DELETE FROM tblexpenseattachements WHERE ExpenseCode='{0}' AND ID={1};",
                EscapeSql(ExpCode), id));
            LoadDG();
        }

        private void dgAttachements_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView rv = dgAttachements.SelectedItem as DataRowView;
            // Null when nothing is selected; the previous id and fileName are then kept.
            if (rv == null)
            {
                return;
            }

            // Column 0 is read as the ID and column 3 as the file name, matching the column order
            // of SELECT * in LoadDG. int.Parse throws if column 0 does not hold an integer string.
            id = int.Parse(rv.Row[0].ToString());
            fileName = rv.Row[3].ToString();
        }
    }
}
