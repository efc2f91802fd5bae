/*
 * Hosts the update pages: the constructor shows MainPage in DialogFrame, and a mouse press on the
 * stack panel lets the user drag the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValbeRio.UpdateApp
{
    /// <summary>
    /// Interaction logic for MainDialog.xaml
    /// </summary>
    public partial class MainDialog : Window
    {
        public MainDialog()
        {
            InitializeComponent();
            DialogFrame.Navigate(new MainPage());
        }

        void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
