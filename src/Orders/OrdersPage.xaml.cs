/*
 * Lets the user search the inventory table, pick items into an order list, set their order
 * quantities and finally add those quantities to stock. Two grids share the page: dgInv is bound
 * to dt, which LoadInventory fills with stock levels, and dgOrders is bound to dtOrders, which
 * holds rows flagged with IsEnabled = 1 and a pending ItemAdd quantity. Each handler writes its
 * change straight to tblinventory through DoSql and then reloads one or both tables, so the grids
 * are always refetched rather than edited in place. Quantities typed into InputBoxWindow are read
 * back from the static OrderQty once the dialog closes.
 */
using ValbeRio.Dialogs;
using HandyControl.Controls;
using HandyControl.Data;
using Microsoft.Win32;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace ValbeRio.Orders
{
    /// <summary>
    /// Interaction logic for OrdersPage.xaml
    /// </summary>
    
    public partial class OrdersPage : Page
    {
        /// <summary>
        /// Static, so it is shared by every page instance and by the input dialog; each handler
        /// reads it only after InputBoxWindow.ShowDialog returns, and UpdateDataTable resets it to
        /// 0 when a box is unchecked.
        /// </summary>
        public static int OrderQty = 0;
        /// <summary>
        /// Replaced by each LoadInventory call; btnAddAll_Click and btnCopy_Click read its
        /// DefaultView, so they act only on rows that pass the current search and filter.
        /// </summary>
        private DataTable dt = new DataTable();
        /// <summary>
        /// Replaced by LoadOrdersList (no filter) or by btnApplyOrders_Click (search plus quantity
        /// filter).
        /// </summary>
        private DataTable dtOrders = new DataTable();

        public OrdersPage()
        {
            InitializeComponent();
        }

        private void btnAddAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((MyMessageBox.Show("Add viewed items to the orders list?\nAny listed items in the order list will be overwritten.", "Inventory", "question", MessageBoxButton.YesNo) == MessageBoxResult.No))
                {
                    return;
                }

                InputBoxWindow window = new InputBoxWindow("Inventory", "Quantity:");
                window.ShowDialog();

                // A negative quantity skips every update but still reloads both grids; zero clears
                // the viewed items from the order list, and any positive value puts them on it.
                if (OrderQty >= 0)
                {
                    // An empty inventory grid returns before the reload at the end.
                    if (dgInv.Items.Count < 1)
                    {
                        return;
                    }

                    // The DefaultView carries the RowFilter set in LoadInventory, so only visible
                    // rows change; for example, with OrderQty 5 and three visible rows, each of
                    // the three gets ItemAdd = 5 and IsEnabled = 1.
                    var Query = dt.DefaultView;
                    if (OrderQty == 0)
                    {
                        foreach (DataRowView dr in Query)
                        {
                            DoSql.ExecuteNonQuery($"UPDATE tblinventory SET ItemAdd = 0, IsEnabled = 0 WHERE ItemUPC = '{SqlText(dr["ItemUPC"])}';");
                        }
                    }
                    else
                    {
                        foreach (DataRowView dr in Query)
                        {
                            DoSql.ExecuteNonQuery($"UPDATE tblinventory SET ItemAdd = {OrderQty}, IsEnabled = 1 WHERE ItemUPC = '{SqlText(dr["ItemUPC"])}';");
                        }
                    }
                }
                LoadOrdersList();
                LoadInventory();
            }

            catch (Exception ex)
            {
                MyMessageBox.Show(ex.Message, "Orders List", "error", MessageBoxButton.OK);
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            LoadInventory();
        }

        private void btnApplyOrders_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // XXX and SSS are placeholders for the column name and search text, filled in
                // below; GROUP BY ItemUPC gives one row per UPC.
                string sql = @"SELECT ItemCode, ItemUPC, ItemDescription, ItemAttribute, ItemVendorName, ItemSize, ItemAdd from tblinventory 
                               WHERE XXX LIKE '%SSS%' AND IsEnabled = 1
                               GROUP BY ItemUPC;";
                string category = "";
                // Maps the combo box display text to a tblinventory column; text matching no case
                // leaves category empty.
                switch (cmbSearchOrders.Text)
                {

                    case "Product Description":
                        category = "ItemDescription";
                        break;

                    case "Product Attribute":
                        category = "ItemAttribute";
                        break;

                    case "Vendor Name":
                        category = "ItemVendorName";
                        break;

                    case "Item UPC":
                        category = "ItemUPC";
                        break;

                    case "Code No.":
                        category = "ItemCode";
                        break;

                    default:
                        break;
                }

                // With "Vendor Name" and "acme" the clause becomes ItemVendorName LIKE '%acme%', a
                // substring match anywhere in the column.
                sql = sql.Replace("XXX", category);
                sql = sql.Replace("SSS", SqlText(txtSearchOrders.Text));
                dtOrders = DoSql.ExecuteReader(sql);

                string input = txtExprOrders.Text;
                // Runs of whitespace collapse to single spaces before the filter is built.
                input = System.Text.RegularExpressions.Regex.Replace(input, @"\s+", " ");
                string filter = BuildExpressionFilter(input, "ItemAdd");

                // Filtering happens on the client: the grid is bound to this view, so only rows
                // matching the ItemAdd expression are shown.
                dtOrders.DefaultView.RowFilter = filter;
                DataRow[] rows = dtOrders.Select(filter);

                // Clearing ItemsSource first makes the grid rebind to the new table's view.
                dgOrders.ItemsSource = null;
                dgOrders.ItemsSource = dtOrders.DefaultView;
                Mouse.OverrideCursor = null;
            }
            catch (Exception)
            {
                // Any exception in the query or in the filter lands here and is reported as an
                // invalid expression.
                Mouse.OverrideCursor = null;
                MyMessageBox.Show("Invalid expression.\nExample expressions: Example 1: > 20. Example 2: >20 and <100", "Orders", "information", MessageBoxButton.OK);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyMessageBox.Show("Remove current order from list?", "Orders", "question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    try
                    {
                    // Errors from the update or the reload are shown as a Growl notice instead of
                    // reaching the outer handler.
                    RemoveItemFromOrders();
                        
                        Growl.Success(new GrowlInfo
                        {
                            Message = "Current item has been deleted successfully.",
                            WaitTime = 3
                        });
                    }
                    catch (Exception ex)
                    {
                        Growl.Error(new GrowlInfo
                        {
                            Message = ex.Message,
                            WaitTime = 3
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MyMessageBox.Show(ex.Message, "Orders", "error", MessageBoxButton.OK);
            }
        }

        private void RemoveItemFromOrders()
        {
            // With no row selected, item is null, and the exception from the indexer below
            // surfaces through the caller's Growl.Error.
            DataRowView item = dgOrders.SelectedItem as DataRowView;
            // IsEnabled = 0 takes the row out of the order list, because LoadOrdersList selects
            // only IsEnabled = 1.
            DoSql.ExecuteNonQuery($"UPDATE tblinventory SET ItemAdd = 0, IsEnabled = 0 WHERE ItemUPC = '{SqlText(item["ItemUPC"])}';");
            LoadOrdersList();
            LoadInventory();
        }

        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgOrders.Items.Count<1)
                {
                    return;
                }

                if (MyMessageBox.Show("Remove all orders from the list?", "Orders", "question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    try
                    {
                        if (dgOrders.Items.Count < 1)
                        {
                            return;
                        }
                        // Uses the view of dtOrders, so when btnApplyOrders_Click has set a
                        // filter, only the orders still shown are cleared.
                        var Query = dtOrders.DefaultView;
                        foreach (DataRowView dr in Query)
                        {
                            DoSql.ExecuteNonQuery($"UPDATE tblinventory SET ItemAdd = 0, IsEnabled = 0 WHERE ItemUPC = '{SqlText(dr["ItemUPC"])}';");
                        }

                        dgOrders.ItemsSource = null;
                        LoadOrdersList();
                        LoadInventory();
                        Growl.Success(new GrowlInfo
                        {
                            Message = "All items have been removed successfully.",
                            WaitTime = 3
                        });
                    }
                    catch (Exception ex)
                    {
                        Growl.Error(new GrowlInfo
                        {
                            Message = ex.Message,
                            WaitTime = 3
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MyMessageBox.Show(ex.Message, "Orders", "error", MessageBoxButton.OK);
            }
        }

        private void btnApplyQt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!dgOrders.HasItems)
                {
                    return;
                }
                // Matches any non-digit character; empty text passes this check and then fails in
                // int.Parse, which lands in the catch below, as does a number too large for int.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text
                if (regex.IsMatch(txtApplyQty.Text))
                {
                    MyMessageBox.Show("Wrong Criteria! Please insert a correct number.", "Orders", "error", MessageBoxButton.OK);
                    return;
                }

                    // Sets the quantity on every IsEnabled = 1 row in the table, not only on rows
                    // left visible by an orders filter.
                    DoSql.ExecuteNonQuery($"UPDATE tblinventory SET ItemAdd= {int.Parse(txtApplyQty.Text)} Where IsEnabled = 1;");
                    LoadOrdersList();
                    LoadInventory();
            }
            catch (Exception)
            {
                Growl.Error("Please insert a correct number.", "");
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            // Both grids are filled when the page first loads.
            LoadOrdersList();
            LoadInventory();
        }

        private void LoadOrdersList()
        {
            try
            {
                // Loads the whole order list with no search or quantity filter, so any filter
                // applied through btnApplyOrders_Click is dropped.
                string sql = @"SELECT ItemCode, ItemUPC, ItemDescription, ItemAttribute, ItemVendorName, ItemSize, ItemAdd from tblinventory WHERE IsEnabled = 1;";

                dtOrders = DoSql.ExecuteReader(sql);
                dgOrders.ItemsSource = null;
                dgOrders.ItemsSource = dtOrders.DefaultView;
            }
            catch (Exception ex)
            {
                MyMessageBox.Show(ex.Message, "Orders", "Error", MessageBoxButton.OK);
            }
        }

        private void LoadInventory()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // ItemAvlQty is stock minus the quantities in tblpos; for example, ItemQty 50 with
            // tblpos rows of 3 and 7 gives 40, and ifnull makes an item with no tblpos rows show
            // its full ItemQty.
            string sql = @"SELECT 
	                        tblinventory.IsEnabled, tblinventory.ItemAdd,
	                        tblinventory.ItemCode, tblinventory.ItemUPC, tblinventory.ItemDescription, 
	                        tblinventory.ItemAttribute, tblinventory.ItemSize, tblinventory.ItemQty,
	                        tblinventory.ItemCost, tblinventory.ItemPrice, tblinventory.ItemDiscount, 
	                        tblinventory.ItemVendorName, tblinventory.ItemTaxCode, tblinventory.ItemTax, 
	                        tblinventory.ItemNetSales, tblinventory.ItemQty - ifnull(Sum(tblpos.ItemQty),0) AS ItemAvlQty 
                        FROM tblinventory 
                        LEFT JOIN tblpos ON tblinventory.ItemUPC = tblpos.ItemUPC 
                        WHERE tblinventory.XXX LIKE '%SSS%'
                        GROUP BY tblinventory.ItemUPC;";
            string category = "";
            switch (cmbSearch.Text)
            {
           
                case "Product Description":
                    category = "ItemDescription";
                    break;

                case "Product Attribute":
                    category = "ItemAttribute";
                    break;

                case "Vendor Name":
                    category = "ItemVendorName";
                    break;

                case "Item UPC":
                    category = "ItemUPC";
                    break;

                case "Code No.":
                    category = "ItemCode";
                    break;

                default:
                    break;
            }
            sql = sql.Replace("XXX", category);
            sql = sql.Replace("SSS", SqlText(txtSearch.Text));
            dt = DoSql.ExecuteReader(sql);
            string input = txtExpr.Text;
            input = System.Text.RegularExpressions.Regex.Replace(input, @"\s+", " ");
            // The inventory grid filters on available quantity, while the orders grid filters on
            // ItemAdd.
            string filter = BuildExpressionFilter(input, "ItemAvlQty");
            try
            {
                // An invalid expression throws here or in Select; the query itself runs outside
                // this try, so its errors reach the caller.
                dt.DefaultView.RowFilter = filter;
                DataRow[] rows = dt.Select(filter);

                dgInv.ItemsSource = null;
                dgInv.ItemsSource = dt.DefaultView;
                Mouse.OverrideCursor = null;
            }
            catch
            {
                Mouse.OverrideCursor = null;
                MyMessageBox.Show("Invalid filter expression\nExpressions: Example 1: > 20. Example 2: >20 and <100", "Orders", "Error", MessageBoxButton.OK);
            }

        }

        
        private string BuildExpressionFilter(string userInput, string columnName)
        {
            // An empty string clears any earlier RowFilter, so every fetched row is shown.
            if (string.IsNullOrWhiteSpace(userInput))
                return string.Empty;

            // Only the lowercase forms of and and or are converted to the uppercase keywords.
            string expression = userInput.Trim()
                .Replace("and", "AND")
                .Replace("or", "OR");
            // Puts the column name in front of each comparison operator; ">20 and <100" with
            // ItemAvlQty becomes "ItemAvlQty >20 AND ItemAvlQty <100", and because >= and <= come
            // first in the alternation, ">= 5" stays one operator.
            return System.Text.RegularExpressions.Regex.Replace(expression, "(>=|<=|>|<|=)", columnName + " $1");
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // the row whose Edit link was clicked
            if (!((sender as FrameworkContentElement)?.DataContext is DataRowView item)) return;
            InputBoxWindow window = new InputBoxWindow("Orders", "Quantity:");
            window.ShowDialog();
            // Zero removes the item from the order list; any other value changes only ItemAdd and
            // leaves IsEnabled as it was.
            if (OrderQty == 0)
            {
                DoSql.ExecuteNonQuery($"UPDATE tblinventory SET ItemAdd = 0, IsEnabled = 0 WHERE ItemUPC='{SqlText(item["ItemUPC"])}';");
            }
            else
            {
                DoSql.ExecuteNonQuery($"UPDATE tblinventory SET ItemAdd= {OrderQty} WHERE ItemUPC='{SqlText(item["ItemUPC"])}';");
            }

               
                LoadInventory();
                LoadOrdersList();
            
        }

        private void btnAppend_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation comes before the row check, so it is asked even when no row is
            // found.
            if ((MyMessageBox.Show("Append quantity to the inventory and remove it from order list?", "Orders", "question", MessageBoxButton.YesNo) == MessageBoxResult.Yes))
            {
                // the row whose Append link was clicked
                if (!((sender as FrameworkContentElement)?.DataContext is DataRowView item)) return;

                // Adds the pending order quantity to stock in SQL and clears the order flags; for
                // example, ItemQty 10 with ItemAdd 5 becomes 15 with ItemAdd 0.
                DoSql.ExecuteReader($"UPDATE tblinventory SET ItemQty = ItemQty + ItemAdd, ItemAdd = 0, IsEnabled = 0 WHERE ItemUPC='{SqlText(item["ItemUPC"])}';");
                dgOrders.ItemsSource = null;
                LoadInventory();
                LoadOrdersList();

                Growl.Success(new GrowlInfo
                {
                    Message = "Items has been appended successfully.",
                    WaitTime = 3
                });
            }
        }

        private void btnAppendAll_Click(object sender, RoutedEventArgs e)
        {
            if (dgOrders.Items.Count < 1)
            {
                return;
            }

            if ((MyMessageBox.Show("Append all to the inventory and clear the order list?", "Orders", "question", MessageBoxButton.YesNo) == MessageBoxResult.Yes))
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (dgOrders.Items.Count<1)
                {
                    return;
                }
                // Walks the view of dtOrders, so when an orders filter is active, only the visible
                // orders are appended.
                var Query = dtOrders.DefaultView;
                foreach (DataRowView dr in Query)
                {
                    DoSql.ExecuteNonQuery($"UPDATE tblinventory SET ItemQty = ItemQty + ItemAdd, ItemAdd = 0, IsEnabled = 0 WHERE ItemUPC = '{SqlText(dr["ItemUPC"])}';");
                }
                dgOrders.ItemsSource = null;
                LoadInventory();
                LoadOrdersList();
                Mouse.OverrideCursor = null;
                    Growl.Success(new GrowlInfo
                    {
                        Message = "All items have been appended successfully.",
                        WaitTime = 3
                    });
            }
        }
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (dgInv.Items.Count < 1)
            {
                return;
            }
            // ToTable copies only the rows in the current view, in view order, so the export
            // matches what the inventory grid shows.
            ExportToCSV.ExportDataTableToCsv(dt.DefaultView.ToTable(), "Orders");
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled rejects typed text containing any non-digit character.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (dgOrders.Items.Count < 1)
            {
                return;
            }
           // Exports the order rows in the current view of dtOrders.
           ExportToCSV.ExportDataTableToCsv(dtOrders.DefaultView.ToTable(), "OrdersToRequest");
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // PrintOrder receives the grid control itself rather than its data.
            PrintOrder print = new PrintOrder() { header = "List of Orders", dg = dgOrders };
            print.Main(sender, e);
        }

        private void txtApplyQty_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if ((MyMessageBox.Show("Apply " + txtApplyQty.Text + " quantity to all orders?", "Orders", "question", MessageBoxButton.YesNo) == MessageBoxResult.No))
                {
                    return;
                }
                // The button handler does its own digit check; the confirmation here is asked only
                // on the Enter path, and clicking the button asks none.
                this.btnApplyQt_Click(sender, e);
            }
        }
        private void CheckBox_StateChanged(object sender, RoutedEventArgs e)
        {
            // Handle the state change event for the check box in a Data Grid
            // Update the corresponding data property accordingly
            if (!(sender as CheckBox is { } checkBox))
                return;
            // The checkbox's DataContext is the grid row it belongs to; any other context is
            // ignored.
            var dataRow = checkBox.DataContext as DataRowView;

            if (dataRow == null)
            {
                return;
            }
            
            // An indeterminate box (null) is treated as unchecked.
            bool isChecked = checkBox.IsChecked??false;
            // Update the corresponding data property based on the check box state

            UpdateDataTable(dataRow,isChecked);
        }

        private void UpdateDataTable(DataRowView dr, bool isChecked)
        {
            if (!isChecked)
            {
                // Unchecking removes the item from the order list and resets the shared quantity
                // to 0.
                OrderQty = 0;
                DoSql.ExecuteNonQuery($"UPDATE tblinventory SET ItemAdd = 0, IsEnabled = 0 WHERE ItemUPC = '{SqlText(dr["ItemUPC"])}';");
                LoadInventory();
                LoadOrdersList();
                return;
            }
            InputBoxWindow window = new InputBoxWindow("Inventory", "Quantity:");
            window.ShowDialog();
            // Only a nonzero quantity keeps the item on the list; for example, entering 12 gives
            // ItemAdd = 12 and IsEnabled = 1, while 0 leaves IsEnabled = 0.
            int i = OrderQty == 0 ? 0 : 1;
            DoSql.ExecuteNonQuery($"UPDATE tblinventory SET ItemAdd = {OrderQty}, IsEnabled = {i} WHERE ItemUPC = '{SqlText(dr["ItemUPC"])}';");
            
            LoadInventory();
            LoadOrdersList();
        }

        private static string SqlText(object value)
        {
            // Doubling single quotes keeps the value inside its SQL string literal, for example
            // O'Neil becomes O''Neil; a null value converts to an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
