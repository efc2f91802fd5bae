using System.Windows;
using System.Windows.Controls;

namespace ValbeRio.ResetPassword
{
    /// <summary>Says what went wrong, with a way back to try again.</summary>
    public partial class ResetMessage : Page
    {
        public ResetMessage(string message)
        {
            InitializeComponent();
            txtMessage.Text = message;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e) => NavigationService.GoBack();
    }
}
