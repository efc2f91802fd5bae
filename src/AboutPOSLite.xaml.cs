/*
 * Displays an about window. On load it shows the executing assembly's version, or "Not installed"
 * if reading the version throws. It closes from the X button, can be dragged by its stack panel,
 * and can open a MainDialog window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ValbeRio.UpdateApp;

namespace ValbeRio
{

    public partial class AboutPOSLite : Window
    {
        public AboutPOSLite()
        {
            InitializeComponent();
        }
        private void btnX_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception ) { txtVersion.Text = "Not installed"; }
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnChkUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Show is non-modal, so this window stays usable while the dialog is open.
            MainDialog mainDialog = new MainDialog();
            mainDialog.Show();
        }
    }
}
