/*
 * A dialog for changing the quantity of one invoice line in the PO window. It shows the UPC and
 * the current quantity, validates the new number, and passes the difference to PO.AddItem. Both
 * the update and close buttons reset the PO entry boxes and return focus to its UPC box.
 */
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using ValbeRio.Dialogs;

namespace ValbeRio
{
    /// <summary>
    /// Interaction logic for UpdateItem.xaml
    /// </summary>
    public partial class UpdateItem : Window
    {
        private PO po;
        private int qty;

        /// <summary>
        /// Stores the current quantity so the update can send a difference rather than an absolute
        /// value.
        /// </summary>
        public UpdateItem(PO po, string upc, int qty)
        {
            InitializeComponent();
            this.po = po;
            txtUPC.Text = upc;
            this.qty = qty;
        }

        private void txtNewQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void btnUpdateQty_Click(object sender, RoutedEventArgs e)
        {
            int qtyChange = 1, newQty = 0;

            Regex regex = new Regex("[^0-9]+");
            // Rejects text containing non-digits, or digits too large for int. Empty text passes
            // this check.
            if (regex.IsMatch(txtNewQty.Text) || txtNewQty.Text != "" && !int.TryParse(txtNewQty.Text, out newQty))
            {
                MyMessageBox.Show("Wrong input! Please insert a correct number.", "POS", "error", MessageBoxButton.OK);
                return;
            }
            // Empty input sends a change of 0. Otherwise the difference is sent: current 4 and
            // typed 7 gives +3, and typed 2 gives -2.
            if (string.IsNullOrEmpty(txtNewQty.Text))
                qtyChange = 0;
            else
                qtyChange = newQty - qty;

            po.txtUPC.Text = txtUPC.Text;
            po.AddItem(txtUPC.Text, qtyChange);
            btnClose_Click(sender, e);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            po.txtQty.Text = "1";
            po.txtUPC.Text = "";
            Close();
            // Focus moves to the PO window's UPC box after this dialog has closed.
            po.txtUPC.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefilled with the current quantity and selected, so typing replaces it.
            txtNewQty.Text = qty.ToString();
            txtNewQty.Focus();
            txtNewQty.SelectAll();
        }

        private void txtNewQty_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnUpdateQty_Click(sender, e);
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
