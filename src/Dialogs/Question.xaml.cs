/*
 * A small borderless about-style dialog that shows the running assembly's version number. The user
 * can drag it by its header panel. It closes from its own button, or after opening the vendor
 * website in the default browser.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;

namespace ValbeRio
{
    /// <summary>
    /// Interaction logic for Question.xaml
    /// </summary>
    public partial class Question : Window
    {
        public Question()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If reading the assembly version throws, the text box shows a fixed fallback
                // message instead of the number.
                Version appVer = Assembly.GetExecutingAssembly().GetName().Version;
                txtVersion.Text = appVer.ToString();
            }
            catch (Exception)
            {
                txtVersion.Text = "Not installed";
            }
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            base.DragMove();
        }

        private void hypWebsite_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute makes the shell open the address with its registered handler, not
            // run it as a program. The dialog then closes.
            Process.Start(new ProcessStartInfo("https://vendor-site.example/?utm_source=ZallaNix_App") { UseShellExecute = true });
            this.Close();
        }

        private void btnX_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
