/*
 * Manages the rows of tblusers through a DataGrid: listing, inline editing of names and access
 * rights, deleting, searching, and Excel import and export. It also navigates to the add-user page
 * and opens the password reset dialog. loadAdmin rebinds the grid to a fresh query after every
 * change, which also discards unsaved edits and any search filter. The user named Admin is
 * shielded three ways: the single delete and the bulk delete skip it, and every save forces its
 * AccessAdmin back to 1.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Controls;
using HandyControl.Data;
using MessageBox = System.Windows.MessageBox;

namespace ValbeRio.Admin
{
    /// <summary>
    /// Interaction logic for Users.xaml
    /// </summary>
    public partial class Users : Page
    {
        public Users()
        {
            InitializeComponent();
        }

        private void btnNewUser_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new AddUsers());
        }

        private void btnResetUserPass_Click(object sender, RoutedEventArgs e)
        {


                ResetPassword setpass = new ResetPassword();
                setpass.ShowDialog();
        }

        /// <summary>
        /// The Delete button sits in a grid row, so its DataContext is that row's DataRowView;
        /// anything else ends the handler. The C# comparison with "Admin" is exact and
        /// case-sensitive.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // the row whose Delete button was pressed
            if (!((sender as FrameworkElement)?.DataContext is DataRowView rowSelected)) return;
            string username = rowSelected["Username"].ToString();

            if(username == "Admin")
            {
                mbx adminmsg = new mbx();
                adminmsg.ShowMessage("Admin user cannot be removed.", "Admin", mbx.buttons.Ok);
                return; //stop processing, dont continue
            }

            // Only an explicit No cancels; any other result goes on to the delete.
            mbx msg = new mbx() { Height = 200 };
            msg.ShowMessage("Remove user " + username + " from the list?", "Admin", mbx.buttons.YesNo);
            if(msg.result == mbx.results.No)
            {
                return;
            }

            // The username is passed as a parameter, then the grid is reloaded so the removed row
            // disappears.
            DoSql.ExecuteNonQuery("DELETE FROM tblusers WHERE Username=@Username;", ("@Username", username));

            loadAdmin();
        }

        /// <summary>
        /// Replaces the grid source with a new DataView of all users. On a database failure the
        /// error is shown and the grid keeps its previous source.
        /// </summary>
        public void loadAdmin()
        {
            try
            {
                DataTable dt = DoSql.ExecuteReader("SELECT * from tblusers;");
                dgUsers.ItemsSource = dt.DefaultView;
                dgUsers.Items.Refresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " Please check the connection with the database and that the password is correct.", "Database", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Asks first; No reloads the grid, which discards the uncommitted edits. With a row
        /// selected, CommitEdit pushes any cell still being edited into the DataRowView before its
        /// values are read. With no row selected, nothing is saved and no message is shown.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mbx msg = new mbx() { Height = 200 };
                msg.ShowMessage("Save changes to the current user?", "Admin", mbx.buttons.YesNo);
                if (msg.result == mbx.results.No)
                {
                    loadAdmin(); //clear changes
                    return;
                }

              
                if (dgUsers.SelectedItem is DataRowView drv)
                {
                    dgUsers.CommitEdit(DataGridEditingUnit.Row, true);

                    string _name = drv["UserFullName"].ToString();
                    string _username = drv["Username"].ToString();
                    string _title = drv["UserTitle"].ToString();
                    string _email = drv["UserEmail"].ToString();

                    // Checkbox columns become 1 or 0 and are written into the SQL text directly,
                    // while the free-text fields go in as parameters.
                    int _accessPos = Convert.ToBoolean(drv["AccessPOS"]) ? 1 : 0;
                    int _accessInvoices = Convert.ToBoolean(drv["AccessInvoices"]) ? 1 : 0;
                    int _accessInventory = Convert.ToBoolean(drv["AccessInventory"]) ? 1 : 0;
                    int _accessOrders = Convert.ToBoolean(drv["AccessOrders"]) ? 1 : 0;
                    int _accessRevenue = Convert.ToBoolean(drv["AccessRevenue"]) ? 1 : 0;
                    int _accessExpenses = Convert.ToBoolean(drv["AccessExpenses"]) ? 1 : 0;
                    int _accessCustomers = Convert.ToBoolean(drv["AccessCustomers"]) ? 1 : 0;
                    int _accessAdmin = Convert.ToBoolean(drv["AccessAdmin"]) ? 1 : 0;


                    DoSql.ExecuteNonQuery("UPDATE tblusers SET UserFullName=@UserFullName, UserTitle=@UserTitle, " +
                        $"UserEmail=@UserEmail, AccessPOS={_accessPos}, AccessInvoices={_accessInvoices}, " +
                        $"AccessInventory={_accessInventory}, AccessOrders={_accessOrders}, AccessRevenue={_accessRevenue}, " +
                        $"AccessExpenses={_accessExpenses}, AccessCustomers={_accessCustomers}, " +
                        $"AccessAdmin={_accessAdmin} WHERE Username=@Username;",
                        ("@UserFullName", _name), ("@UserTitle", _title), ("@UserEmail", _email), ("@Username", _username));


                    DoSql.ExecuteNonQuery("UPDATE tblusers SET AccessAdmin=1 WHERE Username='Admin';"); //force enable admin acces for safety

                    loadAdmin();

                    mbx msg2 = new mbx() { Height = 200 };
                    msg2.ShowMessage("Changes to the current user has been saved successfully.", "Admin", mbx.buttons.Ok);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            loadAdmin();
            
        }

        /// <summary>
        /// Filters the bound view by full name first and only searches usernames when that finds
        /// nothing. The search text passes through SearchFilter.Like before going into the pattern,
        /// and an empty box matches every row. The filter lasts until loadAdmin rebinds the grid.
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {

            DataView dv = this.dgUsers.ItemsSource as DataView;
            if (dv != null)
            {
                dv.RowFilter = "UserFullName like '%" + SearchFilter.Like(txtFind.Text) + "%'";
                if (dv.Count == 0) //if no results from first name, then look at usernames
                {
                    dv.RowFilter = "Username like '%" + SearchFilter.Like(txtFind.Text) + "%'";
                }
            }
        }

        /// <summary>
        /// Only Yes proceeds, and the export runs only when DBType is MySQL or SQLite; any other
        /// value does nothing and shows no message.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            ///Export users
            mbx msg = new mbx() { Height = 200 };
            msg.ShowMessage("Admin user cannot be exported. Continue?", "Users Management", mbx.buttons.YesNo);
            if (msg.result == mbx.results.Yes)
            {
                if (Properties.Settings.Default.DBType == "MySQL")
                {
                    bool success = ExcelDbUsers.ExportTableToExcel_MySql();
                    ShowMessage(success, "Export");
                    loadAdmin();
                }
                else if(Properties.Settings.Default.DBType == "SQLite")
                {
                    bool success = ExcelDbUsers.ExportTableToExcel_SQLite();
                    ShowMessage(success, "Export");
                    loadAdmin();
                }
            }
            else
            {
                Growl.Info(new GrowlInfo
                {
                    Message = "Export cancelled.",
                    WaitTime = 3
                });
            }
        }

        /// <summary>
        /// A failed import shows no message here, but the grid is reloaded either way so it
        /// reflects whatever reached the table.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            mbx msg = new mbx() { Height = 200 };
            msg.ShowMessage("Importing users will overwrite existing users and reset their passwords. Continue?", "Users Management", mbx.buttons.YesNo);
            if (msg.result == mbx.results.Yes)
            {
                if (Properties.Settings.Default.DBType == "MySQL")
                {
                    if (ExcelDbUsers.ImportExcelToTable_MySql())
                    {
                        Dialogs.MyMessageBox.Show("Import was successfull.\nDefault passwords set to: 'abc123'", "Users Management", "info", MessageBoxButton.OK);
                    }
                    loadAdmin();
                }
                else if (Properties.Settings.Default.DBType == "SQLite")
                {
                    if (ExcelDbUsers.ImportExcelToTable_SQLite())
                    {
                        Dialogs.MyMessageBox.Show("Import was successfull.\nDefault passwords set to: 'abc123'", "Users Management", "info", MessageBoxButton.OK);
                    }
                    loadAdmin();
                }
            }
            else
            {
                Growl.Info(new GrowlInfo
                {
                    Message = "Import cancelled.",
                    WaitTime = 3
                });
            }
        }
        /// <summary>
        /// Turns the export result into a success or a warning toast.
        /// </summary>
        private void ShowMessage(bool success, string operation)
        {
            if (success)
            {
                Growl.Success(new GrowlInfo
                {
                    Message = "Operation completed successfully.",
                    WaitTime = 3
                });
            }
            else
            {
                Growl.Warning(new GrowlInfo
                {
                    Message = "Operation failed. Please try again.",
                    WaitTime = 3
                });
            }
        }

        /// <summary>
        /// Deletes every user except the one named Admin, then reloads the grid.
        /// </summary>
        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {

            mbx msg = new mbx() { Height = 210 };
            msg.ShowMessage("Are you sure you want to delete all users?\nNote: Admin user cannot be deleted.", "Users Management", mbx.buttons.YesNo);
            if (msg.result == mbx.results.Yes)
            {
                DoSql.ExecuteNonQuery("Delete from tblusers where username != 'Admin';");
                loadAdmin();
            }
            else
            {
                Growl.Info(new GrowlInfo
                {
                    Message = "Operation cancelled.",
                    WaitTime = 3
                });
            }

        }
    }
}
