/*
 * Shows one expense report with its item grid and stores it through DoSql. Item edits happen on
 * the ExpenseItems page, which changes dgItems directly and fills the static listAdd and
 * listUpdate lists, while removals made here go into listRemove. Saving inserts the report and
 * every grid item while txtID still reads "(New)". Otherwise updateDB applies the pending lists as
 * a delete, insert and update pass. readData loads the report and its items, and the totals boxes
 * are recomputed from the grid contents.
 */
using ValbeRio.Dialogs;
using HandyControl.Controls;
using HandyControl.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValbeRio.Expenses
{
    public partial class ExpenseReportDetails : Page
    {
        public string expCode;
        public ExpenseReportDetails(string expCode)
        {
            InitializeComponent();
            this.expCode = expCode;
        }
        /// <summary>
        /// Static, so the lists are shared with the ExpenseItems page and outlive this instance;
        /// they are emptied when a new report starts or an existing one is first loaded.
        /// </summary>
        public static List<ExpenseRecords> listAdd = new List<ExpenseRecords>();
        public static List <ExpenseRecords> listUpdate = new List<ExpenseRecords>();
        /// <summary>
        /// Snapshot of the double-clicked item: code, date, title, category, invariant cost and
        /// serial number, read by ExpenseItems in update mode.
        /// </summary>
        public string[] currentRow = new string[6];
        /// <summary>
        /// Stays true until ExpenseItems saves an item; while true, showing an existing report
        /// reloads it from the database.
        /// </summary>
        public bool isFirstRun = true;
        /// <summary>
        /// Items taken off the grid since the last save; only those with an ExpID cause a delete.
        /// </summary>
        List<ExpenseRecords> listRemove = new List<ExpenseRecords>();
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //New Expense Form
            if (string.IsNullOrEmpty(expCode))
            {
                
                // btnSave tests for this marker to choose the insert path; readData replaces it
                // with the stored ReportID once the report row exists.
                txtID.Text = "(New)";
                //Generate new Expense records code
                var dateTimeNow = DateTime.Now;
                txtReportDate.Text = dateTimeNow.ToString();

                var ranNum = new Random().Next(100, 999);
                // Code is "Exp-" plus day, month, two-digit year, minute and second, then a random
                // 100 to 998 since Next excludes its upper bound; the hour is not part of it.
                expCode = $"Exp-{dateTimeNow.ToString("ddMMyy") + dateTimeNow.ToString("mmss")}-{ranNum}";
                txtCode.Text = expCode;
                txtBusinessPurpose.Clear();
                txtDescription.Clear();
                if(dgItems != null)
                {
                    for (int i = 0; i < dgItems.Items.Count; i++)
                    {
                        dgItems.Items.RemoveAt(i);
                    }
                }
                
                cmbStatus.SelectedIndex = 0;
                txtCountHyp.Text = "0";
                txtTotalItems.Text = "0";
                txtTotalCost.Text = MainWindow.Currency + " 0.00";

                // Drops pending changes belonging to any previously shown report.
                listAdd.Clear();
                listUpdate.Clear();
                listRemove.Clear();

                txtBusinessPurpose.Focus();

            }
            //Existing Item
            else
            {
                // ExpenseRecords raises no change notifications, so edits made in place by the
                // ExpenseItems page only show after the grid re-reads its items.
                dgItems.Items.Refresh();
                // After an item has been added or edited, returning here skips the reload so those
                // unsaved changes stay in the grid.
                if (isFirstRun)
                {
                    listAdd.Clear();
                    listUpdate.Clear();
                    readData(expCode);
                    calculateCost();
                    calculateItems();
                }
                //Count attachments
                var count = DoSql.ExecuteScalar<int>($"SELECT COUNT(ID) FROM tblexpenseattachements WHERE ExpenseCode = '{txtCode.Text}';");
                txtCountHyp.Text = count.ToString();
            }
        }
        
        //Attachemnets
        private void btnAttach_Click(object sender, RoutedEventArgs e)
        {
            //check if documentReference exists
            var refCountExists = DoSql.ExecuteScalar<int>($"SELECT COUNT(*) FROM tblexpenses WHERE ExpenseCode='{txtCode.Text}';");
            // Attachments are keyed by the report code, so the report row must already be stored.
            if(refCountExists < 1)
            {
                MyMessageBox.Show("Please create and save the expense record before adding attachements.", "Expense Report", "Info", MessageBoxButton.OK);
                return;
            }
            NavigationService.Navigate(new ExpenseAttachement(txtCode.Text));
        }

        //Items
        private void btnAddItem_Click(object sender, RoutedEventArgs e)
        {
            // Passes this page so the item page can add to its grid and recalculate its totals.
            NavigationService.Navigate(new ExpenseItems(this, txtCode.Text, "New"));
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack(); //Return to previous page
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //Basic Checks before saving
            if(string.IsNullOrEmpty(txtCode.Text) || string.IsNullOrEmpty(txtReportDate.Text) || string.IsNullOrEmpty(txtBusinessPurpose.Text) || string.IsNullOrEmpty(txtDescription.Text) || string.IsNullOrEmpty(cmbStatus.Text) || string.IsNullOrEmpty(txtTotalCost.Text))
            {
                MyMessageBox.Show("All fields are required. Please ensure all are inserted correctly.", "Expense Report", "Info", MessageBoxButton.OK);
                return;
            }
            //Ensure there is at least one item
            if (dgItems.Items.Count < 1)
            {
                MyMessageBox.Show("Please add expense amount.", "Expense Report", "Info", MessageBoxButton.OK);
                return;
            }

            //Save New Report
            try
            {

                
                // Strips the prefix calculateCost writes, so "<currency> 12.75" becomes 12.75,
                // parsed in the current culture just as it was formatted.
                var totalCost = double.Parse(txtTotalCost.Text.Replace(MainWindow.Currency, "").Trim());
                //Save if the new report put on database
                if (txtID.Text == "(New)")
                {
                    var myReportDate = Convert.ToDateTime(txtReportDate.Text);
                    //****** Save Expense Report Details ******
                    var sqlReport = FormattableString.Invariant($"'{txtCode.Text}','{myReportDate.ToString("yyyy-MM-dd")}','{txtBusinessPurpose.Text.Replace("'", "''")}','{txtDescription.Text.Replace("'", "''")}','{cmbStatus.Text}',{totalCost}");
                    //Insert query
                    DoSql.ExecuteNonQuery($"INSERT INTO tblexpenses (ExpenseCode, ReportDate, BusinessPurpose, BusinessDescription, Status, TotalExpenses) VALUES ({sqlReport});");

                    //****** Save Expense Items ******
                    var sqlItems = string.Empty;
                    foreach (ExpenseRecords item in dgItems.Items)
                    {
                        var myDate = Convert.ToDateTime(item.ExpDate);
                        // Each item becomes "(…)," so the pieces chain into one multi-row VALUES
                        // list; two items give "(a),(b)," before the trailing comma is cut below.
                        // Quotes in text are doubled to stay inside the SQL literal, and Invariant
                        // writes costs with a dot.
                        sqlItems += FormattableString.Invariant($"('{item.ExpCode}', '{myDate.ToString("yyyy-MM-dd")}', '{item.ExpTitle.Replace("'", "''")}', '{item.ExpCategory.Replace("'", "''")}', {item.ExpCost}),");
                    }
                    //Insert query
                    if (!string.IsNullOrEmpty(sqlItems))
                    {
                        sqlItems = sqlItems.Substring(0, sqlItems.Length - 1); //Remove last character is a comma
                        //Insert query
                        DoSql.ExecuteNonQuery($"INSERT INTO tblexpenseitems (ExpenseCode, ExpenseDate, ExpenseTitle, Category, ExpenseCost) VALUES {sqlItems};");
                    }
                    // Reloads so txtID gets the new ReportID, sending the next save down the
                    // update path, and so grid items get the database IDs that later edits and
                    // removals need.
                    readData(txtCode.Text);
                    stackSaved.Visibility = System.Windows.Visibility.Visible;
                    // The continuation runs off the UI thread, so hiding the banner after two
                    // seconds goes through the Dispatcher.
                    System.Threading.Tasks.Task.Delay(2000).ContinueWith(_ =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            stackSaved.Visibility = System.Windows.Visibility.Collapsed;
                        });
                    });

                }
                else //update if report already exist
                {
                    //Update details 
                    updateDB();
                }
                // Everything in the grid is now stored, so these entries must not be replayed by a
                // later update.
                listAdd.Clear();
                listRemove.Clear();
                
            }
            catch (Exception ex)
            {
                MyMessageBox.Show(ex.Message, "Expense Report", "Error", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Writes the report fields, then deletes removed items, inserts added ones and updates
        /// edited ones, each from its pending list.
        /// </summary>
        private void updateDB()
        {
            var totalCost = double.Parse(txtTotalCost.Text.Replace(MainWindow.Currency, "").Trim());
            var myReportDate = Convert.ToDateTime(txtReportDate.Text);
            //****** Save Expense Report Details ******
            DoSql.ExecuteNonQuery($"UPDATE tblexpenses SET ReportDate = '{myReportDate.ToString("yyyy-MM-dd")}', BusinessPurpose='{txtBusinessPurpose.Text.Replace("'", "''")}', " +
                                         FormattableString.Invariant($"BusinessDescription='{txtDescription.Text.Replace("'", "''")}', Status = '{cmbStatus.Text}', TotalExpenses={totalCost} WHERE ExpenseCode='{txtCode.Text}';"));

            //********* Remove Items **********
            if (listRemove.Count > 0)
            {
                foreach (ExpenseRecords item in listRemove)
                {
                    // Items without an ExpID were never stored, so there is no row to delete.
                    if (item.ExpID != null)
                    {
                        DoSql.ExecuteNonQuery($"DELETE FROM tblexpenseitems WHERE ExpenseCode= '{item.ExpCode}' AND ID={item.ExpID};");
                    }
                }
                listRemove.Clear();
            }

            //********** Save added Reocrds ************
            if (listAdd.Count > 0)
            {
                string myScript = "";
                foreach (ExpenseRecords item in listAdd)
                {
                    var myDate = Convert.ToDateTime(item.ExpDate);
                    myScript += FormattableString.Invariant($"('{item.ExpCode}', '{myDate.ToString("yyyy-MM-dd")}', '{item.ExpTitle.Replace("'", "''")}', '{item.ExpCategory.Replace("'", "''")}', {item.ExpCost}),");
                }
                // Cuts the trailing comma left by the loop.
                myScript = myScript.Substring(0, myScript.Length - 1);
                //Insert query
                DoSql.ExecuteNonQuery($"INSERT INTO tblexpenseitems (ExpenseCode, ExpenseDate, ExpenseTitle, Category, ExpenseCost) VALUES {myScript};");
                listAdd.Clear();
            }

            //********** Update changes ************
            if (listUpdate.Count > 0)
            {
                foreach (var item in listUpdate)
                {
                    // Unsaved items are skipped because the same objects sit in listAdd and were
                    // inserted above with their edited values. An item edited twice appears twice
                    // and simply writes identical values again.
                    if (item.ExpID == null) continue;
                    var myDate = Convert.ToDateTime(item.ExpDate);
                    var expUpdateScript = $"UPDATE tblexpenseitems SET ExpenseDate='{myDate.ToString("yyyy-MM-dd")}', ExpenseTitle='{item.ExpTitle.Replace("'", "''")}', " +
                        FormattableString.Invariant($"Category='{item.ExpCategory.Replace("'", "''")}', ExpenseCost={item.ExpCost} ")+
                        $"WHERE ExpenseCode= '{item.ExpCode}' AND ID={item.ExpID};";
                    DoSql.ExecuteNonQuery(expUpdateScript);
                }
            }
            stackSaved.Visibility = System.Windows.Visibility.Visible;
            System.Threading.Tasks.Task.Delay(2000).ContinueWith(_ =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    stackSaved.Visibility = System.Windows.Visibility.Collapsed;
                });
            });
            

        }
        private void readData(string code)
        {
            //Populate the report summary parts
            var script = $"SELECT * FROM tblexpenses WHERE ExpenseCode = '{code}';";
            // Select() with no filter returns every row of the result table as an array.
            DataRow[] row = DoSql.ExecuteReader(script).Select();

            if(row.Length != 0)
            {
                txtID.Text = row[0]["ReportID"].ToString(); 
                txtCode.Text = row[0]["ExpenseCode"].ToString(); 
                // The stored date is shown as yyyy-MM-dd.
                txtReportDate.Text = Convert.ToDateTime(row[0]["ReportDate"].ToString()).ToString("yyyy-MM-dd"); 
                txtBusinessPurpose.Text = row[0]["BusinessPurpose"].ToString();
                txtDescription.Text = row[0]["BusinessDescription"].ToString();
                cmbStatus.Text = row[0]["Status"].ToString(); 
                txtTotalCost.Text = row[0]["TotalExpenses"].ToString();
            }
            calculateCost();
            calculateItems();

            //****** Fill the Items SQL ******
            dgItems.Items.Clear();
            DataTable dt = DoSql.ExecuteReader($"SELECT * FROM tblexpenseitems WHERE ExpenseCode = '{expCode}';");
            if(dt.Rows.Count > 0)
            {
                // Rows are numbered 1, 2, 3 in the order the query returns them, and the ID column
                // is kept as a string in ExpID.
                int sn = 1;
                foreach(DataRow dataRow in dt.Rows)
                {
                    ExpenseRecords items = new ExpenseRecords();
                    items.ExpSN = sn;
                    items.ExpID = dataRow["ID"].ToString();
                    items.ExpCode = dataRow["ExpenseCode"].ToString();
                    items.ExpDate = Convert.ToDateTime(dataRow["ExpenseDate"]).ToString("yyyy-MM-dd");
                    items.ExpTitle = dataRow["ExpenseTitle"].ToString();
                    items.ExpCategory = dataRow["Category"].ToString();
                    items.ExpCost = double.Parse(dataRow["ExpenseCost"].ToString());
                    addItemToDG(items);
                    sn++;
                    
                }
            }

            //Count attachments
            var count = DoSql.ExecuteScalar<int>($"SELECT COUNT(ID) FROM tblexpenseattachements WHERE ExpenseCode = '{txtCode.Text}';");
            txtCountHyp.Text = count.ToString();
        }
        /// <summary>
        /// Used by ExpenseItems to append a new item and by readData when filling the grid.
        /// </summary>
        public void addItemToDG(ExpenseRecords er)
        {
            dgItems.Items.Add(er);
        }
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyMessageBox.Show("Remove selected item?", "Expenses Report", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Removing an item from the grid also drops it from the selection, so the
                        // loop ends once every selected item is handled.
                        while (dgItems.SelectedItems.Count >= 1)
                        {
                            ExpenseRecords record = (ExpenseRecords)dgItems.SelectedItem;
                            listRemove.Add(record);
                            // Taking it out of listAdd keeps an unsaved item from being inserted
                            // on the next save.
                            listAdd.Remove(record);
                            dgItems.Items.Remove(record);

                        }
                        calculateItems();
                        calculateCost();
                        MyMessageBox.Show("Item has been deleted successfully.\nPlease save the report to confirm changes. ", "Expense Report", "Info", MessageBoxButton.OK);

                    }
                    catch (Exception ex)
                    {
                        // Failures during removal show as a short toast; the outer catch covers
                        // the confirmation dialog itself.
                        Growl.Error(new GrowlInfo()
                        {
                            Message = ex.Message,
                            WaitTime = 3
                        });
                    }    
                }
            }
            catch (Exception ex)
            {
                MyMessageBox.Show("Error: " + ex.Message, "Expense Report", "error", MessageBoxButton.OK);
            }

        }

        //Functions
        public void calculateCost()
        {
            // Sums item costs and writes them with two decimals after the currency and a space, so
            // 10.5 and 2.25 give "<currency> 12.75"; btnSave relies on this shape when it strips
            // the prefix.
            double sum = 0;
            foreach (ExpenseRecords er in dgItems.Items) sum += er.ExpCost;

            txtTotalCost.Text = MainWindow.Currency + " " + sum.ToString("0.00");
        }
        public void calculateItems()
        {
            txtTotalItems.Text = dgItems.Items.Count.ToString();
        }
        private void dgItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ExpenseRecords erTemp = dgItems.SelectedItem as ExpenseRecords;
            if (erTemp == null) return;
            // The cost is written invariantly because ExpenseItems parses it back with the
            // invariant culture; the serial number lets it find this object in the grid.
            currentRow = new string[6] {
                erTemp.ExpCode,
                 erTemp.ExpDate,
                 erTemp.ExpTitle,
                erTemp.ExpCategory,
                erTemp.ExpCost.ToString(System.Globalization.CultureInfo.InvariantCulture),
                erTemp.ExpSN.ToString()
            };
            NavigationService.Navigate(new ExpenseItems(this, currentRow[0], "Update"));
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            //Start a new expense record
            mbx mbx = new mbx();
            mbx.ShowMessage("Start new expense record?\nPlease make sure to save the current record first.", "Expenses", mbx.buttons.YesNo);
            // Only a No answer cancels; continuing drops any unsaved changes to the current
            // report.
            if (mbx.result == mbx.results.No) return;

            // An empty code sends Page_Loaded down the new-report branch, which generates a fresh
            // code and resets the form.
            expCode = "";

            dgItems.Items.Clear();
            Page_Loaded(sender, e);

        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Print Report
                PrintExpenseDetails myDetails = new PrintExpenseDetails();
                myDetails.header = "Expense Report Details";
                // Labels and values are parallel arrays: each label pairs with the value at the
                // same index.
                myDetails.txtBlocks = new string[] { "ID", "Expense Code", "Report Date", "Status", "Business Purpose", "Description" };
                myDetails.txtBoxes = new string[] { this.txtID.Text, this.txtCode.Text, this.txtReportDate.Text, this.cmbStatus.Text, this.txtBusinessPurpose.Text, this.txtDescription.Text };
                // The live grid is handed over rather than a copy of its items.
                myDetails.dg = this.dgItems;
                myDetails.Totals = new string[] { this.txtTotalItems.Text, this.txtTotalCost.Text };
                myDetails.Main(sender, e);
            }
            catch (Exception ex)
            {
                MyMessageBox.Show(ex.Message, "Expense Report", "Error", MessageBoxButton.OK);
            }
        }
    }
}
