/*
 * Routes each call to the MySQL or SQLite helper according to the DBType setting, which is read
 * again on every call. Changing the setting therefore redirects later calls, and this class keeps
 * no state of its own. Parameters pass through unchanged as name-value tuples.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SQLite;

namespace ValbeRio
{
    public static class DoSql
    {
        public static void ExecuteNonQuery(string sqlCommand, params (string Name, object Value)[] parameters)
        {
            if (Properties.Settings.Default.DBType == "MySQL")
            {
                Database.DoMySQL.ExecuteNonQuery(sqlCommand, parameters);
            }
            else if (Properties.Settings.Default.DBType == "SQLite")
            {
                Database.DoSQLite.ExecuteNonQuery(sqlCommand, parameters);
            }
            else { mbx msg = new mbx(); msg.ShowMessage("Please check the database type.", "Database Tool", mbx.buttons.Ok); }
        }

        public static DataTable ExecuteReader(string sqlCommand, params (string Name, object Value)[] parameters)
        {
            if (Properties.Settings.Default.DBType == "MySQL")
            {
                return Database.DoMySQL.ExecuteReader(sqlCommand, parameters);
            }
            else if (Properties.Settings.Default.DBType == "SQLite")
            {
                return Database.DoSQLite.ExecuteReader(sqlCommand, parameters);
            }
            else { mbx msg = new mbx(); msg.ShowMessage("Please check the database type.", "Database Tool", mbx.buttons.Ok); return null; }
        }

        public static T ExecuteScalar<T>(string sqlCommand, params (string Name, object Value)[] parameters)
        {
            if (Properties.Settings.Default.DBType == "MySQL")
            {
                return Database.DoMySQL.ExecuteScalar<T>(sqlCommand, parameters);
            }
            else if (Properties.Settings.Default.DBType == "SQLite")
            {
                return Database.DoSQLite.ExecuteScalar<T>(sqlCommand, parameters);
            }
            else { mbx msg = new mbx(); msg.ShowMessage("Please check the database type.", "Database Tool", mbx.buttons.Ok); return (T)Convert.ChangeType(0d, typeof(T)); }
        }

        /// <summary>
        /// Uses two separate checks; with an unknown DBType, nothing happens and no message is
        /// shown.
        /// </summary>
        public static void CloseConnection()
        {
            if (Properties.Settings.Default.DBType == "MySQL")
            {
                Database.DoMySQL.CloseConnection();
            }
            if (Properties.Settings.Default.DBType == "SQLite")
            {
                Database.DoSQLite.CloseConnection();
            }
        }
    }
}
