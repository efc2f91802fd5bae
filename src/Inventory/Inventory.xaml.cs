/*
 * Shows inventory items in a paged grid and drives search, add, update, delete, bulk delete and
 * Excel import and export for tblinventory. LoadData runs one query that joins tblpos to compute
 * available quantity and keeps the whole result in _fullTable. LoadPage then copies 20-row slices
 * into the grid as the Pagination control changes page. Search turns the combo box choice into a
 * WHERE condition for LoadData. Add and update hand a CurrentItems list, together with this page,
 * to AddToInventory. SQL text is built by concatenation, with quoted text values passed through
 * EscapeSql.
 */
using ValbeRio.Dialogs;
using HandyControl.Controls;
using HandyControl.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TextBox = HandyControl.Controls.TextBox;
using MessageBox = System.Windows.MessageBox;

namespace ValbeRio.Inventory
{
    public partial class Inventory : Page
    {
        /// <summary>
        /// Complete result of the last LoadData query. LoadPage slices pages from it, so it must be
        /// set before any page is loaded.
        /// </summary>
        private DataTable _fullTable;
        /// <summary>
        /// Rows per grid page, used by both SetupPagination and LoadPage.
        /// </summary>
        private readonly int _pageSize = 20;
        /// <summary>
        /// Last SELECT built by LoadData; it is rerun when LoadData is called with a non-empty
        /// query.
        /// </summary>
        string defaultQuery = string.Empty;

        public Inventory()
        {
            InitializeComponent();
            // Data is loaded in the constructor, so the grid is filled before the page is first
            // shown.
            LoadData();
        }

        /// <summary>
        /// Doubles single quotes for use inside quoted SQL literals and, on MySQL, doubles
        /// backslashes as well. Null is returned unchanged. Being internal static, it can be called
        /// within the assembly without an instance.
        /// </summary>
        internal static string EscapeSql(string value)
        {
            if (value == null)
                return value;
            string escaped = value.Replace("'", "''");
            if (Properties.Settings.Default.DBType == "MySQL")
                escaped = escaped.Replace("\\", "\\\\");
            return escaped;
        }

        private void AddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<CurrentItems> currentItems = new List<CurrentItems>();
                // Only loadFor is set; every item field stays null.
                currentItems.Add(new CurrentItems { loadFor = "New" });
                NavigationService.Navigate(new AddToInventory(this, currentItems));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void RefreshPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var rowView = dgInventory.SelectedItem as DataRowView;
                var row = dgInventory.SelectedItem;
                // The tax checkbox is found through the column of the eleventh selected cell, read
                // for the selected row. If fewer than eleven cells are selected, or the content is
                // not a CheckBox, this throws and the catch shows the message.
                CheckBox chkTax = dgInventory.SelectedCells[10].Column.GetCellContent(row) as CheckBox;
                bool IsTaxable = chkTax.IsChecked == true;
                List<CurrentItems> currentItems = new List<CurrentItems>();
                // Discount and tax are multiplied by 100 and suffixed with %, so a stored 0.25
                // becomes "25%". double.Parse uses the current culture.
                double dblDiscount = double.Parse(rowView["ItemDiscount"].ToString()) * 100;
                double dblTax = double.Parse(rowView["ItemTax"].ToString()) * 100;
                currentItems.Add(new CurrentItems
                {
                    loadFor = "Update",
                    ItemCode = rowView["ItemCode"].ToString(),
                    ItemUPC = rowView["ItemUPC"].ToString(),
                    ItemDescription = rowView["ItemDescription"].ToString(),
                    ItemAttribute = rowView["ItemAttribute"].ToString(),
                    ItemSize = rowView["ItemSize"].ToString(),
                    ItemQty = rowView["ItemQty"].ToString(),
                    ItemAvlQty = rowView["ItemAvlQty"].ToString(),
                    ItemCost = rowView["ItemCost"].ToString(),
                    ItemPrice = rowView["ItemPrice"].ToString(),
                    ItemDiscount = dblDiscount.ToString() + "%",
                    ItemTaxCode = IsTaxable,
                    ItemTax = dblTax.ToString() + "%",
                    ItemNetSales = rowView["ItemNetSales"].ToString(),
                    ItemVendorName = rowView["ItemVendorName"].ToString(),
                    buttonName = "Update",
                    title = "Update selected item"
                });

                NavigationService.Navigate(new AddToInventory(this, currentItems));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            string strCaption = "Selected record will be deleted. Continue?";
            // The dialog's result is read only after ShowMessage returns.
            mbx ed = new mbx();
            ed.Height = 200;
            ed.ShowMessage(strCaption, "Delete current record", mbx.buttons.YesNo);
            if (ed.result == mbx.results.Yes)
            {
                var rowView = dgInventory.SelectedItem as DataRowView;
                // With no selected row, the confirmation has already been shown but nothing is
                // deleted.
                if (rowView == null) return;
                string ItemUPC = rowView["ItemUPC"].ToString();
                // Deletion is keyed on UPC, so every row sharing that UPC is removed.
                string strSql = "DELETE FROM tblinventory WHERE ItemUPC='" + EscapeSql(ItemUPC) + "';";

                try
                {
                    // Errors from the delete or the reload are discarded without any message.
                    DoSql.ExecuteNonQuery(strSql);
                    LoadData();
                }
                catch (Exception)
                {
                }
            }
        }

        private void cmbSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Focus is queued on the dispatcher at Render priority instead of set directly, so it
            // runs after the selection change has been handled.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() => { txtSearch.Focus(); }),
                System.Windows.Threading.DispatcherPriority.Render);
        }

        private void txtSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // The wait cursor is set on every key press, not only Return; the finally block
                // resets it.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                if (e.Key == System.Windows.Input.Key.Return)
                {

                    string SearchQuery = string.Empty;
                    // The condition depends on the visible combo text. Unmatched text falls back
                    // to LIKE '%', which matches every non-null description.
                    switch (cmbSearch.Text)
                    {
                        case "Product Name":
                            {
                                // The escaped text is wrapped in % on both sides, so "bolt"
                                // matches any description containing "bolt".
                                SearchQuery = "tblinventory.ItemDescription LIKE '%" + EscapeSql(txtSearch.Text) + "%'";
                                break;
                            }
                        case "Vendor Name":
                            {
                                SearchQuery = "tblinventory.ItemVendorName LIKE '%" + EscapeSql(txtSearch.Text) + "%'";
                                break;
                            }
                        case "Code No.":
                            {
                                SearchQuery = "tblinventory.ItemCode LIKE '%" + EscapeSql(txtSearch.Text) + "%'";
                                break;
                            }
                        case "UPC":
                            {
                                SearchQuery = "tblinventory.ItemUPC LIKE '%" + EscapeSql(txtSearch.Text) + "%'";
                                break;
                            }
                        default:
                            {
                                SearchQuery = "tblinventory.ItemDescription LIKE '%'";
                                break;
                            }
                    }

                    // An empty query makes LoadData rebuild its SELECT with this condition.
                    LoadData("", SearchQuery);
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

        }

        private void txtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the "Search" prompt on focus; LostFocus restores it when the box is left
            // empty or null.
            if (txtSearch.Text == "Search")
            {
                txtSearch.Text = "";
            }
        }

        private void txtSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtSearch.Text == "" || txtSearch.Text == null)
            {
                txtSearch.Text = "Search";
            }
        }

        private void cancelSearch_Click(object sender, RoutedEventArgs e)
        {
            // Reloads with LoadData's default condition, which matches every row with a non-null
            // description.
            LoadData();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // A DBType other than MySQL or SQLite does nothing.
            if (Properties.Settings.Default.DBType == "MySQL")
            {
                bool export = ExcelDbHelper.ExportTableToExcel_MySql("tblinventory");
                ShowMessage(export, "Export");
            }
            else if (Properties.Settings.Default.DBType == "SQLite")
            {
                bool export = ExcelDbHelper.ExportTableToExcel_SQLite("tblinventory");
                ShowMessage(export, "Export");
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.DBType == "MySQL")
            {
                bool import = ExcelDbHelper.ImportExcelToTable_MySql("tblinventory");
                ShowMessage(import, "Import");
                // The grid is reloaded whether or not the import succeeded.
                LoadData();
            }
            else if (Properties.Settings.Default.DBType == "SQLite")
            {
                bool import = ExcelDbHelper.ImportExcelToTable_SQLite("tblinventory");
                ShowMessage(import, "Import");
                LoadData();
            }
        }

        private void ShowMessage(bool success, string operation)
        {
            // Shows a three-second Growl notice: success when true, warning when false.
            if (success)
                Growl.Success(new GrowlInfo { Message = "Operation completed successfully.",
                    WaitTime = 3 });
            else
                Growl.Warning(new GrowlInfo { Message = "Operation failed. Please try again.",
                    WaitTime = 3 });
        }

        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Items counts only the rows of the current page, because the grid is bound to one
                // page at a time.
                if (dgInventory.Items.Count < 1)
                    return;

                if (MyMessageBox.Show("Warning: Delete all items from the inventory?\nYou will not " +
                    "be able to undo this action.", "Inventory", "question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // MySQL empties the table with TRUNCATE. Every other type uses DELETE
                        // without a WHERE clause, since SQLite has no TRUNCATE statement.
                        if (Properties.Settings.Default.DBType == "MySQL")
                        {
                            DoSql.ExecuteNonQuery("TRUNCATE TABLE tblinventory;");
                            LoadData();
                        }
                        else
                        {
                            DoSql.ExecuteNonQuery("DELETE FROM tblinventory;");
                            LoadData();
                        }
                        Growl.Success(new GrowlInfo { Message = "All items have been deleted successfully.", WaitTime = 3 });
                    }
                    catch (Exception ex)
                    {
                        // Database errors show as an error Growl. The outer catch handles errors
                        // from the count check and the confirmation dialog.
                        Growl.Error(new GrowlInfo { Message = ex.Message, WaitTime = 3 });
                    }
                }
            }
            catch (Exception ex)
            {
                MyMessageBox.Show(ex.Message, "Orders", "error", MessageBoxButton.OK);
            }
        }

        private void dgInventory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click reuses the update flow for the selected row.
            btnUpdate_Click(sender, e);
        }

        /// <summary>
        /// With an empty query, builds the SELECT from search, runs it and shows page 1. A
        /// non-empty query reruns the statement last stored in defaultQuery. Errors appear in a
        /// message box, and the finally block resets the cursor.
        /// </summary>
        public void LoadData(string query = "", string search = "tblinventory.ItemDescription LIKE '%'")
        {
            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                if (query == "")
                {
                    // Available quantity is stock minus the summed tblpos quantity for the same
                    // UPC, and ifnull gives 0 when no tblpos rows match. For example, ItemQty 50
                    // with sales of 3 and 2 gives 45. The LEFT JOIN keeps items with no sales, and
                    // GROUP BY yields one row per UPC.
                    defaultQuery = "SELECT " +
                                   "tblinventory.ItemCode, " +
                                   "tblinventory.ItemUPC, " +
                                   "tblinventory.ItemDescription, " +
                                   "tblinventory.ItemAttribute, " +
                                   "tblinventory.ItemSize, " +
                                   "tblinventory.ItemQty, " +
                                   "tblinventory.ItemCost, " +
                                   "tblinventory.ItemPrice, " +
                                   "tblinventory.ItemDiscount, " +
                                   "tblinventory.ItemVendorName, " +
                                   "tblinventory.ItemTaxCode, " +
                                   "tblinventory.ItemTax, " +
                                   "tblinventory.ItemNetSales, " +
                                   "tblinventory.ItemQty - ifnull(Sum(tblpos.ItemQty),0) AS ItemAvlQty " +
                                "FROM tblinventory " +
                                "LEFT JOIN tblpos ON tblinventory.ItemUPC = tblpos.ItemUPC " +
                                $"WHERE {search}\r\n" +
                                "GROUP BY tblinventory.ItemUPC;";
                }

                _fullTable = DoSql.ExecuteReader(defaultQuery);

                // The full view is bound only briefly; LoadPage replaces it with the first page.
                dgInventory.ItemsSource = null;
                dgInventory.ItemsSource = _fullTable.DefaultView;

                // SetupPagination runs before LoadPage so that MaxPageCount matches the new
                // result.
                SetupPagination();
                LoadPage(1);

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void SetupPagination()
        {
            int totalRecords = _fullTable.Rows.Count;
            // Rounds the page count up: 45 rows at 20 per page give 3 pages, and an empty result
            // gives 0.
            Pagination.MaxPageCount = (int)Math.Ceiling((double)totalRecords / _pageSize);
            Pagination.PageIndex = 1;
        }

        private void Pagination_PageUpdated(object sender, HandyControl.Data.FunctionEventArgs<int> e)
        {
            // e.Info carries the newly chosen 1-based page number.
            LoadPage(e.Info);
        }

        private void LoadPage(int pageIndex)
        {
            // Converts the 1-based page number into rows to skip. Page 3 skips 40 rows and takes
            // up to 20 of the rest.
            int skipCount = (pageIndex - 1) * _pageSize;

            // Create a new DataTable to hold the page data
            DataTable dtCurrentPage = _fullTable.Clone(); // Clone the structure of the original table

            // Add the rows for the current page
            foreach (DataRow row in _fullTable.AsEnumerable().Skip(skipCount).Take(_pageSize))
            {
                // ImportRow copies each row into the schema-only clone, so _fullTable stays
                // unchanged and other pages can still be sliced from it.
                dtCurrentPage.ImportRow(row);
            }

            // Bind the new DataTable to the DataGrid
            dgInventory.ItemsSource = dtCurrentPage.DefaultView;
        }
    }

    /// <summary>
    /// Carries one inventory item between this page and AddToInventory. Values are display strings
    /// read from the grid row, with discount and tax formatted as percentages. loadFor is "New" or
    /// "Update", and buttonName and title are set only for updates.
    /// </summary>
    public class CurrentItems
    {
        public string loadFor { get; set; }
        public string ItemCode { get; set; }
        public string ItemUPC { get; set; }
        public string ItemDescription { get; set; }
        public string ItemAttribute { get; set; }
        public string ItemSize { get; set; }
        public string ItemQty { get; set; }
        public string ItemAvlQty { get; set; }
        public string ItemCost { get; set; }
        public string ItemPrice { get; set; }
        public string ItemDiscount { get; set; }
        /// <summary>
        /// Nullable bool taken from the tax checkbox's checked state on update and left null for
        /// new items.
        /// </summary>
        public bool? ItemTaxCode { get; set; }
        public string ItemTax { get; set; }
        public string ItemNetSales { get; set; }
        public string ItemVendorName { get; set; }
        public string buttonName { get; set; }
        public string title { get; set; }
    }
}
