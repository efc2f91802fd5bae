/*
 * Runs MySQL statements through three static helpers. Each helper builds its own connection from
 * the saved MySQLString setting, binds named parameters, opens the connection, runs the statement
 * and closes it. No connection is kept between calls, so the helpers can be called independently
 * in any order. Failures never reach the caller as exceptions. ExecuteNonQuery shows the error
 * text, ExecuteReader shows a generic no-database message and returns null, and ExecuteScalar
 * falls back to zero converted to T.
 */
using ValbeRio.Dialogs;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace ValbeRio.Database
{
    static class DoMySQL
    {
        public static void ExecuteNonQuery(string sqlCommand, params (string Name, object Value)[] parameters)
        {
            using (MySqlConnection mySqlConnection = new MySqlConnection(Properties.Settings.Default.MySQLString))
            {
                using (MySqlCommand mySqlCommand = new MySqlCommand(sqlCommand, mySqlConnection))
                {
                    foreach (var parameter in parameters) mySqlCommand.Parameters.AddWithValue(parameter.Name, parameter.Value);
                    try
                    {
                        if (mySqlConnection.State != ConnectionState.Open)
                        {
                            mySqlConnection.Open();
                        }
                        mySqlCommand.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.Show(ex.Message, "Database Error", "Error", MessageBoxButton.OK);
                    }
                    finally
                    {
                        if (mySqlConnection.State == ConnectionState.Open)
                        {
                            mySqlConnection.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The adapter fills the table while the connection is open. Every exception, whatever its
        /// cause, takes the catch path, so callers must handle a null result.
        /// </summary>
        public static DataTable ExecuteReader(string sqlCommand, params (string Name, object Value)[] parameters)
        {
            using (MySqlConnection mySqlConnection = new MySqlConnection(Properties.Settings.Default.MySQLString))
            {
                using (MySqlCommand mySqlCommand = new MySqlCommand(sqlCommand, mySqlConnection))
                {
                    foreach (var parameter in parameters) mySqlCommand.Parameters.AddWithValue(parameter.Name, parameter.Value);
                    try
                    {
                        if (mySqlConnection.State != ConnectionState.Open)
                        {
                            mySqlConnection.Open();
                        }
                        DataTable dataTable = new DataTable();
                        MySqlDataAdapter mySqlDataAdapter = new MySqlDataAdapter(mySqlCommand);
                        mySqlDataAdapter.Fill(dataTable);
                        return dataTable;

                    }
                    catch (Exception)
                    {
                        // Clears any wait cursor a caller set before the query, so the pointer is
                        // usable while the error box is shown.
                        Mouse.OverrideCursor = null;
                        MyMessageBox.Show("No database is attached.\nPlease select a valid database or create a new one.", "Database Error", "Error", MessageBoxButton.OK);
                        return null;
                    }
                    finally
                    {
                        if (mySqlConnection.State == ConnectionState.Open)
                        {
                            mySqlConnection.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Convert.ChangeType turns the first column of the first row into T. When no row matches
        /// or the value is NULL, that conversion throws, and the general catch returns 0 without
        /// any dialog. Only a MySqlException shows a message.
        /// </summary>
        public static T ExecuteScalar<T>(string sqlCommand, params (string Name, object Value)[] parameters)
        {
            using (MySqlConnection mySqlConnection = new MySqlConnection(Properties.Settings.Default.MySQLString))
            {
                using (MySqlCommand mySqlCommand = new MySqlCommand(sqlCommand, mySqlConnection))
                {
                    foreach (var parameter in parameters) mySqlCommand.Parameters.AddWithValue(parameter.Name, parameter.Value);
                    try
                    {
                        if (mySqlConnection.State != ConnectionState.Open)
                        {
                            mySqlConnection.Open();
                        }
                        return (T)Convert.ChangeType(mySqlCommand.ExecuteScalar(), typeof(T));
                    }
                    catch (MySqlException ex)
                    {
                        MyMessageBox.Show(ex.Message, "Database Error", "Error", MessageBoxButton.OK);
                        // Zero converted to T gives 0 for numeric types and "0" for string. For a
                        // T that an int cannot convert to, such as DateTime, ChangeType throws
                        // inside this catch, and that exception does reach the caller.
                        return (T)Convert.ChangeType(0, typeof(T));
                    }
                    catch (Exception)
                    {
                        return (T)Convert.ChangeType(0, typeof(T));
                    }
                    finally
                    {
                        if (mySqlConnection.State == ConnectionState.Open)
                        {
                            mySqlConnection.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds a separate connection object from the same settings string and closes it only if
        /// it reports Open. The other helpers close their own connections in finally and using
        /// blocks.
        /// </summary>
        public static void CloseConnection()
        {
            using (MySqlConnection mySqlConnection = new MySqlConnection(Properties.Settings.Default.MySQLString))
            {
                if (mySqlConnection.State == ConnectionState.Open)
                {
                    mySqlConnection.Close();
                }
            }
        }
    }
}
