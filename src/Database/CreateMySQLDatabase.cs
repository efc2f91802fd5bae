/*
 * Creates a MySQL database with its tables from connection details passed as a string array, then
 * fills in starting rows. Main first collects the CREATE TABLE IF NOT EXISTS text from the private
 * builder methods. It connects to the server without a database to create the database, then
 * reconnects with it selected and runs each statement in list order. Next it inserts an admin user
 * whose password is stored as a SHA-256 Base64 hash, five settings rows and a placeholder company
 * row. Any exception is shown in a message box, and in every case the connection is disposed and
 * the cursor override cleared.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace ValbeRio
{
    class CreateMySQLDatabase
    {
        /// <summary>
        /// Main expects at least five entries in the order listed below. A missing entry, or a port
        /// that does not parse as uint (for example "abc" or "-1"), throws inside the try and ends
        /// up in the catch message box.
        /// </summary>
        public void Main(string[] cs)
        {
            /*
            cs[0]: IP Address
            cs[1]: Port
            cs[2]: Database Name
            cs[3]: Server Username
            cs[4]: Server Password
            */
            #region Load sql tables
            List<string> sql = new List<string>();
            // None of these tables declares a foreign key, so their order does not affect
            // creation. All of them must exist before the seed inserts further down.
            sql.Add(tblcompany());
            sql.Add(tblcustomers());
            sql.Add(tblexpenseattachements());
            sql.Add(tblexpenseitems());
            sql.Add(tblexpenses());
            sql.Add(tblinventory());
            sql.Add(tblpos());
            sql.Add(tblposmain());
            sql.Add(tblsavedorders());
            sql.Add(tblrefundvouchers());
            sql.Add(tblsettings());
            sql.Add(tblusers());
            #endregion

            // Declared outside the try so the finally block can dispose whichever connection was
            // opened last. It stays null if the failure happens before a connection is created.
            MySqlConnection myConnection = null;
            try
            {
                // Backticks make the name a quoted MySQL identifier, and embedded backticks are
                // doubled, so my`db becomes `my``db`. This form is used in both CREATE DATABASE
                // and USE.
                string databaseName = "`" + cs[2].Replace("`", "``") + "`";
                // No Database is set here, so the connection targets the server alone. This is
                // needed because the named database may not exist yet.
                var server = new MySqlConnectionStringBuilder { Server = cs[0], Port = uint.Parse(cs[1]), UserID = cs[3], Password = cs[4] };
                myConnection = new MySqlConnection(server.ConnectionString);
                myConnection.Open();
                // IF NOT EXISTS lets this step pass on an existing database. On such a rerun the
                // tables are kept, but the admin insert below hits the UNIQUE Username and control
                // jumps to the catch.
                var command = new MySqlCommand("CREATE DATABASE IF NOT EXISTS " + databaseName + ";", myConnection);
                command.ExecuteNonQuery();

                myConnection.Close();
                // The builder takes the raw, unquoted name. The second connection opens with it as
                // the default schema.
                server.Database = cs[2];
                myConnection = new MySqlConnection(server.ConnectionString);
                myConnection.Open();
                command = new MySqlCommand("USE " + databaseName + ";", myConnection);
                command.ExecuteNonQuery();
                // Each statement runs on its own, in list order. The first failing statement stops
                // the loop, and tables already created stay because no transaction wraps them.
                foreach (var item in sql)
                {
                    command = new MySqlCommand(item, myConnection);
                    command.ExecuteNonQuery();
                }
                //Load default data
                string password = "@password", passwordHash = HashPassword(password);
                string userField = "UserFullName, Username, UserPassword, UserTitle, AccessPOS, AccessInvoices, AccessInventory, AccessOrders, AccessRevenue, AccessExpenses, AccessCustomers, AccessAdmin, PaperSize, PrintHeader, PrintFooter";
                // The eight 1s line up with the eight Access columns in userField, followed by
                // 'A4' for PaperSize and 1, 1 for PrintHeader and PrintFooter. Columns left out,
                // such as UserEmail, Q1 to A2 and ThermalSize, are nullable and stay NULL.
                string userValues = "'Administrator', 'Admin', '" + passwordHash + "', 'Admin Executive', 1,1,1,1,1,1,1,1,'A4',1,1";
                //Add Admin
                command = new MySqlCommand("INSERT INTO tblusers (" + userField + ") VALUES (" + userValues + ");", myConnection);
                command.ExecuteNonQuery();

                //Add Settings
                string SettingsField = "SettingsID, SettingName, SettingInt, SettingPercent, SettingValue";
                // SettingsID is given explicitly as 1 to 5, so these rows get fixed ids despite
                // AUTO_INCREMENT.
                string SettingsValues = "INSERT INTO tblsettings (" + SettingsField + ") VALUES (1, 'Currency', 0, 0, '$'),(2, 'MaxDaysToRefund', 0, 0, 'N'),(3, 'Tax', 0, 0, 'N'),(4, 'Discount', 0, 0, 'N'),(5, 'Markup', 0, 0, 'N');";
                command = new MySqlCommand(SettingsValues, myConnection);
                command.ExecuteNonQuery();

                // Company info
                string CoField = "CoName, CoCr, CoVAT, CoAddress, CoTel, CoEmail, CoWebsite, CoInvTitle, CoFooterLine, CoPolicy";
                // Values are placeholder texts in the same order as CoField. CoLogo is not listed,
                // so it stays NULL.
                string CoValues = "'Company Name', 'Commercial Registration No.', 'Value Added Tax No.', 'Company Address', 'Company Tel. No.', 'Company Email', 'Company Website', 'Invoice', 'Footer line', 'Sales Policy'";
                command = new MySqlCommand("INSERT INTO tblcompany (" + CoField + ") VALUES (" + CoValues + ");", myConnection);
                command.ExecuteNonQuery();

                // Set default branch
                Properties.Settings.Default.DefaultBranch = "1"; Properties.Settings.Default.Save();

                // Cleared before the modal dialog opens; the finally block clears it again for the
                // error path.
                Mouse.OverrideCursor = null;

                #region Show Instructions
                string title = "POS Admin";
                string info = "Database has been created successfully.\nPlease save and re-start the application to take effect.\n[ Username: Admin | Password: @password ]";
                // ShowDialog blocks until the user closes the dialog, and the connection stays
                // open until the Close call after it.
                ValbeRio.Dialogs.Hints hints = new ValbeRio.Dialogs.Hints(title, info);
                hints.ShowDialog();
                #endregion
                myConnection.Close();
            }
            catch (Exception ex)
            {
                // Only the message is shown and nothing is rethrown, so the caller of Main cannot
                // tell success from failure.
                MessageBox.Show(ex.Message, "Database", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The null-conditional call covers a failure that happens before any connection
                // object was assigned.
                myConnection?.Dispose();
                Mouse.OverrideCursor = null;
            }

            sql.Clear();
        }
        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256 and returns the 32-byte digest as Base64, which is
        /// always 44 characters ending in one '='. No salt is mixed in, so the same password always
        /// gives the same string.
        /// </summary>
        private string HashPassword(string password)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                var hashedBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                return Convert.ToBase64String(hashedBytes);
            }
        }
        #region Create tabels
        /// <summary>
        /// Each builder returns a fixed CREATE TABLE IF NOT EXISTS statement, takes no input and
        /// touches no state.
        /// </summary>
        private string tblcompany()
        {
            // The seed strings fit their column sizes; for example 'Commercial Registration No.'
            // is 27 characters in a VARCHAR(50), and 'Invoice' fits CoInvTitle's 20.
            string sql = @"CREATE TABLE IF NOT EXISTS tblcompany (
				CoID INTEGER NOT NULL UNIQUE AUTO_INCREMENT,
				CoCr VARCHAR(50),
				CoVAT VARCHAR(50),
				CoName VARCHAR(150),
				CoAddress VARCHAR(255),
				CoTel VARCHAR(20),
				CoEmail VARCHAR(50),
				CoWebsite VARCHAR(50),
				CoInvTitle VARCHAR(20),
				CoFooterLine VARCHAR(255),
				CoPolicy TEXT,
				CoLogo LONGBLOB,
				PRIMARY KEY (CoID));";
            return sql;
        }
        private string tblcustomers()
        {
            string sql = @"CREATE TABLE IF NOT EXISTS tblcustomers (
					Id    INTEGER NOT NULL UNIQUE AUTO_INCREMENT,
					Name  VARCHAR(100) NOT NULL,
					Title VARCHAR(50),
					Company   VARCHAR(150),
					Address   VARCHAR(255),
					Tel   VARCHAR(20),
					Mobile    VARCHAR(20),
					Email VARCHAR(70),
					Note  TEXT,
					PRIMARY KEY(Id));";
            return sql;
        }
        private string tblexpenseattachements()
        {
            // ExpenseCode is not unique here, so several attachment rows can share one code.
            string sql = @"CREATE TABLE IF NOT EXISTS tblexpenseattachements (ID INTEGER NOT NULL UNIQUE AUTO_INCREMENT,
				ExpenseCode VARCHAR(50) NOT NULL,
				ExpenseAttachment LONGBLOB NOT NULL,
				FileName TEXT NOT NULL,
				PRIMARY KEY(ID));";
            return sql;
        }
        private string tblexpenseitems()
        {
            // ExpenseCode is not unique here either, so one code can have many item rows.
            string sql = @"CREATE TABLE IF NOT EXISTS tblexpenseitems (
					ID    INTEGER NOT NULL UNIQUE AUTO_INCREMENT,
					ExpenseCode   VARCHAR(50) NOT NULL,
					ExpenseDate   DATE NOT NULL,
					ExpenseTitle  VARCHAR(50) NOT NULL,
					Category  VARCHAR(50) NOT NULL,
					ExpenseCost   DOUBLE NOT NULL,
					PRIMARY KEY(ID));";
            return sql;
        }
        private string tblexpenses()
        {
            // Here ExpenseCode is UNIQUE, unlike in the item and attachment tables, so it names
            // exactly one row.
            string sql = @"CREATE TABLE IF NOT EXISTS tblexpenses (
					ReportID  INTEGER NOT NULL UNIQUE  AUTO_INCREMENT,
					ExpenseCode   VARCHAR(50) NOT NULL UNIQUE,
					ReportDate    DATE NOT NULL,
					BusinessPurpose   VARCHAR(255) NOT NULL,
					BusinessDescription   TEXT,
					Status    VARCHAR(50) NOT NULL,
					TotalExpenses DOUBLE NOT NULL,
					PRIMARY KEY(ReportID));";
            return sql;
        }
        private string tblinventory()
        {
            // The primary key is ItemUPC, while ItemCode may be NULL or repeated. IsEnabled and
            // ItemAdd default to 0 when an insert omits them.
            string sql = @"CREATE TABLE IF NOT EXISTS tblinventory (
				ItemCode  VARCHAR(50),
				ItemUPC   VARCHAR(50) NOT NULL UNIQUE,
				ItemDescription   VARCHAR(255) NOT NULL,
				ItemAttribute VARCHAR(100),
				ItemSize  VARCHAR(50),
				ItemQty   INTEGER NOT NULL,
				ItemCost  DOUBLE NOT NULL,
				ItemPrice DOUBLE NOT NULL,
				ItemDiscount  DOUBLE NOT NULL,
				ItemTaxCode   INTEGER NOT NULL,
				ItemTax   DOUBLE NOT NULL,
				ItemNetSales  DOUBLE NOT NULL,
				ItemVendorName    VARCHAR(100) NOT NULL,
				IsEnabled INTEGER NOT NULL DEFAULT 0,
				ItemAdd INTEGER NOT NULL DEFAULT 0,
				PRIMARY KEY(ItemUPC));";
            return sql;
        }
        private string tblpos()
        {
            // ItemUPC is not unique here, unlike in tblinventory, so the same UPC can appear in
            // many rows.
            string sql = @"CREATE TABLE IF NOT EXISTS tblpos (
				ItemID    INTEGER NOT NULL UNIQUE AUTO_INCREMENT,
				ItemInv   VARCHAR(50) NOT NULL,
				ItemDate  DATE NOT NULL,
				ItemCode  VARCHAR(50),
				ItemUPC   VARCHAR(50) NOT NULL,
				ItemDescription   TEXT NOT NULL,
				ItemAttribute VARCHAR(100),
				ItemSize  VARCHAR(50),
				ItemQty   INTEGER NOT NULL,
				ItemRefundedQty   INTEGER NOT NULL,
				ItemCost  DOUBLE,
				ItemPrice DOUBLE NOT NULL,
				ItemTotalPrice  DOUBLE NOT NULL,
				ItemDiscount  DOUBLE NOT NULL,
				ItemTaxCode   INTEGER NOT NULL,
				ItemTax   DOUBLE NOT NULL,
				ItemNet   DOUBLE NOT NULL,
				ItemCustomerID    VARCHAR(50),
				ItemCustomerName  VARCHAR(100),
				ItemVendorName    VARCHAR(100),
				PRIMARY KEY(ItemID));";
            return sql;
        }
        private string tblposmain()
        {
            // InvNo carries no UNIQUE constraint, and InvTime is stored as text of up to 11
            // characters.
            string sql = @"CREATE TABLE IF NOT EXISTS tblposmain (
				InvID	INTEGER NOT NULL UNIQUE  AUTO_INCREMENT,
				InvNo	VARCHAR(50) NOT NULL,
				InvDate	DATE NOT NULL,
				InvTime	VARCHAR(11),
				InvQtySold	INTEGER NOT NULL,
				InvPrice	DOUBLE NOT NULL,
				InvTotalPrice	DOUBLE NOT NULL,
				InvDiscount	DOUBLE NOT NULL,
				InvTax	DOUBLE NOT NULL,
				InvNet	DOUBLE NOT NULL,
				InvTotalCost DOUBLE NOT NULL,
				InvCustomerName	VARCHAR(100),
				InvCustomerContact	VARCHAR(100),
				InvCreatedBy	VARCHAR(100) NOT NULL,
				InvRefundVoucher VARCHAR(50),
				InvRefundVoucherAmount	DOUBLE NOT NULL,
				InvFOP	TEXT,
				PRIMARY KEY(InvID));";
            return sql;
        }
        private string tblsavedorders()
        {
            // Ref is not unique, so several rows, each with one UPC and Qty, can share a Ref.
            string sql = @"CREATE TABLE IF NOT EXISTS tblsavedorders(
				Id INTEGER NOT NULL UNIQUE AUTO_INCREMENT,
				Ref VARCHAR(40) NOT NULL,
				CompanyName VARCHAR(100) NOT NULL,
				SavedDate DATE NOT NULL,
				TotalItems INT NOT NULL,
				NetPrice DOUBLE NOT NULL,
				UPC VARCHAR(50) NOT NULL,
				Qty INT NOT NULL,
				Username VARCHAR(15) NOT NULL,
				primary key(Id)
			);";
            return sql;
        }
        private string tblrefundvouchers()
        {
            // CreatedBy and ChangedBy are VARCHAR(15), the same size as tblusers.Username.
            string sql = @"CREATE TABLE IF NOT EXISTS tblrefundvouchers (
				ID	INTEGER NOT NULL UNIQUE AUTO_INCREMENT,
				VoucherDate	DATE,
				CustomerName VARCHAR(100) NOT NULL,
				Tel VARCHAR(20),
				RefundVoucher VARCHAR(50) NOT NULL,
				RefundVoucherAmount	DOUBLE NOT NULL,
				AvlAmount DOUBLE NOT NULL,
				InvoiceNo VARCHAR(50),
				Status	VARCHAR(10),
				CreatedBy VARCHAR(15),
				ChangedBy VARCHAR(15),
				NewInvNo VARCHAR(50),
				NewDate DATE,
				PRIMARY KEY(ID));";
            return sql;
        }
        private string tblsettings()
        {
            string sql = @"CREATE TABLE IF NOT EXISTS tblsettings (
				SettingsID	INTEGER NOT NULL UNIQUE AUTO_INCREMENT,
				SettingName	VARCHAR(70) NOT NULL,
				SettingInt	INTEGER,
				SettingPercent	DOUBLE,
				SettingValue	VARCHAR(70),
				PRIMARY KEY(SettingsID));";
            return sql;
        }
        private string tblusers()
        {
            // UserPassword is TEXT and holds the 44-character Base64 hash written by Main.
            // Username is limited to 15 characters and must be unique.
            string sql = @"CREATE TABLE IF NOT EXISTS tblusers (
				UserID	INTEGER NOT NULL UNIQUE AUTO_INCREMENT,
				UserFullName VARCHAR(100) NOT NULL,
				Username VARCHAR(15) NOT NULL UNIQUE,
				UserPassword TEXT NOT NULL,
				UserTitle VARCHAR(60),
                UserEmail VARCHAR(50),
				AccessPOS INTEGER NOT NULL,
				AccessInvoices INTEGER NOT NULL,
				AccessInventory INTEGER NOT NULL,
				AccessOrders INTEGER NOT NULL,
				AccessRevenue INTEGER NOT NULL,
				AccessExpenses INTEGER NOT NULL,
				AccessCustomers INTEGER NOT NULL,
				AccessAdmin INTEGER NOT NULL,
				Q1 TEXT,
				A1 TEXT,
				Q2 TEXT,
				A2 TEXT,
				PaperSize VARCHAR(50),
				ThermalSize VARCHAR(10),
				PrintHeader INTEGER NOT NULL,
				PrintFooter INTEGER NOT NULL,
				PRIMARY KEY(UserID));";
            return sql;
        }
        #endregion
    }
}
