/*
 * Gives the same three query helpers as the MySQL class, but against the SQLite file named in the
 * DBFile setting, plus a helper that empties a table and resets its id counter. Each call builds a
 * connection string from path and pass, opens a fresh connection and binds named parameters. Any
 * error is shown in a dialog rather than thrown. The file path is read once into a static field
 * when the class is first used.
 */
using ValbeRio.Dialogs;
using System;
using System.Data;
using System.Data.SQLite;
using System.Windows;

namespace ValbeRio.Database
{
    static class DoSQLite
    {
        /// <summary>
        /// Read when the type initializes, so a later change to the DBFile setting is not seen by
        /// these helpers during the same run.
        /// </summary>
        private static string path = Properties.Settings.Default.DBFile;
        /// <summary>
        /// While pass is empty, each connection string omits the Password key. The same conditional
        /// is repeated in every method, so a change to the format must be made in each one.
        /// </summary>
        private static string pass = string.Empty;
        /// <summary>
        /// Closing relies on the using block disposing the connection. A failure shows the message,
        /// and the method then returns normally.
        /// </summary>
        public static void ExecuteNonQuery(string sqlCommand, params (string Name, object Value)[] parameters)
        {
            using (SQLiteConnection sqlConn = new SQLiteConnection(!string.IsNullOrEmpty(pass) ? $@"Data Source = {path}; Version = 3; Password={pass};" : $@"Data Source = {path}; Version = 3;"))
            {
                using (SQLiteCommand sqlCmd = new SQLiteCommand(sqlCommand, sqlConn))
                {
                    foreach (var parameter in parameters) sqlCmd.Parameters.AddWithValue(parameter.Name, parameter.Value);
                    try
                    {
                        if (sqlConn.State != ConnectionState.Open)
                        {
                            sqlConn.Open();
                        }
                        sqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.Show(ex.Message, "Database Error", "Error", MessageBoxButton.OK);
                    }
                }
            }
        }
        /// <summary>
        /// Shows the exception text and returns null on any failure, so callers must check the
        /// result before reading Rows.
        /// </summary>
        public static DataTable ExecuteReader(string sqlCommand, params (string Name, object Value)[] parameters)
        {
            using (SQLiteConnection sqlConn = new SQLiteConnection(!string.IsNullOrEmpty(pass) ? $@"Data Source = {path}; Version = 3; Password={pass};" : $@"Data Source = {path}; Version = 3;"))
            {
                using (SQLiteCommand sqlCmd = new SQLiteCommand(sqlCommand, sqlConn))
                {
                    foreach (var parameter in parameters) sqlCmd.Parameters.AddWithValue(parameter.Name, parameter.Value);
                    try
                    {
                        if (sqlConn.State != ConnectionState.Open)
                        {
                            sqlConn.Open();
                        }
                        DataTable dataTable = new DataTable();
                        SQLiteDataAdapter sQLiteDataAdapter = new SQLiteDataAdapter(sqlCmd);
                        sQLiteDataAdapter.Fill(dataTable);
                        return dataTable;
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.Show(ex.Message, "Database Error", "Error", MessageBoxButton.OK);
                        return null;
                    }
                    finally
                    {
                        if (sqlConn.State == ConnectionState.Open)
                        {
                            sqlConn.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// On error this returns 0.0 converted to T, which is 0 for int and "0" for string. A SUM
        /// over an empty table yields DBNull, so for a numeric T the conversion throws
        /// InvalidCastException, and the caller gets both the dialog and 0.
        /// </summary>
        public static T ExecuteScalar<T>(string sqlCommand, params (string Name, object Value)[] parameters)
        {
            using (SQLiteConnection sqlConn = new SQLiteConnection(!string.IsNullOrEmpty(pass) ? $@"Data Source = {path}; Version = 3; Password={pass};" : $@"Data Source = {path}; Version = 3;"))
            {
                using (SQLiteCommand sqlCmd = new SQLiteCommand(sqlCommand, sqlConn))
                {
                    foreach (var parameter in parameters) sqlCmd.Parameters.AddWithValue(parameter.Name, parameter.Value);
                    try
                    {
                        if (sqlConn.State != ConnectionState.Open)
                        {
                            sqlConn.Open();
                        }
                        return (T)Convert.ChangeType(sqlCmd.ExecuteScalar(), typeof(T));
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.Show(ex.Message, "Database Error", "Error", MessageBoxButton.OK);
                        return (T)Convert.ChangeType(0.0, typeof(T));
                    }
                    finally
                    {
                        if (sqlConn.State == ConnectionState.Open)
                        {
                            sqlConn.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A table name cannot be bound as a parameter in DELETE FROM. Instead it is wrapped in
        /// double quotes with any inner quote doubled, so my"tbl becomes "my""tbl". The second
        /// statement binds the name to remove the table's row from sqlite_sequence, so the next
        /// AUTOINCREMENT id starts again at 1. Both statements run in one ExecuteNonQuery call.
        /// </summary>
        public static void TruncateTable(string tableName)
        {
            string connection = !string.IsNullOrEmpty(pass) ? $@"Data Source = {path}; Version = 3; Password={pass};" : $@"Data Source = {path}; Version = 3;";
            // A null tableName leaves an empty quoted name, which SQLite rejects, so the catch
            // shows the error.
            string query = $"DELETE FROM \"{tableName?.Replace("\"", "\"\"")}\"; DELETE FROM sqlite_sequence WHERE name = @tableName;";
            using (SQLiteConnection sqlConn = new SQLiteConnection(connection))
            {
                using (SQLiteCommand sqlCmd = new SQLiteCommand(query, sqlConn))
                {
                    sqlCmd.Parameters.AddWithValue("@tableName", tableName);
                    try
                    {
                        if (sqlConn.State != ConnectionState.Open)
                        {
                            sqlConn.Open();
                        }
                        sqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.Show(ex.Message, "Database Error", "Error", MessageBoxButton.OK);
                    }
                }
            }
        }
        /// <summary>
        /// Builds a new connection from the same string and closes it only if it reports Open. Each
        /// helper above releases its own connection through using.
        /// </summary>
        public static void CloseConnection()
        {
            using (SQLiteConnection sqlConn = new SQLiteConnection(!string.IsNullOrEmpty(pass) ? $@"Data Source = {path}; Version = 3; Password={pass};" : $@"Data Source = {path}; Version = 3;"))
            {
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
            }
        }
    }
}
