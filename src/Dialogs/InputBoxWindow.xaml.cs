/*
 * Asks the user for a whole-number quantity and hands it back through the static
 * OrdersPage.OrderQty rather than a return value. OK parses digits-only input into it and closes,
 * and Cancel sets it to 0 and closes.
 */
using ValbeRio.Orders;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace ValbeRio.Dialogs
{
    /// <summary>
    /// Interaction logic for InputBoxWindow.xaml
    /// </summary>
    public partial class InputBoxWindow : Window
    {
        string title; string msg;
        public InputBoxWindow(string title, string msg)
        {
            InitializeComponent();
            this.title = title;
            this.msg = msg;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = title;
            txtTitle.Text = msg;
            txtInput.Focus();

        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any non-digit, such as in "-5" or "1.5", leaves the window open with no message.
                // An empty box has no match, so it goes on to Int32.Parse.
                Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
                bool hasNonDigits = regex.IsMatch(txtInput.Text);

                if (!hasNonDigits)
                {
                    OrdersPage.OrderQty = Int32.Parse(this.txtInput.Text);
                    this.Close();
                }

            }
            catch (Exception)
            {
                // Reached when Parse throws, for example on empty input or on digits beyond
                // Int32.MaxValue such as 9999999999; the box is then reset to 0.
                mbx mb = new mbx();
                mb.ShowMessage("Wrong Criteria! Please insert a correct number.", "POS Order list", mbx.buttons.Ok);
                txtInput.Text = "0";
            }
            

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            OrdersPage.OrderQty = 0;
            this.Close();
        }
    }
}
