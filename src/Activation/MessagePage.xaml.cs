/*
 * Page that shows a caller-supplied message and closes its hosting window when the button is
 * pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeRio.Activation
{
    public partial class MessagePage : Page
    {
        private string message = string.Empty;

        public MessagePage(string message) {
            InitializeComponent();
            this.message = message;
        }

        /// <summary>
        /// The text is applied on Loaded, after the XAML elements exist. The constructor only
        /// stores it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            txtMessage.Text = message;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            var parentWindow = Window.GetWindow(this);
            if (parentWindow != null) {
                parentWindow.Close();
            }
        }
    }
}
