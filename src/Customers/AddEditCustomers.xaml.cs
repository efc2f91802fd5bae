/*
 * Lets the user create a customer or edit an existing one, and writes the result to tblcustomers.
 * The constructor stores a row id and an eight-string field array. Page_Loaded fills the text
 * boxes from them, or shows "New" when the id is 0. btnSave_Click escapes each field through
 * EscapeSql and builds an INSERT or an UPDATE depending on whether the ID box reads "New". It then
 * shows a saved notice that hides itself after two seconds.
 */
using System;
using HandyControl.Controls;
using HandyControl.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TextBox = System.Windows.Controls.TextBox;

namespace ValbeRio.Customers;

public partial class AddEditCustomers : Page
{
    /// <summary>
    /// Row key used in the UPDATE's WHERE clause; 0 marks a new customer.
    /// </summary>
    private int id { get; set; }
    /// <summary>
    /// Field values in the order Name, Title, Company, Address, Tel, Mobile, Email, Note; may be
    /// null when id is 0, because Page_Loaded then returns before reading it.
    /// </summary>
    private string[] customerData { get; set; }

    public AddEditCustomers(int id, string[] customerData)
    {
        InitializeComponent();
        this.id = id;
        this.customerData = customerData;
    }

    private void btnBack_Click(object sender, RoutedEventArgs e)
    {
        NavigationService.GoBack();
    }

    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (string.IsNullOrEmpty(txtName.Text) || string.IsNullOrEmpty(txtMobile.Text))
            {
                mbx m = new mbx();
                m.ShowMessage("At least customer name and mobile are required.", "POS Customers", mbx.buttons.Ok);
                return;
            }

            string columns = "Name, Title, Company, Address, Tel, Mobile, Email, Note";
            string values = $"'{EscapeSql(txtName.Text)}', '{EscapeSql(txtTitle.Text)}', '{EscapeSql(txtCompany.Text)}', '{EscapeSql(txtAddress.Text)}', '{EscapeSql(txtTel.Text)}', '{EscapeSql(txtMobile.Text)}', '{EscapeSql(txtEmail.Text)}', '{EscapeSql(txtNote.Text)}'";

            // The ID box, not the id field, picks the branch; after an insert the box is reset to
            // "New", so each further save inserts another row.
            if (txtID.Text == "New")
            {
                DoSql.ExecuteNonQuery($"INSERT INTO tblcustomers ({columns}) VALUES ({values});");
                ClearAllTextBoxes(this);
                // ClearAllTextBoxes empties txtID as well, so the "New" marker has to be restored
                // for the next save to insert again.
                txtID.Text = "New";
                txtName.Focus();
                txtSaved.Visibility = Visibility.Visible;
            }
            else
            {
                DoSql.ExecuteNonQuery($"UPDATE tblcustomers SET Name='{EscapeSql(txtName.Text)}', Title='{EscapeSql(txtTitle.Text)}', Company='{EscapeSql(txtCompany.Text)}', Address='{EscapeSql(txtAddress.Text)}', Tel='{EscapeSql(txtTel.Text)}', Mobile='{EscapeSql(txtMobile.Text)}', Email='{EscapeSql(txtEmail.Text)}', Note='{EscapeSql(txtNote.Text)}' WHERE Id= {id};");
                txtSaved.Visibility = Visibility.Visible;
            }

            // The continuation runs off the UI thread, so hiding the notice has to go through the
            // page's Dispatcher.
            System.Threading.Tasks.Task.Delay(2000).ContinueWith(_ =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    txtSaved.Visibility = Visibility.Hidden;
                });
            });
        }
        catch (Exception ex)
        {
            Growl.Warning(new GrowlInfo { Message = ex.Message, WaitTime = 3 });
        }
    }

    /// <summary>
    /// For SQLite, single quotes are doubled, so O'Brien becomes O''Brien; any other DBType value
    /// goes through MySqlHelper.EscapeString.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return Properties.Settings.Default.DBType == "SQLite"
            ? value.Replace("'", "''")
            : MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
    }

    private void ClearAllTextBoxes(DependencyObject parent)
    {
        // Walks the visual tree depth-first, clearing each TextBox it meets without descending
        // into it and recursing into every other child.
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            if (child is TextBox textBox)
            {
                textBox.Clear();
            }
            else
            {
                ClearAllTextBoxes(child);
            }
        }
    }

    private void gotFocus(object sender, RoutedEventArgs e)
    {
        (sender as TextBox).Background = Brushes.AliceBlue;
    }

    private void lostFocus(object sender, RoutedEventArgs e)
    {
        (sender as TextBox).Background = Brushes.Transparent;
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        if (id == 0)
        {
            txtID.Text = "New";
            txtName.Focus();
            return;
        }

        txtID.Text = id.ToString();
        // Indexes 0 to 7 follow the order that CustomersPage.btnUpdate_Click uses when it builds
        // the array.
        txtName.Text = customerData[0];
        txtTitle.Text = customerData[1];
        txtCompany.Text = customerData[2];
        txtAddress.Text = customerData[3];
        txtTel.Text = customerData[4];
        txtMobile.Text = customerData[5];
        txtEmail.Text = customerData[6];
        txtNote.Text = customerData[7];
    }
}
