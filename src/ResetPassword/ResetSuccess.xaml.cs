using System.Windows;
using System.Windows.Controls;

namespace ValbeRio.ResetPassword
{
    /// <summary>Says the reset is done; closing it closes the reset window.</summary>
    public partial class ResetSuccess : Page
    {
        public ResetSuccess(string message)
        {
            InitializeComponent();
            txtMessage.Text = message;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) => Window.GetWindow(this)?.Close();
    }
}
