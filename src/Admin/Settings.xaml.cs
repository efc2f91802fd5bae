/*
 * Edits the shop-wide settings kept in tblsettings (rows 1 to 5: currency, days allowed for
 * refunds, tax, discount and markup) and the QR encoding choice kept in the user settings.
 * Page_Loaded fills the text boxes from the table, seeding it when empty, and snapshots the loaded
 * text. Each LostFocus handler compares a box with its snapshot and raises a dirty flag. The three
 * Apply buttons confirm with the user and then write only the flagged values. Tax, discount and
 * markup writes then recompute every tblinventory row through UpdateInventory.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HandyControl.Controls;
using HandyControl.Data;
using ValbeRio.QRCodes;
using MessageBox = System.Windows.MessageBox;

namespace ValbeRio.Admin
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Page
    
    {
        /// <summary>
        /// Dirty flags, one per setting, raised by the LostFocus handlers and read by the Apply
        /// handlers and UpdateInventory. They are cleared only after the matching apply finishes
        /// without throwing.
        /// </summary>
        bool maxDays = false;
        bool currency = false;
        bool tax = false;
        bool discount = false;
        bool markup = false;

        /// <summary>
        /// Text of each box as it stood at the end of Page_Loaded. These are assigned only there
        /// and serve as the baseline for the dirty checks.
        /// </summary>
        string strMaxDay, strCurrency, strTax,
            strDiscount, strMarkup;

        public Settings()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Any difference from the loaded text leaves the flag set and shows the unsaved-changes
        /// panel, even if the original is later typed back. The other four LostFocus handlers work
        /// the same way.
        /// </summary>
        private void txtMaxDaysToRefund_LostFocus(object sender, RoutedEventArgs e)
        {


            if (txtMaxDaysToRefund.Text != strMaxDay)
            {
                maxDays = true;
                stackSaved.Visibility = Visibility.Visible;
            }
        }

        private void txtCurrency_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtCurrency.Text != strCurrency)
            {
                currency = true;
                stackSaved.Visibility = Visibility.Visible;
            }
        }

        private void txtTax_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTax.Text != strTax)
            {
                tax = true;
                stackSaved.Visibility = Visibility.Visible;
            }
        }

        private void txtDiscount_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtDiscount.Text != strDiscount)
            {
                discount = true;
                stackSaved.Visibility = Visibility.Visible;
            }
        }

        private void txtMarkup_LostFocus(object sender, RoutedEventArgs e)
        {



            if (txtMarkup.Text != strMarkup)
            {
                markup = true;
                stackSaved.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Writes the refund limit to SettingInt of row 2. int.Parse throws on empty or non-numeric
        /// text; the error is shown and rethrown, so btnApplyGeneral_Click skips the remaining
        /// writes, its success toast and the flag reset.
        /// </summary>
        private void MaxDaysToRefund()
        {
            try
            {
                int maxdays = int.Parse(txtMaxDaysToRefund.Text);
                DoSql.ExecuteNonQuery($"UPDATE tblsettings SET SettingInt={maxdays} WHERE SettingsID=2;");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }

        }
        /// <summary>
        /// Stores the currency text in SettingValue of row 1, doubling single quotes so the text
        /// stays one SQL string literal. Unlike the other writers it does not rethrow, so after a
        /// failure the general apply carries on with markup and still reports success.
        /// </summary>
        private void Currency()
        {
            try
            {
                DoSql.ExecuteNonQuery("UPDATE tblsettings SET SettingValue='" + txtCurrency.Text.Replace("'", "''") + "' WHERE SettingsID=1");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        /// <summary>
        /// Turns the percent text into a fraction for SettingPercent of row 3: "7.5%" gives 7.5,
        /// and 0.075 is written with invariant formatting so the decimal point holds in any
        /// culture. The box is then rewritten with the % format, which multiplies back by 100 and
        /// shows "7.5%". UpdateInventory must run while the tax flag is still set, which holds
        /// because the click handler clears it only afterwards.
        /// </summary>
        private void Tax()
        {
            try
            {
                // Set Value to Sql DB.
                double _tax = double.Parse(txtTax.Text.Replace("%", "")) / 100;
                DoSql.ExecuteNonQuery(FormattableString.Invariant($"UPDATE tblsettings SET SettingPercent='{_tax}' WHERE SettingsID= 3;"));
                txtTax.Text = _tax.ToString("0.##########%");

                UpdateInventory();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }
        /// <summary>
        /// Follows the same percent-to-fraction path as Tax, for row 5. Because the markup flag is
        /// set, UpdateInventory first reprices every item from its cost and then recomputes net
        /// sales.
        /// </summary>
        private void Markup()
        {
            try
            {

                // Set Value to Sql DB.
                double _markup = double.Parse(txtMarkup.Text.Replace("%", "")) / 100;
                DoSql.ExecuteNonQuery(FormattableString.Invariant($"UPDATE tblsettings SET SettingPercent='{_markup}' WHERE SettingsID=5;"));
                txtMarkup.Text = _markup.ToString("0.##########%");


                UpdateInventory();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }
        /// <summary>
        /// Follows the same percent-to-fraction path as Tax, for row 4, then runs the inventory
        /// recompute while the discount flag is still set.
        /// </summary>
        private void Discount()
        {
            try
            {
         
                // Set Value to Sql DB.
                double _discount = double.Parse(txtDiscount.Text.Replace("%", "")) / 100;
                DoSql.ExecuteNonQuery(FormattableString.Invariant($"UPDATE tblsettings SET SettingPercent='{_discount}' WHERE SettingsID=4;"));
                txtDiscount.Text = _discount.ToString("0.##########%");

                UpdateInventory();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }
        }

        /// <summary>
        /// Only the refund, currency and markup boxes are checked for empty text. The writes run in
        /// that order inside one try, so a throwing writer stops the ones after it and keeps all
        /// three flags set for the next attempt.
        /// </summary>
        private void btnApplyGeneral_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMaxDaysToRefund.Text) ||
               string.IsNullOrEmpty(txtCurrency.Text) || string.IsNullOrEmpty(txtMarkup.Text)) ///check all fields before submit
            {
                mbx msg = new mbx();
                msg.ShowMessage("Fields are required!", "Admin Settings", mbx.buttons.Ok);
            }
            else
            {
                try
                {
                    if (Dialogs.MyMessageBox.Show("This will apply the current general settings to all products." +
                            "\nContinue?", "General settings", "question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            if(maxDays)
                                 MaxDaysToRefund();
                            if(currency)
                                Currency();
                            if(markup)
                                Markup();
                            maxDays = false;
                            currency = false;
                            markup = false;
                    
                            Growl.Success(new GrowlInfo
                            {
                                Message = "Settings have been successfully applied.",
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
                    Dialogs.MyMessageBox.Show(ex.Message, "Admin settings", "error", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Discount has its own button. If the box was not edited since loading, nothing is
        /// written, but the success toast still appears.
        /// </summary>
        private void btnApplyDiscount_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtDiscount.Text)) ///check all fields before submit
            {
                mbx msg = new mbx();
                msg.ShowMessage("Discount Field is required!", "Admin Settings", mbx.buttons.Ok);
            }
            else
            {
                try
                {
                    if (Dialogs.MyMessageBox.Show("This will apply the new discount rate to all products." +
                          "\nContinue?", "General settings", "question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            if (discount)
                                Discount();
                            discount = false;
                            Growl.Success(new GrowlInfo
                            {
                                Message = "New discount rate has been successfully applied to all products.",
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
                    Dialogs.MyMessageBox.Show(ex.Message, "Admin settings", "error", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Mirrors the discount button for the tax rate; an empty box is refused before the
        /// confirmation dialog.
        /// </summary>
        private void btnApplyTax_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtTax.Text)) ///check all fields before submit
            {
                mbx msg = new mbx();
                msg.ShowMessage("Tax field is required!", "Admin Settings", mbx.buttons.Ok);
            }
            else
            {
                try
                {
                    if (Dialogs.MyMessageBox.Show("This will apply the new tax rate to all products." +
                            "\nContinue?", "General settings", "question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            if (tax)
                                Tax();
                            tax = false;
                            Growl.Success(new GrowlInfo
                            {
                                Message = "New tax rate has been successfully applied to all products.",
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
                    Dialogs.MyMessageBox.Show(ex.Message, "Admin settings", "error", MessageBoxButton.OK);
                }
            }
            
        }

        /// <summary>
        /// Maps the combo position to the encoding name stored in the user settings. Any index
        /// outside 0 to 3, such as -1 when nothing is selected, falls back to SignedBase64. This
        /// order must match both the combo items and the inverse switch in Page_Loaded.
        /// </summary>
        private void btnApplyQR_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                switch (cmbQRCode.SelectedIndex)
                {
                    case 0:
                        Properties.Settings.Default.EncodingType = "ClearText";
                        break;
                    case 1:
                        Properties.Settings.Default.EncodingType = "Base64";
                        break;
                    case 2:
                        Properties.Settings.Default.EncodingType = "SignedBase64";
                        break;
                    case 3:
                        Properties.Settings.Default.EncodingType = "TlvBase64";
                        break;
                    default:
                        Properties.Settings.Default.EncodingType = "SignedBase64";
                        break;
                }
                // Save persists the value so the choice survives a restart; without it the change
                // would last only for this run.
                Properties.Settings.Default.Save();
                Growl.Success(new GrowlInfo
                {
                    Message = "QR Code Setting has been successfully applied.",
                    WaitTime = 3
                });
            }
            catch (Exception ex)
            {
                Dialogs.MyMessageBox.Show(ex.Message, "Admin settings", "error", MessageBoxButton.OK);
            }
        }

        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            QrVerifyWindow qr = new QrVerifyWindow();
            qr.ShowDialog();
        }


        private void btnVerifyZATCA_Click(object sender, RoutedEventArgs e)
        {
            QrVerifyZatca qr = new QrVerifyZatca();
            qr.ShowDialog();
        }

        /// <summary>
        /// Lets through only the top-row digits, keypad digits and Backspace. Marking every other
        /// key handled stops it reaching the box, which also swallows Tab, Delete and the arrow
        /// keys while this box has focus.
        /// </summary>
        private void txtMaxDaysToRefund_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            if ((key >= Key.D0 && key <= Key.D9) ||
                (key >= Key.NumPad0 && key <= Key.NumPad9) ||
                key == Key.Back)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Restores the QR choice, then loads the five settings rows, and finally snapshots the box
        /// texts for the dirty checks.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            switch (ValbeRio.Properties.Settings.Default.EncodingType)
            {
                case "ClearText":
                    cmbQRCode.SelectedIndex = 0;
                    break;
                case "Base64":
                    cmbQRCode.SelectedIndex = 1;
                    break;
                case "SignedBase64":
                    cmbQRCode.SelectedIndex = 2;
                    break;
                case "TlvBase64":
                    cmbQRCode.SelectedIndex = 3;
                    break;
                default:
                    cmbQRCode.SelectedIndex = 2; //signedbase64 default after new install
                    break;
            }


            try
            {
                DataTable dt = DoSql.ExecuteReader("SELECT * FROM tblsettings;");

                //add rows if empty
                if (dt.Rows.Count < 1 && dt != null)
                {
                    // An empty table is seeded with rows 1 to 5 holding zero values and $ as the
                    // currency. The boxes get matching text so the snapshots agree with the
                    // database.
                    string sql = "SettingsID, SettingName, SettingInt, SettingPercent, SettingValue";
                    DoSql.ExecuteNonQuery("INSERT INTO tblsettings (" + sql + ") VALUES (1, 'Currency', 0, 0, '$');");
                    DoSql.ExecuteNonQuery("INSERT INTO tblsettings (" + sql + ") VALUES (2, 'MaxDaysToRefund', 0, 0, 'N');");
                    DoSql.ExecuteNonQuery("INSERT INTO tblsettings (" + sql + ") VALUES (3, 'Tax', 0, 0, 'N');");
                    DoSql.ExecuteNonQuery("INSERT INTO tblsettings (" + sql + ") VALUES (4, 'Discount', 0, 0, 'N');");
                    DoSql.ExecuteNonQuery("INSERT INTO tblsettings (" + sql + ") VALUES (5, 'Markup', 0, 0, 'N');");
                    txtCurrency.Text = "$";
                    txtMaxDaysToRefund.Text = "0";
                    txtTax.Text = "0%";
                    txtDiscount.Text = "0%";
                    txtMarkup.Text = "0%";

                }
                else
                {
                    // Rows are read by position, not by ID, so Select is expected to return rows 1
                    // to 5 in ID order. Fewer than five rows raise an index error, and a
                    // SettingPercent value that is not a double raises a cast error; both end in
                    // the message box below.
                    DataRow[] foundRows;
                    foundRows = dt.Select("SettingsID > 0");

                    txtCurrency.Text = foundRows[0]["SettingValue"].ToString();
                    txtMaxDaysToRefund.Text = foundRows[1]["SettingInt"].ToString();
                    // A stored fraction of 0.25 is shown as "25%", the reverse of the conversion
                    // in Tax.
                    txtTax.Text = (((double)foundRows[2]["SettingPercent"]) * 100).ToString() + "%";
                    txtDiscount.Text = (((double)foundRows[3]["SettingPercent"]) * 100).ToString() + "%";
                    txtMarkup.Text = (((double)foundRows[4]["SettingPercent"]) * 100).ToString() + "%";
                }

            }
            catch (Exception ex)
            {
                // The error is reported but not rethrown, so the snapshots below are still taken
                // from whatever text the boxes hold.
                MessageBox.Show("Error: " + ex.Message, "Admin", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            //Load Settings
            strMaxDay = txtMaxDaysToRefund.Text;
            strCurrency = txtCurrency.Text;
            strTax = txtTax.Text;
            strDiscount = txtDiscount.Text;
            strMarkup = txtMarkup.Text;
        }
        /// <summary>
        /// Recomputes net sales and the stored discount and tax fractions for every inventory row,
        /// and returns early when none of the three flags is set. With markup flagged, prices are
        /// first rebuilt from cost, and the inventory is read afterwards so the new prices feed the
        /// net sales. Rates come from the box texts with % stripped, as whole percentages.
        /// </summary>
        private void UpdateInventory()
        {
            if(markup)
                 UpdateDefaultMarkup();

            if (!discount && !tax && !markup) return;

                DataTable dt = DoSql.ExecuteReader("SELECT * FROM tblinventory");
            string _itemUPC;
            double _itemPrice = 0;

            double _discount =double.Parse(txtDiscount.Text.Replace("%", ""));
            double _tax =double.Parse( txtTax.Text.Replace("%", ""));
            // The wait cursor is cleared in finally, so a failure inside the loop cannot leave it
            // showing.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                foreach (DataRow row in dt.Rows)
                {
                    _itemUPC = row["ItemUPC"].ToString();
                    // ItemPrice and ItemTaxCode are parsed from their text form. A null or
                    // non-numeric value throws and ends the loop, leaving the rows before it
                    // already updated.
                    _itemPrice =double.Parse( row["ItemPrice"].ToString());
                    int _taxCode = int.Parse(row["ItemTaxCode"].ToString());

                    // For price 100, discount 10 and tax 5, the discount is 10, tax on the
                    // discounted 90 is 4.5, and net is 94.5. Items whose tax code is not 1 get no
                    // tax, so their net is 90. The stored rates are fractions, 0.1 and 0.05.
                    double discountValue = _itemPrice * _discount / 100;
                    double taxValue = _taxCode == 1 ? (_itemPrice - discountValue) * _tax / 100 : 0;
                    double netSalesValue = _itemPrice - discountValue + taxValue;

                    DoSql.ExecuteNonQuery(FormattableString.Invariant($"UPDATE tblinventory SET ItemNetSales= {netSalesValue}, ItemDiscount= {(_discount / 100)}, ItemTax={(_tax / 100)} WHERE ItemUPC='{_itemUPC.Replace("'", "''")}';"));

                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
       
        }
        /// <summary>
        /// Sets each item's ItemPrice to its ItemCost plus the markup percentage from the box: cost
        /// 80 at 25% gives 80 + 20 = 100. Each row is matched by UPC, with single quotes doubled.
        /// </summary>
        private void UpdateDefaultMarkup()
        {
            DataTable dt = DoSql.ExecuteReader("SELECT * FROM tblinventory;");
            double markup = double.Parse(txtMarkup.Text.Replace("%", ""));

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                foreach (DataRow row in dt.Rows)
                {
                    double price = double.Parse(row["ItemCost"].ToString());
                    double newPrice = price + (price * markup / 100);

                    DoSql.ExecuteNonQuery(FormattableString.Invariant($"UPDATE tblinventory SET ItemPrice= {newPrice} WHERE ItemUPC='{row["ItemUPC"].ToString().Replace("'", "''")}';"));
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
