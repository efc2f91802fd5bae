/*
 * Shows one invoice's lines in a grid and lets the user choose quantities to refund, then passes
 * the refund lines and reduced invoice sums to a PreviewRefund page. On load, listToRefund takes a
 * snapshot of each line's original amounts. Refund_Item restores a row from that snapshot,
 * subtracts a per-unit share for the requested quantity, and records the line in ApplyRefund.
 * SumRefunds then derives refund totals as snapshot minus current values. The text-box handlers
 * and Refund All hand the quantity to Refund_Item through the shared refundQtyText field, so it
 * must be set before each call.
 */
using ValbeRio.Dialogs;
using ValbeRio.POSales;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValbeRio.Invoices
{
    /// <summary>
    ///  Interaction logic for InvoiceDetails.xaml
    /// </summary>
    public partial class InvoiceDetails : Page
    {
        /// <summary>
        /// Invoice line rows bound to the grid and edited in place by Refund_Item; SumRefunds and
        /// the apply step read the amount, quantity, cost and RefundQty columns.
        /// </summary>
        private DataTable dtSub;
        /// <summary>
        /// Header fields by position: 0 number, 1 date, 2 time, 3 customer, 4 total, 5 discount, 6
        /// taxes; index 9 is passed to the thermal printer.
        /// </summary>
        private String[] invoice;

        /// <summary>
        /// Snapshot of each line as loaded; Refund_Item finds entries by UPC, while SumRefunds
        /// pairs them with dtSub rows by position.
        /// </summary>
        private List<RefundItem> listToRefund = new List<RefundItem>();
        /// <summary>
        /// At most one entry per UPC after each Refund_Item call, numbered from 1, and passed to
        /// PreviewRefund.
        /// </summary>
        List<ApplyRefundItem> ApplyRefund = new List<ApplyRefundItem>();

        /// <summary>
        /// Quantity most recently accepted from the refund box; Refund_Item reads it instead of
        /// taking a parameter.
        /// </summary>
        public string refundQtyText = "0";

        public InvoiceDetails(DataTable dtSub, String[] invoice)
        {
            InitializeComponent();
            this.dtSub = dtSub;
            this.invoice = invoice;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing means a later Loaded event cannot append a second snapshot to
            // listToRefund.
            Loaded -= Page_Loaded;
            InitializeSums();

            dgInvoice.ItemsSource = dtSub.DefaultView;

            // Grid items follow dtSub's row order while no filter is set, and SumRefunds depends
            // on that when it pairs snapshot entries with rows.
            foreach (DataRowView dr in dgInvoice.Items)
            {
                double refundQty = double.Parse(dr["RefundQty"].ToString());
                // Qty records ItemQty plus any RefundQty already present in the row.
                listToRefund.Add(new RefundItem
                {
                    UPC = dr["ItemUPC"].ToString(),
                    Qty = double.Parse(dr["ItemQty"].ToString()) + refundQty,
                    RefundQty = 0,
                    Price = double.Parse(dr["ItemPrice"].ToString()),
                    TotalPrice = double.Parse(dr["ItemTotalPrice"].ToString()),
                    Discount = double.Parse(dr["ItemDiscount"].ToString()),
                    Tax = double.Parse(dr["ItemTax"].ToString()),
                    NetPrice = double.Parse(dr["ItemNet"].ToString())
                });
            }
            // Rows still equal the snapshot here, so every refund sum shows 0.00.
            SumRefunds();

            txtUPC.Focus();
        }

        /// <summary>
        /// Zeroes the refund boxes and fills the header. For example, total 100, discount 10 and
        /// taxes 9 give subtotal 90.00 and grand total 99.00, which also becomes the balance.
        /// </summary>
        private void InitializeSums()
        {
            ApplyRefund.Clear();

            this.txtTotalRefund.Text = "0.00";
            this.txtTotalDiscountRefund.Text = "0.00";
            this.txtSubTotalRefund.Text = "0.00";
            this.txtTotalTaxesRefund.Text = "0.00";
            this.txtGrandTotalRefund.Text = "0.00";

            this.txtInvNo.Text = invoice[0];
            this.txtDate.Text = invoice[1];
            this.txtTime.Text = invoice[2];
            this.txtCustomer.Text = invoice[3];
            this.txtTotal.Text = Double.Parse(invoice[4]).ToString("0.00");
            this.txtTotalDiscount.Text = Double.Parse(invoice[5]).ToString("0.00");
            this.txtTotalTaxes.Text = Double.Parse(invoice[6]).ToString("0.00");
            this.txtSubTotal.Text = (double.Parse(invoice[4]) - double.Parse(invoice[5])).ToString("0.00");
            this.txtGrandTotal.Text = (double.Parse(invoice[4]) - double.Parse(invoice[5]) + double.Parse(invoice[6])).ToString("0.00");
            this.txtBalance.Text = this.txtGrandTotal.Text;
        }

        /// <summary>
        /// The thermal path prints and returns; if it throws, the error is shown and the standard
        /// preview opens instead.
        /// </summary>
        private void btnPreviewInvoice_Click(object sender, RoutedEventArgs e)
        {
            if (dgInvoice == null || dgInvoice.Items.Count == 0)
            {
                MessageBox.Show("Invoice has no itmes.", "Invoices", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (MainWindow.PaperSize.Equals("Thermal"))
            {
                try
                {
                    PrintToThermal printToThermal = new PrintToThermal(this.txtInvNo.Text, this.txtDate.Text, this.invoice[9]);
                    printToThermal.Window_Loaded(sender, e);
                    this.txtUPC.Focus();
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            PreviewInvoice previewInvoice = new PreviewInvoice(this.invoice[0]);
            previewInvoice.Main(sender, e);
        }

        private void btnRefund_Click(object sender, RoutedEventArgs e)
        {
            SumRefunds();
        }

        /// <summary>
        /// Each row adds snapshot minus current value. For example, a snapshot TotalPrice of 50
        /// against a row now at 30 adds 20. The refund subtotal is total minus discount, and the
        /// grand total is subtotal plus tax.
        /// </summary>
        public void SumRefunds()
        {
            int counter = 0;
            double refundTotal = 0, refundDiscount = 0, refundTax = 0;

            // Throws if dtSub has more rows than listToRefund; the catch in Refund_Item turns that
            // into a message.
            foreach (DataRow dr in dtSub.Rows)
            {
                refundTotal += (listToRefund[counter].TotalPrice - double.Parse(dr["ItemTotalPrice"].ToString()));
                refundDiscount += listToRefund[counter].Discount - double.Parse(dr["ItemDiscount"].ToString());
                refundTax += listToRefund[counter].Tax - double.Parse(dr["ItemTax"].ToString());
                counter++;
            }

            this.txtTotalRefund.Text = refundTotal.ToString("0.00");
            this.txtTotalDiscountRefund.Text = refundDiscount.ToString("0.00");
            this.txtSubTotalRefund.Text = (double.Parse(this.txtTotalRefund.Text) - double.Parse(this.txtTotalDiscountRefund.Text)).ToString("0.00");
            this.txtTotalTaxesRefund.Text = refundTax.ToString("0.00");
            this.txtGrandTotalRefund.Text = (double.Parse(this.txtSubTotalRefund.Text.Replace(MainWindow.Currency + " ", "")) + double.Parse(this.txtTotalTaxesRefund.Text)).ToString("0.00");
            // Same amount as the refund grand total, prefixed with the currency for display.
            this.txtTotalToRefund.Text = MainWindow.Currency + " " + (double.Parse(this.txtSubTotalRefund.Text.Replace(MainWindow.Currency + " ", "")) + double.Parse(this.txtTotalTaxesRefund.Text)).ToString("0.00");
        }

        private void txtRefund_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter))
            {
                // Enter runs the same validation as leaving the box, with null event args.
                txtRefund_LostFocus(sender, null);
            }
        }

        /// <summary>
        /// Rejects any typed input containing a non-digit, so minus signs and decimal points never
        /// reach the box; the LostFocus handler checks the text again.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text); // Don't let users enter Text
        }

        /// <summary>
        /// Reloads the invoice lines from tblpos and resets RefundQty to 0. listToRefund is not
        /// rebuilt, so refunds are still measured against the load-time snapshot.
        /// </summary>
        private void btnResetInvoice_Click(object sender, RoutedEventArgs e)
        {
            dgInvoice.ItemsSource = null;
            // Single quotes are doubled so the invoice number stays inside the SQL string literal.
            dtSub = DoSql.ExecuteReader("SELECT * FROM tblpos WHERE ItemInv = '" + this.txtInvNo.Text.Replace("'", "''") + "';");
            dtSub.Columns.Add("RefundQty");

            foreach (DataRow dr in dtSub.Rows)
            {
                dr["RefundQty"] = 0;
            }
            dgInvoice.ItemsSource = dtSub.DefaultView;

            InitializeSums();
            SumRefunds();

            txtUPC.Focus();
        }

        /// <summary>
        /// Collects rows whose RefundQty is positive. Qty is the quantity that remains after the
        /// refund, and Cost is a per-unit cost (ItemCost divided by ItemQty), which becomes
        /// Infinity or NaN when ItemQty is 0.
        /// </summary>
        private void btnApplyChanges_Click(object sender, RoutedEventArgs e)
        {

            List<RefundItem> refundedItems = new List<RefundItem>();

            foreach (DataRow dr in dtSub.Rows)
            {
                if (double.Parse(dr["RefundQty"].ToString()) > 0)
                {
                    refundedItems.Add(new RefundItem
                    {
                        UPC = dr["ItemUPC"].ToString(),
                        Qty = double.Parse(dr["ItemQty"].ToString()) - double.Parse(dr["RefundQty"].ToString()),
                        RefundQty = double.Parse(dr["RefundQty"].ToString()),
                        RefundedQty = double.Parse(dr["ItemRefundedQty"].ToString()),
                        TotalPrice = double.Parse(dr["ItemTotalPrice"].ToString()),
                        Cost = double.Parse(dr["ItemCost"].ToString()) / double.Parse(dr["ItemQty"].ToString()),
                        Discount = double.Parse(dr["ItemDiscount"].ToString()),
                        Tax = double.Parse(dr["ItemTax"].ToString()),
                        NetPrice = double.Parse(dr["ItemNet"].ToString())
                    });
                }
            }
            if (refundedItems.Count > 0)
            {
                string[] invoiceData = { this.txtInvNo.Text, this.txtCustomer.Text };
                // Order is total, subtotal, discount, taxes, grand total, each being the original
                // value minus its refund.
                double[] invSums =
                {
                    double.Parse(this.txtTotal.Text) - double.Parse(this.txtTotalRefund.Text),
                    double.Parse(this.txtSubTotal.Text) - double.Parse(this.txtSubTotalRefund.Text),
                    double.Parse(this.txtTotalDiscount.Text) - double.Parse(this.txtTotalDiscountRefund.Text),
                    double.Parse(this.txtTotalTaxes.Text) - double.Parse(this.txtTotalTaxesRefund.Text),
                    double.Parse(this.txtGrandTotal.Text) - double.Parse(this.txtGrandTotalRefund.Text)
                };
                NavigationService.Navigate(new PreviewRefund(ApplyRefund, this.txtTotalToRefund.Text, invoiceData, refundedItems, invSums));
            }
            else
            {
                // Nothing is navigated to when no row has a positive refund quantity.
                MyMessageBox.Show("No items to refund.", "Invoices", "Info", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Enter filters the grid by UPC substring. Refund_Item and Refund All then index the
        /// filtered view, while SumRefunds still walks every dtSub row.
        /// </summary>
        private void txtUPC_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter))
            {
                var dv = dgInvoice.ItemsSource as DataView;
                if (dv != null)
                {
                    dv.RowFilter = "ItemUPC like '%" + SearchFilter.Like(this.txtUPC.Text) + "%'";
                }
            }
        }

        /// <summary>
        /// Empty text becomes 0. Non-digit text shows an error and leaves the row as it was. A
        /// quantity above ItemQty resets to 0 and calls Refund_Item with it, which restores the row
        /// from the snapshot and drops its ApplyRefund entry; for example, 5 typed against ItemQty
        /// 3 undoes that line.
        /// </summary>
        private void txtRefund_LostFocus(object sender, RoutedEventArgs e)
        {
            DataRowView dr = dgInvoice.SelectedItem as DataRowView;
            TextBox target = sender as TextBox;

            if (String.IsNullOrEmpty(target.Text))
            {
                refundQtyText = "0";
                target.Text = "0";
            }

            Regex regex = new Regex("[^0-9]+");
            if (regex.IsMatch(target.Text))
            {
                MyMessageBox.Show("Wrong Criteria! Please insert a correct number.", "Refund Items", "error", MessageBoxButton.OK);
                refundQtyText = "0";
                target.Text = "0";
            }
            else
            {
                refundQtyText = target.Text;
                if (int.Parse(dr["ItemQty"].ToString()) >= int.Parse(target.Text))
                {
                    Refund_Item(dgInvoice.SelectedIndex);
                }
                else
                {
                    refundQtyText = "0";
                    target.Text = "0";
                    Refund_Item(dgInvoice.SelectedIndex);
                    MyMessageBox.Show("Requested refund quantity is greater than the purchased quantity.", "Refund Items", "info", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Stops early if the refund window has passed, then refunds the full quantity of every row
        /// visible in the grid.
        /// </summary>
        private void hRefundAll_Click(object sender, RoutedEventArgs e)
        {
            if (dgInvoice.Items.Count == 0)
            {
                return;
            }

            // The window ends MaxDayToRefund days after the invoice date and time; for example,
            // with 30, a refund on day D+31 is refused.
            DateTime invDate = Convert.ToDateTime(txtDate.Text + " " + txtTime.Text);
            invDate = invDate.AddDays(Int32.Parse(MainWindow.MaxDayToRefund));
            if (DateTime.Now > invDate) { MyMessageBox.Show(String.Format("Max day to refund: {0}",invDate), "Invoices", "Info", MessageBoxButton.OK); return; }

            int counter = 0;

            foreach (DataRowView dr in dgInvoice.Items)
            {
                // Selection follows each row as it is refunded; Refund_Item itself uses the
                // counter.
                dgInvoice.SelectedIndex = counter;
                int Qty = Int32.Parse(dr["ItemQty"].ToString());
                refundQtyText = Qty.ToString();
                Refund_Item(counter);
                counter++;
            }
        }


        /// <summary>
        /// Restores the row from the snapshot, then subtracts snapshot amount / ItemQty × quantity.
        /// For example, TotalPrice 30 with ItemQty 3 and quantity 2 leaves 30 − 10 × 2 = 10.
        /// Because the row is restored first, entering a new quantity replaces the previous one
        /// instead of adding to it.
        /// </summary>
        private void Refund_Item(int selectedRow)
        {
            try
            {
                DataRowView dr = dgInvoice.Items[selectedRow] as DataRowView;
                string refundQty = refundQtyText;

                if (String.IsNullOrEmpty(refundQty))
                {
                    refundQty = "0";
                }

                DateTime invDate = Convert.ToDateTime(txtDate.Text + " " + txtTime.Text);
                invDate = invDate.AddDays(Int32.Parse(MainWindow.MaxDayToRefund));
                // Checked again per row, so Refund All reports the window once for each row if the
                // date passes mid-loop.
                if (DateTime.Now > invDate) { MyMessageBox.Show(String.Format("Max day to refund: {0}", invDate), "Invoices", "Info", MessageBoxButton.OK); return; }

                String UPC = dr["ItemUPC"].ToString();
                int ItemQty = int.Parse(dr["ItemQty"].ToString());
                int QtyToRefund = int.Parse(refundQty);
                // Removes any earlier entries for this UPC, so a quantity of 0 just withdraws the
                // line.
                while (this.ApplyRefund.FindIndex(r => r.UPC == UPC) > -1)
                {
                    this.ApplyRefund.RemoveAt(this.ApplyRefund.FindIndex(r => r.UPC == UPC));
                }

                if (QtyToRefund <= ItemQty)
                {
                    // Matches by UPC, so lines sharing a UPC all restore from the first snapshot
                    // entry.
                    RefundItem refund = listToRefund.FirstOrDefault(x => x.UPC == UPC);

                    if (refund != null)
                    {
                        dr["ItemTotalPrice"] = refund.TotalPrice;
                        dr["ItemDiscount"] = refund.Discount;
                        dr["ItemTax"] = refund.Tax;
                        dr["ItemNet"] = refund.NetPrice;

                        if (QtyToRefund > 0)
                        {
                            dr["ItemTotalPrice"] = double.Parse(dr["ItemTotalPrice"].ToString()) - (refund.TotalPrice / ItemQty * QtyToRefund);
                            dr["ItemDiscount"] = double.Parse(dr["ItemDiscount"].ToString()) - (refund.Discount / ItemQty * QtyToRefund);
                            dr["ItemTax"] = double.Parse(dr["ItemTax"].ToString()) - (refund.Tax / ItemQty * QtyToRefund);
                            dr["ItemNet"] = double.Parse(dr["ItemNet"].ToString()) - (refund.NetPrice / ItemQty * QtyToRefund);
                            dr["RefundQty"] = QtyToRefund;

                            // NetPrice is the snapshot net minus the reduced net, that is, the net
                            // amount being refunded.
                            this.ApplyRefund.Add(new ApplyRefundItem()
                            {
                                SerialNumber = 1,
                                UPC = dr["ItemUPC"].ToString(),
                                Description = dr["ItemDescription"].ToString(),
                                Attribute = dr["ItemAttribute"].ToString(),
                                Size = dr["ItemSize"].ToString(),
                                RefundQty = QtyToRefund,
                                NetPrice = (refund.NetPrice - double.Parse(dr["ItemNet"].ToString()))
                            });

                            // Renumbers from 1 in list order after removals and additions.
                            int sr = 1;
                            foreach (ApplyRefundItem x in this.ApplyRefund)
                            {
                                x.SerialNumber = sr;
                                sr++;
                            }
                        }
                    }
                    SumRefunds();
                    // Balance is the invoice grand total minus the refund grand total.
                    txtBalance.Text = (double.Parse(txtGrandTotal.Text) - double.Parse(txtGrandTotalRefund.Text)).ToString("0.00");
                    return;
                }
                else
                {
                    // A quantity above ItemQty only recomputes the sums; the row keeps whatever
                    // values it had.
                    SumRefunds();
                    txtBalance.Text = (double.Parse(txtGrandTotal.Text) - double.Parse(txtGrandTotalRefund.Text)).ToString("0.00");
                    return;
                }
            }
            catch (Exception exc)
            {
                // Parse errors, missing columns or a null row all end here as a message.
                MyMessageBox.Show(exc.Message, "Invoices", "Error", MessageBoxButton.OK);
            }
        }

        private void Page_KeyDown(object sender, KeyEventArgs e)
        {
            // F12 is a shortcut for Apply Changes.
            if(e.Key == Key.F12)
            {
                btnApplyChanges_Click(sender, new RoutedEventArgs());
            }
        }
    }

    /// <summary>
    /// Serves as the load-time snapshot (Qty, Price set) and as the refund line sent to
    /// PreviewRefund (RefundQty, RefundedQty, Cost set).
    /// </summary>
    public class RefundItem
    {
        public string UPC { get; set; }
        public double Qty { get; set; }
        public double RefundQty { get; set; }
        public double RefundedQty { get; set; }
        public double Price { get; set; }

        public double TotalPrice { get; set; }
        public double Cost { get; set; }
        public double Discount { get; set; }
        public double Tax { get; set; }
        public double NetPrice { get; set; }
    }

    /// <summary>
    /// One row of the refund preview per refunded UPC, with SerialNumber as its 1-based position.
    /// </summary>
    public class ApplyRefundItem
    {
        public int SerialNumber { get; set; }
        public string UPC { get; set; }
        public string Description { get; set; }
        public string Attribute { get; set; }
        public string Size { get; set; }
        public int RefundQty { get; set; }
        public double NetPrice { get; set; }
    }
}
