/*
 * Shows an update status message and, when asked, a Yes/No choice. The constructor stores the text
 * and the button mode. On load, an empty text is replaced by a default up-to-date notice. The mode
 * "YesNo" replaces the buttons with Yes, which navigates to DownloadPage, and No, which unwinds
 * the navigation history.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValbeRio.UpdateApp
{
    /// <summary>
    /// Interaction logic for MessagePage.xaml
    /// </summary>
    public partial class MessagePage : Page
    {
        private string message = string.Empty;
        private string buttons = string.Empty;

        public MessagePage(string message, string buttons)
        {
            InitializeComponent();
            this.message = message;
            this.buttons = buttons;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (message == string.Empty)
            {
                message = "ZallaNix is up-to-date.";
            }
            txtMessage.Text = message;

            if (buttons == "YesNo")
            {
                CreateYesNoButton();
            }
        }

        private void CreateYesNoButton()
        {
            // Clearing first removes whatever buttons the panel already holds, so only Yes and No
            // remain.
            stackButtons.Children.Clear();

            var buttonYes = new Button
            {
                Content = "Yes",
                Width = 120,
                Height = 40,
                FontSize = 14,
            };
            buttonYes.Click += ButtonYes_Click;

            // A transparent Separator 10 pixels wide serves as spacing between the two buttons.
            var separator = new Separator
            {
                Width = 10,
                Background = Brushes.Transparent
            };

            var buttonNo = new Button
            {
                Content = "No",
                Width = 120,
                Height = 40,
                FontSize = 14,
            };
            buttonNo.Click += Button_Click;

            stackButtons.Children.Add(buttonYes);
            stackButtons.Children.Add(separator);
            stackButtons.Children.Add(buttonNo);
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            NavigationService?.Navigate(new DownloadPage());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pops every back entry until the first page in the history is shown. If
                // NavigationService is null, this access throws and the catch closes the hosting
                // window instead.
                while (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
            catch(Exception)
            {
                // If navigation not possible, close window
                Window? parentWindow = Window.GetWindow(this);
                parentWindow?.Close();
            }
        }
    }
}
