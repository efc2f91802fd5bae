/*
 * Page where the user enters a license key. Activating shows a wait cursor while the key is
 * checked asynchronously, then navigates the same frame to a message page that reports either
 * success or an invalid license. Cancel closes the hosting window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ValbeRio.Activation
{
    public partial class ActivatePage : System.Windows.Controls.Page
    {
        public ActivatePage() {
            InitializeComponent();
        }

        private async void Button_Click(object sender, RoutedEventArgs e) {
            Mouse.OverrideCursor = Cursors.Wait;
            bool success = await LicenseManager.Activate(txtLicense.Text);
            // The cursor override is cleared before navigating, whichever result came back.
            Mouse.OverrideCursor = null;
            if (success) {
                NavigationService.Navigate(new MessagePage("Activation successful."));
            } else {
                NavigationService.Navigate(new MessagePage("Invalid license."));
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            var parentWindow = Window.GetWindow(this);
            if(parentWindow != null) {
                parentWindow.Close();
            }
        }
    }
}
