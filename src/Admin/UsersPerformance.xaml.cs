/*
 * Admin report page that totals sales per invoice creator over a date range. FindString builds a
 * grouped query from the two date pickers and the search box, binds the result to the main grid
 * and refreshes the footer totals through CalculateItems. Selecting a creator loads that creator's
 * invoices for the same range into the detail grid, and a single invoice can be printed from
 * there. The month, year and reset buttons set the pickers and rerun FindString. The main grid can
 * be printed with a header and totals footer, and both grids can be exported to CSV.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValbeRio.Dialogs;

namespace ValbeRio.Admin {
    public partial class UsersPerformance : Page {
        /// <summary>
        /// Holds the last result of FindString and is replaced on every search.
        /// </summary>
        private DataTable dt = new DataTable();
        /// <summary>
        /// The main grid's bound view, which is what CalculateItems sums.
        /// </summary>
        private DataView dv = new DataView();
        /// <summary>
        /// Creator name from the main-grid row that was selected last.
        /// </summary>
        private string user = string.Empty;

        public UsersPerformance() {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // The dates must be set first because FindString parses both pickers' text.
            ApplyDates();
            FindString();
        }

        private void ApplyDates() {
            try {
                // The default range runs from the first day of the current month to today.
                DateTime firstDayOfMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                dtFrom.SelectedDate = firstDayOfMonth;
                dtTo.SelectedDate = DateTime.Now;
                string query = @"select (SELECT InvDate FROM tblposmain WHERE InvId = (SELECT MIN(InvId) FROM tblposmain)) as MinDate, 
                                 (SELECT InvDate FROM tblposmain WHERE InvId = (SELECT MAX(InvId) FROM tblposmain)) as MaxDate; ";
                DoSql.ExecuteReader(query);
            } catch (Exception ex) {
                MyMessageBox.Show(ex.Message, "Users Performance", "Error", MessageBoxButton.OK);
            }
        }

        private void btnFind_Click(object sender, RoutedEventArgs e) {
            FindString();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e) {
            // Resets the dates but keeps the search text. btnAll also clears the search text.
            ApplyDates();
            FindString();
        }

        private void btnMTD_Click(object sender, RoutedEventArgs e) {
            DateTime now = DateTime.Now;
            DateTime firstDayOfMonth = new DateTime(now.Year, now.Month, 1);
            dtFrom.SelectedDate = firstDayOfMonth;
            // The picker's text is parsed back, and adding one month then subtracting one day
            // gives the month end. For a 30-day month, the 1st moves to the 1st of the next month
            // and then back to the 30th.
            DateTime firstDayOfMonthValue = Convert.ToDateTime(dtFrom.Text);
            DateTime lastDayOfMonth = firstDayOfMonthValue.AddMonths(1).AddDays(-1);
            dtTo.SelectedDate = lastDayOfMonth;
            FindString();
        }

        private void btnYTD_Click(object sender, RoutedEventArgs e) {
            DateTime now = DateTime.Now;
            DateTime firstDayOfYear = new DateTime(now.Year, 1, 1);
            dtFrom.SelectedDate = firstDayOfYear;
            // The range runs to the last day of the year, so it includes days that have not yet
            // arrived.
            DateTime lastDayOfYear = new DateTime(now.Year, 12, 31);
            dtTo.SelectedDate = lastDayOfYear;
            FindString();
        }

        private void dgInvoices_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                // Only a DataRowView selection loads details. Any other selection, such as none
                // after a refresh, clears the detail grid.
                if (dgInvoices.SelectedItem is DataRowView row) {
                    user = row["InvCreatedBy"].ToString();
                    // Single quotes in the name are doubled so it stays inside the SQL literal.
                    // The bounds use the same yyyy-MM-dd text as the main query, so the two grids
                    // cover the same range.
                    DataTable dt = DoSql.ExecuteReader($@"select * from tblposmain where InvCreatedBy = '{user.Replace("'", "''")}' 
                                                         AND InvDate >= '{Convert.ToDateTime(dtFrom.Text).ToString("yyyy-MM-dd")}' 
                                                         AND InvDate <= '{Convert.ToDateTime(dtTo.Text).ToString("yyyy-MM-dd")}';");
                    dgInvDetails.ItemsSource = dt.DefaultView;
                    return;
                }
                dgInvDetails.ItemsSource = null;
            } catch (Exception ex) {
                MyMessageBox.Show(ex.Message, "Users Performance", "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Counts the rows and sums the five money columns by parsing each cell's text. The count
        /// is shown with no decimals and the sums with two, using group separators. A null view
        /// leaves every total at zero.
        /// </summary>
        private void CalculateItems(DataView dv) {
            int rows = 0;
            double ttlprice = 0, ttldiscounts=0, ttltaxes=0, ttlnet=0, ttlvouchers=0;
            if (dv != null) {
                foreach (DataRowView row in dv) {
                    rows++;
                    ttlprice += Double.Parse(row.Row["ttlprice"].ToString());
                    ttldiscounts += Double.Parse(row.Row["ttldiscounts"].ToString());
                    ttltaxes += Double.Parse(row.Row["ttltaxes"].ToString());
                    ttlnet += Double.Parse(row.Row["ttlnet"].ToString());
                    ttlvouchers += Double.Parse(row.Row["vouchersamount"].ToString());
                }
            }
            txtTotalUsers.Text = rows.ToString("N0");
            txtTotalPrices.Text = ttlprice.ToString("N2");
            txtTotalDiscounts.Text = ttldiscounts.ToString("N2");
            txtTotalTaxes.Text = ttltaxes.ToString("N2");
            txtTotalNet.Text = ttlnet.ToString("N2");
            txtTotalVouchers.Text = ttlvouchers.ToString("N2");
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e) {
            // Enter reruns the search and returns focus to the box so the user can keep typing.
            if (e.Key == Key.Return) {
                FindString();
                txtFind.Focus();
            }
        }

        private void FindString() {
            try {
                // Groups by creator, so each row is one user with rounded sums plus the earliest
                // and latest InvDate in the range. The search text matches anywhere in the name,
                // and single quotes are doubled. An empty box gives '%%', which matches every
                // creator.
                string query = $@"SELECT InvCreatedBy, 
                            round(SUM(InvTotalPrice), 2) as ttlprice, 
                            round(SUM(InvDiscount),2) as ttldiscounts, 
                            round(SUM(InvTax),2) as ttltaxes, 
                            round(SUM(InvNet),2) as ttlnet,
                            round(SUM(InvRefundVoucherAmount), 2) as vouchersamount, 
                            min(invDate) as mindate, 
                            max(InvDate) as maxdate
                            FROM tblposmain
                            WHERE InvDate BETWEEN '{Convert.ToDateTime(dtFrom.Text).ToString("yyyy-MM-dd")}' 
                                AND '{Convert.ToDateTime(dtTo.Text).ToString("yyyy-MM-dd")}'
                                AND InvCreatedBy like '%{txtFind.Text.Replace("'", "''")}%' group by InvCreatedBy;";
                dt = DoSql.ExecuteReader(query);
                // A null result leaves the grid and the totals as they were.
                if (dt != null) {
                    dgInvoices.ItemsSource = dt.DefaultView;
                    // The view is read back from the grid, so the totals come from exactly the
                    // rows being shown.
                    dv = dgInvoices.ItemsSource as DataView;
                    CalculateItems(dv);
                }
            } catch (Exception ex) {
                MyMessageBox.Show(ex.Message, "Users Performance", "Error", MessageBoxButton.OK);
            }
        }

        private void btnAll_Click(object sender, RoutedEventArgs e) {
            txtFind.Text = "";
            ApplyDates();
            FindString();
        }

        private void hyPrint_Click(object sender, RoutedEventArgs e) {
            mbx msgbx = new mbx();
            // Answering No stops here. Otherwise the currently selected detail row is printed.
            msgbx.ShowMessage("Do you wish to print the selected invoice?", "Print Invoice", mbx.buttons.YesNo);
            if (msgbx.result == mbx.results.No) return;
            DataRowView row = dgInvDetails.SelectedItem as DataRowView;
            // Reads InvNo, InvDate and InvFOP from the selected detail row. MainWindow.PaperSize
            // then chooses between thermal printing and the invoice preview.
            string invoiceno = row["InvNo"].ToString();
            string invoicedate = Convert.ToDateTime(row["InvDate"]).ToString("yyyy-MM-dd");
            string fop = row["InvFOP"].ToString();
            if (MainWindow.PaperSize == "Thermal") {
                POSales.PrintToThermal printToThermal = new POSales.PrintToThermal(invoiceno, invoicedate, fop);
                printToThermal.Window_Loaded(sender, e);
            } else {
                POSales.PreviewInvoice previewInvoice = new POSales.PreviewInvoice(invoiceno);
                previewInvoice.Main(sender, e);
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e) {
            try {
                // The header holds a centred title and the date range. The footer holds one row
                // per total, and both are passed to PrintPerformance along with the main grid.
                StackPanel header = new StackPanel();
                header.Height = 50;
                TextBlock invoiceTitle = new TextBlock();
                invoiceTitle.Text = "Sales Performance by Users";
                invoiceTitle.FontSize = 14;
                invoiceTitle.FontWeight = FontWeights.Bold;
                invoiceTitle.TextAlignment = TextAlignment.Center;
                invoiceTitle.Margin = new Thickness(0, 0, 0, 5);
                header.Children.Add(invoiceTitle);

                TextBlock dates = new TextBlock();
                dates.Text = "From: " + Convert.ToDateTime(dtFrom.Text).ToString("yyyy-MM-dd") + " To: " + Convert.ToDateTime(dtTo.Text).ToString("yyyy-MM-dd");
                dates.FontSize = 12;
                dates.TextAlignment = TextAlignment.Center;
                dates.Margin = new Thickness(0, 0, 0, 10);
                header.Children.Add(dates);

                StackPanel footer = new StackPanel();
                footer.Margin = new Thickness(25, 10, 10, 10);
                footer.Height = 120;
                // labels and totals are paired by index, so both arrays must keep the same length
                // and order.
                string[] labels = { "Total Users:", "Total Prices:", "Total Discounts:", "Total Taxes:", "Total Net:", "Total Amount of Vouchers:" };
                string[] totals = { txtTotalUsers.Text, txtTotalPrices.Text, txtTotalDiscounts.Text, txtTotalTaxes.Text, txtTotalNet.Text, txtTotalVouchers.Text };
                int indx = 0;
                foreach (string label in labels) {
                    StackPanel stackPanel = new StackPanel();
                    stackPanel.Orientation = Orientation.Horizontal;
                    TextBlock lbl = new TextBlock();
                    lbl.Width = 140;
                    lbl.Text = label;
                    stackPanel.Children.Add(lbl);

                    TextBlock total = new TextBlock();
                    total.Width = 140;
                    // Each shown total is parsed back and printed with two decimals. A user count
                    // of 3 therefore prints as 3.00.
                    double ttl = double.Parse(totals[indx]);
                    total.Text = ttl.ToString("N2");
                    total.TextAlignment = TextAlignment.Right;
                    stackPanel.Children.Add(total);

                    footer.Children.Add(stackPanel);
                    indx++;
                }

                PrintDialog printDialog = new PrintDialog();
                if (printDialog.ShowDialog() == true) {
                    // Landscape is set on the ticket after the user confirms the dialog, replacing
                    // any orientation chosen there.
                    printDialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
                    PrintPerformance.Print(header, dgInvoices, footer, printDialog);
                }
            } catch (Exception ex) {
                MyMessageBox.Show(ex.Message, "Users Performance", "Error", MessageBoxButton.OK);
            }
        }

        private void dtFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
            try {
                // With no To date there is nothing to compare, so no adjustment is made.
                if (string.IsNullOrEmpty(dtTo.Text)) return;
                TimeSpan timeSpan = Convert.ToDateTime(dtTo.Text) - Convert.ToDateTime(dtFrom.Text);
                // A gap of less than one whole day snaps To onto From and reruns the search. That
                // covers the same day and also To before From: a To two days before From gives -2.
                // Larger gaps only move the picker, and the search waits for Find or Apply.
                if (timeSpan.Days < 1) {
                    dtTo.SelectedDate = dtFrom.SelectedDate;
                    FindString();
                }
            } catch (Exception ex) {
                MyMessageBox.Show(ex.Message, "Users Performance", "Error", MessageBoxButton.OK);
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e) {
            FindString();
        }

        private void btnExportMain_Click(object sender, RoutedEventArgs e) {
            if(dgInvoices.ItemsSource is DataView view) {
                // DataView.ToTable copies the view's rows in its current sort order and filter,
                // under the base name Performance.
                ExportToCSV.ExportDataTableToCsv(view.ToTable(), "Performance");
            }
        }

        private void btnExportSub_Click(object sender, RoutedEventArgs e) {
            // The detail grid has a view only after a creator row has been selected. Otherwise the
            // user is asked to pick one.
            if (dgInvDetails.ItemsSource is DataView view) {
                ExportToCSV.ExportDataTableToCsv(view.ToTable(), "Performance_Invoices");
            }else {
                MyMessageBox.Show("Please select an item from the list.", "Users Performance", "Info", MessageBoxButton.OK);
            }
        }
    }
}
