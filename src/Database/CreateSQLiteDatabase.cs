/*
 * Builds a new SQLite database file in a Database folder under %AppData% and fills it with the
 * application's empty schema plus starter rows. Main collects one CREATE TABLE statement from each
 * private builder and runs them all on one open connection. It then inserts a schema version row,
 * five settings rows, a placeholder company row and an administrator account whose password
 * HashPassword produces. The tables must exist before the inserts, so that order is fixed. Any
 * exception stops the sequence where it occurs, and a message box shows it in place of the success
 * dialog.
 */
using ValbeRio.Dialogs;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Windows;

namespace ValbeRio.Database
{
    /// <summary>
    /// Holds no state, so each call to Main depends only on the file name it is given.
    /// </summary>
    class CreateSQLiteDatabase
    {
        /// <summary>
        /// dbname is appended to the folder path as is, so it is expected to be a bare file name
        /// such as "shop.db". None of the tables declares a foreign key, so their order in the list
        /// does not matter to SQLite.
        /// </summary>
        public void Main(string dbname)
        {
            List<string> sqlCmd = new List<string>();
            sqlCmd.Add(AppInfo());
            sqlCmd.Add(tblcompany());
            sqlCmd.Add(tblcustomers());
            sqlCmd.Add(tblexpenseattachements());
            sqlCmd.Add(tblexpenseitems());
            sqlCmd.Add(tblexpenses());
            sqlCmd.Add(tblinventory());
            sqlCmd.Add(tblpos());
            sqlCmd.Add(tblposmain());
            sqlCmd.Add(tblsavedorders());
            sqlCmd.Add(tblrefundvouchers());
            sqlCmd.Add(tblsettings());
            sqlCmd.Add(tblusers());

            try
            {
                // ExpandEnvironmentVariables turns %AppData% into the current user's roaming
                // profile path. CreateDirectory also creates any missing parent folders, so the
                // first run on a clean profile works.
                string filePath = Environment.ExpandEnvironmentVariables(@"%AppData%\ZallaNix\Database");
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                // The trailing backslash lets dbname be appended directly, both for CreateFile and
                // in the Data Source value below.
                filePath = filePath + @"\";
                // CreateFile writes an empty file, and SQLite turns it into a database when the
                // connection below opens the same path.
                SQLiteConnection.CreateFile(filePath + dbname);
                using SQLiteConnection sqLiteConnection = new SQLiteConnection($"Data Source={filePath + dbname};Version=3;");

                sqLiteConnection.Open();
                foreach (string sql in sqlCmd)
                {
                    // AppInfo's statement has no IF NOT EXISTS, which works here because the file
                    // was created just above.
                    new SQLiteCommand(sql, sqLiteConnection).ExecuteNonQuery();
                }

                string fields = "AppName, SchemaVersion";
                // Seeds the single AppInfo row with SchemaVersion 1.
                string query = $"INSERT INTO AppInfo ({fields}) VALUES ('ZallaNix', 1);";
                new SQLiteCommand(query, sqLiteConnection).ExecuteNonQuery();

                fields = "SettingsID, SettingName, SettingInt, SettingPercent, SettingValue";
                // The explicit IDs override AUTOINCREMENT, so the rows keep IDs 1 to 5. Only
                // Currency gets a real value, '$'. The other four start with 'N' in SettingValue
                // and 0 in SettingInt and SettingPercent.
                query = $"INSERT INTO tblsettings ({fields}) VALUES (1, 'Currency', 0, 0, '$'),(2, 'MaxDaysToRefund', 0, 0, 'N'),(3, 'Tax', 0, 0, 'N'),(4, 'Discount', 0, 0, 'N'),(5, 'Markup', 0, 0, 'N');";
                new SQLiteCommand(query, sqLiteConnection).ExecuteNonQuery();

                fields = "CoName, CoCr, CoVAT, CoAddress, CoTel, CoEmail, CoWebsite, CoInvTitle, CoFooterLine, CoPolicy";
                // Here query holds only the value list. Its ten placeholder strings line up one to
                // one with the ten names in fields. CoID is left out, so AUTOINCREMENT assigns 1
                // in the fresh table, and CoLogo stays NULL.
                query = "'Company Name', 'Commercial Registration No.', 'Value Added Tax No.', 'Company Address', 'Company Tel. No.', 'Company Email', 'Company Website', 'Invoice', 'Footer line', 'Sales Policy'";
                new SQLiteCommand($"INSERT INTO tblcompany ({fields}) VALUES ({query});", sqLiteConnection).ExecuteNonQuery();

                // The branch setting is saved to user settings before the admin row is inserted,
                // so it stays saved even if that insert fails.
                Properties.Settings.Default.DefaultBranch = "1";
                Properties.Settings.Default.Save();

                // Default user credentials
                string Password = HashPassword("@password");
                // Default user credential (end)

                fields = "UserFullName, Username, UserPassword, UserTitle, AccessPOS, AccessInvoices, AccessInventory, AccessOrders, AccessRevenue, AccessExpenses, AccessCustomers, AccessAdmin, PaperSize, PrintHeader, PrintFooter";
                // The hash is concatenated into the SQL text. Base64 output uses only letters,
                // digits, '+', '/' and '=', so it cannot close the quoted literal. All eight
                // Access flags are 1, while UserEmail, ThermalSize and the Q/A columns stay NULL.
                query = "'Administrator', 'Admin', '" + Password + "', 'Admin Executive', 1,1,1,1,1,1,1,1,'A4',1,1";
                new SQLiteCommand($"INSERT INTO tblusers ({fields}) VALUES ({query});", sqLiteConnection).ExecuteNonQuery();

                // Closed here, before the dialog, because the using declaration alone would keep
                // the file open until Main returns.
                sqLiteConnection.Close();

                // The box is sized 500 by 300 so the multi-line message with the starting username
                // and password fits.
                mbx bx = new mbx();
                bx.Height = 300;
                bx.Width = 500;
                string title = "New Database";
                string msg = "New database has been created successfully." + "\n" + "Username: Admin" + "\n" + "Password: @password" + "\n\n" + "For your security, please change your password.";
                bx.ShowMessage(msg, title, mbx.buttons.Ok);
            }
            catch (Exception ex)
            {
                // Reached on any failure, such as a file that cannot be written. Tables created
                // before the failure stay in the file, because the statements run outside any
                // transaction.
                MessageBox.Show(ex.Message, "Database", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            sqlCmd.Clear();
        }
        /// <summary>
        /// SHA-256 over the UTF-8 bytes gives 32 bytes, which Base64 renders as a 44-character
        /// string ending in '='. The same input always gives the same text, so matching a typed
        /// password against UserPassword means repeating exactly these steps.
        /// </summary>
        private string HashPassword(string password)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hashedBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));
                return Convert.ToBase64String(hashedBytes);
            }
        }
        /// <summary>
        /// Holds the app name and schema version row that Main inserts right after the tables are
        /// made.
        /// </summary>
        private string AppInfo()
        {
            return $@"CREATE TABLE AppInfo (
				AppName TEXT,
				SchemaVersion INTEGER
			);";
        }
        private string tblcompany()
        {
            return $@"CREATE TABLE IF NOT EXISTS 'tblcompany' (
				'CoID'	INTEGER NOT NULL UNIQUE,
				'CoCr'	TEXT,
				'CoVAT'	TEXT,
				'CoName'	TEXT,
				'CoAddress'	TEXT,
				'CoTel'	TEXT,
				'CoEmail'	TEXT,
				'CoWebsite'	TEXT,
				'CoInvTitle'	TEXT,
				'CoFooterLine'	TEXT,
				'CoPolicy'	TEXT,
				'CoLogo'	BLOB,
				PRIMARY KEY('CoID' AUTOINCREMENT)
			);";
        }
        private string tblcustomers()
        {
            return $@"CREATE TABLE IF NOT EXISTS 'tblcustomers' (
					'Id'    INTEGER NOT NULL UNIQUE,
					'Name'  TEXT NOT NULL,
					'Title' TEXT,
					'Company'   TEXT,
					'Address'   TEXT,
					'Tel'   TEXT,
					'Mobile'    TEXT,
					'Email' TEXT,
					'Note'  TEXT,
					PRIMARY KEY('Id' AUTOINCREMENT));";
        }
        /// <summary>
        /// Every column is NOT NULL, so an attachment row needs its expense code, its bytes and a
        /// file name.
        /// </summary>
        private string tblexpenseattachements()
        {
            return $@"CREATE TABLE IF NOT EXISTS 'tblexpenseattachements' (ID INTEGER NOT NULL UNIQUE,
				ExpenseCode TEXT NOT NULL,
				ExpenseAttachment BLOB NOT NULL,
				FileName TEXT NOT NULL,
				PRIMARY KEY('ID' AUTOINCREMENT));";
        }
        /// <summary>
        /// When ExpenseDate is omitted, date('now', 'localtime') stores the local date as
        /// YYYY-MM-DD text. The other dated tables use the same default.
        /// </summary>
        private string tblexpenseitems()
        {
            return $@"CREATE TABLE IF NOT EXISTS tblexpenseitems (
						ID            INTEGER PRIMARY KEY AUTOINCREMENT,
						ExpenseCode   TEXT NOT NULL,
						ExpenseDate   DATE DEFAULT (date('now', 'localtime')),
						ExpenseTitle  TEXT NOT NULL,
						Category      TEXT NOT NULL,
						ExpenseCost   REAL NOT NULL);";
        }
        /// <summary>
        /// ExpenseCode is UNIQUE here, so there is one report per code, while the expense item and
        /// attachment tables allow many rows per code.
        /// </summary>
        private string tblexpenses()
        {
            return $@"CREATE TABLE IF NOT EXISTS 'tblexpenses' (
					ReportID  INTEGER NOT NULL UNIQUE,
					ExpenseCode   TEXT NOT NULL UNIQUE,
					ReportDate    DATE DEFAULT (date('now', 'localtime')),
					BusinessPurpose   TEXT NOT NULL,
					BusinessDescription   TEXT,
					Status    TEXT NOT NULL,
					TotalExpenses REAL NOT NULL,
					PRIMARY KEY('ReportID' AUTOINCREMENT));";
        }
        /// <summary>
        /// The primary key is the text ItemUPC rather than an autoincrement number, so inserting a
        /// second item with the same UPC fails. IsEnabled and ItemAdd default to 0.
        /// </summary>
        private string tblinventory()
        {
            return $@"CREATE TABLE IF NOT EXISTS 'tblinventory' (
				ItemCode  TEXT,
				ItemUPC	  TEXT NOT NULL UNIQUE,
				ItemDescription	  TEXT NOT NULL,
				ItemAttribute TEXT,
				ItemSize  TEXT,
				ItemQty	  INTEGER NOT NULL,
				ItemCost  REAL NOT NULL,
				ItemPrice REAL NOT NULL,
				ItemDiscount  REAL NOT NULL,
				ItemTaxCode	  INTEGER NOT NULL,
				ItemTax	  REAL NOT NULL,
				ItemNetSales  REAL NOT NULL,
				ItemVendorName	  TEXT NOT NULL,
				IsEnabled INTEGER NOT NULL DEFAULT 0,
				ItemAdd INTEGER NOT NULL DEFAULT 0,
				PRIMARY KEY('ItemUPC'));";
        }
        /// <summary>
        /// Only ItemID is unique, so the same UPC or ItemInv can appear on many rows.
        /// ItemRefundedQty is NOT NULL with no default, so every insert must supply it, for example
        /// 0.
        /// </summary>
        private string tblpos()
        {
            return $@"CREATE TABLE IF NOT EXISTS 'tblpos' (
				ItemID	  INTEGER NOT NULL UNIQUE,
				ItemInv	  TEXT NOT NULL,
				ItemDate  DATE DEFAULT (date('now', 'localtime')),
				ItemCode  TEXT,
				ItemUPC	  TEXT NOT NULL,
				ItemDescription	  TEXT NOT NULL,
				ItemAttribute TEXT,
				ItemSize  TEXT,
				ItemQty	  INTEGER NOT NULL,
				ItemRefundedQty	  INTEGER NOT NULL,
				ItemCost  REAL,
				ItemPrice REAL NOT NULL,
				ItemTotalPrice	  REAL NOT NULL,
				ItemDiscount  REAL NOT NULL,
				ItemTaxCode	  INTEGER NOT NULL,
				ItemTax	  REAL NOT NULL,
				ItemNet	  REAL NOT NULL,
				ItemCustomerID	  TEXT,
				ItemCustomerName  TEXT,
				ItemVendorName	  TEXT,
				PRIMARY KEY('ItemID' AUTOINCREMENT));";
        }
        /// <summary>
        /// Only InvID is unique here; InvNo carries no UNIQUE constraint. InvRefundVoucherAmount is
        /// NOT NULL with no default.
        /// </summary>
        private string tblposmain()
        {
            return $@"CREATE TABLE IF NOT EXISTS 'tblposmain' (
				InvID	INTEGER NOT NULL UNIQUE,
				InvNo	TEXT NOT NULL,
				InvDate	DATE DEFAULT (date('now', 'localtime')),
				InvTime	TEXT,
				InvQtySold	INTEGER NOT NULL,
				InvPrice	REAL NOT NULL,
				InvTotalPrice	REAL NOT NULL,
				InvDiscount	REAL NOT NULL,
				InvTax	REAL NOT NULL,
				InvNet	REAL NOT NULL,
				InvTotalCost REAL NOT NULL,
				InvCustomerName	TEXT,
				InvCustomerContact	TEXT,
				InvCreatedBy	TEXT NOT NULL,
				InvRefundVoucher TEXT,
				InvRefundVoucherAmount	REAL NOT NULL,
				InvFOP	TEXT,
				PRIMARY KEY('InvID' AUTOINCREMENT)
			);";
        }
        /// <summary>
        /// Ref, UPC and Qty are all required on each row, so one row records one UPC with its
        /// quantity.
        /// </summary>
        private string tblsavedorders()
        {
            return $@"CREATE TABLE IF NOT EXISTS 'tblsavedorders' (
				Id INTEGER NOT NULL UNIQUE,
				Ref TEXT NOT NULL,
				CompanyName TEXT NOT NULL,
				SavedDate DATE DEFAULT (date('now', 'localtime')),
				TotalItems INT NOT NULL,
				NetPrice REAL NOT NULL,
				UPC TEXT NOT NULL,
				Qty INT NOT NULL,
				Username TEXT NOT NULL,
				primary key('Id' AUTOINCREMENT)
			);";
        }
        /// <summary>
        /// NewDate defaults to the insert date, just as VoucherDate does, so it is filled even
        /// while NewInvNo is still NULL.
        /// </summary>
        private string tblrefundvouchers()
        {
            return $@"CREATE TABLE IF NOT EXISTS 'tblrefundvouchers' (
				ID	INTEGER NOT NULL UNIQUE,
				VoucherDate	DATE DEFAULT (date('now', 'localtime')),
				CustomerName TEXT NOT NULL,
				Tel TEXT,
				RefundVoucher TEXT NOT NULL,
				RefundVoucherAmount	REAL NOT NULL,
				AvlAmount REAL NOT NULL,
				InvoiceNo TEXT,
				Status	TEXT,
				CreatedBy TEXT,
				ChangedBy TEXT,
				NewInvNo TEXT,
				NewDate DATE DEFAULT (date('now', 'localtime')),
				PRIMARY KEY('ID' AUTOINCREMENT));";
        }
        /// <summary>
        /// IDs 1 to 5 are taken by the rows seeded in Main, so rows added later through
        /// AUTOINCREMENT start at 6.
        /// </summary>
        private String tblsettings()
        {
            return $@"CREATE TABLE IF NOT EXISTS 'tblsettings' (
				SettingsID	INTEGER NOT NULL UNIQUE,
				SettingName	TEXT NOT NULL,
				SettingInt	INTEGER,
				SettingPercent	REAL,
				SettingValue	TEXT,
				PRIMARY KEY('SettingsID' AUTOINCREMENT));";
        }
        /// <summary>
        /// Username is UNIQUE, so a second 'Admin' row is rejected. PrintHeader and PrintFooter
        /// have no default and must be given on insert.
        /// </summary>
        private string tblusers()
        {
            return $@"CREATE TABLE IF NOT EXISTS 'tblusers' (
				UserID	INTEGER NOT NULL UNIQUE,
				UserFullName	TEXT NOT NULL,
				Username TEXT NOT NULL UNIQUE,
				UserPassword TEXT NOT NULL,
				UserTitle TEXT,
				UserEmail TEXT,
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
				PaperSize TEXT,
				ThermalSize TEXT,
				PrintHeader INTEGER NOT NULL,
				PrintFooter INTEGER NOT NULL,
				PRIMARY KEY('UserID' AUTOINCREMENT)
			);";
        }
    }
}
