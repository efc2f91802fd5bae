using System.Windows;
using System.Windows.Controls;

namespace ValbeRio.ResetPassword
{
    /// <summary>The way to prove who one is: the emailed code or the security questions.</summary>
    public partial class SelectMethod : Page
    {
        public SelectMethod()
        {
            InitializeComponent();
        }

        private void Email_Click(object sender, RoutedEventArgs e) => NavigationService.Navigate(new EmailOTP());

        private void Questions_Click(object sender, RoutedEventArgs e) => NavigationService.Navigate(new SecurityQuestions());
    }
}
