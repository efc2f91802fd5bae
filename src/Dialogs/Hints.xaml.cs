/*
 * Shows a hint window: the constructor stores the title and message, Window_Loaded copies them
 * into the title and message text blocks, and OK closes the window.
 */
using System.Windows;

namespace ValbeRio.Dialogs
{
    /// <summary>
    /// Interaction logic for Hints.xaml
    /// </summary>
    public partial class Hints : Window
    {
        string HintTitle;
        string HintMessage;
        public Hints(string HintTitle, string HintMessage)
        {
            InitializeComponent();
            this.HintTitle= HintTitle;
            this.HintMessage= HintMessage;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            title.Text = HintTitle;
            message.Text = HintMessage; 
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
