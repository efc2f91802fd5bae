/*
 * Builds a sale in dgInvoice: each UPC entered or picked adds to its line. Prices, discount and
 * tax are read fresh from tblinventory and worked out by Calculations for the whole line.
 * sumColumn keeps the four total fields and the totals text in step after every change, and
 * quotations and invoices use those fields. Issuing checks activation, fills in the customer and a
 * new invoice number, and hands the header and lines to ConfirmIssueInvoice; nothing is written to
 * the database here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HandyControl.Controls;
using HandyControl.Data;
using ValbeRio.Activation;
using ValbeRio.POSales;

namespace ValbeRio
{
    /// <summary>
    /// The till: items are scanned or picked into dgInvoice, then issued as an invoice or printed as a quotation.
    /// </summary>
    public partial class PO : Page
    {
        /// <summary>
        /// Set only by sumColumn and read by the quotation and invoice buttons, so any change to
        /// the grid must be followed by sumColumn.
        /// </summary>
        private double totalPrice, totalDiscount, totalTax, totalNet;

        public PO()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyColumnVisibility();
            sumColumn();
            txtUPC.Focus();
        }

        /// <summary>Adds qty of the item to its line (a negative qty deducts); a line that reaches zero goes.</summary>
        public void AddItem(string upc, int qty)
        {
            // The item is read again each time, so a repeated scan also brings the line up to the
            // current price, discount and tax.
            DataTable dt = DoSql.ExecuteReader($"SELECT * FROM tblinventory WHERE ItemUPC='{Inventory.Inventory.EscapeSql(upc)}';");
            if (dt == null || dt.Rows.Count == 0)
            {
                Growl.Warning(new GrowlInfo { Message = $"Item {upc} was not found in the inventory.", WaitTime = 3 });
                return;
            }
            DataRow row = dt.Rows[0];
            newItem line = dgInvoice.Items.OfType<newItem>().FirstOrDefault(i => i.ItemUPC == upc);
            // Example: a line of 2 with qty -2 gives 0 and the line is removed; qty -1 for an item
            // not yet on the sale gives -1 and nothing is added.
            int newQty = (line?.ItemQty ?? 0) + qty;
            if (newQty <= 0)
            {
                if (line != null)
                    dgInvoice.Items.Remove(line);
                sumColumn();
                return;
            }
            if (line == null)
            {
                // Taxability is copied when the line is made and kept for later adds, while the
                // rates are re-read every time.
                line = new newItem
                {
                    ItemCode = row["ItemCode"].ToString(),
                    ItemUPC = row["ItemUPC"].ToString(),
                    ItemDescription = row["ItemDescription"].ToString(),
                    ItemAttribute = row["ItemAttribute"].ToString(),
                    ItemSize = row["ItemSize"].ToString(),
                    ItemVendor = row["ItemVendorName"].ToString(),
                    ItemCost = double.Parse(row["ItemCost"].ToString()),
                    ItemTaxCode = int.Parse(row["ItemTaxCode"].ToString())
                };
                dgInvoice.Items.Add(line);
            }
            // Totals are computed for the whole new quantity, not added to the old ones; the
            // discount and tax read here are the fractions that AddToInventory stores.
            var calculations = new Calculations
            {
                Qty = newQty,
                Price = double.Parse(row["ItemPrice"].ToString()),
                Discount = double.Parse(row["ItemDiscount"].ToString()),
                Tax = line.ItemTaxCode == 1 ? double.Parse(row["ItemTax"].ToString()) : 0
            };
            line.ItemQty = newQty;
            line.ItemPrice = calculations.Price;
            line.ItemTotalPrice = calculations.TotalPrice();
            line.ItemDiscount = calculations.TotalDiscount();
            line.ItemTax = calculations.TotalTaxes();
            line.ItemNetSales = calculations.NetPrice();
            // newItem raises no change events, so the grid is refreshed by hand.
            dgInvoice.Items.Refresh();
            sumColumn();
        }

        public void sumColumn()
        {
            var items = dgInvoice.Items.OfType<newItem>().ToList();
            totalPrice = items.Sum(i => i.ItemTotalPrice);
            totalDiscount = items.Sum(i => i.ItemDiscount);
            totalTax = items.Sum(i => i.ItemTax);
            totalNet = items.Sum(i => i.ItemNetSales);
            txtTotals.Text = $"Items: {items.Sum(i => i.ItemQty)}    Price: {MainWindow.Currency} {totalPrice:N2}    Discount: {MainWindow.Currency} {totalDiscount:N2}    Tax: {MainWindow.Currency} {totalTax:N2}";
            txtNetTotal.Text = $"Net: {MainWindow.Currency} {totalNet:N2}";
        }

        public void ClearInvoice()
        {
            dgInvoice.Items.Clear();
            txtCustomer.Text = "";
            txtNotes.Text = "";
            txtUPC.Text = "";
            txtQty.Text = "1";
            sumColumn();
        }

        private void AddFromFields()
        {
            if (string.IsNullOrWhiteSpace(txtUPC.Text))
                return;
            // An empty, unreadable or zero quantity counts as 1; a negative one deducts.
            if (!int.TryParse(txtQty.Text, out int qty) || qty == 0)
                qty = 1;
            AddItem(txtUPC.Text.Trim(), qty);
            txtUPC.Text = "";
            txtQty.Text = "1";
            txtUPC.Focus();
        }

        private void txtUPC_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                AddFromFields();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e) => AddFromFields();

        private void btnClear_Click(object sender, RoutedEventArgs e) => ClearInvoice();

        private void dgInvoice_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgInvoice.SelectedItem is newItem line)
                new UpdateItem(this, line.ItemUPC, line.ItemQty) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void btnInventory_Click(object sender, RoutedEventArgs e)
        {
            // SelectFromInventory is given what is already on the sale, as UPC and quantity pairs.
            var added = dgInvoice.Items.OfType<newItem>().Select(i => new ItemsAddedToPOS { UPC = i.ItemUPC, Qty = i.ItemQty }).ToList();
            new SelectFromInventory(this, added) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void btnColumns_Click(object sender, RoutedEventArgs e)
        {
            if (new ColumnVisibilitySettings { Owner = Window.GetWindow(this) }.ShowDialog() == true)
                ApplyColumnVisibility();
        }

        private void ApplyColumnVisibility()
        {
            foreach (DataGridColumn column in dgInvoice.Columns)
            {
                string header = column.Header.ToString();
                // The grid's "Qty" column is stored in the visibility settings as "Quantity"; all
                // other headers are used as they are.
                column.Visibility = ColumnVisibilitySettings.IsColumnVisible(header == "Qty" ? "Quantity" : header) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void btnQuotation_Click(object sender, RoutedEventArgs e)
        {
            if (!dgInvoice.HasItems)
                return;
            // The totals array is discount, tax, net with the currency, then the notes.
            new PrintQuotation().Print(txtCustomer.Text.Trim(), dgInvoice,
                new[] { totalDiscount.ToString("N2"), totalTax.ToString("N2"), MainWindow.Currency + " " + totalNet.ToString("N2"), txtNotes.Text });
        }

        private void btnIssue_Click(object sender, RoutedEventArgs e)
        {
            if (!dgInvoice.HasItems)
                return;
            if (!LicenseManager.IsActivated())
            {
                // BuyApp gets the number of invoices issued so far, counted as distinct ItemInv
                // values in tblpos.
                var buyApp = new BuyApp(DoSql.ExecuteScalar<int>("SELECT COUNT(DISTINCT ItemInv) FROM tblpos;")) { Owner = Window.GetWindow(this) };
                buyApp.ShowDialog();
                // The sale goes on only if BuyApp leaves its Continue button enabled.
                if (!buyApp.btnContinue.IsEnabled)
                    return;
            }

            // A blank customer is recorded as "-". The lookup by name then leaves ID and contact
            // empty unless a customer is named "-".
            string customer = string.IsNullOrWhiteSpace(txtCustomer.Text) ? "-" : txtCustomer.Text.Trim();
            string customerID = "", contact = "";
            DataTable found = DoSql.ExecuteReader($"SELECT * FROM tblcustomers WHERE Name='{Inventory.Inventory.EscapeSql(customer)}';");
            if (found != null && found.Rows.Count > 0)
            {
                customerID = found.Rows[0]["Id"].ToString();
                contact = found.Rows[0]["Mobile"].ToString();
            }

            List<newItem> items = dgInvoice.Items.OfType<newItem>().ToList();
            foreach (newItem item in items)
            {
                item.ItemCustomerID = customerID;
                // Lines of a sale without a named customer get a null name, though the header
                // keeps "-".
                item.ItemCustomerName = customer == "-" ? null : customer;
            }

            DateTime now = DateTime.Now;
            // The next number is one above the largest InvID, or 1 on an empty table.
            int next = DoSql.ExecuteScalar<int>("SELECT IFNULL(MAX(InvID), 0) FROM tblposmain;") + 1;
            // Branch 2 and next 57 give "I002-yyMMdd-00057", with today's date in the middle;
            // DefaultBranch must hold a whole number. InvTotalPrice is price less discount, InvNet
            // alone carries the currency symbol, and InvTotalCost sums cost times quantity over
            // the lines.
            var invoice = new MainInvoice
            {
                InvNo = string.Format("I{0:000}-{1}-{2:00000}", int.Parse(Properties.Settings.Default.DefaultBranch), now.ToString("yyMMdd"), next),
                InvDate = now.ToString("yyyy-MM-dd"),
                InvTime = now.ToString("HH:mm:ss"),
                InvQtySold = items.Sum(i => i.ItemQty).ToString(),
                InvPrice = totalPrice.ToString("0.00"),
                InvTotalPrice = (totalPrice - totalDiscount).ToString("0.00"),
                InvDiscount = totalDiscount.ToString("0.00"),
                InvTax = totalTax.ToString("0.00"),
                InvNet = MainWindow.Currency + " " + totalNet.ToString("0.00"),
                InvTotalCost = items.Sum(i => i.ItemCost * i.ItemQty).ToString("0.00"),
                InvCustomerName = customer,
                InvCustomerContact = contact,
                InvCreatedBy = MainWindow.ActiveUser
            };
            new ConfirmIssueInvoice(this, invoice, items) { Owner = Window.GetWindow(this) }.ShowDialog();
        }
    }
}
