/*
 * An inventory picker window opened from the PO screen. It loads every inventory item with its
 * available quantity into a grid, and tracks chosen items in a UPC/quantity list shared by
 * reference with the caller. Each add, deduct or remove does three things: it updates that list,
 * pushes the change to the PO window through its txtUPC/txtQty boxes, AddItem or invoice grid, and
 * relabels the row's AddItem column as "＋" or "Added (n)". Searching filters the grid view and
 * then relabels rows from the list. Closing resets the PO entry boxes.
 */
using System.Data;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using ValbeRio.Dialogs;
using HandyControl.Data;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ValbeRio.POSales;

namespace ValbeRio
{
    public partial class SelectFromInventory : Window
    {
        private readonly PO po;
        /// <summary>
        /// Filled by loadDataGrid. SelectAddedItems and btnRemoveAll_Click read it, so they rely on
        /// the grid having been loaded first.
        /// </summary>
        private DataTable dt;
        /// <summary>
        /// The constructor replaces this with the caller's list object, so changes made here are
        /// seen by whoever passed it in.
        /// </summary>
        private List<ItemsAddedToPOS> list = new List<ItemsAddedToPOS>();
        /// <summary>
        /// Cleared once the user agrees to add an out-of-stock item. Later out-of-stock adds in
        /// this window are then not asked about again.
        /// </summary>
        private bool ask = true;
        public SelectFromInventory(PO po, List<ItemsAddedToPOS> listedItems)
        {
            InitializeComponent();
            this.po = po;
            this.list = listedItems;
            ApplyColumnVisibilitySettings();
        }

        /// <summary>
        /// Runs the query and adds a string column, AddItem, that holds each row's button label.
        /// Each row is labelled from the shared list. For example, if the list holds a UPC with Qty
        /// 3, that row reads "Added (3)", and unlisted rows read "＋".
        /// </summary>
        public void loadDataGrid(string SqlCommand)
        {
            dt = DoSql.ExecuteReader(SqlCommand);
            dt.Columns.Add("AddItem", typeof(string));
            foreach (DataRow row in dt.Rows)
            {
                bool exists = list.Exists(element => element.UPC == row["ItemUPC"].ToString());
                int qty = 0;
                if (exists)
                {
                    qty = list.First(p => p.UPC == row["ItemUPC"].ToString()).Qty;
                    
                    row["AddItem"] = $"Added ({qty})";
                }
                else
                {
                    row["AddItem"] = "＋";
                }
            }

            
            dgInv.ItemsSource = dt.DefaultView;
        }

        private void LoadInventory_Loaded(object sender, RoutedEventArgs e)
        {
            // Available quantity is inventory quantity minus the sum of all tblpos rows with the
            // same UPC. The ifnull makes items with no POS rows subtract 0. For example, stock 20
            // with POS rows of 5 and 3 gives 12.
            string query = @"SELECT 
	                tblinventory.ItemCode, 
	                tblinventory.ItemUPC, 
	                tblinventory.ItemDescription, 
	                tblinventory.ItemAttribute, 
	                tblinventory.ItemSize, 
	                tblinventory.ItemPrice, 
	                tblinventory.ItemDiscount, 
	                tblinventory.ItemTax, 
	                tblinventory.ItemNetSales,
	                tblinventory.ItemCost,
	                tblinventory.ItemVendorName,
	                tblinventory.ItemQty - ifnull(Sum(tblpos.ItemQty),0) AS ItemAvlQty 
                FROM 
	                tblinventory 
                LEFT JOIN tblpos ON tblinventory.ItemUPC = tblpos.ItemUPC 
                GROUP BY tblinventory.ItemUPC;";

            loadDataGrid(query);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cells are read by position: SelectedCells[5] is parsed as the stock count and
                // SelectedCells[1] as the UPC. These indexes must match the grid's column order. A
                // non-numeric stock cell makes int.Parse throw, which the catch below shows as a
                // message.
                var item = dgInv.SelectedItem;

                //check if stock is out of stock
                if (int.Parse((dgInv.SelectedCells[5].Column.GetCellContent(item) as TextBlock).Text) < 1 && ask)
                {
                    // Yes turns off further prompts through ask. No abandons this add.
                    if (MyMessageBox.Show("This item is out of stock. Continue anyway?", "Inventory", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        ask = false;
                    }
                    else
                    {
                        return;
                    }
                }

                var itemUPC = (dgInv.SelectedCells[1].Column.GetCellContent(item) as TextBlock).Text;
                po.txtUPC.Text = itemUPC;
                
                // An empty, non-numeric or too-large quantity falls back to 1.
                if (!int.TryParse(txtQty.Text, out int qty))
                {
                    txtQty.Text = "1";
                    qty = 1;
                }

                // An item already in the list always goes up by exactly 1, whatever quantity was
                // typed. A new item starts at the typed quantity. For example, typing 5 on an item
                // listed with Qty 2 gives 3, and 1 is passed to AddItem.
                var findList = list.FirstOrDefault(p => p.UPC == itemUPC);
                if (findList != null)
                {
                    txtQty.Text = "1";
                    qty = 1;
                    findList.Qty+=1;
                }
                else
                {
                    list.Add(new ItemsAddedToPOS
                    {
                        UPC = itemUPC,
                        Qty = qty,
                    });
                    // Looked up again so findList refers to the new entry when the row label is
                    // set below.
                    findList = list.FirstOrDefault(p => p.UPC == itemUPC);
                }

                // The PO quantity box holds the change while AddItem runs. Afterwards both
                // quantity boxes go back to 1.
                po.txtQty.Text = qty.ToString();
                po.AddItem(itemUPC, qty);

                txtQty.Text = "1";
                po.txtQty.Text = "1";

                //Button variant
                DataRowView row = (DataRowView)((Button)sender).DataContext;
                // The row comes from the clicked button's DataContext, not the grid selection. If
                // it is null, the list and PO are already updated but the label is left as it was.
                if (row == null)
                    return;
                row["AddItem"] = $"Added ({findList.Qty})";

            }
            catch (Exception ex)
            {
                MyMessageBox.Show(ex.Message, "POS Items", "error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Lowers a listed item's quantity by one and sends -1 to PO.AddItem. At quantity 1 it
        /// hands off to btnRemove_Click, so the entry is deleted instead of reaching 0. A UPC not
        /// in the list does nothing.
        /// </summary>
        private void btnDeduct_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = dgInv.SelectedItem;
                var itemUPC = (dgInv.SelectedCells[1].Column.GetCellContent(item) as TextBlock).Text;

                var matchingItem = list.FirstOrDefault(p => p.UPC == itemUPC);
                if (matchingItem != null)
                {
                    if (matchingItem.Qty == 1)
                    {
                        btnRemove_Click(sender, e);
                        return;
                    }

                    txtQty.Text = "1";
                    matchingItem.Qty -= 1;
                    po.txtUPC.Text = itemUPC;
                    po.txtQty.Text = matchingItem.Qty.ToString();
                    po.AddItem(itemUPC, -1);

                    txtQty.Text = "1";
                    po.txtQty.Text = "1";

                    //Button variant
                    DataRowView row = (DataRowView)((Button)sender).DataContext;
                    if (row == null)
                        return;
                    row["AddItem"] = $"Added ({matchingItem.Qty})";

                    // If the invoice grid is now empty, the PO form is cleared.
                    if (!po.dgInvoice.HasItems)
                    {
                        po.ClearInvoice();
                    }
                }
            }
            catch (Exception ex)
            {
                MyMessageBox.Show(ex.Message, "POS Items", "error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Removes the selected UPC from the shared list and deletes every matching newItem row
        /// from the PO invoice grid. It then recomputes the PO totals with sumColumn. When this is
        /// reached from btnDeduct_Click, exceptions are caught by that method's handler.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var item = dgInv.SelectedItem;
            var itemUPC = (dgInv.SelectedCells[1].Column.GetCellContent(item) as TextBlock).Text;
            var matchingItem = list.FirstOrDefault(p => p.UPC == itemUPC);
            if (matchingItem != null)
            {
                list.Remove(matchingItem);
            }

            // Loops backwards so removing a row does not shift the indexes still to be visited.
            for (int i = po.dgInvoice.Items.Count - 1; i >= 0; i--)
            {
                var invoiceItem = po.dgInvoice.Items[i] as newItem;
                if (invoiceItem != null && invoiceItem.ItemUPC == itemUPC)
                {
                    po.dgInvoice.Items.Remove(invoiceItem);
                }
            }

            po.sumColumn();
            DataRowView row = (DataRowView)((Button)sender).DataContext;
            row["AddItem"] = "＋";

            if (!po.dgInvoice.HasItems)
            {
                po.ClearInvoice();
            }

        }

        /// <summary>
        /// Relabels every row from the shared list after filtering. Each row's final label is
        /// "Added (qty)" for a listed UPC and "＋" otherwise, set by the last if/else.
        /// </summary>
        void SelectAddedItems()
        {
            foreach (DataRow row in dt.Rows)
            {
                bool exists = list.Exists(element => element.UPC == row["ItemUPC"].ToString());
                row["AddItem"] = "＋";
                if (exists)
                {
                    row["AddItem"] = "Added";
                }
                else
                {
                    row["AddItem"] = "＋";
                }
                if (exists)
                {
                    int qty = list.First(p => p.UPC == row["ItemUPC"].ToString()).Qty;
                    row["AddItem"] = $"Added ({qty})";
                }
                else
                {
                    row["AddItem"] = "＋";
                }
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            DataView dv = dgInv.ItemsSource as DataView;
            // Maps the combo-box text to a column. Any other text, including empty, searches
            // ItemUPC.
            string searchBy = cmbSearch.Text == "Product Name" ? "ItemDescription" : cmbSearch.Text == "Vendor Name" ? "ItemVendorName" : cmbSearch.Text == "Code No." ? "ItemCode" : "ItemUPC";
            // The typed text passes through SearchFilter.Like and is then wrapped in % wildcards,
            // so a match anywhere in the column counts. For example, Product Name with "cap" gives
            // ItemDescription like '%cap%'.
            if (dv != null)
                dv.RowFilter = searchBy + " like '%" + SearchFilter.Like(txtSearch.Text ?? "") + "%'";

            SelectAddedItems();
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same search as the button.
            if (e.Key == Key.Return)
            {
                btnSearch_Click(sender, e);
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that contains a non-digit, so only 0-9 get through this
            // handler.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Puts the PO entry boxes back to an empty UPC and quantity 1, and returns focus to the
        /// UPC box.
        /// </summary>
        private void LoadInventory_Closing(object sender, CancelEventArgs e)
        {
            po.txtUPC.Text = "";
            po.txtQty.Text = "1";
            po.txtUPC.Focus();
        }

        /// <summary>
        /// Clears the PO invoice but keeps the customer name, empties the shared list and resets
        /// every row label. Errors inside show as a growl. The outer catch covers the confirmation
        /// dialog.
        /// </summary>
        private void btnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyMessageBox.Show("Remove all items from the POS list?", "Remove Items", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // The customer name is saved before ClearInvoice and restored after it.
                        string customer = po.txtCustomer.Text;
                        po.ClearInvoice();
                        po.txtCustomer.Text = customer;
                        list.Clear();
                        // Walks dt itself, not the filtered view, so rows hidden by a search are
                        // reset too.
                        dt.AsEnumerable().ToList().ForEach(r => r["AddItem"] = "＋");
                        HandyControl.Controls.Growl.Success(new GrowlInfo
                        {
                            Message = "All items have been deleted successfully.",
                            WaitTime = 3
                        });
                    }
                    catch (Exception ex)
                    {
                        HandyControl.Controls.Growl.Error(new GrowlInfo
                        {
                            Message = ex.Message,
                            WaitTime = 3
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MyMessageBox.Show(ex.Message, "Title", "error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Shows or hides each grid column by matching its header text against a saved name-to-bool
        /// map. Columns with a null header or no saved entry keep their XAML visibility.
        /// </summary>
        private void ApplyColumnVisibilitySettings()
        {
            var settings = ColumnVisibilitySettings.GetAllColumnVisibility();

            foreach (DataGridColumn column in dgInv.Columns)
            {
                if (column.Header != null)
                {
                    string columnName = column.Header.ToString();
                    if (settings.ContainsKey(columnName))
                    {
                        column.Visibility = settings[columnName] ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }
    }

    // Class to store the POS Item UPC and Qty
    public class ItemsAddedToPOS
    {
        public string UPC { get; set; }
        public int Qty { get; set; }
    }
}
