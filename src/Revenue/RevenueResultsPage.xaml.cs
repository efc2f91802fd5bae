/*
 * Shows a revenue DataTable in a details grid and a one-row totals grid built from the same
 * columns, and exports either table or both to UTF-8 CSV files chosen in a save dialog. The
 * constructor computes the totals once and keeps both tables in fields that every export handler
 * reads. As columns are generated, the grids get friendly headers and widths, and numeric columns
 * get number formats and centered text. A column named Year, matched in any case, carries the
 * "TOTAL" label in the totals row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;  // This is for file dialogs

namespace ValbeRio.Revenue
{
    public partial class RevenueResultsPage : Page
    {
        /// <summary>
        /// Exports read these tables' Rows, not the grids' views, so sorting a grid does not change
        /// the order of exported rows.
        /// </summary>
        private System.Data.DataTable detailsData;
        private System.Data.DataTable totalsData;

        /// <summary>
        /// Keyed by source column name; columns not listed keep their raw name as the header.
        /// </summary>
        private readonly Dictionary<string, string> _headerMap = new Dictionary<string, string>
        {
            ["ItemInv"] = "Item Invoice Number",
            ["ItemDate"] = "Purchased Date",
            ["ItemCode"] = "Item Code",
            ["ItemUPC"] = "Item UPC",
            ["ItemDescription"] = "Item Description",
            ["ItemAttribute"] = "Item Attribute",
            ["ItemSize"] = "Iem Size",
            ["ItemQty"] = "Qty",
            ["ItemRefundedQty"] = "Refunded Qty",
            ["ItemCost"] = "Cost",
            ["ItemPrice"] = "Price",
            ["ItemTotalPrice"] = "Total Price",
            ["ItemDiscount"] = "Discount",
            ["ItemTax"] = "Tax",
            ["ItemNet"] = "Net Price",
            ["ItemCustomerName"] = "Customer Name",
            ["ItemVendorName"] = "Vendor Name"
        };

        /// <summary>
        /// Widths in device-independent units; the ItemDescription entry only lets that column into
        /// the branch that gives it star width.
        /// </summary>
        private readonly Dictionary<string, double> _columnWidths = new Dictionary<string, double>
        {
            ["ItemInv"] = 140,
            ["ItemDate"] = 120,
            ["ItemCode"] = 100,
            ["ItemUPC"] = 100,
            ["ItemDescription"] = 150,
            ["ItemAttribute"] = 150,
            ["ItemSize"] = 100,
            ["ItemQty"] = 100,
            ["ItemRefundedQty"] = 120,
            ["ItemCost"] = 100,
            ["ItemPrice"] = 100,
            ["ItemTotalPrice"] = 100,
            ["ItemDiscount"] = 100,
            ["ItemTax"] = 100,
            ["ItemNet"] = 110,
            ["ItemCustomerName"] = 150,
            ["ItemVendorName"] = 150
        };

        public RevenueResultsPage(System.Data.DataTable data)
        {
            InitializeComponent();

            detailsData = data;
            totalsData = CalculateTotals(data);

            DetailsDataGrid.ItemsSource = detailsData.DefaultView;
            TotalsDataGrid.ItemsSource = totalsData.DefaultView;

            // The timestamp uses local time, in 24-hour format.
            TxtReportInfo.Text = $"Total Records: {detailsData.Rows.Count} | Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
        }

        private System.Data.DataTable CalculateTotals(System.Data.DataTable details)
        {
            // Builds a single-row table; with no detail rows, numeric sums come out as 0.
            var totals = new System.Data.DataTable();

            // Same columns as the details; the Year column holds the "TOTAL" label
            foreach (System.Data.DataColumn column in details.Columns)
            {
                // Typed object so it can hold the string "TOTAL" even when the source Year column
                // is numeric. That type also keeps the column out of the numeric formatting in the
                // grid.
                if (column.ColumnName.Equals("Year", StringComparison.OrdinalIgnoreCase))
                    totals.Columns.Add(column.ColumnName, typeof(object));
                else
                    totals.Columns.Add(column.ColumnName, column.DataType);
            }

            var totalRow = totals.NewRow();

            foreach (System.Data.DataColumn column in totals.Columns)
            {
                if (column.ColumnName.Equals("Year", StringComparison.OrdinalIgnoreCase))
                {
                    totalRow["Year"] = "TOTAL";
                }
                else if (column.DataType == typeof(decimal) || column.DataType == typeof(double) || column.DataType == typeof(float))
                {
                    // float, double and decimal values are summed as decimal, skipping DBNull.
                    // Example: 10.5 and 2.25 give 12.75. Convert.ToDecimal throws for NaN or
                    // values beyond the decimal range.
                    decimal sum = 0;
                    foreach (System.Data.DataRow row in details.Rows)
                    {
                        var value = row[column.ColumnName];
                        if (value != null && value != DBNull.Value)
                            sum += Convert.ToDecimal(value);
                    }
                    totalRow[column.ColumnName] = sum;
                }
                else if (column.DataType == typeof(int))
                {
                    // Summing in decimal lets the running total pass int.MaxValue; the cast at the
                    // end throws OverflowException if the final total is still out of int range.
                    // Example: 2, 5 and DBNull give 7.
                    decimal sum = 0;
                    foreach (System.Data.DataRow row in details.Rows)
                    {
                        var value = row[column.ColumnName];
                        if (value != null && value != DBNull.Value)
                            sum += Convert.ToDecimal(value);
                    }
                    totalRow[column.ColumnName] = (int)sum;
                }
                else if (column.DataType == typeof(string))
                {
                    // Text columns are left blank, and every other type, such as long or DateTime,
                    // gets DBNull instead of a sum.
                    totalRow[column.ColumnName] = string.Empty;
                }
                else
                {
                    totalRow[column.ColumnName] = DBNull.Value;
                }
            }

            totals.Rows.Add(totalRow);
            return totals;
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when there is no navigation history.
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }

        private void BtnExportDetails_Click(object sender, RoutedEventArgs e)
        {
            // Export details data
            ExportData(detailsData, "Details");
        }

        private void BtnExportTotals_Click(object sender, RoutedEventArgs e)
        {
            // Export totals data
            ExportData(totalsData, "Totals");
        }

        private void BtnExportAll_Click(object sender, RoutedEventArgs e)
        {
            // Export both datasets
            try
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                    FilterIndex = 1,
                    FileName = $"RevenueReport_Complete_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
                };

                // ShowDialog returns a nullable bool; cancelling gives false and nothing is
                // written.
                if (saveFileDialog.ShowDialog() == true)
                {
                    var csvContent = new System.Text.StringBuilder();

                    // Export Details
                    csvContent.AppendLine("DETAILS");
                    // The CSV text already ends in a line break, so AppendLine adds a blank line
                    // after it, and the next AppendLine adds a second one before "TOTALS".
                    csvContent.AppendLine(DataTableToCSV(detailsData));
                    csvContent.AppendLine();

                    // Export Totals
                    csvContent.AppendLine("TOTALS");
                    csvContent.AppendLine(DataTableToCSV(totalsData));

                    // Encoding.UTF8 writes a byte-order mark at the start of the file.
                    System.IO.File.WriteAllText(saveFileDialog.FileName, csvContent.ToString(), System.Text.Encoding.UTF8);
                    MessageBox.Show($"Complete report exported successfully to:\n{saveFileDialog.FileName}",
                        "Export Successful",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Covers failures from both the dialog and the file write.
                MessageBox.Show($"Error exporting report: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportData(System.Data.DataTable dt, string dataType)
        {
            try
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                    FilterIndex = 1,
                    FileName = $"RevenueReport_{dataType}_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    ExportToCSV(dt, saveFileDialog.FileName);
                    MessageBox.Show($"{dataType} exported successfully to:\n{saveFileDialog.FileName}",
                        "Export Successful",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // The section name is lower-cased for the message, as in "error exporting totals".
                MessageBox.Show($"Error exporting {dataType.ToLower()}: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportToCSV(System.Data.DataTable dt, string filePath)
        {
            string csvContent = DataTableToCSV(dt);
            System.IO.File.WriteAllText(filePath, csvContent, System.Text.Encoding.UTF8);
        }

        private string DataTableToCSV(System.Data.DataTable dt)
        {
            var csv = new System.Text.StringBuilder();

            // Add headers
            string[] headers = new string[dt.Columns.Count];
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // Raw column names, not the display headers from _headerMap.
                headers[i] = dt.Columns[i].ColumnName;
            }
            csv.AppendLine(string.Join(",", headers));

            // Add data rows
            foreach (System.Data.DataRow row in dt.Rows)
            {
                string[] fields = new string[dt.Columns.Count];
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // DBNull becomes an empty string, and numbers use the current culture, so
                    // 12.75 written as "12,75" contains a comma and gets quoted below.
                    string field = row[i].ToString();

                    // Handle commas and quotes for CSV format
                    if (field.Contains(",") || field.Contains("\"") || field.Contains("\n"))
                    {
                        // Embedded quotes are doubled inside the wrapping quotes: He said "hi"
                        // becomes "He said ""hi""".
                        field = "\"" + field.Replace("\"", "\"\"") + "\"";
                    }

                    fields[i] = field;
                }
                csv.AppendLine(string.Join(",", fields));
            }

            return csv.ToString();
        }

        private void RevenueDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Map the header names
            if (_headerMap.TryGetValue(e.PropertyName, out var header))
                e.Column.Header = header;

            // Apply custom width if available
            if (_columnWidths.TryGetValue(e.PropertyName, out var width))
            {
                // A star width lets the description column take whatever space is left after the
                // fixed widths.
                if (e.PropertyName == "ItemDescription")
                    e.Column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                else
                    e.Column.Width = width;
            }
            else
                e.Column.Width = DataGridLength.Auto;

            // Applies to every column, including Auto and star ones.
            e.Column.MinWidth = 80;

            // Center align numeric columns
            if (e.Column is DataGridTextColumn textColumn)
            {
                // Check if it's a numeric column by data type
                if (e.PropertyType == typeof(int) || e.PropertyType == typeof(long) || e.PropertyType == typeof(short))
                {
                    // Replaces the default binding with a one-way formatted one; N0 shows 1234567
                    // as "1,234,567" under en-US formatting.
                    textColumn.Binding = new System.Windows.Data.Binding(e.PropertyName)
                    {
                        StringFormat = "N0", // Format as number with no decimals for integers
                        Mode = System.Windows.Data.BindingMode.OneWay
                    };
                    textColumn.ElementStyle = CreateCenteredCellStyle();
                }
                else if (e.PropertyType == typeof(decimal) || e.PropertyType == typeof(double) || e.PropertyType == typeof(float))
                {
                    // N2 always shows two decimals, so 1234.5 appears as "1,234.50".
                    textColumn.Binding = new System.Windows.Data.Binding(e.PropertyName)
                    {
                        StringFormat = "N2", // Format as number with 2 decimal places for money
                        Mode = System.Windows.Data.BindingMode.OneWay
                    };
                    textColumn.ElementStyle = CreateCenteredCellStyle();
                }
            }
        }

        private Style CreateCenteredCellStyle()
        {
            // A new style object is built on each call, and it centers both the text and the
            // TextBlock inside its cell.
            return new Style(typeof(TextBlock))
            {
                Setters =
                {
                    new Setter(TextBlock.TextAlignmentProperty, System.Windows.TextAlignment.Center),
                    new Setter(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center)
                }
            };
        }
    }
}
