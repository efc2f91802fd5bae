/*
 * Lists issued invoices from tblposmain, newest first, filtered through SearchFilter by the chosen
 * column and term. Opening one reads its sold lines from tblpos and passes them, with the header
 * fields, to InvoiceDetails for refunds.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValbeRio.Invoices
{
    /// <summary>
    /// The issued invoices (tblposmain): search, export, and open one in InvoiceDetails to refund it.
    /// </summary>
    public partial class InvoicesPage : Page
    {
        public InvoicesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unlike Find, loading always shows every invoice, whatever is typed.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) => ShowData("");

        private void ShowData(string term)
        {
            string where = SearchFilter.Where(cmbSearch, term);
            DataTable dt = DoSql.ExecuteReader($"SELECT * FROM tblposmain{where} ORDER BY InvID DESC;");
            if (dt != null)
                dgInvoices.ItemsSource = dt.DefaultView;
        }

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

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            ExportToCSV.ExportDataTableToCsv((dgInvoices.ItemsSource as DataView)?.ToTable(), "Invoices");
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (!(dgInvoices.SelectedItem is DataRowView row))
                return;
            string invNo = row["InvNo"].ToString();
            // Sold lines are linked to their invoice by ItemInv holding the invoice number.
            DataTable items = DoSql.ExecuteReader("SELECT * FROM tblpos WHERE ItemInv = '" + Inventory.Inventory.EscapeSql(invNo) + "';");
            // Adds a RefundQty column, set to 0 on every line, for the quantity to refund.
            items.Columns.Add("RefundQty");
            foreach (DataRow item in items.Rows)
                item["RefundQty"] = 0;

            // The header goes by position only: number, date as yyyy-MM-dd, time, customer name,
            // price, discount, tax, net, contact, then InvFOP.
            string[] invoice =
            {
                invNo, Convert.ToDateTime(row["InvDate"]).ToString("yyyy-MM-dd"), row["InvTime"].ToString(), row["InvCustomerName"].ToString(),
                row["InvPrice"].ToString(), row["InvDiscount"].ToString(), row["InvTax"].ToString(), row["InvNet"].ToString(),
                row["InvCustomerContact"].ToString(), row["InvFOP"].ToString()
            };
            NavigationService.Navigate(new InvoiceDetails(items, invoice));
        }
    }
}
