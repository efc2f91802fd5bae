/*
 * Shows a button for each area the logged-in user's row allows, and opens each area's page in its
 * own closable tab, reusing an open tab rather than making a second one. Session values set at
 * login live in static fields that the pages read. A timer checks every 30 seconds for 10 minutes
 * without input and then asks the user to log in again. Logging off, by choice or from that check,
 * closes this window and starts a new login through App.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ValbeRio.Dialogs;

namespace ValbeRio
{
    /// <summary>
    /// The main window: one closable tab per area the logged-in user may open, and the user's session.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Session values shared by all pages; LoginWindow sets them and LogOff resets ActiveUser.
        /// </summary>
        public static string ActiveUser = "Uknown";
        public static string Currency = "$";
        public static string MaxDayToRefund = "0";
        public static string PaperSize = "A4";
        public static string ThermalSize = "80";
        public static string PrintHeader = "1";
        public static string PrintFooter = "1";
        /// <summary>
        /// Read after the Relogin dialog closes: true logs the session off, and LogOff sets it back
        /// to false.
        /// </summary>
        public static bool processLogOff = false;

        private const int IdleMinutes = 10;
        private readonly DispatcherTimer idleTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// Set during LogOff so Window_Closed does not end the application.
        /// </summary>
        private bool loggingOff;

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public MainWindow(DataRow user)
        {
            InitializeComponent();
            Allow(btnPOS, user, "AccessPOS");
            Allow(btnInvoices, user, "AccessInvoices");
            Allow(btnInventory, user, "AccessInventory");
            Allow(btnOrders, user, "AccessOrders");
            Allow(btnExpenses, user, "AccessExpenses");
            Allow(btnCustomers, user, "AccessCustomers");
            Allow(btnRevenue, user, "AccessRevenue");
            Allow(btnAdmin, user, "AccessAdmin");
            txtUser.Text = user["UserFullName"] + " (" + ActiveUser + ")";
            // The tab strip is hidden while no tab is open, and shown again as soon as one is
            // added.
            idleTimer.Tick += IdleTimer_Tick;
            ((INotifyCollectionChanged)tabAreas.Items).CollectionChanged += (s, e) => ShowTabs();
        }

        private static void Allow(UIElement button, DataRow user, string access)
        {
            // Only the text "1" shows the button; "0", any other value or an empty field hides it.
            button.Visibility = user[access].ToString() == "1" ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EmptyFrame.Navigate(new EmptyPage());
            idleTimer.Start();
        }

        private void OpenTab(string title, Func<Page> page)
        {
            // The title is the tab's key, so each area has at most one tab and the page factory
            // runs only when a new tab is made; an open tab keeps its page state.
            var open = tabAreas.Items.OfType<ClosableTabItem>().FirstOrDefault(t => (string)t.Tag == title);
            if (open == null)
            {
                var frame = new Frame { NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden };
                frame.Navigate(page());
                open = new ClosableTabItem { Tag = title, Content = frame };
                open.SetHeader(new TextBlock { Text = title, VerticalAlignment = VerticalAlignment.Center });
                tabAreas.Items.Add(open);
            }
            tabAreas.SelectedItem = open;
        }

        private void ShowTabs()
        {
            tabAreas.Visibility = tabAreas.HasItems ? Visibility.Visible : Visibility.Collapsed;
        }

        private void POS_Click(object sender, RoutedEventArgs e) => OpenTab("Point of Sale", () => new PO());
        private void Invoices_Click(object sender, RoutedEventArgs e) => OpenTab("Invoices", () => new Invoices.InvoicesPage());
        private void Inventory_Click(object sender, RoutedEventArgs e) => OpenTab("Inventory", () => new Inventory.Inventory());
        private void Orders_Click(object sender, RoutedEventArgs e) => OpenTab("Orders", () => new Orders.OrdersPage());
        private void Expenses_Click(object sender, RoutedEventArgs e) => OpenTab("Expenses", () => new Expenses.ExpensesPage());
        private void Customers_Click(object sender, RoutedEventArgs e) => OpenTab("Customers", () => new Customers.CustomersPage());
        private void Revenue_Click(object sender, RoutedEventArgs e) => OpenTab("Revenue", () => new Revenue.RevenueConfigPage());
        private void Admin_Click(object sender, RoutedEventArgs e) => OpenTab("Admin", () => new Admin.Admin());
        private void UserSettings_Click(object sender, RoutedEventArgs e) => OpenTab("Settings", () => new User.UserSettings());
        private void About_Click(object sender, RoutedEventArgs e) => new AboutPOSLite { Owner = this }.ShowDialog();
        private void Help_Click(object sender, RoutedEventArgs e) => new Question { Owner = this }.ShowDialog();

        private void LogOff_Click(object sender, RoutedEventArgs e)
        {
            bool confirmed = false;
            var ask = new MessageAsk("Log off", "Do you want to log off " + ActiveUser + "?");
            ask.OnConfirmed += () => confirmed = true;
            // The answer counts only when MessageAsk raises OnConfirmed; closing the dialog any
            // other way keeps the session.
            new Window
            {
                Content = ask, Owner = this, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
            if (confirmed)
                LogOff();
        }

        private void IdleTimer_Tick(object sender, EventArgs e)
        {
            var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
            // Both tick counts are unsigned, so the subtraction still gives the idle time after
            // the 32-bit counter wraps. The limit is 600000 ms, and with 30-second ticks the
            // prompt comes between 10 and 10.5 idle minutes. If the call fails, the tick is
            // skipped.
            if (!GetLastInputInfo(ref info) || (uint)Environment.TickCount - info.dwTime < IdleMinutes * 60000u)
                return;
            // Stops the timer so no second prompt opens while Relogin is shown.
            idleTimer.Stop();
            new Relogin { Owner = this }.ShowDialog();
            if (processLogOff)
                LogOff();
            else
                idleTimer.Start();
        }

        private void LogOff()
        {
            // Must be set before Close, which raises Window_Closed.
            loggingOff = true;
            processLogOff = false;
            ActiveUser = "Uknown";
            Close();
            ((App)Application.Current).ShowLogin();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            idleTimer.Stop();
            // The connection is closed on log off too, not only at exit.
            DoSql.CloseConnection();
            if (!loggingOff)
                Application.Current.Shutdown();
        }
    }
}
