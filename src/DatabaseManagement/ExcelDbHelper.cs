/*
 * Moves whole tables between the local SQLite file or the MySQL server and .xlsx workbooks chosen
 * through file dialogs, with one export and one import method per database. Exports run SELECT *
 * and write every value as text under a header row. Imports take column names from the first row
 * of the first sheet and reject the file if any fails IsSafeColumnName. They then delete the
 * table's rows and insert each sheet row inside a transaction. Every method returns false on
 * cancel or failure, but only the imports show the error.
 */
using ClosedXML.Excel;
using MySql.Data.MySqlClient;
using System.Data;
using System.Data.SQLite;
using Microsoft.Win32;
using System.Linq;

namespace ValbeRio
{
    public static class ExcelDbHelper
    {
        /// <summary>
        /// Read once when the class is first used, so a later change to the DBFile setting is not
        /// picked up here.
        /// </summary>
        private static readonly string DbPath = Properties.Settings.Default.DBFile;
        public static bool ExportTableToExcel_SQLite(string tableName)
        {
            try
            {
                // For a table named Stock the suggested file is Stock_Export.xlsx.
                SaveFileDialog dlg = new SaveFileDialog { Filter = "Excel Files|*.xlsx", FileName = $"{tableName}_Export.xlsx" };
                if (dlg.ShowDialog() != true) return false;

                using (var workbook = new XLWorkbook())
                {
                    // The sheet is named after the table; a name Excel does not accept as a sheet
                    // name makes Add throw, which the catch turns into false.
                    var worksheet = workbook.Worksheets.Add(tableName);

                    using (var conn = new SQLiteConnection($"Data Source={DbPath};Version=3;"))
                    {
                        conn.Open();
                        // Column names are read before the first Read and go to row 1; columns are
                        // 1-based, so field i lands in column i + 1.
                        using (var cmd = new SQLiteCommand($"SELECT * FROM {tableName}", conn))
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // Write header
                            for (int i = 0; i < reader.FieldCount; i++)
                                worksheet.Cell(1, i + 1).Value = reader.GetName(i);

                            // Write data
                            int row = 2;
                            while (reader.Read())
                            {
                                // Every value is stored as text, so numbers and dates reach the
                                // sheet as strings; a NULL arrives as DBNull, whose text is empty.
                                for (int i = 0; i < reader.FieldCount; i++)
                                    worksheet.Cell(row, i + 1).Value = reader[i].ToString();
                                row++;
                            }
                        }
                    }

                    // The file is written only after all rows are read, so a read error writes
                    // nothing.
                    workbook.SaveAs(dlg.FileName);
                }

                return true;
            }
            catch
            {
                // Any exception is swallowed, so callers cannot tell a failure from a cancelled
                // dialog.
                return false;
            }
        }

        // SQLite version
        public static bool ImportExcelToTable_SQLite(string tableName)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog { Filter = "Excel Files|*.xlsx" };
                if (dlg.ShowDialog() != true) return false;

                using (var workbook = new XLWorkbook(dlg.FileName))
                {
                    var worksheet = workbook.Worksheet(1);
                    // RangeUsed covers only filled cells and may start below row 1 or right of
                    // column A; headers and row.Cell(i + 1) both count from its corner. An empty
                    // sheet yields null, and the next call throws into the catch.
                    var range = worksheet.RangeUsed();

                    using (var conn = new SQLiteConnection($"Data Source={DbPath};Version=3;"))
                    {
                        conn.Open();

                        // Get column headers from first row
                        var headers = range.Row(1).Cells().Select(c => c.Value.ToString()).ToList();
                        // Checked before anything is deleted, so a bad header returns false with
                        // the table untouched and no message shown.
                        if (!headers.All(IsSafeColumnName)) return false;

                        // Start transaction
                        using (var transaction = conn.BeginTransaction())
                        {
                            // Delete all previous data
                            using (var delete = new SQLiteCommand($"DELETE FROM {tableName}", conn)) delete.ExecuteNonQuery();

                            // For each row (skip header)
                            foreach (var row in range.Rows().Skip(1))
                            {
                                // Create the insert query
                                using (var cmd = new SQLiteCommand(
                                    $"INSERT INTO {tableName} ({string.Join(",", headers)}) " +
                                    $"VALUES ({string.Join(",", headers.Select(c => "@" + c))})", conn))
                                {
                                    // Add parameters with strong typing
                                    foreach (var header in headers)
                                        cmd.Parameters.Add("@" + header, DbType.String);

                                    // Set values
                                    for (int i = 0; i < headers.Count; i++)
                                        cmd.Parameters["@" + headers[i]].Value = row.Cell(i + 1).Value;

                                    // For headers Code and Qty each row runs INSERT INTO table
                                    // (Code,Qty) VALUES (@Code,@Qty), binding cell 1 to @Code and
                                    // cell 2 to @Qty. Since columns are named, the sheet's order
                                    // need not match the table's; the statement is rebuilt for
                                    // every row.
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Reached only after every row is inserted; an exception earlier skips
                            // the commit and goes to the catch.
                            transaction.Commit();
                        }
                    }
                }

                return true;
            }
            catch (System.Exception ex)
            {
                // Import errors, such as constraint or type errors from the database, are shown
                // before returning false.
                Dialogs.MyMessageBox.Show(ex.Message, "Import", "Error", System.Windows.MessageBoxButton.OK);
                return false;
            }
        }

        // MySql version
        public static bool ExportTableToExcel_MySql(string tableName)
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog { Filter = "Excel Files|*.xlsx", FileName = $"{tableName}_Export.xlsx" };
                if (dlg.ShowDialog() != true) return false;

                using (var workbook = new XLWorkbook())
                {
                    var worksheet = workbook.Worksheets.Add(tableName);

                    // The MySQLString setting is read on each call, unlike DbPath.
                    using (var conn = new MySqlConnection(Properties.Settings.Default.MySQLString))
                    {
                        conn.Open();
                        using (var cmd = new MySqlCommand($"SELECT * FROM {tableName}", conn))
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Write header
                            for (int i = 0; i < reader.FieldCount; i++)
                                worksheet.Cell(1, i + 1).Value = reader.GetName(i);

                            // Write data
                            int row = 2;
                            while (reader.Read())
                            {
                                // A NULL column arrives as DBNull, whose text is empty, so it is
                                // written as an empty string.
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

        // MySql version
        public static bool ImportExcelToTable_MySql(string tableName)
        {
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

                        // Get column names from the first row
                        var headers = range.Row(1).Cells().Select(c => c.Value.ToString()).ToList();
                        if (!headers.All(IsSafeColumnName)) return false;

                        // The delete and every insert are given this transaction, so if any row
                        // fails, disposing the uncommitted transaction rolls it back and the old
                        // rows remain.
                        using (var transaction = conn.BeginTransaction())
                        {
                            // Remove all previous value
                            using (var delete = new MySqlCommand($"DELETE FROM {tableName}", conn, transaction)) delete.ExecuteNonQuery();

                            // Data
                            foreach (var row in range.Rows().Skip(1))
                            {
                                // Each cell is converted to text and bound as VarChar, so an empty
                                // cell inserts an empty string rather than NULL, and converting
                                // text for numeric or date columns is left to the server.
                                using (var cmd = new MySqlCommand(
                                    $"INSERT INTO {tableName} ({string.Join(",", headers.Select(c => c.ToString()))}) " +
                                    $"VALUES ({string.Join(",", headers.Select(c => "@" + c))})", conn, transaction))
                                {
                                    // Add parameters with strong typing
                                    foreach (var header in headers)
                                        cmd.Parameters.Add("@" + header, MySqlDbType.VarChar);

                                    // Set values
                                    for (int i = 0; i < headers.Count; i++)
                                        cmd.Parameters["@" + headers[i]].Value = row.Cell(i + 1).Value.ToString();

                                    cmd.ExecuteNonQuery();
                                }
                            }

                            transaction.Commit();
                        }
                    }
                }

                return true;
            }
            catch (System.Exception ex)
            {
                Dialogs.MyMessageBox.Show(ex.Message, "Import", "Error", System.Windows.MessageBoxButton.OK);
                return false;
            }
        }

        // Column names taken from a file may only hold letters, digits and underscores
        private static bool IsSafeColumnName(string name)
        {
            // IsLetterOrDigit accepts any Unicode letter, so Größe passes, while spaces, hyphens
            // and an empty or null cell fail; Net Sales, for example, is rejected.
            return !string.IsNullOrEmpty(name) && name.All(ch => char.IsLetterOrDigit(ch) || ch == '_');
        }
    }
}
