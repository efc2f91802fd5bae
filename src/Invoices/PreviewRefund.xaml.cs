/*
 * Previews the items chosen for refund on one invoice and writes the refund to the database. The
 * constructor only stores the preview rows, the net amount text, the invoice fields, the full
 * refund item list and the new invoice totals. Page_Loaded binds them to the page. Applying the
 * refund rewrites each kept tblpos row and adjusts the tblposmain totals, then offers to print the
 * updated invoice. Issuing a voucher first inserts a tblrefundvouchers row and then runs the same
 * apply path without its confirmation prompt; the isIssued and isRefunded flags carry that state
 * and also change how Back navigates.
 */
using ValbeRio.Dialogs;
using ValbeRio.POSales;
using ValbeRio.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValbeRio.Invoices
{
    /// <summary>
    /// Interaction logic for PreviewRefund.xaml
    /// </summary>
    public partial class PreviewRefund : Page
    {
        private List<ApplyRefundItem> previewRefund;
        /// <summary>
        /// inv[0] is used as the invoice number and inv[1] as the customer name.
        /// </summary>
        private string[] inv;
        /// <summary>
        /// Shown as the amount to refund; its first number is appended to InvFOP when the refund is
        /// applied.
        /// </summary>
        private string NetToRefund;
        /// <summary>
        /// Narrowed in btnApply_Click to the items whose UPC appears in previewRefund before any
        /// row is updated.
        /// </summary>
        private List<RefundItem> refundItems;
        /// <summary>
        /// Indexes 0 to 4 are written to InvPrice, InvTotalPrice, InvDiscount, InvTax and InvNet,
        /// so the array needs at least five values.
        /// </summary>
        private double[] updatePOSMain;
        /// <summary>
        /// isRefunded makes Back step two pages; isIssued makes btnApply_Click skip its
        /// confirmation prompt.
        /// </summary>
        private bool isRefunded = false, isIssued = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewRefund"/> class and populates the components.
        /// </summary>
        /// <param name="previewRefund"></param>
        public PreviewRefund(List<ApplyRefundItem> previewRefund, string NetToRefund, string[] inv, List<RefundItem> refundItems, double[] updatePOSMain)
        {
            InitializeComponent();

            this.previewRefund = previewRefund;
            this.NetToRefund = NetToRefund;
            this.inv = inv;
            this.updatePOSMain = updatePOSMain;
            this.refundItems = refundItems;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. it's becomes
        /// it''s; null stays null and formats as empty text.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            dgRefundPreview.ItemsSource = previewRefund;
            // Shows 0 when there are no preview rows, otherwise the net amount text exactly as
            // passed in.
            txtAmountToRefund.Text = (previewRefund != null && previewRefund.Count > 0) 
                ? NetToRefund
                : "0";

            btnApply.Focus();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // After a refund, goes back up to two entries in the navigation history and stops
            // early when no earlier entry remains.
            if (isRefunded)
            {
                int retry = 2;
                while (retry-- > 0)
                {
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                    else { return; }
                }
            }
            else
            {
                // Before a refund, a single step back with no CanGoBack check.
                NavigationService.GoBack();
            }
        }

        private void btnIssueVoucher_Click(object sender, RoutedEventArgs e)
        {
            mbx msg = new mbx { Height = 200 };
            msg.ShowMessage("Would you like to issue a voucher instead of a normal refund\nfor the listed items?",
                            "Refund", mbx.buttons.YesNo);

            if (msg.result == mbx.results.No)
            {
                return;
            }

            // The next voucher sequence is the highest ID plus one, so an empty table gives 1.
            // With branch "3" and rnum 12 the number reads R003-yyMMdd-00012, the middle part
            // being today's date.
            int rnum = DoSql.ExecuteScalar<int>("SELECT IFNULL(MAX(ID), 0) FROM tblrefundvouchers;") + 1;
            DateTime now = DateTime.Now;
            string refundVoucher = string.Format("R{0:000}-{1}-{2:00000}",
                                                    int.Parse(Settings.Default.DefaultBranch),
                                                    now.ToString("yyMMdd"), rnum);

            // Strips the currency symbol from the displayed amount before parsing, e.g. "$ 45.50"
            // with Currency "$" gives 45.5; text that is not a number throws here, before anything
            // is written.
            double amount = double.Parse(txtAmountToRefund.Text.Replace(MainWindow.Currency ?? "", "").Trim());
            txtVoucher.Text = refundVoucher;
            stackVoucher.Visibility = Visibility.Visible;

            DateTime timenow = DateTime.Now;
            string _colums = "CustomerName, Tel, VoucherDate, RefundVoucher, RefundVoucherAmount, AvlAmount, InvoiceNo, Status, CreatedBy, ChangedBy, NewInvNo, NewDate";
            // The amount fills both the voucher amount and the available amount, the status starts
            // as 'O', and Tel, ChangedBy and NewInvNo get fixed placeholder values.
            string _values = string.Format("'{0}', '', '{1}','{2}', {3}, {4}, '{5}', 'O', '{6}', 'NA', 'NA', '{7}'", SqlText(inv[1]), timenow.ToString("yyyy-MM-dd"),
                                                            refundVoucher, amount, amount, SqlText(inv[0]), SqlText(MainWindow.ActiveUser), timenow.ToString("yyyy-MM-dd"));
            DoSql.ExecuteNonQuery("INSERT INTO tblrefundvouchers (" + _colums + ") VALUES (" + _values + ");");

            // Both action buttons are disabled so the voucher cannot be issued twice from this
            // page.
            btnIssueVoucher.Content = "Voucher issued";
            btnIssueVoucher.IsEnabled = false;
            btnApply.IsEnabled= false;
            btnBack.Content = "Close";
            isIssued = true;
            isRefunded = true;

            // Calls the apply handler directly, which works even though btnApply is disabled; with
            // isIssued set it asks no second confirmation.
            btnApply_Click(sender, e);
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txtVoucher.Text);
            txtCopied.Text = "Voucher no. has been copied to the clipboard.";
            // Clears the notice after two seconds; the continuation runs off the UI thread, so the
            // text change goes through the Dispatcher.
            Task.Delay(2000).ContinueWith(_ =>
            {
                Dispatcher.Invoke(() =>
                {
                    txtCopied.Text = "";
                });
            });
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Returns silently for this user name value, before any prompt or database write.
            if (MainWindow.ActiveUser == "Uknown")
            {
                return;
            }

            mbx msg = new mbx { Height = 200 };

            // Only a plain refund asks for confirmation; the voucher path already asked.
            if (!isIssued)
            {
                msg.ShowMessage("Do you wish to refund the current items?", "Invoices", mbx.buttons.YesNo);

                if (msg.result == mbx.results.No)
                {
                    return;
                }
            }

            // Keep only the refund items whose UPC is listed in previewRefund
            refundItems = refundItems
                .Where(item => previewRefund.Any(preview => preview.UPC == item.UPC))
                .ToList();

            // Takes the first number in the amount text, e.g. "$ 45.50" gives 45.50; with no
            // digits the match prints as empty text.
            Match match = Regex.Match(NetToRefund, @"\d+(\.\d+)?");

            int total = 0;
            double totalCost = 0;

            string qry = string.Empty;
            // Builds one batch of UPDATE statements, one for each kept item, and sends them in a
            // single call. ItemQty becomes the remaining Qty and ItemCost the unit cost times Qty
            // (3 at 2.5 gives 7.5). ItemRefundedQty adds the new refund to the earlier one (1 + 2
            // gives 3). The int casts drop any fractional quantity.
            foreach (RefundItem items in refundItems) {

                double itemTotalCost = items.Cost * items.Qty;
                qry += $"UPDATE tblpos SET ItemQty = {(int)items.Qty}, ItemCost = {itemTotalCost}, ItemTotalPrice = {items.TotalPrice}, " +
                $" ItemDiscount = {items.Discount}, ItemTax={items.Tax}, ItemNet={items.NetPrice}, ItemRefundedQty = {(int)items.RefundQty + (int)items.RefundedQty} WHERE ItemInv = '{SqlText(inv[0])}' AND ItemUPC = '{SqlText(items.UPC)}'; ";

                // Counts only the units refunded now and their cost, so the invoice header can be
                // decreased by exactly that much.
                total += (int)items.RefundQty;
                totalCost += items.Cost * (int)items.RefundQty;
            }

            DoSql.ExecuteNonQuery(qry);


            string field;
            // String concatenation syntax differs by database: CONCAT for MySQL, || otherwise.
            // Either way InvFOP "Cash" becomes "Cash, Refund: 45.50".
            if (Settings.Default.DBType == "MySQL")
            {
                field = $"CONCAT(InvFOP, ', Refund: {match}')";
            }
            else
            {
                field = $"InvFOP || ', Refund: {match}'";
            }

            // Quantity and cost are decreased relative to their stored values, while price, total,
            // discount, tax and net are replaced with the precomputed totals.
            qry = $"UPDATE tblposmain SET InvQtySold = InvQtySold - {total}, InvPrice = {updatePOSMain[0]}, InvTotalPrice = {updatePOSMain[1]}, InvDiscount={updatePOSMain[2]}, "
                + $"InvTax={updatePOSMain[3]}, InvFOP = {field}, InvNet={updatePOSMain[4]}, InvTotalCost = InvTotalCost - {totalCost} WHERE InvNo='{SqlText(inv[0])}';";
            DoSql.ExecuteNonQuery(qry);

            // Disabling both buttons also blocks the F12 shortcut, which checks
            // btnApply.IsEnabled.
            isIssued = false;
            isRefunded = true;
            btnApply.IsEnabled = false;
            btnIssueVoucher.IsEnabled = false;

            msg = new mbx { Height = 200 };
            msg.ShowMessage("Refund is completed.\nDo you wish to print the new invoice?", "Invoices", mbx.buttons.YesNo);
            if (msg.result == mbx.results.Yes)
            {
                PrintInvoice(sender, e);
            }
        }

        private void PrintInvoice(object sender, RoutedEventArgs e)
        {
            // When the remaining item quantities sum to 0, nothing is printed.
            int invTotal = DoSql.ExecuteScalar<int>("SELECT SUM(ItemQty) FROM tblpos WHERE ItemInv='" + SqlText(inv[0]) + "';");
            if (invTotal == 0)
            {
                MyMessageBox.Show("Invoice " + inv[0] + " has no items.", "Invoices", "Info", MessageBoxButton.OK);
                return;
            }

            // Thermal printing needs the invoice's payment text and date; any failure, including a
            // missing row, is shown and then falls through to the standard preview.
            if (MainWindow.PaperSize == "Thermal")
            {
                try
                {
                    DataTable getInv = ValbeRio.DoSql.ExecuteReader("SELECT invFOP, InvDate FROM tblposmain WHERE InvNo = '" + SqlText(inv[0]) + "';");
                    PrintToThermal print = new PrintToThermal(inv[0], getInv.Rows[0]["InvDate"].ToString(), getInv.Rows[0]["InvFOP"].ToString());
                    print.Window_Loaded(sender, e);
                    return;
                }
                catch (Exception ex)
                {
                    MyMessageBox.Show(ex.Message, "Invoices", "Error", MessageBoxButton.OK);
                }
            }

            // Reached for non-thermal paper or after a failed thermal print.
            PreviewInvoice showme = new PreviewInvoice(inv[0]);
            showme.Main(sender, e);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Builds the voucher receipt in code, 215.4 device-independent units wide (about 2.24
            // inches).
            if (MainWindow.PaperSize == "Thermal")
            {
                // Thermal
                StackPanel printStackPanel = new StackPanel();
                printStackPanel.Width = 215.4;
                printStackPanel.Margin = new Thickness(0, 15, 0, 15);

                Image img = new Image();
                img.Stretch = Stretch.Uniform;
                img.MaxWidth = 75;
                img.MaxHeight = 75;
                img.Margin = new Thickness(0, 5, 0, 10);
                // LoadImage returns null when no logo is stored, which leaves the image empty.
                img.Source = LoadImage();
                printStackPanel.Children.Add(img);

                TextBlock title = new TextBlock();
                title.Height = 24;
                title.Text = "Refund Voucher";
                title.TextAlignment = TextAlignment.Center;
                title.FontSize = 14;
                title.FontWeight = FontWeights.Bold;
                printStackPanel.Children.Add(title);

                string[] label = { "Customer Name", "Invoice No.", "Voucher No." };
                // Values line up by index with the labels above.
                string[] content = { inv[1], inv[0], txtVoucher.Text };
                int i = 0;
                foreach (string item in label)
                {
                    TextBlock lbl = new TextBlock();
                    lbl.Height = 24;
                    lbl.Margin = new Thickness(0, 10, 0, 0);
                    lbl.Text = item;
                    lbl.FontWeight = FontWeights.Bold;
                    printStackPanel.Children.Add(lbl);

                    TextBlock value = new TextBlock();
                    value.Height = 24;
                    value.Margin = new Thickness(0, 0, 0, 0);
                    value.Text = content[i];
                    printStackPanel.Children.Add(value);

                    i++;
                }

                // Amount
                TextBlock amt = new TextBlock();
                amt.Height = 24;
                amt.Margin = new Thickness(0, 10, 0, 0);
                amt.Text = "Amount:  " + txtAmountToRefund.Text;
                amt.FontSize= 14;
                amt.FontWeight = FontWeights.Bold;
                printStackPanel.Children.Add(amt);

                // Barcode
                ContentPresenter barcodeContent = new ContentPresenter();
                barcodeContent.Margin = new Thickness(0, 10, 0, 0);
                // The barcode carries the third dash-separated part of the voucher number, e.g.
                // R003-yyMMdd-00012 gives *00012*. txtVoucher must therefore already hold an
                // issued number with two dashes.
                string[] voucher = txtVoucher.Text.Split('-');
                barcodeContent.Content = "*" + voucher[2] + "*";
                // FindResource throws if no BarcodeTemplate resource is found.
                barcodeContent.ContentTemplate = (DataTemplate)FindResource("BarcodeTemplate");
                printStackPanel.Children.Add(barcodeContent);

                // Footer
                TextBlock footer = new TextBlock();
                footer.TextWrapping = TextWrapping.Wrap;
                footer.Height = 72;
                footer.Margin = new Thickness(0, 10, 0, 0);
                footer.Text = "Thank you,";
                footer.FontSize = 12;
                footer.FontWeight = FontWeights.Bold;
                printStackPanel.Children.Add(footer);

                TextBlock end = new TextBlock();
                end.Margin = new Thickness(0, 20, 0, 0);
                end.Text = "-";
                printStackPanel.Children.Add(end);

                // The panel is never placed in a window, so it is measured and arranged here to
                // get a size before PrintVisual renders it.
                printStackPanel.Measure(new Size(printStackPanel.Width, double.PositiveInfinity));
                printStackPanel.Arrange(new Rect(printStackPanel.DesiredSize));

                PrintDialog printDlg = new PrintDialog();
                PrintServer server = null;
                PrintQueue queue = null;
                try
                {
                    // A configured printer name selects that queue; otherwise the dialog's default
                    // queue is used. No dialog is shown in either case.
                    if (!string.IsNullOrEmpty(Settings.Default.UsePrinter))
                    {
                        printDlg.PrintQueue = queue = new PrintQueue(server = new PrintServer(), Settings.Default.UsePrinter);
                    }
                    printDlg.PrintVisual(printStackPanel, "Voucher");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Runs whether or not printing failed; both stay null when no printer name is
                    // configured.
                    queue?.Dispose();
                    server?.Dispose();
                }
            }
            else
            {
                // Non-Thermal
                Admin.PrintVoucher showme = new Admin.PrintVoucher(txtVoucher.Text, "Refund Voucher");
                // Non-thermal paper hands the voucher number to a separate print window.
                showme.Show();
            }
        }

        private BitmapImage LoadImage()
        {
            // Reads the logo of company 1; Rows[0] throws if that row does not exist.
            System.Data.DataRow row = DoSql.ExecuteReader("SELECT CoLogo FROM tblcompany WHERE CoID = 1;").Rows[0];
            // A NULL column or an empty byte array yields no logo.
            if (!(row["CoLogo"] is byte[] image) || image.Length == 0)
                return null;

            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            logo.StreamSource = new System.IO.MemoryStream(image);
            logo.EndInit();
            return logo;
        }

        private void Page_KeyDown(object sender, KeyEventArgs e)
        {
            // F12 applies the refund only while the Apply button is enabled.
            if (e.Key == Key.F12 && btnApply.IsEnabled)
            {
                btnApply_Click(sender, e);
            }
        }
    }
}
