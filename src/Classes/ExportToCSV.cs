/*
 * Writes a DataTable to a CSV file the user picks in a save dialog, swapping known column names
 * for readable headers from a fixed lookup. A missing or column-less table gets a warning box and
 * no dialog. Cancelling the dialog ends quietly, while success and any thrown error each show a
 * three-second Growl notice. Every header and cell is wrapped in double quotes, so commas and line
 * breaks inside values stay in one field.
 */
using ValbeRio.Dialogs;
using HandyControl.Controls;
using HandyControl.Data;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;

namespace ValbeRio
{
    public static class ExportToCSV
    {
        /// <summary>
        /// tableName only feeds the suggested file name; all CSV content comes from table.
        /// </summary>
        public static void ExportDataTableToCsv(DataTable table, string tableName)
        {
            try
            {
                // A table with columns but no rows passes this check and exports just the header
                // line.
                if (table == null || table.Columns.Count == 0)
                {
                    MyMessageBox.Show("No data to export.", "CSV Export", "warning", MessageBoxButton.OK);
                    return;
                }

                // The suggested name is tableName, an underscore, today's date as yyyy-MM-dd, then
                // .csv; the user may change it.
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv",
                    DefaultExt = ".csv",
                    FileName = $"{tableName}_{DateTime.Now:yyyy-MM-dd}.csv"
                };
                // ShowDialog returns a nullable bool, so both false and null skip the export with
                // no message.
                if (saveFileDialog.ShowDialog() == true)
                {
                    // The writer uses UTF-8 without a byte order mark and overwrites an existing
                    // file; it is closed before the success notice, so the file is complete by
                    // then.
                    using (var writer = new StreamWriter(saveFileDialog.FileName))
                    {
                        // Write headers
                        writer.WriteLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => $"\"{(GetColumnHeaderMap().TryGetValue(c.ColumnName, out var header) ? header : c.ColumnName)}\"")));

                        // Write rows
                        foreach (DataRow row in table.Rows)
                        {
                            // Quotes inside a value are doubled, so He said "hi" becomes "He said
                            // ""hi""". A null item and DBNull both give an empty quoted field,
                            // since interpolation prints null as nothing and DBNull's text is
                            // empty.
                            var fields = row.ItemArray.Select(f => $"\"{f?.ToString().Replace("\"", "\"\"")}\"");
                            writer.WriteLine(string.Join(",", fields));
                        }
                    }
                    Growl.Success(new GrowlInfo
                    {
                        Message = "Export completed successfully.",
                        WaitTime = 3
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a locked or unwritable file, ends here and shows only the
                // exception message.
                Growl.Error(new GrowlInfo
                {
                    Message = ex.Message,
                    WaitTime = 3
                });
            }
        }

        /// <summary>
        /// Keys are matched case-sensitively against ColumnName, so year maps to Year but a column
        /// already named Year keeps its name. Several keys share one header, e.g. totalNetSales and
        /// ItemNetSales both become Net Sales. A new dictionary is built on each call, once per
        /// column of the header line.
        /// </summary>
        private static Dictionary<string, string> GetColumnHeaderMap()
        {
            return new Dictionary<string, string>
            {
                // Revenue
                { "year", "Year" },
                { "month", "Month" },
                { "totalQtySold", "Total Quantity Sold" },
                { "totalGrossSalesAmount", "Gross Sales Amount" },
                { "totalDiscounts", "Total Discounts" },
                { "totalNetSales", "Net Sales" },
                { "totalTaxes", "Total Tax Amount" },
                { "totalNetRevenue", "Total Net Revenue" },
                { "totalCost", "Total Cost of Goods Sold" },
                { "grossProfit", "Gross Profit" },
                { "totalExpenses", "Total Expenses" },
                { "netProfit", "Net Profit" },

                //Inventory
                { "ItemCode", "Code" },
                { "ItemUPC", "UPC" },
                { "ItemDescription", "Description" },
                { "ItemAttribute", "Attribute" },
                { "ItemSize", "Size" },
                { "ItemQty", "Qty" },
                { "ItemCost", "Cost" },
                { "ItemPrice", "Price" },
                { "ItemDiscount", "Discount" },
                { "ItemVendorName", "Vendor Name" },
                { "ItemTaxCode", "Tax Code" },
                { "ItemTax", "Tax" },
                { "ItemNetSales", "Net Sales" },

                //Expenses
                { "ItemAvlQty", "Avl Qty" },
                { "ReportID", "ID" },
                { "ExpenseCode", "Expense Code" },
                { "ReportDate", "Report Date" },
                { "BusinessPurpose", "Business Purpose" },
                { "Status", "Status" },
                { "TotalExpenses", "Total Expenses" },
                { "InvCreatedBy", "Created by" },

                //Orders
                { "ttlprice", "Price" },
                { "ttldiscounts", "Discounts" },
                { "ttltaxes", "Tax" },
                { "ttlnet", "Net Value" },
                { "vouchersamount", "Vouchers" },
                { "mindate", "Min Date" },
                { "maxdate", "Max Date" },

                //Invoices
                { "InvID", "ID" },
                { "InvNo", "Invoice No" },
                { "InvDate", "Date" },
                { "InvTime", "Time" },
                { "InvQtySold", "Qty Sold" },
                { "InvPrice", "Price" },
                { "InvTotalPrice", "Total Price" },
                { "InvDiscount", "Discount" },
                { "InvTax", "Tax" },
                { "InvNet", "Net Value" },
                { "InvTotalCost", "Total Cost" },
                { "InvCustomerName", "Customer Name" },
                { "InvCustomerContact", "Customer Contact" },
                { "InvRefundVoucher", "Refunded Vouchers" },
                { "InvRefundVoucherAmount", "Refunded Amounts" },
                { "InvFOP", "FOP" },
                { "ItemAdd", "Add Qty" },
                { "IsEnabled", "Selected" }
            };
        }
    }
}
