/*
 * Collects a date range and report options, validates them, and opens one of two report pages. The
 * generate handler reads the checked row-field and value-field boxes, whose Tag strings are used
 * verbatim as column names. It passes them to GenerateRevenueReport, which pre-builds a typed
 * DataTable, gets the SQL from BuildSQLQuery, and fills the table through an SQLite or MySQL
 * adapter with the dates bound as parameters. The table is then handed to RevenueResultsPage. The
 * profit button ignores the field choices and passes only the two dates to ProfitOverviewPage, and
 * the select-all boxes tick or clear a whole group through ToggleGroup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValbeRio.Dialogs;
using MySql.Data.MySqlClient;

namespace ValbeRio.Revenue
{
    public partial class RevenueConfigPage : Page
    {
        public RevenueConfigPage()
        {
            InitializeComponent();

            // Set default date values
            FromDatePicker.SelectedDate = DateTime.Now.AddMonths(-1);
            // The defaults cover the last month up to now, so Generate works without touching the
            // pickers.
            ToDatePicker.SelectedDate = DateTime.Now;
        }

        // --------------------------------------------------
        // Generate button
        // --------------------------------------------------
        private void BtnGenerate_Click(object sender, RoutedEventArgs e)
        {
            // Validate dates
            if (!FromDatePicker.SelectedDate.HasValue || !ToDatePicker.SelectedDate.HasValue)
            {
                MyMessageBox.Show(
                    "Please select both From and To dates.",
                    "Validation Error",
                    "Warning",
                    MessageBoxButton.OK);
                return;
            }

            // Equal dates pass and give a single-day report; only a From date later than the To
            // date is refused.
            if (FromDatePicker.SelectedDate.Value > ToDatePicker.SelectedDate.Value)
            {
                MyMessageBox.Show(
                    "From date must be before To date.",
                    "Validation Error",
                    "Warning",
                    MessageBoxButton.OK);
                return;
            }

            // Get row fields
            var rowFields = GetSelectedCheckboxes(
                ChkItemInv, ChkItemCode, ChkItemUPC, ChkItemDescription,
                ChkItemAttribute, ChkItemSize, ChkItemCustomerName, ChkItemVendorName);

            // Get value fields
            var valueFields = GetSelectedCheckboxes(
                ChkItemQty, ChkItemRefundedQty, ChkItemCost, ChkItemTotalPrice,
                ChkItemDiscount, ChkItemTax, ChkItemNet);

            // Row fields may be empty, in which case rows are grouped by period only, but at least
            // one SUM column is required.
            if (valueFields.Count == 0)
            {
                MyMessageBox.Show(
                    "Please select at least one value field.",
                    "Validation Error",
                    "Warning",
                    MessageBoxButton.OK);
                return;
            }

            // Determine if per year or per month
            bool isPerYear = PerYearRadio.IsChecked == true;

            // Generate report
            try
            {
                // Runs synchronously in the click handler. Any database error goes to the catch
                // below, and no navigation happens.
                DataTable reportData = GenerateRevenueReport(
                    FromDatePicker.SelectedDate.Value,
                    ToDatePicker.SelectedDate.Value,
                    rowFields,
                    valueFields,
                    isPerYear);

                // Navigate to results page
                var resultsPage = new RevenueResultsPage(reportData);
                NavigationService.Navigate(resultsPage);
            }
            catch (Exception ex)
            {
                MyMessageBox.Show(
                    $"Error generating report: {ex.Message}",
                    "Error",
                    "Error",
                    MessageBoxButton.OK);
            }
        }

        // --------------------------------------------------
        // Get selected checkboxes
        // --------------------------------------------------
        private List<string> GetSelectedCheckboxes(params CheckBox[] checkboxes)
        {
            var selected = new List<string>();
            foreach (var chk in checkboxes)
            {
                if (chk.IsChecked == true)
                {
                    // The returned names keep the argument order, which becomes the column order
                    // of the report. Every checked box needs a Tag, because Tag is read without a
                    // null check, and that string is placed straight into the SQL.
                    selected.Add(chk.Tag.ToString());
                }
            }
            return selected;
        }

        // --------------------------------------------------
        // Generate Revenue Report
        // --------------------------------------------------
        private DataTable GenerateRevenueReport(
            DateTime fromDate,
            DateTime toDate,
            List<string> rowFields,
            List<string> valueFields,
            bool isPerYear)
        {
            // Columns are created before Fill to fix their order and types: period and row-field
            // columns as string, value fields as decimal. The adapter matches query columns to
            // these by name, which is why BuildSQLQuery aliases the periods as Year and Month and
            // each sum with its own field name.
            DataTable result = new DataTable();

            // Build columns
            // Add year/month columns
            if (isPerYear)
            {
                // A per-year report gets one leading period column and a per-month report gets
                // two. These names must match the Year and Month aliases in the query.
                result.Columns.Add("Year", typeof(string));
            }
            else
            {
                result.Columns.Add("Year", typeof(string));
                result.Columns.Add("Month", typeof(string));
            }

            // Add row field columns
            foreach (var field in rowFields)
            {
                result.Columns.Add(field, typeof(string));
            }

            // Add value field columns
            foreach (var field in valueFields)
            {
                result.Columns.Add(field, typeof(decimal));
            }

            // Build query
            string query = BuildSQLQuery(fromDate, toDate, rowFields, valueFields, isPerYear);

            // Execute query
            if (Properties.Settings.Default.DBType == "MySQL")
            {
                // Only the exact DBType "MySQL" uses MySQL. Every other value opens the SQLite
                // file named in DBFile.
                using (var connection = new MySqlConnection(Properties.Settings.Default.MySQLString))
                {
                    connection.Open();
                    using (var command = new MySqlCommand(query, connection))
                    {
                        // Both dates are bound as yyyy-MM-dd text, which drops the time part the
                        // pickers carry.
                        command.Parameters.AddWithValue("@FromDate", fromDate.ToString("yyyy-MM-dd"));
                        command.Parameters.AddWithValue("@ToDate", toDate.ToString("yyyy-MM-dd"));
                        using (var adapter = new MySqlDataAdapter(command))
                        {
                            // Fill appends rows to result. The using blocks dispose the adapter,
                            // command and connection even if Fill throws.
                            adapter.Fill(result);
                        }
                    }
                }
            }
            else
            {
                using (var connection = new SQLiteConnection(
                        "Data Source = " + Properties.Settings.Default.DBFile + "; Version = 3;"))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(query, connection))
                    {
                        command.Parameters.AddWithValue("@FromDate", fromDate.ToString("yyyy-MM-dd"));
                        command.Parameters.AddWithValue("@ToDate", toDate.ToString("yyyy-MM-dd"));
                        using (var adapter = new SQLiteDataAdapter(command))
                        {
                            adapter.Fill(result);
                        }
                    }
                }
            }

            return result;
        }

        // --------------------------------------------------
        // Build SQL query
        // --------------------------------------------------
        private string BuildSQLQuery(
            DateTime fromDate,
            DateTime toDate,
            List<string> rowFields,
            List<string> valueFields,
            bool isPerYear)
        {
            // Builds two parallel lists. Every non-aggregated select item also goes into
            // groupByFields, which SQL requires for grouping, while the sums go into the select
            // list only.
            var selectFields = new List<string>();
            var groupByFields = new List<string>();

            // Validations
            if (isPerYear)
            {
                // This method tests DBType itself. MySQL gets YEAR(ItemDate); every other value
                // gets SQLite's strftime.
                if (ValbeRio.Properties.Settings.Default.DBType == "MySQL")
                {
                    selectFields.Add("YEAR(ItemDate) AS Year");
                    groupByFields.Add("YEAR(ItemDate)");
                }
                else
                {
                    selectFields.Add("strftime('%Y', ItemDate) AS Year");
                    groupByFields.Add("strftime('%Y', ItemDate)");
                }
            }
            else
            {
                if (ValbeRio.Properties.Settings.Default.DBType == "MySQL")
                {
                    selectFields.Add("YEAR(ItemDate) AS Year");
                    selectFields.Add("MONTH(ItemDate) AS Month");
                    groupByFields.Add("YEAR(ItemDate)");
                    groupByFields.Add("MONTH(ItemDate)");
                }
                else
                {
                    selectFields.Add("strftime('%Y', ItemDate) AS Year");
                    selectFields.Add("strftime('%m', ItemDate) AS Month");
                    groupByFields.Add("strftime('%Y', ItemDate)");
                    groupByFields.Add("strftime('%m', ItemDate)");
                }
            }

            // Add row fields
            foreach (var field in rowFields)
            {
                // Each row field is a bare column name that is both selected and grouped.
                selectFields.Add(field);
                groupByFields.Add(field);
            }

            // Add aggregated value fields
            foreach (var field in valueFields)
            {
                // Each sum is aliased with its own name so that the DataTable column of that name
                // receives it. Example: per month on MySQL, one row field R and one value field V
                // give SELECT YEAR(ItemDate) AS Year, MONTH(ItemDate) AS Month, R, SUM(V) AS V.
                selectFields.Add($"SUM({field}) AS {field}");
            }

            // Build query
            string selectClause = string.Join(", ", selectFields);
            string groupByClause = string.Join(", ", groupByFields);

            // The dates arrive through @FromDate and @ToDate, and both bounds are inclusive.
            // Ordering by the grouping list sorts by period first, then by the row fields in
            // checkbox order.
            return $@"
                SELECT {selectClause}
                FROM tblpos
                WHERE ItemDate >= @FromDate AND ItemDate <= @ToDate
                GROUP BY {groupByClause}
                ORDER BY {groupByClause}";
        }

        // --------------------------------------------------
        // Back to Main
        // --------------------------------------------------
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Go back to MainPage
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        // --------------------------------------------------
        // Profit Overview
        // --------------------------------------------------
        private void ProfitOverview_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Generate, this path ignores the field checkboxes; only the two dates reach
            // the profit page.
            var dateFrom = FromDatePicker.SelectedDate;
            var dateTo = ToDatePicker.SelectedDate;

            // Validate dates
            if (dateFrom == null || dateTo == null)
            {
                MyMessageBox.Show(
                    "Please select both From and To dates.",
                    "Missing Dates",
                    "Warning",
                    MessageBoxButton.OK);
                return;
            }

            // Both values are known to be non-null here, so the lifted comparison acts as a plain
            // date comparison. Equal dates are allowed.
            if (dateFrom > dateTo)
            {
                MyMessageBox.Show(
                    "From date cannot be later than To date.",
                    "Invalid Dates",
                    "Warning",
                    MessageBoxButton.OK);
                return;
            }

            // Navigate to Profit Page and pass dates
            var profitPage = new ProfitOverviewPage(
                dateFrom: dateFrom.Value,
                dateTo: dateTo.Value
            );

            NavigationService.Navigate(profitPage);
        }

        // --------------------------------------------------
        // Row Field: Select All
        // --------------------------------------------------
        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            // The cast uses as, so a sender that is not a CheckBox becomes null and ToggleGroup
            // returns at once.
            var chk = sender as CheckBox;
            ToggleGroup(chk, true);
        }

        private void SelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            ToggleGroup(chk, false);
        }

        /// <summary>
        /// The Tag of the select-all box chooses the group: GroupA for the row-field panel, GroupB
        /// for the value-field panel. Any other or missing Tag changes nothing.
        /// </summary>
        private void ToggleGroup(CheckBox? selectAllCheckBox, bool isChecked)
        {
            if (selectAllCheckBox == null) return;

            WrapPanel? wrapPanel = null;

            switch (selectAllCheckBox.Tag?.ToString())
            {
                case "GroupA":
                    wrapPanel = DetailsWrapPanel; // Row Field
                    break;
                case "GroupB":
                    wrapPanel = ValuesWrapPanel;  // Value Field
                    break;
            }

            if (wrapPanel == null) return;

            // Loop through all CheckBoxes in the WrapPanel
            foreach (CheckBox chk in wrapPanel.Children.OfType<CheckBox>())
            {
                // Only direct CheckBox children of the panel are set. These are the states that
                // GetSelectedCheckboxes reads on Generate.
                chk.IsChecked = isChecked;
            }
        }

    }
}
