/*
 * Hosts the password-reset pages in DialogFrame, starting at SelectMethod, and lets the user drag
 * the window by a panel or close it from a button or a command.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ValbeRio.ResetPassword
{
    public partial class MainResetWin : Window
    {
        public MainResetWin()
        {
            InitializeComponent();
            DialogFrame.Navigate(new SelectMethod());
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
    }
}
