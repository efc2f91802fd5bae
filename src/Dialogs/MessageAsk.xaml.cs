/*
 * Shows a confirm prompt as a user control: title and message are copied into its text blocks on
 * load, and OK raises OnConfirmed before closing through HandyControl's Close command.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValbeRio.Dialogs
{
    public partial class MessageAsk : UserControl
    {
        public string title { get; set; }
        public string message { get; set; }
        public event Action OnConfirmed;
        public MessageAsk(string title, string message)
        {
            InitializeComponent();
            this.title = title;
            this.message = message;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtMessage.Text = this.message; txtTitle.Text = this.title;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Subscribers run before the close command. The null-conditional call means having no
            // subscriber is allowed.
            OnConfirmed?.Invoke();
            HandyControl.Interactivity.ControlCommands.Close.Execute(null, this);
            BtnCancel.Content = "Close";
        }
    }
}
