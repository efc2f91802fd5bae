/*
 * Replaces MessageBox.Show with a styled window. The static Show builds the window, picks which
 * buttons appear, and picks an icon path and colour from a type string. It then opens the window
 * modally over the main window and returns whatever result a button handler stored in _result
 * before closing.
 */
using System.Windows;
using System.Windows.Media;

namespace ValbeRio.Dialogs
{
    public partial class MyMessageBox : Window
    {
        /// <summary>
        /// Default when the window closes without a button, for example from the title bar, so Show
        /// returns No even for an OK-only box.
        /// </summary>
        protected MessageBoxResult _result = MessageBoxResult.No;
        /// <summary>
        /// Path markup strings, parsed into Geometry by Show for the icon.
        /// </summary>
        private const string ErrorIcon = "M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z";
        private const string QuestionIcon = "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 17h-2v-2h2v2zm2.07-7.75l-.9.92C13.45 12.9 13 13.5 13 15h-2v-.5c0-1.1.45-2.1 1.17-2.83l1.24-1.26c.37-.36.59-.86.59-1.41 0-1.1-.9-2-2-2s-2 .9-2 2H8c0-2.21 1.79-4 4-4s4 1.79 4 4c0 .88-.36 1.68-.93 2.25z";
        private const string InfoIcon = "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z";
        private const string WarningIcon = "M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z";
        public MyMessageBox()
        {
            InitializeComponent();
        }
        public static MessageBoxResult Show(string message, string title,string type="Warning", MessageBoxButton buttons = MessageBoxButton.OK)
        {
            MyMessageBox customMessageBox = new MyMessageBox();
            customMessageBox.txtMessage.Text= message;
            customMessageBox.txtTitle.Text= title;

            // Only OK and YesNo are handled; other MessageBoxButton values change no button
            // visibility here. IsDefault lets Enter trigger OK or Yes.
            switch(buttons)
            {
                case MessageBoxButton.OK:
                    customMessageBox.btnOk.Visibility = Visibility.Visible;
                    customMessageBox.btnOk.IsDefault = true;
                    break;
                case MessageBoxButton.YesNo:
                    customMessageBox.btnYes.Visibility = Visibility.Visible;
                    customMessageBox.btnNo.Visibility = Visibility.Visible;
                    customMessageBox.btnYes.IsDefault = true;
                    break;
            }

            // Matched case-insensitively, so "Error" and "ERROR" both pick the error icon. "info"
            // and any unknown string fall through to the info icon.
            switch (type.ToLower())
            {
                case "error":
                    customMessageBox.IconPath.Data =Geometry.Parse(ErrorIcon);
                    customMessageBox.IconPath.Fill = Brushes.Crimson;
                    break;
                case "question":
                    customMessageBox.IconPath.Data = Geometry.Parse(QuestionIcon);
                    customMessageBox.IconPath.Fill=Brushes.CornflowerBlue;
                    break;
                case "warning":
                    customMessageBox.IconPath.Data = Geometry.Parse(WarningIcon);
                    customMessageBox.IconPath.Fill=Brushes.Orange;
                    break;
                case "info":
                default:
                        customMessageBox.IconPath.Data = Geometry.Parse(InfoIcon);
                        customMessageBox.IconPath.Fill=Brushes.DodgerBlue;
                        break;

            }
            // Owner keeps the dialog above the main window. ShowDialog blocks until a handler
            // calls Close, after which _result holds the answer.
            customMessageBox.Owner=Application.Current.MainWindow;
            customMessageBox.ShowDialog();
             return customMessageBox._result;
        }

        /// <summary>
        /// Each handler stores its result before Close, because Show reads _result only after
        /// ShowDialog returns.
        /// </summary>
        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Yes;
            this.Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.No;
            this.Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            _result=MessageBoxResult.OK;    
            this.Close();
        }
    }
}
