/*
 * Builds a month-by-month profit report for a fixed date range and lets the user save it as CSV.
 * The constructor stores the range. When the page loads, FillReport picks an SQLite or MySQL query
 * from the DBType setting, keeps the result in reportData and binds it to the main grid.
 * SumDataGrid then runs the same joins without grouping to fill a one-row totals grid. The export
 * handler writes whatever reportData holds, so an export after a failed load writes the empty
 * initial table, and the totals row never goes into the file. Load and export errors are shown in
 * a message box and do not propagate.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ValbeRio.Revenue
{
    public partial class ProfitOverviewPage : Page
    {
        /// <summary>
        /// Report range, set only in the constructor. Both bounds are inclusive, and only their
        /// yyyy-MM-dd date part reaches the SQL.
        /// </summary>
        public DateTime _dateFrom { get; }
        public DateTime _dateTo { get; }
        /// <summary>
        /// Holds the latest monthly result, which FillReport replaces and the CSV export reads. It
        /// starts as an empty table with no columns.
        /// </summary>
        private DataTable reportData = new DataTable();

        public ProfitOverviewPage(DateTime dateFrom, DateTime dateTo)
        {
            InitializeComponent();

            _dateFrom = dateFrom;
            _dateTo = dateTo;
        }

        // --------------------------------------------------
        // On Page Loaded
        // --------------------------------------------------
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the info text so the count reflects the freshly bound rows. The count is
            // one per year-month group, not per invoice. If FillReport fails, the count falls back
            // to whatever the grid held before, which is zero on first load.
            FillReport();

            // Update info text
            TxtReportInfo.Text = $"Total Records: {ProfitDataGrid.Items.Count} | " +
                                 $"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
        }

        // --------------------------------------------------
        // Fill Report Data
        // --------------------------------------------------
        // Each table is summed per date before the join: an invoice counts once, not once per expense of its day.
        private const string InvoicesPerDate = "(SELECT InvDate, SUM(InvQtySold) AS InvQtySold, SUM(InvPrice) AS InvPrice, SUM(InvDiscount) AS InvDiscount, " +
            "SUM(InvTotalPrice) AS InvTotalPrice, SUM(InvTax) AS InvTax, SUM(InvNet) AS InvNet, SUM(InvTotalCost) AS InvTotalCost FROM tblposmain GROUP BY InvDate)";
        /// <summary>
        /// Example: a day with invoices of net 100 and 200 and three expense rows would join into
        /// six rows and sum the invoices to 900. With the per-date subqueries the join yields one
        /// row and the correct 300.
        /// </summary>
        private const string ExpensesPerDate = "(SELECT ReportDate, SUM(TotalExpenses) AS TotalExpenses FROM tblexpenses GROUP BY ReportDate)";

        /// <summary>
        /// Each output row is one year-month. The date list d is the UNION of invoice dates and
        /// expense dates, and UNION drops duplicates, so each day joins once. A day with only
        /// expenses still appears; its invoice sums are NULL, and IFNULL turns them into 0.
        /// </summary>
        private void FillReport()
        {
            try
            {
                string sql = string.Empty;

                // Only the exact value "SQLite" selects the strftime form. Any other DBType falls
                // through to the YEAR()/MONTH() form.
                if (Properties.Settings.Default.DBType == "SQLite")
                {
                    // strftime returns text, so year and month come back as strings, the month
                    // zero-padded such as "03". The profit columns chain as gross = net − cost and
                    // net profit = gross − expenses. For example, net 1000, cost 600 and expenses
                    // 150 give 400 and 250.
                    sql = $@"SELECT
                                   strftime('%Y', d.InvDate) AS year,
                                   strftime('%m', d.InvDate) AS month,
                                   IFNULL(SUM(t1.InvQtySold), 0) AS totalQtySold,
                                   IFNULL(SUM(t1.InvPrice), 0.0) AS totalGrossSalesAmount,
	                               IFNULL(SUM(t1.InvDiscount), 0.0) AS totalDiscounts,
                                   IFNULL(SUM(t1.InvTotalPrice), 0.0) AS totalNetSales,
                                   IFNULL(SUM(t1.InvTax), 0.0) AS totalTaxes,
                                   IFNULL(SUM(t1.InvNet), 0.0) AS totalNetRevenue,
                                   IFNULL(SUM(t1.InvTotalCost), 0.0) AS totalCost,
                                   IFNULL(SUM(t1.InvNet), 0.0) - IFNULL(SUM(t1.InvTotalCost), 0.0) AS grossProfit,
                                   IFNULL(SUM(t2.TotalExpenses), 0.0) AS totalExpenses,
                                   IFNULL(SUM(t1.InvNet), 0.0) - IFNULL(SUM(t1.InvTotalCost), 0.0) - IFNULL(SUM(t2.TotalExpenses), 0.0) AS netProfit
                               FROM (
                                   SELECT InvDate FROM tblposmain
                                   UNION
                                   SELECT ReportDate FROM tblexpenses
                               ) AS d
                               LEFT JOIN {InvoicesPerDate} AS t1 ON t1.InvDate = d.InvDate
                               LEFT JOIN {ExpensesPerDate} AS t2 ON t2.ReportDate = d.InvDate
                               WHERE d.InvDate >= '{_dateFrom:yyyy-MM-dd}' AND d.InvDate <= '{_dateTo:yyyy-MM-dd}'
                               GROUP BY
                                   strftime('%Y', d.InvDate),
                                   strftime('%m', d.InvDate)
                               ORDER BY
                                   year,
                                   month;";
                }
                else
                {
                    // YEAR() and MONTH() return numbers, so here month sorts numerically. The
                    // SQLite branch sorts zero-padded text instead; both give calendar order.
                    sql = $@"SELECT
                               YEAR(d.InvDate) AS year,
                               MONTH(d.InvDate) AS month,
                               IFNULL(SUM(t1.InvQtySold), 0) AS totalQtySold,
                               IFNULL(SUM(t1.InvPrice), 0) AS totalGrossSalesAmount,
                               IFNULL(SUM(t1.InvDiscount), 0) AS totalDiscounts,
                               IFNULL(SUM(t1.InvTotalPrice), 0) AS totalNetSales,
                               IFNULL(SUM(t1.InvTax), 0) AS totalTaxes,
                               IFNULL(SUM(t1.InvNet), 0) AS totalNetRevenue,
                               IFNULL(SUM(t1.InvTotalCost), 0) AS totalCost,
                               IFNULL(SUM(t1.InvNet), 0) - IFNULL(SUM(t1.InvTotalCost), 0) AS grossProfit,
                               IFNULL(SUM(t2.TotalExpenses), 0) AS totalExpenses,
                               IFNULL(SUM(t1.InvNet), 0)
                                   - IFNULL(SUM(t1.InvTotalCost), 0)
                                   - IFNULL(SUM(t2.TotalExpenses), 0) AS netProfit
                           FROM (
                               SELECT InvDate AS InvDate FROM tblposmain
                               UNION
                               SELECT ReportDate AS InvDate FROM tblexpenses
                           ) d
                           LEFT JOIN {InvoicesPerDate} t1
                               ON t1.InvDate = d.InvDate
                           LEFT JOIN {ExpensesPerDate} t2
                               ON t2.ReportDate = d.InvDate
                           WHERE d.InvDate >= '{_dateFrom:yyyy-MM-dd}' AND d.InvDate <= '{_dateTo:yyyy-MM-dd}'
                           GROUP BY
                               YEAR(d.InvDate),
                               MONTH(d.InvDate)
                           ORDER BY
                               year,
                               month;";
                }

                // The CSV export reads the table stored here. If this call throws, the previous
                // table and grid binding are left in place.
                reportData = DoSql.ExecuteReader(sql);

                // Bind to DataGrid
                ProfitDataGrid.ItemsSource = reportData.DefaultView;

                // Bind sum to SumProfitDataGrid
                SumDataGrid();
            }
            catch (Exception ex)
            {
                // Any failure in the try block ends here, including one inside SumDataGrid, so a
                // totals error is also reported as a report load error.
                ValbeRio.Dialogs.MyMessageBox.Show(
                    $"Error loading report: {ex.Message}",
                    "Report Error",
                    "Error",
                    MessageBoxButton.OK);
            }
        }

        // --------------------------------------------------
        // Sum all values
        // --------------------------------------------------
        private void SumDataGrid()
        {
            // Uses the same union and joins as FillReport but has no GROUP BY, so the aggregate
            // returns exactly one row for the whole range. When no date matches, every figure in
            // that row is 0. The constant 'TOTAL' and the empty column fill the year and month
            // positions. Only IFNULL and SUM appear, so one query text serves both database types.
            string sql = $@"SELECT
                                'TOTAL' AS total,
                                '' AS emptyfield,
                                IFNULL(SUM(t1.InvQtySold), 0) AS totalQtySold,
                                IFNULL(SUM(t1.InvPrice), 0) AS totalGrossSalesAmount,
	                            IFNULL(SUM(t1.InvDiscount), 0) AS totalDiscounts,
                                IFNULL(SUM(t1.InvTotalPrice), 0) AS totalNetSales,
                                IFNULL(SUM(t1.InvTax), 0) AS totalTaxes,
                                IFNULL(SUM(t1.InvNet), 0) AS totalNetRevenue,
                                IFNULL(SUM(t1.InvTotalCost), 0) AS totalCost,
                                IFNULL(SUM(t1.InvNet), 0) - IFNULL(SUM(t1.InvTotalCost), 0) AS grossProfit,
                                IFNULL(SUM(t2.TotalExpenses), 0) AS totalExpenses,
                                IFNULL(SUM(t1.InvNet), 0) - IFNULL(SUM(t1.InvTotalCost), 0) - IFNULL(SUM(t2.TotalExpenses), 0) AS netProfit
                            FROM (
                                SELECT InvDate FROM tblposmain
                                UNION
                                SELECT ReportDate FROM tblexpenses
                            ) AS d
                            LEFT JOIN {InvoicesPerDate} AS t1 ON t1.InvDate = d.InvDate
                            LEFT JOIN {ExpensesPerDate} AS t2 ON t2.ReportDate = d.InvDate
                            WHERE d.InvDate >= '{_dateFrom:yyyy-MM-dd}' AND d.InvDate <= '{_dateTo:yyyy-MM-dd}';";
            // Bind to DataGrid
            SumProfitDataGrid.ItemsSource = null;
            SumProfitDataGrid.ItemsSource = DoSql.ExecuteReader(sql).DefaultView;
        }

        // --------------------------------------------------
        // Back button
        // --------------------------------------------------
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // When there is no back entry, the click does nothing.
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }

        // --------------------------------------------------
        // Export to CSV
        // --------------------------------------------------
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The default name carries a timestamp to the second, so repeated exports suggest
                // different files.
                var dialog = new SaveFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                    FilterIndex = 1,
                    FileName = $"RevenueReport_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
                };

                // ShowDialog returns a nullable bool. Only an explicit true, meaning the user
                // pressed Save, leads to an export; cancelling gives false.
                if (dialog.ShowDialog() == true)
                {
                    // Writes the monthly rows only; the totals grid is not part of the file.
                    ExportToCSV(reportData, dialog.FileName);

                    ValbeRio.Dialogs.MyMessageBox.Show(
                        $"Report exported successfully to: {dialog.FileName}",
                        "Export Successful",
                        "Information",
                        MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                ValbeRio.Dialogs.MyMessageBox.Show(
                    $"Error exporting report: {ex.Message}",
                    "Export Error",
                    "Error",
                    MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Writes one header line of column names, then one comma-joined line per row, and replaces
        /// any existing file at filePath.
        /// </summary>
        private void ExportToCSV(DataTable dt, string filePath)
        {
            StringBuilder csv = new StringBuilder();

            // Header row
            string[] headers = new string[dt.Columns.Count];
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                headers[i] = dt.Columns[i].ColumnName;
            }
            // Column names are written without quoting, so the header stays valid only while no
            // column name contains a comma.
            csv.AppendLine(string.Join(",", headers));

            // Data rows
            foreach (DataRow row in dt.Rows)
            {
                string[] fields = new string[dt.Columns.Count];
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // A DBNull value becomes an empty string through ToString; the ?? only matters
                    // for a null return.
                    string value = row[i].ToString() ?? "";
                    // A field containing a comma, a double quote or a line feed is wrapped in
                    // quotes with its inner quotes doubled, so a"b,c becomes "a""b,c". All other
                    // values, including numbers, are written unchanged.
                    if (value.Contains(",") || value.Contains("\"") || value.Contains("\n"))
                    {
                        value = "\"" + value.Replace("\"", "\"\"") + "\"";
                    }
                    fields[i] = value;
                }
                csv.AppendLine(string.Join(",", fields));
            }

            // Creates or overwrites the file in UTF-8. An invalid or locked path throws here, and
            // BtnExport_Click reports the error.
            File.WriteAllText(filePath, csv.ToString(), Encoding.UTF8);
        }
    }
}
