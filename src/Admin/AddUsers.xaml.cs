/*
 * A WPF page that creates one user in tblusers from the name, username, password, title, email and
 * eight module-access check boxes. btnAdd_Click hashes the password, rejects missing fields, the
 * reserved name "admin" and usernames that already exist in any letter case, then inserts the row
 * and reads it back to show its UserID. After a successful add, the visible Add More button is
 * what blocks a second insert, until btnAddMore_Click clears the form and hides it again. chkAll
 * sets or clears all eight access boxes, and leaving the username box fills in a default password.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using HandyControl.Controls;
using ValbeRio.Dialogs;
using ValbeRio.Database;
using System.Data;
using Input = System.Windows.Input;
using MsgBox = ValbeRio.Dialogs.MyMessageBox;
using System.Windows.Threading;
using HandyControl.Data;

using System.Security.Cryptography;

namespace ValbeRio.Admin
{
    /// <summary>
    /// Interaction logic for AddUsers.xaml
    /// </summary>
    public partial class AddUsers : System.Windows.Controls.Page
    {
        public AddUsers()
        {
            InitializeComponent();
        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Add More only becomes visible after a successful insert, so its visibility is the
            // "already added" state for this form.
            if (btnAddMore.Visibility == Visibility.Visible)
            {
                System.Windows.MessageBox.Show("User has already been added.", "Admin", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string strFullname  = txtFullName.Text;
            // Only the username is trimmed, so the uniqueness check and the stored username both
            // ignore leading and trailing spaces.
            string strUsername  = txtUsername.Text.Trim();
            // Hashed before validation, which is why the check below tests the raw password box:
            // the Base64 SHA-256 text is never empty, even for an empty password.
            string strPassword  = HashPassword(txtPassword.Password);
            string strTitle     = txtTitle.Text;
            string strEmail     = txtEmail.Text;

            // Email is the only optional field and may be stored as an empty string.
            if (	string.IsNullOrEmpty(strFullname) 
				|| 	string.IsNullOrEmpty(strUsername) 
				||	string.IsNullOrEmpty(txtPassword.Password) 
				||	string.IsNullOrEmpty(strTitle))
            {
                MsgBox.Show("All fields: Name, Usename, Password and Title are required.", "Admin", "Info", MessageBoxButton.OK);
                return;
            }
            // Lowercasing first means "Admin" or "ADMIN" is rejected as well.
            if (strUsername.ToLower() == "admin")
            {
                MsgBox.Show("Admin name is reserved for the system. Please choose another username.", "Admin", "Info", MessageBoxButton.OK);
                return;
            }
            // The query returns 1 or 0 rather than a count, and LOWER on both sides makes "Bob"
            // collide with an existing "bob".
            if (DoSql.ExecuteScalar<int>("SELECT CASE WHEN EXISTS (SELECT 1 FROM tblusers WHERE LOWER(Username) = LOWER(@Username)) THEN 1 ELSE 0 END", ("@Username", txtUsername.Text.Trim())) > 0)
            {
                MsgBox.Show("Username is already exists. Please choose another username.", "Admin", "Info", MessageBoxButton.OK);
                return;
            }

            // IsChecked is bool?, so comparing with true turns both false and null (indeterminate)
            // into 0.
            int     intPOS          = chkPOS.IsChecked == true        ? 1 : 0;
            int     intInvoices     = chkInvoices.IsChecked == true   ? 1 : 0;
            int     intInventory    = chkInventory.IsChecked == true  ? 1 : 0;
            int     intOrders       = chkOrders.IsChecked == true     ? 1 : 0;
            int     intRevenue      = chkRevenue.IsChecked == true    ? 1 : 0;
            int     intExpenses     = chkExpenses.IsChecked == true   ? 1 : 0;
            int     intCustomers    = chkCustomers.IsChecked == true ? 1 : 0;
            int     intAdmin        = chkAdmin.IsChecked == true     ? 1 : 0;


            // Column and value lists match by position; PaperSize, PrintHeader and PrintFooter
            // always get the fixed defaults 'A4', 1 and 1.
            var strFields = "UserFullName, Username, UserPassword, UserTitle, UserEmail, AccessPOS, AccessInvoices, AccessInventory, " +
                            "AccessOrders, AccessRevenue, AccessExpenses, AccessCustomers, AccessAdmin, PaperSize, PrintHeader, PrintFooter";

            // The access flags are written into the SQL text directly because each can only be 0
            // or 1, while the text fields go through parameters.
            var strValues = "@UserFullName, @Username, @UserPassword, @UserTitle, " +
                            $"@UserEmail, {intPOS},{intInvoices},{intInventory},{intOrders},{intRevenue},{intExpenses},{intCustomers},{intAdmin},'A4',1,1";

            DoSql.ExecuteNonQuery($"INSERT INTO tblusers ({strFields}) VALUES ({strValues});", ("@UserFullName", strFullname), ("@Username", strUsername),
                                  ("@UserPassword", strPassword), ("@UserTitle", strTitle), ("@UserEmail", strEmail));

            // Reads the row back by exact username to get the generated UserID; if nothing comes
            // back, the method returns with no status shown and the form still open for adding.
            DataTable dt = DoSql.ExecuteReader("SELECT * FROM tblusers WHERE Username=@Username;", ("@Username", strUsername));
            if(dt == null || dt.Rows.Count < 1)
            {
                return;
            }

            // For example, UserID 17 shows "* User has been added under ID# 17".
            var addedUserID         = dt.DefaultView[0]["UserID"].ToString();

            txtStatus.Text          = $"* User has been added under ID# {addedUserID}";
            txtStatus.Visibility    = Visibility.Visible;   
            btnAddMore.Visibility   = Visibility.Visible; 
            btnCancel.Content       = "Close"; 

        }

        /// <summary>
        /// Leaves through the navigation journal without saving anything that is still in the form.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        /// <summary>
        /// Clears every input and check box and undoes the state set after an add, so a new user
        /// can be entered and btnAdd_Click accepts it again.
        /// </summary>
        private void btnAddMore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                txtFullName.Text            = "";
                txtPassword.Password        = "";    
                txtStatus.Text              = ""; 
                txtTitle.Text               = "";    
                txtUsername.Text            = "";    
                txtEmail.Text               = "";
                chkAll.IsChecked            = false;   
                chkPOS.IsChecked            = false;   
                chkInvoices.IsChecked       = false;   
                chkInventory.IsChecked      = false;   
                chkOrders.IsChecked         = false;   
                chkRevenue.IsChecked        = false;   
                chkExpenses.IsChecked       = false;   
                chkCustomers.IsChecked      = false;   
                chkAdmin.IsChecked          = false;  

                txtStatus.Visibility        = Visibility.Hidden;
                btnAddMore.Visibility       = Visibility.Hidden;
                btnCancel.Content           = "Cancel";
                    
                txtFullName.Focus();

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Sets all eight module boxes; each box can still be changed one by one afterwards.
        /// </summary>
        private void chkAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                chkPOS.IsChecked = true;
                chkInvoices.IsChecked = true;
                chkOrders.IsChecked = true;
                chkRevenue.IsChecked = true;
                chkExpenses.IsChecked = true;
                chkInventory.IsChecked = true;
                chkCustomers.IsChecked = true;
                chkAdmin.IsChecked = true;

            }
            catch (Exception ex) { 

            }
        }

        /// <summary>
        /// Clears the same eight boxes that chkAll_Checked sets.
        /// </summary>
        private void chkAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                chkPOS.IsChecked = false;
                chkInvoices.IsChecked = false;
                chkOrders.IsChecked = false;
                chkRevenue.IsChecked = false;
                chkExpenses.IsChecked = false;
                chkInventory.IsChecked = false;
                chkCustomers.IsChecked = false;
                chkAdmin.IsChecked = false;
            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// Runs each time the username box loses focus and overwrites any password typed so far;
        /// for example, "clerk" gives "clerk123".
        /// </summary>
        private void txtUsername_LostFocus(object sender, RoutedEventArgs e)
        {
            txtPassword.Password = txtUsername.Text + "123";
        }

        /// <summary>
        /// Returns the Base64 text of the SHA-256 digest of the password's UTF-8 bytes, which is
        /// always 44 characters long; the same password always gives the same string, and that
        /// string is stored in UserPassword.
        /// </summary>
        private string HashPassword(string password)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                return Convert.ToBase64String(hashBytes);
            }
        }
    }
}
