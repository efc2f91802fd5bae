/*
 * Edits one expense item for the report page that opened it, either adding a new item or changing
 * the row that was double-clicked there. The mode string "New" or "Update" decides how Page_Loaded
 * fills the form and how btnSave writes back. Saving validates the cost and builds an
 * ExpenseRecords. In "New" mode that record goes into the report's grid and static add list;
 * otherwise the matching grid object is edited in place and queued in the update list. Either way,
 * the report's totals are then recalculated before navigating back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace ValbeRio.Expenses
{
    /// <summary>
    /// Interaction logic for ExpenseItems.xaml
    /// </summary>
    public partial class ExpenseItems : Page
    {
        
        string expCode;
        ExpenseReportDetails expDetails;
        string isNewOrUpdate;
        public ExpenseItems(ExpenseReportDetails expDetails, string expCode, string isNewOrUpdate)
        {
            InitializeComponent();
            this.expDetails = expDetails;
            this.expCode = expCode;
            this.isNewOrUpdate = isNewOrUpdate;
        }
        
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Accepts a leading dot with digits (".5"), digits with an optional dot and decimals
            // ("12", "12.", "12.5"), or an empty box; "1.2.3" stops the save. An empty cost passes
            // here and is caught by the required-fields check below.
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]+[.]{0,1}[0-9]*$|^$");

            if (!regex.IsMatch(txtCost.Text))
            {
                mbx mbx = new mbx();
                mbx.ShowMessage("Wrong Criteria! Please insert a correct number.", "POS", mbx.buttons.Ok);
                return;
            }

            if(string.IsNullOrEmpty(txtExpCode.Text) || string.IsNullOrEmpty(txtDate.Text) || string.IsNullOrEmpty(txtTitle.Text) || string.IsNullOrEmpty(cmbCategory.Text) || string.IsNullOrEmpty(txtCost.Text)){
                // Yes keeps the user on this page to finish the form; No abandons the item and
                // returns to the report unchanged.
                if(MessageBox.Show("All fields are required. Do you wish to try again?", "Expense Report", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    return;
                }
                NavigationService.GoBack();
                return;
            }
            // Stops the report page from reloading from the database when it is shown again, so
            // the grid keeps this unsaved change.
            expDetails.isFirstRun = false;
            //create instance of ExpenseRecords class
            ExpenseRecords expense = new ExpenseRecords();
            expense.ExpSN = expDetails.dgItems.Items.Count + 1;
            expense.ExpCode = txtExpCode.Text;
            expense.ExpDate = Convert.ToDateTime(txtDate.Text).ToString("yyyy-MM-dd");
            expense.ExpTitle = txtTitle.Text;
            expense.ExpCategory = cmbCategory.Text;
            // The invariant parse expects a dot as separator, and rounding to two places turns
            // 7.129 into 7.13.
            expense.ExpCost = Math.Round(double.Parse(txtCost.Text, CultureInfo.InvariantCulture), 2);

            
            if (isNewOrUpdate == "New")
            {
                expDetails.addItemToDG(expense);
                ExpenseReportDetails.listAdd.Add(expense);
                

            }
            else
            {
                foreach (ExpenseRecords _expense in expDetails.dgItems.Items)
                {
                    // currentRow[5] holds the serial number of the double-clicked row. For an
                    // unsaved item this object is also the one held in listAdd, so the pending
                    // insert carries these new values.
                    if(_expense.ExpSN == int.Parse(expDetails.currentRow[5])){
                        _expense.ExpDate = Convert.ToDateTime(txtDate.Text).ToString("yyyy-MM-dd");
                        _expense.ExpTitle = txtTitle.Text;
                        _expense.ExpCategory = cmbCategory.Text;
                        _expense.ExpCost = Math.Round(double.Parse(txtCost.Text, CultureInfo.InvariantCulture), 2);
                        ExpenseReportDetails.listUpdate.Add(_expense);
                    }
                }
            }
            //Calculate Total Cost
            expDetails.calculateItems();
            expDetails.calculateCost();
           
            NavigationService.GoBack(); //Return to previous page
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[.][0-9]{0,4}$|^[0-9]*[.]{0,1}[0-9]{0,4}$");
            // Tests the text as it would read after the keystroke is inserted at the caret: with
            // "3.14" and the caret at the end, typing "1" gives "3.141" and is allowed, while a
            // fifth decimal or a second dot sets Handled and the input is refused.
            e.Handled = !regex.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (isNewOrUpdate == "New")
            {
                txtExpCode.Text = expCode;
                // Written in the current culture's format, which Convert.ToDateTime in btnSave
                // reads back.
                txtDate.Text = DateTime.Now.ToString();
                txtTitle.Focus();

            }
            if (isNewOrUpdate == "Update")
            {
                txtExpCode.Text = expDetails.currentRow[0];
                txtDate.Text = expDetails.currentRow[1];
                txtTitle.Text = expDetails.currentRow[2];
                cmbCategory.Text = expDetails.currentRow[3];
                // Strips the currency text if present so only the number remains for btnSave's
                // parse.
                txtCost.Text = expDetails.currentRow[4].Replace(MainWindow.Currency, "").Trim();
            }
            
        }
    }
}
