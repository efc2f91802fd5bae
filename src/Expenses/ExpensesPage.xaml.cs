/*
 * Lists expense reports from tblexpenses, newest first, filtered by the column chosen in cmbSearch
 * and the typed term. The count and the sum of TotalExpenses show below the grid. Printing and CSV
 * export both work from the grid's current view. New and opened reports are edited in
 * ExpenseReportDetails, reached by navigation within the same frame.
 */
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValbeRio.Expenses
{
    /// <summary>
    /// The expense reports (tblexpenses): search, open or start one in ExpenseReportDetails, print and export the list.
    /// </summary>
    public partial class ExpensesPage : Page
    {
        public ExpensesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loaded runs each time the page is shown again in its frame, so coming back from a report
        /// reloads the list with the search still in the box.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) => ShowData(txtSearch.Text.Trim());

        private void ShowData(string term)
        {
            string where = SearchFilter.Where(cmbSearch, term);
            DataTable dt = DoSql.ExecuteReader($"SELECT ReportID, ExpenseCode, ReportDate, BusinessPurpose, Status, TotalExpenses FROM tblexpenses{where} ORDER BY ReportID DESC;");
            // When the query returns null, the grid and the totals keep what they showed before.
            if (dt == null)
                return;
            dgExpenses.ItemsSource = dt.DefaultView;
            txtTotals.Text = $"Reports: {dt.Rows.Count}    Total: {MainWindow.Currency} {Total(dt):N2}";
        }

        /// <summary>
        /// Parses each TotalExpenses through its text; an empty table sums to 0.
        /// </summary>
        private static double Total(DataTable dt) => dt.AsEnumerable().Sum(r => double.Parse(r["TotalExpenses"].ToString()));

        private void btnFind_Click(object sender, RoutedEventArgs e) => ShowData(txtSearch.Text.Trim());

        private void btnShowAll_Click(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            ShowData("");
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                btnFind_Click(sender, e);
        }

        /// <summary>
        /// An empty expense code is how this page asks for a new report.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e) => NavigationService.Navigate(new ExpenseReportDetails(""));

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (dgExpenses.SelectedItem is DataRowView row)
                NavigationService.Navigate(new ExpenseReportDetails(row["ExpenseCode"].ToString()));
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Prints only the rows now in the grid, so a search narrows both the printout and its
            // totals.
            DataTable dt = (dgExpenses.ItemsSource as DataView)?.ToTable();
            if (dt == null)
                return;
            var print = new PrintExpenses
            {
                header = "Expense Reports",
                Totals = new[] { dt.Rows.Count.ToString(), MainWindow.Currency + " " + Total(dt).ToString("N2") },
                dg = dgExpenses
            };
            print.Main(sender, e);
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            ExportToCSV.ExportDataTableToCsv((dgExpenses.ItemsSource as DataView)?.ToTable(), "Expenses");
        }
    }
}
