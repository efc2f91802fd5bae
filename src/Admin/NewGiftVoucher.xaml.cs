/*
 * A dialog that inserts a new gift voucher into tblrefundvouchers from a customer name, a contact
 * and an amount. It then reloads the GiftVouchers page that opened it and closes. The voucher
 * number is built from the default branch, today's date and the next ID. The text fields pass
 * through EscapeSql before they are placed into the INSERT statement.
 */
using HandyControl.Data;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;

namespace ValbeRio.Admin
{
    /// <summary>
    /// Interaction logic for NewGiftVoucher.xaml
    /// </summary>
    public partial class NewGiftVoucher : Window
    {
        private GiftVouchers giftVouchers;
        public NewGiftVoucher(GiftVouchers giftVouchers)
        {
            InitializeComponent();
            // Kept so that btnSave_Click can reload the list that opened this dialog.
            this.giftVouchers = giftVouchers;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtCustomerName.Text) || string.IsNullOrEmpty(txtCustomerContact.Text) || string.IsNullOrEmpty(txtAmount.Text))
                {
                    HandyControl.Controls.Growl.Warning(new GrowlInfo { Message = "All fields are required!", WaitTime = 3 });
                    return;
                }

                decimal parsedAmount;
                // Invariant culture makes "." the decimal separator, matching the input filter.
                // Zero and negative amounts are rejected.
                if (!decimal.TryParse(txtAmount.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out parsedAmount) || parsedAmount <= 0)
                {
                    Dialogs.MyMessageBox.Show("Please add a positive amount.", "Incorrect amount", "error", MessageBoxButton.OK);
                    return;
                }

                var systemDate = DateTime.Now;
                // The next ID is taken as the current maximum plus one, so an empty table gives 1.
                // It is used only in the voucher number.
                var inID = DoSql.ExecuteScalar<int>("SELECT IFNULL(MAX(ID), 0) FROM tblrefundvouchers;") + 1;
                // For example, branch "1" and ID 42 give G001-yyMMdd-00042. A non-numeric
                // DefaultBranch makes int.Parse throw, which the catch reports.
                string refundVoucher = string.Format("G{0:000}-{1}-{2:00000}", int.Parse(Properties.Settings.Default.DefaultBranch), systemDate.ToString("yyMMdd"), inID);
                double amount = double.Parse(txtAmount.Text, CultureInfo.InvariantCulture);

                string columnNames = "VoucherDate, CustomerName, Tel, RefundVoucher, RefundVoucherAmount, AvlAmount, InvoiceNo, Status, CreatedBy, ChangedBy, NewInvNo, NewDate";
                // Status O marks the voucher as available, AvlAmount starts at the full amount and
                // InvoiceNo is set to Gift.
                string columnVals = string.Format(CultureInfo.InvariantCulture, "'{0}', '{1}', '{2}', '{3}', {4}, {5},'Gift', 'O', '{6}',", systemDate.ToString("yyyy-MM-dd"), EscapeSql(txtCustomerName.Text), EscapeSql(txtCustomerContact.Text), refundVoucher, amount, amount, MainWindow.ActiveUser) + $"'NA', 'NA', '{systemDate.ToString("yyyy-MM-dd")}'";

                DoSql.ExecuteNonQuery($"INSERT INTO tblrefundvouchers ({columnNames}) VALUES ({columnVals});");
                giftVouchers.Page_Loaded(sender, e);
                HandyControl.Controls.Growl.Success(new GrowlInfo { Message = "Gift voucher has been added successfully.", WaitTime = 3 });
                Close();
            }
            catch (Exception ex)
            {
                Dialogs.MyMessageBox.Show(ex.Message, "Error", "error", MessageBoxButton.OK);
            }

        }

        private static string EscapeSql(string value)
        {
            // Single quotes are doubled for SQL string literals. MySQL also treats a backslash as
            // an escape character, so backslashes are doubled there as well.
            var escaped = value.Replace("'", "''");
            if (Properties.Settings.Default.DBType == "MySQL")
                escaped = escaped.Replace("\\", "\\\\");
            return escaped;
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtCustomerName.Clear();
            txtCustomerContact.Clear();
            txtAmount.Clear();
            txtCustomerName.Focus();
        }

        private void txtAmount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Allows digits with at most one dot and up to three decimals. For example, "12.505"
            // passes, but "12.5055" and "1.2.3" do not.
            Regex regex = new Regex("^[.][0-9]{0,3}$|^[0-9]*[.]{0,1}[0-9]{0,3}$");

            // Tests the text as it would read after inserting the typed characters at the caret,
            // and rejects the keystroke when it does not match.
            e.Handled = !regex.IsMatch((sender as System.Windows.Controls.TextBox).Text.Insert((sender as System.Windows.Controls.TextBox).SelectionStart, e.Text));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtCustomerName.Focus();
        }
    }
}
