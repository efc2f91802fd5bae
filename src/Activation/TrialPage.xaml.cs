/*
 * First page of the activation dialog. It inserts the order count it was given into its message
 * text and offers three actions: go to the key entry page, open a purchase page in the default
 * browser, or close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ValbeRio.Activation {
    public partial class TrialPage : Page {
        private int orders;
        public TrialPage(int orders)
        {
            InitializeComponent();
            this.orders = orders;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            int value = DoSql.ExecuteScalar<int>($@"SELECT COUNT(DISTINCT ItemInv) as distinct_count FROM tblpos;");
            // Every capital X in the XAML text is replaced, so with 25 orders the text "X orders
            // used" becomes "25 orders used".
            txtMessage.Text = txtMessage.Text.Replace("X", orders.ToString());
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e) {
            NavigationService.Navigate(new ActivatePage());
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e) {
            string url = "https://store.example/checkout/buy/YOUR_CHECKOUT_ID";
            // UseShellExecute makes the shell open the URL with the default browser instead of
            // trying to run it as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });  
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            var parentWindow = Window.GetWindow(this);
            if (parentWindow != null) {
                parentWindow.Close();
            }
        }
    }
}
