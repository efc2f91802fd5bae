/*
 * Dialog window that counts the distinct ItemInv values in tblpos and passes that count to the
 * trial page shown in its frame. The user can drag the window by its panel.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValbeRio.Activation {
    /// <summary>
    /// Interaction logic for ActivationWindow.xaml
    /// </summary>
    public partial class ActivationWindow : Window {
        public ActivationWindow() {
            InitializeComponent();
            int orders = DoSql.ExecuteScalar<int>($@"SELECT COUNT(DISTINCT ItemInv) as distinct_count FROM tblpos;");
            DialogFrame.Navigate(new TrialPage(orders));
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e) {
            DragMove();
        }
    }
}
