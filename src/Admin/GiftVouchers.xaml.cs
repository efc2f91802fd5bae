/*
 * Lists gift vouchers (rows of tblrefundvouchers whose number starts with "G") in a grid and lets
 * the user filter, add, delete, copy, export, import and print them. LoadPageData loads the rows
 * into a DataView and then calls Apply, which sets the view's RowFilter, so searching and date
 * filtering work in memory on rows already loaded. Selecting a row fills the shared voucher array
 * and voucherAmount, which btnPrint_Click and PrintVoucher read, so a row must be selected before
 * printing. Adding, deleting and importing all reload through Page_Loaded or LoadPageData.
 */
using System;
using System.Data;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValbeRio.Admin
{
    /// <summary>
    /// Interaction logic for GiftVouchers.xaml
    /// </summary>
    public partial class GiftVouchers : Page
    {
        public GiftVouchers()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Filled by dgVouchers_SelectionChanged in the order customer name, invoice no., voucher
        /// no., status. PrintVoucher depends on this order matching its headings array, and null
        /// means no row has been selected yet.
        /// </summary>
        public string[] voucher;
        /// <summary>
        /// Available amount of the selected row, parsed from AvlAmount and printed on the thermal
        /// voucher.
        /// </summary>
        private double voucherAmount;

        /// <summary>
        /// Public so that NewGiftVoucher can reload the list after it inserts a voucher.
        /// </summary>
        public void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LoadPageData();
        }

        private void LoadPageData()
        {
            var today = DateTime.Now;
            // The default range is the last five days up to now.
            dtFrom.Text = today.AddDays(-5).ToString();
            dtTo.Text = today.ToString();

            try
            {
                // Only numbers beginning with G are loaded, because other refund vouchers are
                // stored in the same table.
                DataTable dt = DoSql.ExecuteReader("SELECT * FROM tblrefundvouchers WHERE RefundVoucher LIKE 'G%';");
                dgGiftVouchers.ItemsSource = dt.DefaultView;
                // Runs after ItemsSource is set because Apply reads the DataView back from the
                // grid.
                Apply();
                txtFind.Focus();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnAddNewVoucher_Click(object sender, RoutedEventArgs e)
        {
            var window = new NewGiftVoucher(this);
            window.ShowDialog();
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Reloads from the database and resets the date range to its default. The search text
            // is left unchanged.
            Page_Loaded(sender, e);
        }

        private void dtFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // There is nothing to compare until a To date exists.
            if (string.IsNullOrEmpty(dtTo.Text))
            {
                return;
            }
            else
            {
                var FromDate = Convert.ToDateTime(dtFrom.Text);
                var ToDate = Convert.ToDateTime(dtTo.Text);

                // If To is less than one whole day after From, including an earlier date, To is
                // moved to From. For example, From 10 March and To 8 March give -2 days, so To
                // becomes 10 March.
                if ((ToDate - FromDate).Days < 1)
                {
                    dtTo.SelectedDate = dtFrom.SelectedDate;
                }
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        private void Apply()
        {
            try
            {
                DataView dv = dgGiftVouchers.ItemsSource as DataView;
                var find = cmbFindIn.Text;
                // Maps the combo text to a column name. Any other text, including an empty one,
                // filters on Status.
                var _find = find == "Voucher No." ? "RefundVoucher" : find == "Invoice No." ? "InvoiceNo" : find == "Customer Name" ? "CustomerName" : "Status";

                if (dv != null)
                {
                    // Keeps rows whose chosen column contains the typed text. The text goes
                    // through SearchFilter.Like before it is placed inside the quotes.
                    dv.RowFilter = _find + " like '%" + SearchFilter.Like(txtFind.Text) + "%'";

                    // The date range is added only when the search box is empty, so a text search
                    // covers all dates.
                    if (string.IsNullOrEmpty(txtFind.Text) && !string.IsNullOrEmpty(dtFrom.Text) && !string.IsNullOrEmpty(dtTo.Text))
                    {
                        // Both bounds are widened by one day and compared strictly. For example,
                        // From 5 March and To 10 March become VoucherDate > #…-03-04# AND <
                        // #…-03-11#, which keeps 5 through 10 March for dates stored without a
                        // time, as NewGiftVoucher stores them.
                        var fromDate = Convert.ToDateTime(dtFrom.Text).AddDays(-1);
                        var toDate = Convert.ToDateTime(dtTo.Text).AddDays(1);
                        dv.RowFilter += " AND VoucherDate > #" + fromDate.ToString("yyyy-MM-dd") + "# AND VoucherDate < #" + toDate.ToString("yyyy-MM-dd") + "#";
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Page_Loaded(sender, e);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (voucher == null)
            {
                HandyControl.Controls.Growl.Info("Please select a voucher from the table.");
                return;
            }

            var mb = new mbx()
            {
                Height = 200,
            };

            mb.ShowMessage("Do you want to print the selected voucher\n" + voucher[2] + "?", "Vouchers", mbx.buttons.YesNo);

            if (mb.result == mbx.results.Yes)
            {
                // Thermal paper prints the panel built in code here. Any other paper size opens a
                // PrintVoucher window with the voucher number.
                if (MainWindow.PaperSize == "Thermal")
                {
                    PrintVoucher();
                }
                else
                {
                    var window = new PrintVoucher(voucher[2], "Gift Voucher");
                    window.Show(); 
                } 
            }
        }

        private void dgGiftVouchers_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Gives the row header a one-based row number.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void dgVouchers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedRow = dgGiftVouchers.SelectedItem as DataRowView;
            // The selection is null after it is cleared, for example on reload, and voucher then
            // keeps its previous value.
            if (selectedRow == null) { return; }

            voucher = new string[] { selectedRow["CustomerName"].ToString(), selectedRow["InvoiceNo"].ToString(), selectedRow["RefundVoucher"].ToString(), selectedRow["Status"].ToString() };
            voucherAmount = double.Parse(selectedRow["AvlAmount"].ToString());
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection the cast yields null and the member access throws, which the
                // catch reports as a copy error.
                Clipboard.SetText((dgGiftVouchers.SelectedItem as DataRowView).Row["RefundVoucher"].ToString());
                HandyControl.Controls.Growl.Success(new HandyControl.Data.GrowlInfo { Message = "Voucher number has been copied to the clipboard.", WaitTime = 3 });
            }
            catch (Exception)
            {
                HandyControl.Controls.Growl.Error(new HandyControl.Data.GrowlInfo { Message = "Error copying voucher no. to the clipboard.", WaitTime = 3 });
            }
        }

        /// <summary>
        /// Builds a 215.4-unit-wide StackPanel in code with logo, heading, the four voucher fields,
        /// the amount, a barcode and a closing line, then sends it as a visual to the configured
        /// printer or the default one. It reads voucher and voucherAmount, so a row must already be
        /// selected.
        /// </summary>
        public void PrintVoucher()
        {
            // Create The Main StackPanel.
            var VoucherPanel = new StackPanel();
            VoucherPanel.Width = 215.4;
            VoucherPanel.Margin = new Thickness(0, 15, 0, 15);

            // Dynamic Logo
            var LogoImage = new System.Windows.Controls.Image();
            LogoImage.Stretch = System.Windows.Media.Stretch.Uniform; // Maintain aspect ratio
            LogoImage.MaxWidth = 75; // Width limit
            LogoImage.MaxHeight = 75; // Height limit
            LogoImage.Margin = new Thickness(0, 5, 0, 10);
            LogoImage.Source = LoadImage(); // Set the logo in the image control
            VoucherPanel.Children.Add(LogoImage);

            var lbl_heading = new TextBlock();
            lbl_heading.Height = 24;
            lbl_heading.Text = "Gift Voucher";
            lbl_heading.TextAlignment = TextAlignment.Center;
            lbl_heading.FontSize = 14;
            lbl_heading.FontWeight = FontWeights.Bold;
            VoucherPanel.Children.Add(lbl_heading);

            // Index i of headings labels voucher[i], so both arrays must keep the same order.
            string[] headings = { "Customer Name", "Invoice No.", "Voucher No.", "Status" };
            int voucherIndex = 0;
            foreach (string heading in headings)
            {
                var my_header = new TextBlock();
                my_header.Height = 24;
                my_header.Margin = new Thickness(0, 10, 0, 0);
                my_header.Text = heading;
                my_header.FontWeight = FontWeights.Bold;
                VoucherPanel.Children.Add(my_header);

                var my_val = new TextBlock();
                my_val.Height = 24;
                my_val.Margin = new Thickness(0, 0, 0, 0);
                my_val.Text = voucher[voucherIndex];
                // Status codes R and O get a readable suffix. The check runs on every field, not
                // only Status.
                if (voucher[voucherIndex] == "R") my_val.Text = my_val.Text + " (Used)";
                if (voucher[voucherIndex] == "O") my_val.Text = my_val.Text + " (Available)";

                VoucherPanel.Children.Add(my_val);
                voucherIndex++;
            }

            var lbl_Amount = new TextBlock();
            lbl_Amount.Height = 24;
            lbl_Amount.Margin = new Thickness(0, 10, 0, 0);
            // N2 gives two decimals with group separators in the current culture, e.g. 1500 prints
            // as 1,500.00 under an English culture.
            lbl_Amount.Text = "Amount: " + MainWindow.Currency + " " + voucherAmount.ToString("N2");
            lbl_Amount.FontSize = 14;
            lbl_Amount.FontWeight = FontWeights.Bold;
            VoucherPanel.Children.Add(lbl_Amount);

            var cp = new ContentPresenter();
            cp.Margin = new Thickness(0, 10, 0, 0);
            // Voucher numbers have the form G<branch>-<yyMMdd>-<ID> as built in NewGiftVoucher, so
            // part 2 is the zero-padded ID; G001-yyMMdd-00042 gives *00042*.
            var voucherNo = voucher[2].Split('-');
            cp.Content = "*" + voucherNo[2] + "*";
            // FindResource throws if no BarcodeTemplate resource can be reached from this page.
            cp.ContentTemplate = (DataTemplate)FindResource("BarcodeTemplate");
            VoucherPanel.Children.Add(cp);

            var lbl_T1 = new TextBlock();
            lbl_T1.TextWrapping = TextWrapping.Wrap;
            lbl_T1.Height = 72;
            lbl_T1.Margin = new Thickness(0, 10, 0, 0);
            lbl_T1.Text = "Thank you,";
            lbl_T1.FontSize = 12;
            lbl_T1.FontWeight = FontWeights.Bold;
            VoucherPanel.Children.Add(lbl_T1);

            // Addiing an extra line break to make the printer cut the paper after the last visible text block
            var lbl_T2 = new TextBlock();
            lbl_T2.Margin = new Thickness(0, 10, 0, 0);
            lbl_T2.Text = ".";
            VoucherPanel.Children.Add(lbl_T2);

            // The panel is never placed in a window, so layout has to be run by hand. Without
            // Measure and Arrange it has no size and nothing usable is printed.
            VoucherPanel.Measure(new Size(VoucherPanel.Width, double.PositiveInfinity));
            VoucherPanel.Arrange(new Rect(VoucherPanel.DesiredSize));

            PrintDialog print_dlg = new PrintDialog();
            PrintServer ps = null;
            PrintQueue pq = null;

            try
            {
                // An empty UsePrinter setting leaves the dialog on its default queue.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.UsePrinter))
                {
                    // reading printers
                    ps = new PrintServer();

                    // select the configured printer
                    pq = new PrintQueue(ps, Properties.Settings.Default.UsePrinter);

                    print_dlg.PrintQueue = pq;
                }
                print_dlg.PrintVisual(VoucherPanel, "Voucher");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Runs in finally so the queue and server are released even when printing fails.
                pq?.Dispose();
                ps?.Dispose();
            }
        }

        private System.Windows.Media.Imaging.BitmapImage LoadImage()
        {
            // Load logo from the database
            var dtLogo = DoSql.ExecuteReader(@"SELECT CoLogo FROM tblcompany WHERE CoID = 1;");
            // With no company row there is no logo, and the Image is left without a source.
            if (dtLogo == null || dtLogo.Rows.Count == 0)
                return null;
            var drLogo = dtLogo.Rows[0];

            try
            {
                // Convert the byte array into an ImageSource
                var logoImage = new System.Windows.Media.Imaging.BitmapImage();
                logoImage.BeginInit();
                // A DBNull or non-byte value makes the cast throw, as does data that cannot be
                // decoded, and the catch then returns null.
                logoImage.StreamSource = new MemoryStream((byte[])drLogo["CoLogo"]); // Already PNG
                logoImage.EndInit();
                return logoImage;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void hypDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataView dv = dgGiftVouchers.ItemsSource as DataView;

                // Count is the number of rows passing the current filter, not the size of the
                // table.
                if (dv == null || dv.Count == 0)
                {
                    Dialogs.MyMessageBox.Show("No items exist.", "Gift Vouchers", "information", MessageBoxButton.OK);
                    return;
                }

                if (Dialogs.MyMessageBox.Show("All listed gift vouchers will be deleted.\nContinue?", "Delete all records", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    try
                    {
                        String voucherIDs = "";

                        // Collects only the IDs visible through the current filter, so "delete
                        // all" removes exactly what is listed. For example, IDs 3, 7 and 9 become
                        // "3,7,9,".
                        for (int i = 0; i < dv.Count; i++)
                        {
                            voucherIDs = voucherIDs + $"{dv[i]["ID"]},";
                        }


                        // Drops the trailing comma. The string cannot be empty because dv.Count
                        // was checked above.
                        voucherIDs = voucherIDs.Substring(0, voucherIDs.Length - 1);
                        // The G prefix condition repeats the load filter, so only gift vouchers
                        // can match.
                        DoSql.ExecuteNonQuery($"DELETE FROM tblrefundvouchers WHERE RefundVoucher LIKE 'G%' AND ID IN ({voucherIDs});");

                        btnRefresh_Click(sender, e);
                        HandyControl.Controls.Growl.Success(new HandyControl.Data.GrowlInfo { Message = "All items have been deleted successfully.", WaitTime = 3 });
                    }
                    catch (Exception ex)
                    {
                        HandyControl.Controls.Growl.Error(new HandyControl.Data.GrowlInfo { Message = ex.Message, WaitTime = 3 });
                    }
                }
            }
            catch (Exception ex)
            {
                Dialogs.MyMessageBox.Show(ex.Message, "Gift Vouchers", "error", MessageBoxButton.OK);
            }
        }

        private void hypDeleteSelected_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Dialogs.MyMessageBox.Show("The selected gift voucher will be deleted.\nContinue?", "Delete a record", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // With no selected row dr is null and the indexer throws, which the inner
                        // catch reports.
                        DataRowView dr = dgGiftVouchers.SelectedItem as DataRowView;
                        DoSql.ExecuteNonQuery($"DELETE FROM tblrefundvouchers WHERE ID = {dr["ID"]};");
                        btnRefresh_Click(sender, e);
                    }
                    catch (Exception ex)
                    {
                        HandyControl.Controls.Growl.Error(new HandyControl.Data.GrowlInfo { Message = ex.Message, WaitTime = 3 });
                    }
                }
            }
            catch (Exception ex)
            {
                Dialogs.MyMessageBox.Show(ex.Message, "Gift Vouchers", "error", MessageBoxButton.OK);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Exports the whole table, including non-gift refund vouchers, regardless of the grid
            // filter. Any other DBType does nothing.
            if (Properties.Settings.Default.DBType == "MySQL")
            {
                bool result = ExcelDbHelper.ExportTableToExcel_MySql("tblrefundvouchers");
                ShowMessage(result, "Export");
            }
            else if (Properties.Settings.Default.DBType == "SQLite")
            {
                bool result = ExcelDbHelper.ExportTableToExcel_SQLite("tblrefundvouchers");
                ShowMessage(result, "Export");
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // Reloads after either result so the grid shows any rows the import added.
            if (Properties.Settings.Default.DBType == "MySQL")
            {
                bool result = ExcelDbHelper.ImportExcelToTable_MySql("tblrefundvouchers");
                ShowMessage(result, "Import");
                LoadPageData();
            }
            else if (Properties.Settings.Default.DBType == "SQLite")
            {
                bool result = ExcelDbHelper.ImportExcelToTable_SQLite("tblrefundvouchers");
                ShowMessage(result, "Import");
                LoadPageData();
            }
        }

        /// <summary>
        /// Turns the helper's boolean result into a success or warning growl.
        /// </summary>
        private void ShowMessage(bool success, string operation)
        {
            if (success)
            {
                HandyControl.Controls.Growl.Success(new HandyControl.Data.GrowlInfo { Message = "Operation completed successfully.", WaitTime = 3 });
            }
            else
            {
                HandyControl.Controls.Growl.Warning(new HandyControl.Data.GrowlInfo { Message = "Operation failed. Please try again.", WaitTime = 3 });
            }
        }
    }
}
