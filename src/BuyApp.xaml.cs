/*
 * Shows a purchase prompt for an order count that the caller passes in. On load, every "X" in the
 * message text becomes that count, and Continue is disabled above 100 orders. The upgrade button
 * opens a product web page through the shell and then closes the window. The other buttons only
 * close it.
 */
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;

namespace ValbeRio
{

    public partial class BuyApp : Window
    {
        int orders;
        public BuyApp(int orders)
        {
            InitializeComponent();
            this.orders = orders;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtMessage.Text = txtMessage.Text.Replace("X", orders.ToString());
            // The test is strictly greater than 100: with 100 orders Continue stays enabled, and
            // with 101 it is disabled.
            if (orders > 100)
            {
                btnContinue.IsEnabled = false;
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            string targetUrl = @"https://vendor.example/product/pos-zallanix-invoicing-and-billing/?utm_source=zallanix_app";
            // UseShellExecute set to true lets the operating system open the URL in the default
            // browser rather than treat it as an executable to run.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = targetUrl,
                UseShellExecute = true
            };
            Process.Start(psi);
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
