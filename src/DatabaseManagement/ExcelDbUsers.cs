using ClosedXML.Excel;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Text;

namespace ValbeRio
{
    /// <summary>
    /// Moves tblusers accounts between the database and .xlsx files. Each direction exists once for
    /// SQLite and once for MySQL, with the same columns and defaults.
    /// </summary>
    public static class ExcelDbUsers
    {
        /// <summary>
        /// Read once when the class is first used, so a changed DBFile setting only takes effect in
        /// a new process.
        /// </summary>
        private static readonly string DbPath = Properties.Settings.Default.DBFile;
        /// <summary>
        /// Returns false both when the save dialog is cancelled and when anything throws, so
        /// callers cannot tell the two apart.
        /// </summary>
        public static bool ExportTableToExcel_SQLite()
        {
            try
            {
                string tableName = "Users";
                SaveFileDialog dlg = new SaveFileDialog { Filter = "Excel Files|*.xlsx", FileName = "Users_Export.xlsx" };
                if (dlg.ShowDialog() != true) return false;

                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add(tableName);

                    using (var conn = new SQLiteConnection($"Data Source={DbPath};Version=3;"))
                    {
                        conn.Open();
                        // The Admin account is left out and no password column is read. The header
                        // names written below are the column names the import expects, so an
                        // exported file can be read back in.
                        using (var cmd = new SQLiteCommand("SELECT UserFullName, Username, UserTitle, UserEmail, AccessPOS, AccessInvoices, AccessInventory, AccessOrders, AccessRevenue, AccessExpenses, AccessCustomers, AccessAdmin from tblusers WHERE Username != 'Admin';", conn))
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // Write header
                            for (int i = 0; i < reader.FieldCount; i++)
                                worksheet.Cell(1, i + 1).Value = reader.GetName(i);

                            // Write data
                            int row = 2;
                            while (reader.Read())
                            {
                                // NULL columns arrive as DBNull, whose ToString is empty, so every
                                // cell is written as text and NULLs become empty cells.
                                for (int i = 0; i < reader.FieldCount; i++)
                                    worksheet.Cell(row, i + 1).Value = reader[i].ToString();
                                row++;
                            }
                        }
                    }

                    workbook.SaveAs(dlg.FileName);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        // SQLite Version
        public static bool ImportExcelToTable_SQLite()
        {
            // Reads the first worksheet. Row 1 of its used range holds tblusers column names, and
            // every following row becomes one user. Returns false on cancel, returns false without
            // a message on an unacceptable header, and shows the error of any exception before
            // returning false.
            try
            {
                OpenFileDialog dlg = new OpenFileDialog { Filter = "Excel Files|*.xlsx" };
                if (dlg.ShowDialog() != true) return false;

                using (var workbook = new XLWorkbook(dlg.FileName))
                {
                    var worksheet = workbook.Worksheet(1);
                    // RangeUsed is null for an empty sheet, so the header read below throws and
                    // ends in the error message. Headers and row cells are both taken relative to
                    // this range, so cell i+1 of each row feeds headers[i] even when the data does
                    // not start at column A.
                    var range = worksheet.RangeUsed();

                    using (var conn = new SQLiteConnection($"Data Source={DbPath};Version=3;"))
                    {
                        conn.Open();

                        // Get column headers from first row
                        var headers = range.Row(1).Cells().Select(c => c.Value.ToString().Trim()).ToList();
                        // Headers go straight into the SQL text. A blank cell anywhere in the
                        // header row, or a name holding anything but letters, digits or
                        // underscores, refuses the whole file before anything is written.
                        if (!headers.All(IsSafeColumnName)) return false;

                        // Start a transaction for better performance
                        using (var transaction = conn.BeginTransaction())
                        {
                            // Skip the header row
                            foreach (var row in range.Rows().Skip(1))
                            {
                                // Create the insert query with only available columns
                                using (var cmd = new SQLiteCommand(
                                    $"INSERT OR IGNORE INTO tblusers (UserPassword, {string.Join(", ", headers)}, PaperSize, ThermalSize, PrintHeader, PrintFooter) " +
                                    $"VALUES ('{HashPassword("abc123")}', {string.Join(",", headers.Select(c => "@" + c))}, 'A4', '79', 1, 1)", conn))
                                {
                                    // Add parameters with strong typing
                                    foreach (var header in headers)
                                        cmd.Parameters.Add("@" + header, DbType.String);

                                    // Set values
                                    for (int i = 0; i < headers.Count; i++)
                                        cmd.Parameters["@" + headers[i]].Value = row.Cell(i + 1).Value;

                                    // Every user gets the hash of the same fixed initial password
                                    // and the fixed print settings A4, 79, 1, 1. OR IGNORE skips a
                                    // row that breaks a table constraint instead of failing the
                                    // import.
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Nothing is committed until every row is inserted. An exception
                            // before this point disposes the transaction uncommitted, so a failed
                            // import leaves the table unchanged.
                            transaction.Commit();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Dialogs.MyMessageBox.Show(ex.Message, "Import", "Error", System.Windows.MessageBoxButton.OK);
                return false;
            }
        }

        // MySql Version
        public static bool ExportTableToExcel_MySql()
        {
            // Same flow as the SQLite export, but against the MySQLString connection. It returns
            // false on cancel or on any exception.
            try
            {
                string tableName = "Users";
                SaveFileDialog dlg = new SaveFileDialog { Filter = "Excel Files|*.xlsx", FileName = "Users_Export.xlsx" };
                if (dlg.ShowDialog() != true) return false;

                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add(tableName);

                    using (var conn = new MySqlConnection(Properties.Settings.Default.MySQLString))
                    {
                        conn.Open();
                        using (var cmd = new MySqlCommand("SELECT UserFullName, Username, UserTitle, UserEmail, AccessPOS, AccessInvoices, AccessInventory, AccessOrders, AccessRevenue, AccessExpenses, AccessCustomers, AccessAdmin from tblusers WHERE Username != 'Admin';", conn))
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Write header
                            for (int i = 0; i < reader.FieldCount; i++)
                                worksheet.Cell(1, i + 1).Value = reader.GetName(i);

                            // Write data
                            int row = 2;
                            while (reader.Read())
                            {
                                for (int i = 0; i < reader.FieldCount; i++)
                                    worksheet.Cell(row, i + 1).Value = reader[i]?.ToString();
                                row++;
                            }
                        }
                    }

                    workbook.SaveAs(dlg.FileName);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool ImportExcelToTable_MySql()
        {
            // Same flow as the SQLite import. Here each cell is passed as its string form, so an
            // empty cell is stored as an empty string rather than NULL.
            try
            {
                OpenFileDialog dlg = new OpenFileDialog { Filter = "Excel Files|*.xlsx" };
                if (dlg.ShowDialog() != true) return false;

                using (var workbook = new XLWorkbook(dlg.FileName))
                {
                    var worksheet = workbook.Worksheet(1);
                    var range = worksheet.RangeUsed();

                    using (var conn = new MySqlConnection(Properties.Settings.Default.MySQLString))
                    {
                        conn.Open();

                        // Get column headers from first row
                        var headers = range.Row(1).Cells().Select(c => c.Value.ToString().Trim()).ToList();
                        if (!headers.All(IsSafeColumnName)) return false;

                        // Start a transaction for better performance
                        using (var transaction = conn.BeginTransaction())
                        {
                            // Skip the header row
                            foreach (var row in range.Rows().Skip(1))
                            {
                                // Create the insert query with only available columns
                                using (var cmd = new MySqlCommand(
                                    $"INSERT IGNORE INTO tblusers ({string.Join(", ", headers.Select(c => c.Trim().ToString()))}, UserPassword, PaperSize, ThermalSize, PrintHeader, PrintFooter) " +
                                    $"VALUES ({string.Join(",", headers.Select(c => "@" + c))}, '{HashPassword("abc123")}', 'A4', '79', 1, 1 )", conn, transaction))
                                {
                                    // Add parameters with strong typing
                                    foreach (var header in headers)
                                        cmd.Parameters.Add("@" + header, MySqlDbType.VarChar);

                                    // Set values
                                    for (int i = 0; i < headers.Count; i++)
                                        cmd.Parameters["@" + headers[i]].Value = row.Cell(i + 1).Value.ToString();

                                    // INSERT IGNORE makes MySQL turn errors such as duplicate keys
                                    // into warnings and skip that row.
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            transaction.Commit();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Dialogs.MyMessageBox.Show(ex.Message, "Import", "Error", System.Windows.MessageBoxButton.OK);
                return false;
            }
        }


        // SHA-256 password hash, Base64 encoded
        private static string HashPassword(string password)
        {
            using (var sha256 = SHA256.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(password);
                // SHA-256 always yields 32 bytes, which Base64 writes as 44 characters. The same
                // input always gives the same string.
                var hash = sha256.ComputeHash(bytes);
                return Convert.ToBase64String(hash);
            }
        }

        // Column names taken from a file may only hold letters, digits and underscores
        private static bool IsSafeColumnName(string name)
        {
            // char.IsLetterOrDigit also accepts non-ASCII letters and digits. Spaces, dots, quotes
            // and brackets are rejected.
            return !string.IsNullOrEmpty(name) && name.All(ch => char.IsLetterOrDigit(ch) || ch == '_');
        }
    }
}
