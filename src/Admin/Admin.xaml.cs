/*
 * The admin hub page: its buttons open the database file dialog or navigate to sub-pages, and
 * three reset buttons wipe data tables after confirmation. Each reset button only records its
 * target in tableName and shows the confirmation panel. hypYes_Click then deletes by tableName and
 * the configured DBType, using TRUNCATE for MySQL and DELETE plus VACUUM for any other setting,
 * which is treated as SQLite. tableName starts null and is set only by the reset buttons, so Yes
 * depends on one of them having been pressed first.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Input = System.Windows.Input;
using MsgBox = ValbeRio.Dialogs.MyMessageBox;
using System.Windows.Threading;
using System.Data.SQLite;
using HandyControl.Controls;
using HandyControl.Data;


using ValbeRio.Database;
using ValbeRio.Properties;
using MySql.Data.MySqlClient;


namespace ValbeRio.Admin
{
    /// <summary>
    /// Interaction logic for Admin.xaml
    /// </summary>
    public partial class Admin : System.Windows.Controls.Page
    {
        /// <summary>
        /// Holds "tblpos", "tblinventory" or "tblexpenses" and is shared between the reset buttons
        /// and hypYes_Click.
        /// </summary>
        string tableName;
        public Admin()
        {
            InitializeComponent();
        }

        private void btnDBFile_Click(object sender, RoutedEventArgs e)
        {
            DatabaseFile mn = new DatabaseFile();
            // ShowDialog blocks this page until the database file window is closed.
            mn.ShowDialog();
        }

        private void btnCompany_Click(object sender, RoutedEventArgs e)
        {
       
            NavigationService.Navigate(new Company());
               
                
        }

        private void btnInvoiceSetting_Click(object sender, RoutedEventArgs e)
        {
          
            NavigationService.Navigate(new Settings());
               
                
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // GoBack throws when the journal has no back entry, so the check is made first.
            if (this.NavigationService.CanGoBack)
                this.NavigationService.GoBack();
        }

        private void btnResetInvoices_Click(object sender, RoutedEventArgs e)
        {
            txtConfirm.Text         = "Delete all issued invoices? You will not be able to undo?";
            stackConfirm.Visibility = Visibility.Visible;
            // The invoice reset also clears tblposmain when it is confirmed.
            tableName               = "tblpos";
        }

        private void btnResetInventory_Click(object sender, RoutedEventArgs e)
        {
            txtConfirm.Text         = "Delete all items from the inventory? You will not be able to undo?";
            stackConfirm.Visibility = Visibility.Visible;
            tableName               = "tblinventory";
        }

        private void btnResetExpense_Click(object sender, RoutedEventArgs e)
        {
            txtConfirm.Text         = "Delete all expenses? You will not be able to undo?";
            stackConfirm.Visibility = Visibility.Visible;
            tableName               = "tblexpenses";
        }

        private void hypNo_Click(object sender, RoutedEventArgs e)
        {
            // Hides the panel but keeps tableName; the next reset button overwrites it.
            stackConfirm.Visibility = Visibility.Hidden;
        }

        private void btnUsers_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new ValbeRio.Admin.Users());            
        } 

        private void hypYes_Click(object sender, RoutedEventArgs e)
        {
        
            // Any DBType other than exactly "MySQL" goes to the SQLite branch.
            if(ValbeRio.Properties.Settings.Default.DBType=="MySQL")
            {
                DoMySQL.ExecuteNonQuery($"TRUNCATE TABLE {tableName};");
                if(tableName=="tblpos")
                {
                    DoMySQL.ExecuteNonQuery("TRUNCATE TABLE tblpos;");
                    DoMySQL.ExecuteNonQuery("TRUNCATE TABLE tblposmain;");
                    
                }
                else if(tableName=="tblinventory")
                {
                    DoMySQL.ExecuteNonQuery("TRUNCATE TABLE tblinventory;");
                }
                else if(tableName=="tblexpenses")
                {
                    // For expenses, the item and attachment tables are cleared along with the main
                    // table.
                    DoMySQL.ExecuteNonQuery("TRUNCATE TABLE tblexpenses; TRUNCATE TABLE tblexpenseitems; TRUNCATE TABLE tblexpenseattachements;");
                }
            }
            else // SQLite
            {
                if(tableName=="tblpos")
                {
                    DoSQLite.ExecuteNonQuery("DELETE FROM tblpos;");
                    // VACUUM follows the DELETE because SQLite does not shrink the database file
                    // on DELETE alone.
                    DoSQLite.ExecuteNonQuery("DELETE FROM tblposmain; VACUUM;");
                    
                }
                else if(tableName=="tblinventory")
                {
                    DoSQLite.ExecuteNonQuery("DELETE FROM tblinventory; VACUUM;");
                }
                else if(tableName=="tblexpenses")
                {
                    DoSQLite.ExecuteNonQuery("DELETE FROM tblexpenses; DELETE FROM tblexpenseitems; DELETE from tblexpenseattachements; VACUUM;");
                }
                            
            }


            // Collapsed here, while hypNo_Click uses Hidden; Collapsed also gives up the panel's
            // layout space.
            stackConfirm.Visibility = Visibility.Collapsed;
            // Shows a HandyControl toast that disappears after 3 seconds.
            HandyControl.Controls.Growl.Info(new GrowlInfo { Message = "All selected items have been deleted.", WaitTime = 3 });
        }

        private void btnUsersPerformance_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new UsersPerformance());  
        }

        private void btnGiftVouchers_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new GiftVouchers());  
        }
    }

}
