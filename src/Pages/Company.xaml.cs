/*
 * Edits company branch records stored in tblcompany. LoadData reads every row into the branches
 * list, shows the first row's logo and inserts a placeholder row when the table is empty.
 * BranchNavigate copies one list entry into the text boxes, and the First/Back/Next/Last buttons
 * move the nav index through the list. Save inserts a row when the branch box is empty and
 * otherwise updates the row whose CoID it holds: it uses parameterised commands for MySQL and SQL
 * text built through DoSql for any other type, then reloads and reselects the saved branch. Other
 * handlers delete a branch, store a logo, remember a default branch in settings, and export or
 * import the table through Excel.
 */
using ValbeRio.Properties;
using HandyControl.Controls;
using HandyControl.Data;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ValbeRio
{
    public partial class Company : System.Windows.Controls.Page
    {
        /// <summary>
        /// Index into branches of the branch shown in the form; Back and Next stop at the ends of
        /// the list, and each LoadData resets it to 0.
        /// </summary>
        int nav = 0;
        /// <summary>
        /// Rows of tblcompany in the order the SELECT returns them, rebuilt by every LoadData;
        /// Save, Default and Delete locate branches here by CoID.
        /// </summary>
        List<CompanyData> branches = new List<CompanyData>();
        /// <summary>
        /// When false, the next LoadData skips the logo and clears the image; LoadData sets it back
        /// to true at its end, so the skip lasts for exactly one load.
        /// </summary>
        bool LoadLogo = true;
        public Company()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An empty branch box means a new branch, which is inserted and then shown as the last
        /// entry of the reloaded list. A filled box is parsed as the CoID to update, and int.Parse
        /// throws if that text is not a number.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only the exact value "MySQL" takes the parameterised path; any other DBType builds
            // the statement text itself and runs it through DoSql.
            bool useMySql = Settings.Default.DBType == "MySQL";
            if (string.IsNullOrEmpty(txtBranch.Text))
            {
                if (useMySql)
                {
                    // If the command fails, ExecuteCompanyMySql has already shown the error, so
                    // returning here leaves the form and the success banner as they were.
                    if (!ExecuteCompanyMySql("INSERT INTO tblcompany (CoName, CoCr, CoVAT, CoAddress, CoTel, CoEmail, CoWebsite, CoInvTitle, CoFooterLine, CoPolicy) "
                        + "VALUES (@CoName, @CoCr, @CoVAT, @CoAddress, @CoTel, @CoEmail, @CoWebsite, @CoInvTitle, @CoFooterLine, @CoPolicy);", null)) return;
                    branches.Clear();
                    LoadData();
                    // The assignment both stores and passes the index; with 3 branches after the
                    // insert, nav becomes 2, the last entry.
                    BranchNavigate(nav = branches.Count - 1);
                    stackSavedSuccessfully.Visibility = Visibility.Visible;
                    return;
                }

                // Doubling each single quote keeps a value inside its quoted SQL literal; for
                // example, O'Neil becomes O''Neil.
                string coName = txtCompanyName.Text.Replace("'", "''");
                string crn = txtCR.Text.Replace("'", "''");
                string vat = txtVAT.Text.Replace("'", "''");
                string address = txtAddress.Text.Replace("'", "''");
                string tel = txtTel.Text.Replace("'", "''");
                string email = txtEmail.Text.Replace("'", "''");
                string website = txtWebsite.Text.Replace("'", "''");
                string invoiceTitle = txtInvoiceTitle.Text.Replace("'", "''");
                string footerLine = txtRemarks.Text.Replace("'", "''");
                string policy = txtPolicy.Text.Replace("'", "''");


                // The column order here must match the order of the quoted values built below.
                string columns = "CoName, CoCr, CoVAT, CoAddress, CoTel, CoEmail, CoWebsite, CoInvTitle, CoFooterLine, CoPolicy";
                string values = "'" + coName + "',"
                + " '" + crn + "',"
                + " '" + vat + "',"
                + " '" + address + "',"
                + " '" + tel + "',"
                + " '" + email + "',"
                + " '" + website + "',"
                + " '" + invoiceTitle + "',"
                + " '" + footerLine + "',"
                + " '" + policy + "'";
                string sql = $"INSERT INTO tblcompany ({columns}) VALUES ({values});";
                DoSql.ExecuteNonQuery(sql);
                branches.Clear();
                LoadData();
                BranchNavigate(nav = branches.Count - 1);
            }
            else
            {
                // The branch box holds the CoID that BranchNavigate wrote from the list entry
                // being shown.
                int coid = int.Parse(txtBranch.Text);
                if (useMySql)
                {
                    if (!ExecuteCompanyMySql("UPDATE tblcompany SET CoName = @CoName, CoCr = @CoCr, CoVAT = @CoVAT, CoAddress = @CoAddress, CoTel = @CoTel, "
                        + "CoEmail = @CoEmail, CoWebsite = @CoWebsite, CoInvTitle = @CoInvTitle, CoFooterLine = @CoFooterLine, CoPolicy = @CoPolicy WHERE CoID = @CoID;", coid)) return;
                    branches.Clear();
                    LoadData();
                    // If the row is no longer listed, FindIndex returns −1, BranchNavigate
                    // swallows the index error, and the first branch shown by LoadData stays on
                    // screen.
                    BranchNavigate(nav = branches.FindIndex(b => b.CoID == coid));
                    stackSavedSuccessfully.Visibility = Visibility.Visible;
                    return;
                }

                string coNameU = "CoName = '" + txtCompanyName.Text.Replace("'", "''") + "'";
                string crnU = "CoCr = '" + txtCR.Text.Replace("'", "''") + "'";
                string vatU = "CoVAT = '" + txtVAT.Text.Replace("'", "''") + "'";
                string addressU = "CoAddress = '" + txtAddress.Text.Replace("'", "''") + "'";
                string telU = "CoTel = '" + txtTel.Text.Replace("'", "''") + "'";
                string emailU = "CoEmail = '" + txtEmail.Text.Replace("'", "''") + "'";
                string websiteU = "CoWebsite = '" + txtWebsite.Text.Replace("'", "''") + "'";
                string invoiceTitleU = "CoInvTitle = '" + txtInvoiceTitle.Text.Replace("'", "''") + "'";
                string footerLineU = "CoFooterLine = '" + txtRemarks.Text.Replace("'", "''") + "'";
                string policyU = "CoPolicy = '" + txtPolicy.Text.Replace("'", "''") + "'";

                // Placeholder {10} is the integer CoID, so it goes into the statement unquoted,
                // while each other placeholder is a complete assignment already quoted.
                string sql = string.Format("UPDATE tblcompany SET {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9} WHERE CoID = {10};",
                                            coNameU, crnU, vatU, addressU, telU, emailU, websiteU, invoiceTitleU, footerLineU, policyU, coid);
                DoSql.ExecuteNonQuery(sql);

                branches.Clear();
                LoadData();
                BranchNavigate(nav = branches.FindIndex(b => b.CoID == coid));
            }

            // Only the non-MySQL paths reach this line, because both MySQL paths set the banner
            // themselves and return.
            stackSavedSuccessfully.Visibility = Visibility.Visible;

        }

        private bool ExecuteCompanyMySql(string sql, int? coid)
        {
            try
            {
                using (MySqlConnection con = new MySqlConnection(Settings.Default.MySQLString))
                using (MySqlCommand cmd = new MySqlCommand(sql, con))
                {
                    cmd.Parameters.AddWithValue("@CoName", txtCompanyName.Text);
                    cmd.Parameters.AddWithValue("@CoCr", txtCR.Text);
                    cmd.Parameters.AddWithValue("@CoVAT", txtVAT.Text);
                    cmd.Parameters.AddWithValue("@CoAddress", txtAddress.Text);
                    cmd.Parameters.AddWithValue("@CoTel", txtTel.Text);
                    cmd.Parameters.AddWithValue("@CoEmail", txtEmail.Text);
                    cmd.Parameters.AddWithValue("@CoWebsite", txtWebsite.Text);
                    cmd.Parameters.AddWithValue("@CoInvTitle", txtInvoiceTitle.Text);
                    cmd.Parameters.AddWithValue("@CoFooterLine", txtRemarks.Text);
                    cmd.Parameters.AddWithValue("@CoPolicy", txtPolicy.Text);
                    if (coid.HasValue) cmd.Parameters.AddWithValue("@CoID", coid.Value);
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
                return false;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }
        /// <summary>
        /// Rebuilds branches from every tblcompany row and shows index 0. With no rows it inserts a
        /// placeholder row and fills the form with placeholder text but leaves branches empty, so
        /// the final BranchNavigate(0) fails quietly and the placeholders stay on screen.
        /// </summary>
        private void LoadData()
        {
            branches.Clear();
            DataTable dsCompany = DoSql.ExecuteReader("SELECT * FROM tblcompany;");
            if (dsCompany.Rows.Count < 1 || dsCompany == null)
            {
                InsertTempData();

                txtCompanyName.Text = "Company Name";
                // The branch box is set to 1, so a Save right after this goes down the update path
                // for CoID 1.
                txtBranch.Text = "1";
                txtCR.Text = "Commercial Registration No.";
                txtVAT.Text = "Value Added Tax No.";
                txtAddress.Text = "Company Address";
                txtTel.Text = "Company Tel. No.";
                txtEmail.Text = "Company Email Address";
                txtWebsite.Text = "Company Website";
                txtInvoiceTitle.Text = "Invoice";
                txtRemarks.Text = "Footer line appears at the invoices.";
                txtPolicy.Text = "Sales Policy";
            }
            else
            {
                // Select with no filter returns all rows in the table's current order.
                DataRow[] dr = dsCompany.Select();

                // Attempt to load and freeze the logo image from bytes.
                object logoObj = dr[0]["CoLogo"];
                if (LoadLogo && logoObj != DBNull.Value)
                {
                    // A value that is not a byte array, or is zero-length, clears the image
                    // instead of being decoded.
                    if (logoObj is byte[] logoBytes && logoBytes.Length > 0)
                    {
                        try
                        {
                            BitmapImage bmp = new BitmapImage();
                            bmp.BeginInit();
                            // OnLoad decodes the whole stream during EndInit, so the MemoryStream
                            // is no longer read afterward; Freeze makes the bitmap unmodifiable
                            // and usable from other threads.
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            bmp.StreamSource = new MemoryStream(logoBytes);
                            bmp.EndInit();
                            bmp.Freeze();
                            imgLogo.Source = bmp;
                        }
                        catch (Exception)
                        {
                            // corrupted/invalid image bytes
                            Growl.Error(new GrowlInfo { Message = "Logo cannot be loaded from Excel.\nPlease re-upload it.", WaitTime = 3 });
                        }
                    }
                    else
                    {
                        imgLogo.Source = null;
                    }

                }
                else
                {
                    // No logo found or logo loading skipped; clear display
                    imgLogo.Source = null;
                }

                if (dr.Count() > 0)
                {
                    foreach (DataRow r in dr)
                    {

                        // Every column is read through ToString, so a DBNull text column becomes
                        // an empty string; CoID is parsed, and that parse throws if the value is
                        // null or not numeric.
                        branches.Add(new CompanyData()
                        {
                            CoID = int.Parse(r["CoID"].ToString()),
                            CoCR = r["CoCR"].ToString(),
                            CoVAT = r["CoVAT"].ToString(),
                            CoName = r["CoName"].ToString(),
                            CoAddress = r["CoAddress"].ToString(),
                            CoTel = r["CoTel"].ToString(),
                            CoEmail = r["CoEmail"].ToString(),
                            CoWebsite = r["CoWebsite"].ToString(),
                            CoInvTitle = r["CoInvTitle"].ToString(),
                            CoFooterLine = r["CoFooterLine"].ToString(),
                            CoPolicy = r["CoPolicy"].ToString()
                        });
                    }
                }
            }
            // Resetting here makes a LoadLogo = false set by import apply to this single load
            // only.
            LoadLogo = true;
            nav = 0;
            BranchNavigate(nav);
        }
        /// <summary>
        /// Copies branches[n] into the text boxes. Any out-of-range n, including −1 or any index
        /// into an empty list, throws inside the try and is ignored, so the form keeps what it
        /// showed before.
        /// </summary>
        private void BranchNavigate(int n)
        {
            try
            {
                txtCompanyName.Text = branches[n].CoName;
                txtBranch.Text = branches[n].CoID.ToString();
                txtCR.Text = branches[n].CoCR;
                txtVAT.Text = branches[n].CoVAT;
                txtAddress.Text = branches[n].CoAddress;
                txtTel.Text = branches[n].CoTel;
                txtEmail.Text = branches[n].CoEmail;
                txtWebsite.Text = branches[n].CoWebsite;
                txtInvoiceTitle.Text = branches[n].CoInvTitle;
                txtRemarks.Text = branches[n].CoFooterLine;
                txtPolicy.Text = branches[n].CoPolicy;
            }

            catch (Exception) { }
        }
        /// <summary>
        /// Inserts one row of fixed placeholder text; these literals hold no single quotes, so no
        /// quote doubling is needed.
        /// </summary>
        private void InsertTempData()
        {
            string coName = "Company Name";
            string crn = "Commercial Registration No.";
            string vat = "Value Added Tax No.";
            string address = "Company Address";
            string tel = "Company Tel. No.";
            string email = "Company Email Address";
            string website = "Company Website";
            string invoiceTitle = "Invoice";
            string footerLine = "Footer line appears at the invoices.";
            string policy = "Sales Policy.";

            string columns = "CoName, CoCr, CoVAT, CoAddress, CoTel, CoEmail, CoWebsite, CoInvTitle, CoFooterLine, CoPolicy";
            string values = "'" + coName + "',"
                + " '" + crn + "',"
                + " '" + vat + "',"
                + " '" + address + "',"
                + " '" + tel + "',"
                + " '" + email + "',"
                + " '" + website + "',"
                + " '" + invoiceTitle + "',"
                + " '" + footerLine + "',"
                + " '" + policy + "'";
            string sql = $"INSERT INTO tblcompany ({columns}) VALUES ({values});";
            DoSql.ExecuteNonQuery(sql);
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            nav = 0;
            BranchNavigate(nav);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (nav == 0) return;
            nav -= 1;
            BranchNavigate(nav);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last index, so Next past the end leaves the form unchanged.
            if (nav == branches.Count - 1) return;
            nav += 1;
            BranchNavigate(nav);
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            // Math.Max keeps nav at 0 rather than −1 when the list is empty.
            nav = Math.Max(branches.Count - 1, 0);
            BranchNavigate(nav);
        }

        /// <summary>
        /// On SQLite the StoreImageToSQLite object does the storing before the reload. On any other
        /// type, a chosen file's bytes are written to CoLogo of the row with CoID 1, while LoadData
        /// shows the logo of the first returned row.
        /// </summary>
        private void btnSetImage_Click(object sender, RoutedEventArgs e)
        {
            if (ValbeRio.Properties.Settings.Default.DBType == "SQLite")
            {
                StoreImageToSQLite store = new StoreImageToSQLite();
                store.insertImage();
                LoadData();
            }
            else
            {
                var dlg = new OpenFileDialog();
                dlg.Filter = "Image files|*.bmp;*.jpg;*.gif;*.png;*.tif|All files|*.*";
                dlg.FilterIndex = 1;


                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        byte[] img = File.ReadAllBytes(dlg.FileName);
                        using MySqlConnection con = new MySqlConnection(Settings.Default.MySQLString);

                        using MySqlCommand cmd = new MySqlCommand("UPDATE tblcompany SET CoLogo= @photo WHERE CoID= 1;", con);
                        cmd.Parameters.Add("@photo", MySqlDbType.Binary).Value = img;
                        if (con.State != ConnectionState.Open) con.Open();
                        cmd.ExecuteNonQuery();
                        // LoadData reads through DoSql rather than this connection, so it sees the
                        // stored logo once ExecuteNonQuery has returned.
                        LoadData();

                        if (con.State != ConnectionState.Closed) con.Close();
                    }
                    catch (Exception exp)
                    {
                        System.Windows.MessageBox.Show(exp.Message);
                    }
                }
            }
        }

        private void hypOK_Click(object sender, RoutedEventArgs e)
        {
            stackSavedSuccessfully.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Text "1" is refused with a message. For any other non-empty text the user confirms, and
        /// the row with that CoID is deleted. LoadData resets nav to 0, so the decrement that
        /// follows always lands on 0 and the first branch is shown.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (txtBranch.Text == "1")
            {
                mbx mbx = new mbx() { Height = 240 };
                mbx.ShowMessage("Main branch with ID 1 cannot be deleted!", "Company Details", mbx.buttons.Ok);
                return;
            }
            else if ((!string.IsNullOrEmpty(txtBranch.Text) && System.Windows.MessageBox.Show("Delete current branch?", "About Company", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information) == System.Windows.MessageBoxResult.Yes))
            {
                DoSql.ExecuteNonQuery(string.Format("DELETE FROM tblcompany WHERE CoID = {0};", int.Parse(txtBranch.Text)));

                branches.Clear();
                LoadData();
                if (nav > 0)
                    nav--;
                else
                    nav = 0;
                BranchNavigate(nav);
            }
        }

        /// <summary>
        /// Clearing the branch box makes the next Save insert rather than update. The company name
        /// is kept, so a new branch starts with the current name, and focus moves to the
        /// registration box.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            txtBranch.Clear();
            txtCR.Clear();
            txtVAT.Clear();
            txtAddress.Clear();
            txtTel.Clear();
            txtEmail.Clear();
            txtWebsite.Text = "Company Website";
            txtInvoiceTitle.Text = "Invoice";
            txtRemarks.Text = "Footer line appears at the invoices.";
            txtPolicy.Text = "Sales Policy";
            txtCR.Focus();
        }

        /// <summary>
        /// Saves the branch box text exactly as it is, even when empty; btnDefault parses it later,
        /// and a failed parse there is shown through its catch.
        /// </summary>
        private void btnSaveDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((System.Windows.MessageBox.Show("Save as default branch?", "About Company", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes))
                {
                    ValbeRio.Properties.Settings.Default.DefaultBranch = txtBranch.Text;
                    ValbeRio.Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Parses the saved DefaultBranch as a CoID and shows the matching list entry; a failed
        /// parse goes to the catch, and a missing CoID gets its own message. nav is set afterward,
        /// so Back and Next continue from that branch.
        /// </summary>
        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int index = branches.FindIndex(s => s.CoID == int.Parse(ValbeRio.Properties.Settings.Default.DefaultBranch));
                if (index < 0)
                {
                    System.Windows.MessageBox.Show("Default branch " + ValbeRio.Properties.Settings.Default.DefaultBranch + " was not found.");
                    return;
                }
                BranchNavigate(index);
                nav = index;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only "MySQL" and "SQLite" are handled, and any other DBType makes this button do
        /// nothing.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (ValbeRio.Properties.Settings.Default.DBType == "MySQL")
            {
                bool success = ExcelDbHelper.ExportTableToExcel_MySql("tblcompany");
                ShowMessage(success, "Export");
            }
            else
                if (ValbeRio.Properties.Settings.Default.DBType == "SQLite")
            {
                bool success = ExcelDbHelper.ExportTableToExcel_SQLite("tblcompany");
                ShowMessage(success, "Export");
            }
        }

        /// <summary>
        /// LoadLogo is cleared first so the reload after import clears the image instead of
        /// decoding the logo column. The warning appears for every DBType, even one that ran no
        /// import, and in that case LoadLogo stays false until the next LoadData.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            LoadLogo = false;
            if (ValbeRio.Properties.Settings.Default.DBType == "MySQL")
            {
                bool success = ExcelDbHelper.ImportExcelToTable_MySql("tblcompany");
                ShowMessage(success, "Import");
                LoadData();
            }

            else if (ValbeRio.Properties.Settings.Default.DBType == "SQLite")
            {
                bool success = ExcelDbHelper.ImportExcelToTable_SQLite("tblcompany");
                ShowMessage(success, "Import");
                LoadData();
            }

            Growl.Warning(new GrowlInfo { Message = "Logo cannot be loaded from Excel.\nPlease re-upload it.", WaitTime = 3 });
        }

        /// <summary>
        /// Shows a 3-second success or warning notice based on success alone.
        /// </summary>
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

    }

    /// <summary>
    /// One tblcompany row as held in branches; property names follow the table columns that
    /// LoadData reads.
    /// </summary>
    public class CompanyData
    {
        public int CoID { get; set; }
        public string CoCR { get; set; }
        public string CoVAT { get; set; }
        public string CoName { get; set; }
        public string CoAddress { get; set; }
        public string CoTel { get; set; }
        public string CoEmail { get; set; }
        public string CoWebsite { get; set; }
        public string CoInvTitle { get; set; }
        public object CoLogo { get; set; }
        public string CoFooterLine { get; set; }
        public string CoPolicy { get; set; }
    }
}
