/*
 * Edits one inventory item. On "Update" the form is filled from the passed item and saved with an
 * UPDATE keyed by UPC. Otherwise it starts blank with the default tax and discount from
 * tblsettings, and saves with an INSERT after checking for a duplicate UPC. Percentages are typed
 * as "25%" and stored as fractions, and the net sales price shown while typing is the one saved.
 * Saving or going back reloads the owner Inventory page before returning to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Controls;
using HandyControl.Data;

namespace ValbeRio.Inventory
{
    /// <summary>
    /// Adds a new item to tblinventory or updates the one chosen on the Inventory page, then goes back to it reloaded.
    /// </summary>
    public partial class AddToInventory : Page
    {
        private readonly Inventory owner;
        private readonly CurrentItems item;

        public AddToInventory(Inventory owner, List<CurrentItems> items)
        {
            InitializeComponent();
            this.owner = owner;
            // Only the first element is used; an empty list throws here.
            item = items[0];
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (item.loadFor == "Update")
            {
                txtTitle.Text = item.title;
                btnSave.Content = item.buttonName;
                txtCode.Text = item.ItemCode;
                txtUPC.Text = item.ItemUPC;
                // UPC is the key of the UPDATE, so it cannot change while editing.
                txtUPC.IsReadOnly = true;
                txtDescription.Text = item.ItemDescription;
                txtAttribute.Text = item.ItemAttribute;
                txtSize.Text = item.ItemSize;
                txtQty.Text = item.ItemQty;
                txtCost.Text = item.ItemCost;
                txtPrice.Text = item.ItemPrice;
                txtDiscount.Text = item.ItemDiscount;
                txtTax.Text = item.ItemTax;
                txtVendor.Text = item.ItemVendorName;
                chkTaxable.IsChecked = item.ItemTaxCode;
            }
            else
            {
                // the admin settings' default discount (row 4) and tax (row 3)
                DataTable settings = DoSql.ExecuteReader("SELECT * FROM tblsettings ORDER BY SettingsID;");
                // Both defaults need at least four settings rows, else both show "0%"; a stored
                // 0.25 shows as "25%".
                txtTax.Text = settings != null && settings.Rows.Count > 3 ? double.Parse(settings.Rows[2]["SettingPercent"].ToString()) * 100 + "%" : "0%";
                txtDiscount.Text = settings != null && settings.Rows.Count > 3 ? double.Parse(settings.Rows[3]["SettingPercent"].ToString()) * 100 + "%" : "0%";
                chkTaxable.IsChecked = true;
            }
            Recalculate(sender, e);
        }

        /// <summary>
        /// Strips "%" and reads the rest as a percent: "25%" or "25" gives 0.25, while text that
        /// does not parse gives 0.
        /// </summary>
        private static double Percent(string text) => double.TryParse(text.Replace("%", "").Trim(), out double value) ? value / 100 : 0;

        /// <summary>The net sales price, as the admin settings compute it: price less discount, plus tax on the discounted price when taxable.</summary>
        private Calculations Prices() => new Calculations
        {
            Qty = 1,
            Price = double.TryParse(txtPrice?.Text, out double price) ? price : 0,
            Discount = Percent(txtDiscount?.Text ?? ""),
            Tax = chkTaxable?.IsChecked == true ? Percent(txtTax?.Text ?? "") : 0
        };

        private void Recalculate(object sender, RoutedEventArgs e)
        {
            // The null check covers calls made before the form's controls exist, as the
            // null-conditional reads in Prices do.
            if (txtNetSales != null)
                txtNetSales.Text = "Net sales price: " + MainWindow.Currency + " " + Prices().NetPrice().ToString("N2");
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Code, attribute and size may stay empty; quantity must be a whole number.
            if (string.IsNullOrWhiteSpace(txtUPC.Text) || string.IsNullOrWhiteSpace(txtDescription.Text) || string.IsNullOrWhiteSpace(txtVendor.Text) ||
                !int.TryParse(txtQty.Text, out int qty) || !double.TryParse(txtCost.Text, out double cost) || !double.TryParse(txtPrice.Text, out double price))
            {
                Growl.Warning(new GrowlInfo { Message = "UPC, description, vendor, quantity, cost and price are required.", WaitTime = 3 });
                return;
            }
            Calculations prices = Prices();
            // Discount comes from Prices, so it is the parsed fraction. Tax is saved from the box
            // even when Taxable is unchecked, though the net price then ignores it. ItemNetSales
            // is for one unit, since Prices uses Qty = 1.
            string values = $"ItemCode='{Sql(txtCode.Text)}', ItemDescription='{Sql(txtDescription.Text)}', ItemAttribute='{Sql(txtAttribute.Text)}', " +
                            $"ItemSize='{Sql(txtSize.Text)}', ItemQty={qty}, ItemCost={cost}, ItemPrice={price}, ItemDiscount={prices.Discount}, " +
                            $"ItemTaxCode={(chkTaxable.IsChecked == true ? 1 : 0)}, ItemTax={Percent(txtTax.Text)}, ItemNetSales={prices.NetPrice()}, ItemVendorName='{Sql(txtVendor.Text)}'";
            if (item.loadFor == "Update")
            {
                DoSql.ExecuteNonQuery($"UPDATE tblinventory SET {values} WHERE ItemUPC='{Sql(txtUPC.Text)}';");
            }
            else
            {
                // A new item whose UPC already exists is refused without writing anything.
                if (DoSql.ExecuteScalar<int>($"SELECT COUNT(*) FROM tblinventory WHERE ItemUPC='{Sql(txtUPC.Text)}';") > 0)
                {
                    Growl.Warning(new GrowlInfo { Message = $"UPC {txtUPC.Text} is already in the inventory.", WaitTime = 3 });
                    return;
                }
                DoSql.ExecuteNonQuery("INSERT INTO tblinventory (ItemCode, ItemUPC, ItemDescription, ItemAttribute, ItemSize, ItemQty, ItemCost, ItemPrice, " +
                    "ItemDiscount, ItemTaxCode, ItemTax, ItemNetSales, ItemVendorName) VALUES " +
                    $"('{Sql(txtCode.Text)}', '{Sql(txtUPC.Text)}', '{Sql(txtDescription.Text)}', '{Sql(txtAttribute.Text)}', '{Sql(txtSize.Text)}', {qty}, {cost}, {price}, " +
                    $"{prices.Discount}, {(chkTaxable.IsChecked == true ? 1 : 0)}, {Percent(txtTax.Text)}, {prices.NetPrice()}, '{Sql(txtVendor.Text)}');");
            }
            Growl.Success(new GrowlInfo { Message = "Operation completed successfully.", WaitTime = 3 });
            // Goes back the same way the Back button does, so the Inventory page is reloaded.
            btnBack_Click(sender, e);
        }

        /// <summary>
        /// Trims before escaping, so saved text has no leading or trailing spaces.
        /// </summary>
        private static string Sql(string value) => Inventory.EscapeSql(value.Trim());

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Reloads first so the list already shows the change when the page reappears.
            owner.LoadData();
            NavigationService.GoBack();
        }
    }
}
