/*
 * Finalizes a point-of-sale invoice in a WPF window. It shows the totals from a MainInvoice and
 * lets the cashier apply refund vouchers, split payment across forms of payment (FOP) and enter a
 * payback amount, keeping the residual (net minus vouchers minus FOP total) up to date. Confirming
 * by button or F12 checks that the residual is zero when FOP rows exist, builds a payment summary
 * string, inserts a header row into tblposmain and one row per item into tblpos, and updates each
 * applied voucher in tblrefundvouchers. It then locks the inputs, calls ClearInvoice on the PO
 * window, prints on thermal or letter paper, and prints a slip for each voucher left open. The
 * invoiceSaved flag turns later confirmations into reprints only, and a 300-second timer closes
 * the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ValbeRio
{
    public partial class ConfirmIssueInvoice : Window
    {
        /// <summary>
        /// Calling window; its UPC box gets focus back on cancel, and its ClearInvoice is called
        /// before printing.
        /// </summary>
        private PO po;
        /// <summary>
        /// Invoice header whose string fields are displayed on load and parsed into the tblposmain
        /// insert.
        /// </summary>
        private MainInvoice m;
        /// <summary>
        /// Line items handed in by the caller, each written as one tblpos row on save.
        /// </summary>
        private List<newItem> Item { get; set; }
        /// <summary>
        /// Vouchers applied so far, bound to dgVouchers and summed into voucherAmount;
        /// btnApply_Click rejects a voucher number already in this list.
        /// </summary>
        private List<VoucherList> vList = new List<VoucherList>();
        /// <summary>
        /// Set after the database writes so that repeated clicks or F12 presses in this window skip
        /// saving and only reprint.
        /// </summary>
        private bool invoiceSaved;

        /// <summary>
        /// Payment summary stored in InvFOP and passed to thermal printing; it starts as the
        /// default FOP name and is rebuilt from dgFOP on save.
        /// </summary>
        private string FopString;
        /// <summary>
        /// Sum of vAmount over vList, recomputed whenever a voucher is added or removed.
        /// </summary>
        private double voucherAmount;

        //insert invoice and items to db, fops to tblPosMain
        public ConfirmIssueInvoice(PO po, MainInvoice mainInvoice, List<newItem> items)
        {
            InitializeComponent();
            this.po = po;
            m = mainInvoice;
            Item = items;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // Focus goes back to the PO window's UPC box after this window closes.
            po.txtUPC.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A parse failure here, such as a non-numeric InvNet or a stored Fop setting that is
            // not an integer, is swallowed and leaves the remaining fields unset and the close
            // timer not started.
            try
            {
                txtInvoiceNo.Text = m.InvNo;
                txtCustomer.Text = m.InvCustomerName;
                txtTotalPrice.Text = MainWindow.Currency + " " + m.InvPrice;
                txtTotalDiscounts.Text = MainWindow.Currency + " " + m.InvDiscount;
                txtTotalTaxes.Text = MainWindow.Currency + " " + m.InvTax;

                txtVoucherAmount.Text = MainWindow.Currency + " 0.00";
                txtPayBack.Text = MainWindow.Currency + " 0.00";

                // The currency prefix is stripped and the value reformatted to two decimals, e.g.
                // with Currency "$" an InvNet of "$ 12.5" shows "$ 12.50"; txtTotalNet stays fixed
                // while txtNet is the working net that vouchers and payback change.
                txtTotalNet.Text = MainWindow.Currency + " " + double.Parse(m.InvNet.Replace(MainWindow.Currency, "").Trim()).ToString("0.00");
                txtNet.Text = MainWindow.Currency + " " + double.Parse(m.InvNet.Replace(MainWindow.Currency, "").Trim()).ToString("0.00");

                // Restores the default payment form index saved by btnSetDefault_Click.
                lstFOP.SelectedIndex = int.Parse(Properties.Settings.Default.Fop);
                txtUserName.Text = "Created by: " + m.InvCreatedBy + ".";
                txtNote.Text = m.InvCustomerName == "-" ? "Note: Customer name is missing!" : "Ok to issue.";

                FopString = lstFOP.Text;

                // With no FOP rows, SumOfFOP zeroes the totals and CalResidual then sets the
                // residual to the full net.
                SumOfFOP();
                CalResidual();
                txtVoucher.Focus();
                StartCloseTimer();
            }
            catch (Exception)
            {

            }

        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            if (!invoiceSaved)
            {
                // Split payments must add up exactly: a residual other than 0 (compared after N2
                // formatting) blocks the save. With no FOP rows this check is skipped, and a
                // single row is created below.
                if (dgFOP.Items.Count > 0 && double.Parse(txtTotalFOPResidual.Text) != 0)
                {
                    mbx mb = new mbx();
                    mb.ShowMessage("FOP Amount is either greater or less than the net amount!", "Form of Payments",
                        mbx.buttons.Ok);
                    return;
                }

                //zero or null fop and vouchers
                if (dgFOP.Items.Count == 0)
                {
                    // With no split payment, one row of the default FOP is added. Its amount is
                    // net minus vouchers when that is not negative (net 100, vouchers 30 gives
                    // 70); otherwise the payback value is used, negated below when positive (net
                    // 50, voucher 80, payback 30 gives a row of -30).
                    double net = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "").Trim());
                    double vou = double.Parse(txtVoucherAmount.Text.Replace(MainWindow.Currency, "").Trim());
                    double payback = net - vou < 0 ? double.Parse(txtPayBack.Text.Replace(MainWindow.Currency, "").Trim()) : net - vou;

                    // btnRemove_Click can leave the payback box empty, so it is reset before being
                    // parsed.
                    if (string.IsNullOrEmpty(txtPayBack.Text))
                    {
                        txtPayBack.Text = MainWindow.Currency + " 0.00";
                    }

                    if (double.Parse(txtPayBack.Text.Replace(MainWindow.Currency, "").Trim()) > 0)
                    {
                        payback = payback * -1;
                    }

                    dgFOP.Items.Add(new FOP()
                    {
                        fop = lstFOP.Text,
                        amount = payback
                    });

                    SumOfFOP();
                }

                if (dgFOP.Items.Count > 0)
                {
                    // Builds "name: amount, " pairs and trims the trailing comma and space, e.g.
                    // rows Cash 40 and Card 30 give "Cash: 40, Card: 30".
                    FopString = "";
                    foreach (FOP item in dgFOP.Items)
                    {
                        FopString += string.Format("{0}: {1}, ", item.fop, item.amount);
                    }
                    FopString = FopString.Substring(0, FopString.Length - 2);
                }

                // A positive voucher total is appended in N2 form, e.g. ", Vouchers: 30.00".
                if (dgVouchers.Items.Count > 0)
                {
                    double totalAmoutOfVouchers = 0;
                    foreach (VoucherList voucherN in dgVouchers.Items)
                    {
                        totalAmoutOfVouchers = totalAmoutOfVouchers + voucherN.vAmount;
                    }

                    if (totalAmoutOfVouchers > 0)
                    {
                        FopString = FopString + ", Vouchers: " + totalAmoutOfVouchers.ToString("N2");
                    }
                }

                // Long FOP names are shortened in the stored and printed summary.
                FopString = FopString.Replace("Cash On Delivery", "COD");
                FopString = FopString.Replace("Electronic Bank Transfer", "EBT");
                FopString = FopString.Replace("Other Form of Payments", "Other FOP");

                //save to db

                DateTime dNow = DateTime.Now;

                // InvDate comes from the current clock, while InvTime comes from the invoice. The
                // currency prefix is stripped from totals before parsing, and single quotes in
                // free-text values are doubled before being placed in the SQL text.
                string colMain = "InvNo, InvDate, InvTime, InvQtySold, InvPrice, InvTotalPrice, InvDiscount, InvTax, InvNet, InvTotalCost, InvCustomerName, InvCustomerContact, InvCreatedBy, InvRefundVoucher, InvRefundVoucherAmount, InvFOP";
                string valM = $"'{m.InvNo}', '{dNow.ToString(@"yyyy-MM-dd")}', '{m.InvTime}', {int.Parse(m.InvQtySold)}, {double.Parse(m.InvPrice)}, {double.Parse(m.InvTotalPrice.Replace(MainWindow.Currency,"").Trim())}, ";
                valM += $"{double.Parse(m.InvDiscount)}, {double.Parse(m.InvTax)}, {double.Parse(m.InvNet.Replace(MainWindow.Currency, ""))}, {double.Parse(m.InvTotalCost)}, ";
                valM += $"'{m.InvCustomerName.Replace("'", "''")}', '{m.InvCustomerContact.Replace("'", "''")}', '{m.InvCreatedBy}', '{txtVoucher.Text.Replace("'", "''")}', {txtVoucherAmount.Text.Replace(MainWindow.Currency, "").Trim()}, '{FopString}'";
                DoSql.ExecuteNonQuery("INSERT INTO tblposmain (" + colMain + ") VALUES (" + valM + ");");

                foreach (newItem item in Item)
                {
                    string col = "ItemInv, ItemDate, ItemCode, ItemUPC, ItemDescription, ItemAttribute, ItemSize, ItemQty, ItemRefundedQty, ItemCost, ItemPrice, ";
                    col += "ItemTotalPrice, ItemDiscount, ItemTaxCode, ItemTax, ItemNet, ItemCustomerID, ItemCustomerName, ItemVendorName";

                    string ItemDescription = item.ItemDescription.Replace("'", "''");
                    string attr = item.ItemAttribute.Replace("'", "''");
                    string size = item.ItemSize.Replace("'", "''");
                    // A null customer name stays null, and the interpolation below then writes it
                    // as an empty quoted string.
                    string customerName = item.ItemCustomerName == null ? null : item.ItemCustomerName.Replace("'", "''");
                    string vendorName = item.ItemVendor.Replace("'", "''");

                    string val = "'" + m.InvNo + "', '" + dNow.ToString(@"yyyy-MM-dd") + "', '" + item.ItemCode + "', '" + item.ItemUPC + "', '" + ItemDescription + "', ";
                    // ItemCost is sent as the SQL expression cost * qty, so the stored cost is the
                    // line total, e.g. cost 2.5 and qty 4 store 10.
                    val += $"'{attr}', '{size}', {item.ItemQty}, {item.ItemRefundedQty}, {item.ItemCost} * {item.ItemQty}, {item.ItemPrice}, ";
                    val += $"{item.ItemTotalPrice}, {item.ItemDiscount}, ";
                    val += $"{item.ItemTaxCode}, {item.ItemTax}, {item.ItemNetSales}, '{item.ItemCustomerID}', '{customerName}', '{vendorName}'";

                    DoSql.ExecuteNonQuery("INSERT INTO tblpos (" + col + ") VALUES (" + val + ");");
                }

                //update vouchers

                double totalNet = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "").Trim());
                if (string.IsNullOrEmpty(txtPayBack.Text))
                {
                    txtPayBack.Text = MainWindow.Currency + " 0.00";
                }

                double paybackAmount = double.Parse(txtPayBack.Text.Replace(MainWindow.Currency, "").Trim());

                // Amount the vouchers must cover: the net plus the typed payback. With one voucher
                // of 80 on a net of 50, a payback of 0 leaves 30 available with status O, while a
                // payback of 30 uses the voucher fully with status R.
                double newAmount = totalNet + paybackAmount;

                // Vouchers are consumed in the order they were applied, and each one lowers
                // newAmount by its full amount.
                foreach (VoucherList voucher in vList)
                {
                    if (newAmount >= voucher.vAmount)
                    {
                        voucher.vAvlAmount = 0;
                        voucher.vStatus = "R";
                    }
                    else
                    {
                        voucher.vAvlAmount = voucher.vAmount - newAmount;
                        voucher.vStatus = "O";
                    }

                    newAmount -= voucher.vAmount;
                    // Records the new balance and status, the active user, and the invoice number
                    // and date that used the voucher.
                    DoSql.ExecuteNonQuery($"UPDATE tblrefundvouchers SET AvlAmount = {voucher.vAvlAmount}, Status = '{voucher.vStatus}', ChangedBy = '{MainWindow.ActiveUser}', NewInvNo = '{m.InvNo}'," +
                                          " NewDate= '" + dNow.ToString("yyyy-MM-dd") + "' WHERE RefundVoucher = '" + voucher.vNo.Replace("'", "''") + "';");
                }

                invoiceSaved = true;
            }

            try
            {
                // Runs both after a first save and on reprint, so that nothing can change once the
                // invoice is stored.
                fopExpander.IsExpanded = false;
                dgExpander.IsExpanded = false;
                dgFOP.IsEnabled = false;
                lstMultiFOP.IsEnabled = false;
                txtFOPAmount.IsEnabled = false;
                btnAdd.IsEnabled = false;

                txtVoucher.IsEnabled = false;
                btnApply.IsEnabled = false;
                btnRemove.IsEnabled = false;
                dgVouchers.IsEnabled = false;

                dgVouchers.IsEnabled = false;

                // Further clicks on Yes skip the save block and only print again.
                btnYes.Content = "Re-Print Invoice";
                btnNo.Content = "Close";
                btnNo.Focus();

                //print invoice
                //print thermal needs FopString

                if (MainWindow.PaperSize == "Thermal")
                {
                    // Thermal printing needs FopString; on a reprint it still holds the summary
                    // that was saved.
                    POSales.PrintToThermal printToThermal = new POSales.PrintToThermal(m.InvNo, m.InvDate, FopString);
                    po.ClearInvoice();
                    printToThermal.Window_Loaded(sender, e);
                }
                else
                {
                    //print letter
                    POSales.PreviewInvoice preview = new POSales.PreviewInvoice(m.InvNo);
                    po.ClearInvoice();
                    preview.Main(sender, e);
                }

                //note; database is updated even if printing was not successful
                //print vouchers
                foreach (var voucher in vList)
                {
                    // Only vouchers with a remaining balance (status O) get a new slip showing
                    // vAvlAmount.
                    if (voucher.vStatus == "O")
                    {
                        string[] vDetails = new string[] {voucher.vCustomerName, voucher.invNo, voucher.vNo, voucher.vStatus};
                        Invoices.PrintVouchers p = new Invoices.PrintVouchers();
                        p.PrintVoucher(vDetails, voucher.vAvlAmount);
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void StartCloseTimer()
        {
            // Each call creates a separate timer; it is started once from Window_Loaded and closes
            // the window after five minutes whatever the user is doing.
            DispatcherTimer timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(300)
            };
            timer.Tick += TimerTick;
            timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // Stopping and detaching the handler makes the timer fire only once.
            DispatcherTimer timer = (DispatcherTimer) sender;
            timer.Stop();
            timer.Tick -= TimerTick;
            this.Close();
        }


        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtVoucher.Text))
            {
                return;
            }

            // The voucher total is about to change, so payback is reset before the working net is
            // recomputed.
            txtPayBack.Text = MainWindow.Currency + " 0.00";
            RecalculateNet(false);

            // RecalculateNet leaves txtNet negative when vouchers already exceed the net, e.g. net
            // 50 with vouchers of 60 shows -10, and no further voucher is then accepted.
            if (double.Parse(txtNet.Text.Replace(MainWindow.Currency, "").Trim()) < 0)
            {
                mbx mb = new mbx() {Height = 240};
                mb.ShowMessage("No vouchers are required for negative net amount.", "Invoices", mbx.buttons.Ok);
                return;
            }

            // The LIKE pattern has a leading wildcard only, so any open voucher whose number ends
            // with the typed text matches; just the first returned row is used.
            DataTable voucher = DoSql.ExecuteReader("SELECT * FROM tblrefundvouchers WHERE Status = 'O' AND RefundVoucher LIKE '%" + txtVoucher.Text.Replace("'", "''") + "';");
            if (voucher == null)
            {
                return;
            }
            // Filters the result for status O; an empty result means no open voucher matched,
            // which is reported below.
            if (voucher.Select("[Status] = 'O'").Length != 0)
            {
                // A voucher that is already applied is ignored and the input cleared.
                if (vList.Any(p => p.vNo == voucher.Rows[0]["RefundVoucher"].ToString()))
                {
                    txtVoucher.Clear();
                    return;
                }

                // vAmount and vAvlAmount both start as the voucher's current available amount; the
                // save later lowers vAvlAmount.
                vList.Add(new VoucherList()
                {
                    vCustomerName = voucher.Rows[0]["CustomerName"].ToString(),
                    vNo = voucher.Rows[0]["RefundVoucher"].ToString(),
                    invNo = voucher.Rows[0]["InvoiceNo"].ToString(),
                    vAmount = double.Parse(voucher.Rows[0]["AvlAmount"].ToString()),
                    vAvlAmount = double.Parse(voucher.Rows[0]["AvlAmount"].ToString())
                });

                // Clearing ItemsSource first makes the grid re-read the plain List after the
                // change.
                dgVouchers.ItemsSource = null;
                dgVouchers.ItemsSource = vList;

                voucherAmount = 0;
                foreach (VoucherList i in vList)
                {
                    voucherAmount += i.vAmount;
                }

                txtVoucher.Clear();
                txtVoucherAmount.Text = string.Format("{0} {1}", MainWindow.Currency, voucherAmount);

                double totalF = 0;
                if (dgFOP.Items.Count > 0)
                {
                    foreach (FOP fop in dgFOP.Items)
                    {
                        totalF += fop.amount;
                    }
                }

                // Working net is the fixed total net minus all vouchers, e.g. 100 - 30 = 70; it is
                // not rounded to two decimals here.
                double net = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "")) - voucherAmount;
                txtNet.Text = string.Format("{0} {1}", MainWindow.Currency, net);

                CalResidual();

                // A payback amount may only be typed when the vouchers exceed the net.
                if (net < 0)
                {
                    txtPayBack.IsEnabled = true;
                }
                else
                {
                    txtPayBack.IsEnabled = false;
                }
            }
            else
            {
                txtVoucher.Clear();
                MessageBox.Show("Voucher is either used or it doesn't exist.", "Invoices", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void CalResidual()
        {
            // Residual is net minus vouchers minus the FOP total in N2 form, e.g. 100 - 30 - 50
            // gives "20.00"; btnYes_Click requires it to be 0 when FOP rows exist.
            double net = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "").Trim());
            double vou = double.Parse(txtVoucherAmount.Text.Replace(MainWindow.Currency, "").Trim());
            double fop = double.Parse(txtTotalFOP.Text.Replace(MainWindow.Currency, "").Trim());
            txtTotalFOPResidual.Text = (net - vou - fop).ToString("N2");
        }
        
        private void txtVoucher_KeyDown(object sender, KeyEventArgs e)
        {
            // With the box empty, every key including Enter is ignored.
            if (string.IsNullOrEmpty(txtVoucher.Text))
            {
                return;
            }
            if (e.Key == Key.Return)
            {
                btnApply_Click(sender, e);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F12 acts as the Yes button, so after the save it reprints.
            if (e.Key == Key.F12)
            {
                btnYes_Click(sender, e);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Matches the exact number in txtVoucher, which selecting a grid row fills in;
            // btnApply_Click prevents duplicates, so at most one entry can match.
            VoucherList vou = vList.SingleOrDefault(x => x.vNo == this.txtVoucher.Text);
            if (vou != null)
            {
                vList.Remove(vou);
            }

            txtPayBack.Text = MainWindow.Currency + " 0.00";
            RecalculateNet(false);

            dgVouchers.ItemsSource = null;
            dgVouchers.ItemsSource = vList;

            voucherAmount = 0;
            foreach (VoucherList i in vList)
            {
                voucherAmount += i.vAmount;
            }

            txtVoucherAmount.Text = string.Format("{0} {1}", MainWindow.Currency, voucherAmount);
            double net = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "")) - voucherAmount;
            txtNet.Text = MainWindow.Currency + " " + net;

            // When the net is not negative, the payback box is disabled and emptied, and the
            // following RecalculateNet refills it with zero.
            if (net < 0)
            {
                txtPayBack.IsEnabled = true;
            }
            else
            {
                txtPayBack.IsEnabled = false;
                txtPayBack.Text = "";
            }

            // Recomputes the working net against the new voucher total.
            RecalculateNet(false);

            txtVoucher.Clear();

            CalResidual();
        }

        private void dgVouchers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VoucherList v = dgVouchers.SelectedItem as VoucherList;
            if (v != null)
            {
                // Copying the number into txtVoucher lets Remove and the Delete key act on the
                // selected row.
                txtVoucher.Text = v.vNo;
            }
        }

        private void dgVouchers_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                btnRemove_Click(sender, e);
            }
        }

        private void txtPayBack_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter validates the typed payback and warns when it is too large.
                RecalculateNet(true);
            }
        }

        private void RecalculateNet(bool ask)
        {
            // Computes the working net as total net minus vouchers plus payback, which must not go
            // above zero. With net 50 and vouchers 80, a payback of 20 shows -10, while a payback
            // of 40 gives 10 and is reset to 0.00, leaving txtNet unchanged. ask only controls
            // whether that warning is shown.
            if (string.IsNullOrEmpty(txtPayBack.Text))
            {
                txtPayBack.Text = MainWindow.Currency + " 0.00";
            }

            double net = double.Parse(txtTotalNet.Text.Replace(MainWindow.Currency, "").Trim());
            double vou = double.Parse(txtVoucherAmount.Text.Replace(MainWindow.Currency, "").Trim());

            try
            {
                double payback = double.Parse(txtPayBack.Text.Replace(MainWindow.Currency, "").Trim());
                // Normalizes the box so it always carries the currency prefix.
                txtPayBack.Text = MainWindow.Currency + " " + txtPayBack.Text.Replace(MainWindow.Currency, "").Trim();
                double calNet = net - vou + payback;

                if (calNet > 0)
                {
                    if (ask)
                    {
                        mbx mb = new mbx();
                        mb.ShowMessage("Payback amount is greater than the residual amount", "Invoices", mbx.buttons.Ok);
                    }

                    txtPayBack.Text = MainWindow.Currency + " 0.00";
                }
                else
                {
                    txtNet.Text = MainWindow.Currency + " " + calNet.ToString("0.00");
                }
            }
            catch (Exception exception)
            {
                // An unparsable payback is reported, reset to zero, and the net falls back to net
                // minus vouchers.
                mbx mb = new mbx();
                mb.ShowMessage(exception.Message, "Invoices", mbx.buttons.Ok);
                txtPayBack.Text = MainWindow.Currency + " 0.00";
                txtNet.Text = string.Format("{0} {1}", MainWindow.Currency, (net - vou));
            }
            finally
            {
                // The text was replaced above, so the caret is moved to the end for further
                // typing.
                txtPayBack.CaretIndex = txtPayBack.Text.Length;
                txtPayBack.ScrollToEnd();
            }
        }

        private void txtPayBack_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // If text is selected, the box is cleared and the keystroke passes without the check.
            if (txtPayBack.SelectionLength > 0)
            {
                txtPayBack.Clear();
                return;
            }
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            // The text as it would be after the insertion must be digits with at most one dot:
            // "12.5", ".5" and "12." pass, while "1.2.3" or a letter is blocked.
            e.Handled = !re.IsMatch(((TextBox)sender).Text.Insert(((TextBox) sender).SelectionStart, e.Text));
        }

        private void btnSetDefault_Click(object sender, RoutedEventArgs e)
        {
            int fopIndex = lstFOP.SelectedIndex;
            // Saves the index that Window_Loaded restores next time.
            Properties.Settings.Default.Fop = fopIndex.ToString();
            Properties.Settings.Default.Save();

            btnSetDefault.Content = "Saved";
            // The continuation runs off the UI thread, so the label is restored through the
            // Dispatcher after one second.
            Task.Delay(1000).ContinueWith(_ => { this.Dispatcher.Invoke(() => { btnSetDefault.Content = "Set Default"; }); });
        }

        private void AddFOPAmount()
        {
            // Only positive amounts are added, with one row per FOP name; zero or negative input
            // is ignored without a message, and parse errors are shown.
            if (string.IsNullOrEmpty(txtFOPAmount.Text))
            {
                return;
            }

            try
            {
                if (double.Parse(txtFOPAmount.Text) > 0)
                {
                    foreach (FOP fop in dgFOP.Items)
                    {
                        if (fop.fop == lstMultiFOP.Text)
                        {
                            mbx mb = new mbx();
                            mb.ShowMessage("FOP " + lstMultiFOP.Text + " is already added.", "Form of Payments",
                                mbx.buttons.Ok);
                            return;
                        }
                    }

                    dgFOP.Items.Add(new FOP()
                    {
                        fop = lstMultiFOP.Text,
                        amount = double.Parse(txtFOPAmount.Text)
                    });

                    SumOfFOP();
                }
            }
            catch (Exception exception)
            {
                mbx mb = new mbx();
                mb.ShowMessage(exception.Message, "Form of Payments", mbx.buttons.Ok);
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // AddFOPAmount already sums on success; calling SumOfFOP again also refreshes after an
            // ignored entry.
            AddFOPAmount();
            SumOfFOP();
            CalResidual();
        }

        private void SumOfFOP()
        {
            // txtTotalFOPNet holds the net without the currency prefix. When the FOP total is
            // positive, the residual is net minus FOPs minus vouchers; otherwise both are set to
            // 0.00. Most callers then run CalResidual, which overwrites the residual.
            txtTotalFOPNet.Text = txtTotalNet.Text.Replace(MainWindow.Currency, "").Trim();
            if (dgFOP == null)
            {
                return;
            }

            double totalAmount = 0;
            foreach (FOP fop in dgFOP.Items)
            {
                totalAmount += fop.amount;
            }
            if (totalAmount > 0)
            {
                txtTotalFOP.Text = totalAmount.ToString("N2");
                txtTotalFOPResidual.Text = (double.Parse(txtTotalFOPNet.Text) - totalAmount - double.Parse(txtVoucherAmount.Text.Replace(MainWindow.Currency,"").Trim())).ToString("N2");
            }
            else
            {
                txtTotalFOP.Text = "0.00";
                txtTotalFOPResidual.Text = "0.00";
            }
        }

        private void txtFOPAmount_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddFOPAmount();
                SumOfFOP();
                CalResidual();
            }
        }

        private void hypRemAllFOP_Click(object sender, RoutedEventArgs e)
        {
            // Clears all rows and zeroes both totals, then lets CalResidual rebuild the residual
            // from net and vouchers.
            dgFOP.Items.Clear();
            txtTotalFOP.Text = "0.00";
            txtTotalFOPNet.Text = "0.00";
            CalResidual();
        }

        private void hypRemFOP_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected row, then refreshes the totals and residual.
            dgFOP.Items.RemoveAt(dgFOP.SelectedIndex);
            SumOfFOP();
            CalResidual();
        }

        private void dgExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // The two expanders are kept mutually exclusive.
            fopExpander.IsExpanded = false;
        }

        private void fopExpander_Expanded(object sender, RoutedEventArgs e)
        {
            dgExpander.IsExpanded = false;
        }

        private void txtFOPAmount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (txtFOPAmount.SelectionLength > 0)
            {
                txtFOPAmount.Clear();
                return;
            }
            // Applies the same numeric filter as the payback box.
            System.Text.RegularExpressions.Regex re =
                new System.Text.RegularExpressions.Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !re.IsMatch(((TextBox)sender).Text.Insert(((TextBox)sender).SelectionStart, e.Text));
        }
    }

    /// <summary>
    /// vAmount is the balance when the voucher was applied, and vAvlAmount is the balance left
    /// after the save; vStatus is set to R (used up) or O (balance left) on save.
    /// </summary>
    public class VoucherList
    {
        public string vCustomerName { get; set; }
        public string vNo { get; set; }
        public string invNo { get; set; }
        public double vAmount { get; set; }
        public double vAvlAmount { get; set; }
        public string vStatus { get; set; }
    }

    /// <summary>
    /// One payment row; a negative amount comes from a payback row created in btnYes_Click.
    /// </summary>
    public class FOP
    {
        public string fop { get; set; }
        public double amount { get; set; }
    }
}
