/*
 * Lists customers from tblcustomers in a paged grid and starts the add, edit, delete, search,
 * copy, export and import actions. ShowData and btnFind_Click both load a full result into
 * _fullTable. SetupPagination then sizes the pager, and LoadPage(1) shows the first 20 rows. The
 * pager's PageUpdated event calls LoadPage again with the chosen page. Adding and editing navigate
 * to AddEditCustomers, passing either 0 and null or the selected row's id and fields.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HandyControl.Controls;
using HandyControl.Data;
using ValbeRio.Database;
using ValbeRio.Dialogs;

namespace ValbeRio.Customers;

public partial class CustomersPage : Page
{
    /// <summary>
    /// Whole result of the last successful query; each page is cut from it, so changing pages never
    /// queries the database.
    /// </summary>
    private DataTable _fullTable;
    private readonly int _pageSize = 20;

    public CustomersPage()
    {
        InitializeComponent();
    }

    private void btnNew_Click(object sender, RoutedEventArgs e)
    {
        // Id 0 makes AddEditCustomers start blank without reading the null array.
        NavigationService.Navigate(new AddEditCustomers(0, null));
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        ShowData();
    }

    private void btnUpdate_Click(object sender, RoutedEventArgs e)
    {
        DataRowView dr = dgCustomers.SelectedItem as DataRowView;
        if (dr == null)
        {
            return;
        }
        // Column 0 is taken as the customer Id and columns 1 to 8 as the fields, in the order
        // AddEditCustomers.Page_Loaded reads them.
        int id = int.Parse(dr[0].ToString());

        string[] customerData = new string[8];
        customerData[0] = dr[1].ToString(); // Name
        customerData[1] = dr[2].ToString(); // Title
        customerData[2] = dr[3].ToString(); // Company
        customerData[3] = dr[4].ToString(); // Address
        customerData[4] = dr[5].ToString(); // Tel
        customerData[5] = dr[6].ToString(); // Mobile
        customerData[6] = dr[7].ToString(); // Email
        customerData[7] = dr[8].ToString(); // Note

        NavigationService.Navigate(new AddEditCustomers(id, customerData));
    }

    private void btnFind_Click(object sender, RoutedEventArgs e)
    {
        // Matches the combo's text against its listed items; column stays null when the text names
        // no listed item, so only a listed name can reach the WHERE clause.
        string column = cmbList.Items.OfType<ComboBoxItem>()
            .Select(item => item.Content as string)
            .FirstOrDefault(c => c != null && c == cmbList.Text);
        // With search text but no listed column the search is skipped; with no text the column is
        // ignored and all rows load.
        if (!string.IsNullOrEmpty(txtFind.Text) && column == null)
        {
            return;
        }

        string term = txtFind.Text.Trim();
        string escaped = Properties.Settings.Default.DBType == "SQLite"
            ? term.Replace("'", "''")
            : MySql.Data.MySqlClient.MySqlHelper.EscapeString(term);

        // The term is wrapped in % on both sides, so searching "ann" on Name also matches
        // "Joanne".
        string sql = string.IsNullOrEmpty(txtFind.Text)
            ? "SELECT * FROM tblcustomers"
            : $"SELECT * FROM tblcustomers WHERE {column} LIKE '%{escaped}%';";

        try
        {
            _fullTable = DoSql.ExecuteReader(sql);
            dgCustomers.ItemsSource = null;
            // This full view is replaced straight away by LoadPage(1), which shows only the first
            // page.
            dgCustomers.ItemsSource = _fullTable.DefaultView;
            SetupPagination();
            LoadPage(1);
        }
        catch (Exception)
        {
        }
    }

    private void btnCopy_Click(object sender, RoutedEventArgs e)
    {
        DataGrid grid = dgCustomers;
        // Selects only the current page's rows, because the grid's source is the page table that
        // LoadPage built.
        grid.SelectAllCells();
        grid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
        System.Windows.Input.ApplicationCommands.Copy.Execute(null, grid);
        grid.UnselectAllCells();

        var m = new mbx();
        m.ShowMessage("Data has been copied to the clipboard.\nYou can paste it right away at MS Excel Program.", "Hint", mbx.buttons.Ok);
    }

    private void btnDelete_Click(object sender, RoutedEventArgs e)
    {
        // Confirmation comes before the selection check, so the user may confirm and then be told
        // that nothing is selected.
        if (MyMessageBox.Show("Selected record will be deleted.\nContinue?", "Delete current record", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
            try
            {
                DataRowView dr = dgCustomers.SelectedItem as DataRowView;
                if (dr == null)
                {
                    Growl.Info("Please select a customer from the table.");
                    return;
                }
                int id = int.Parse(dr[0].ToString());

                DoSql.ExecuteNonQuery($"DELETE FROM tblcustomers WHERE Id={id};");
                // Reloading resets the pager count and page contents to the table as it now
                // stands.
                ShowData();

                Growl.Success(new GrowlInfo { Message = "Seleted item has been deleted successfully.", WaitTime = 3 });
            }
            catch (Exception ex)
            {
                Growl.Error(new GrowlInfo { Message = ex.Message, WaitTime = 3 });
            }
        }
    }

    private void btnShowAll_Click(object sender, RoutedEventArgs e)
    {
        ShowData();
    }

    private void ShowData()
    {
        try
        {
            // If the query throws, the empty catch leaves _fullTable, the grid and the pager as
            // they were.
            _fullTable = DoSql.ExecuteReader("SELECT * FROM tblcustomers;");
            dgCustomers.ItemsSource = null;
            dgCustomers.ItemsSource = _fullTable.DefaultView;
            SetupPagination();
            LoadPage(1);
        }
        catch (Exception)
        {
        }
    }

    private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
    {
        if (MyMessageBox.Show("Warning: All records will be lost permanently.\nContinue?", "Delete all records", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
            try
            {
                // The two database types are emptied through separate helpers; the reload that
                // follows then yields zero rows and zero pages.
                if (Properties.Settings.Default.DBType == "SQLite")
                {
                    DoSQLite.TruncateTable("tblcustomers");
                }
                else
                {
                    DoMySQL.ExecuteNonQuery("TRUNCATE TABLE tblcustomers;");
                }
                ShowData();
                Growl.Success(new GrowlInfo { Message = "All items have been deleted successfully.", WaitTime = 3 });
            }
            catch (Exception ex)
            {
                Growl.Error(new GrowlInfo { Message = ex.Message, WaitTime = 3 });
            }
        }
    }

    private void btnExport_Click(object sender, RoutedEventArgs e)
    {
        // Export data
        if (Properties.Settings.Default.DBType == "MySQL")
        {
            // Reached only when DBType is exactly "MySQL"; a value other than this or "SQLite"
            // makes export do nothing and show no message.
            bool success = ExcelDbHelper.ExportTableToExcel_MySql("tblcustomers");
            ShowMessage(success, "Export");
        }
        else if (Properties.Settings.Default.DBType == "SQLite")
        {
            bool success = ExcelDbHelper.ExportTableToExcel_SQLite("tblcustomers");
            ShowMessage(success, "Export");
        }
    }

    private void btnImport_Click(object sender, RoutedEventArgs e)
    {
        // Import data
        if (Properties.Settings.Default.DBType == "MySQL")
        {
            bool success = ExcelDbHelper.ImportExcelToTable_MySql("tblcustomers");
            ShowMessage(success, "Import");
            // Refreshes the grid even when the import reports failure.
            btnShowAll_Click(sender, e); // Refresh the view after import
        }
        else if (Properties.Settings.Default.DBType == "SQLite")
        {
            bool success = ExcelDbHelper.ImportExcelToTable_SQLite("tblcustomers");
            ShowMessage(success, "Import");
            btnShowAll_Click(sender, e); // Refresh the view after import
        }
    }

    private void ShowMessage(bool success, string operation)
    {
        if (success)
        {
            Growl.Success(new GrowlInfo { Message = "Operation completed successfully.", WaitTime = 3 });
        }
        else
        {
            Growl.Warning(new GrowlInfo { Message = "Operation failed. Please try again.", WaitTime = 3 });
        }
    }

    private void SetupPagination()
    {
        int totalRows = _fullTable.Rows.Count;
        // Rounds up so that a partial last page counts: 45 rows / 20 = 2.25 gives 3 pages, and an
        // empty table gives 0.
        Pagination.MaxPageCount = (int)Math.Ceiling((double)totalRows / _pageSize);
        Pagination.PageIndex = 1;
    }

    private void Pagination_PageUpdated(object sender, FunctionEventArgs<int> e)
    {
        // e.Info is the 1-based page the user picked, which is the numbering LoadPage expects.
        LoadPage(e.Info);
    }

    private void LoadPage(int pageIndex)
    {
        // Page 3 skips 40 rows and takes rows 41 to 60; a page past the end yields an empty table.
        int skip = (pageIndex - 1) * _pageSize;
        // Clone copies only the schema, so ImportRow fills a fresh table while _fullTable keeps
        // all its rows.
        DataTable pageTable = _fullTable.Clone();
        foreach (DataRow row in _fullTable.AsEnumerable().Skip(skip).Take(_pageSize))
        {
            pageTable.ImportRow(row);
        }
        dgCustomers.ItemsSource = pageTable.DefaultView;
    }
}
