/*
 * Code-behind for the database choice page. On load it preselects the MySQL or SQLite option saved
 * in settings. The continue button moves to the matching setup page, and cancel closes the host
 * window. When neither option is chosen, a timed snackbar asks for a choice.
 */
using ValbeRio.Dialogs;
using HandyControl.Tools;
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ValbeRio.Database
{
    public partial class MainPage
    {
        private DispatcherTimer _snackbarTimer;
        public MainPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var databaseType = Properties.Settings.Default.DBType;
            if (!string.IsNullOrEmpty(databaseType))
            {
                // Any stored value other than "MySQL" or "SQLite" unchecks both options.
                MySQLRadio.IsChecked = databaseType == "MySQL";
                SQLiteRadio.IsChecked = databaseType == "SQLite";
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Sets the HandyControl language to English before either setup page is created.
            ConfigHelper.Instance.SetLang("en");
            // GetValueOrDefault treats a null IsChecked as unchecked. MySQL is tested first, so it
            // wins if both options were somehow checked.
            if (MySQLRadio.IsChecked.GetValueOrDefault())
            {
                NavigationService.Navigate(new MySQLPage());
                return;
            }
            if (SQLiteRadio.IsChecked.GetValueOrDefault())
            {
                NavigationService.Navigate(new SQLitePage());
                return;
            }
            ShowSnackbar("Please select your preferred database.");
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // GetWindow can return null when the page has no host window; the null-conditional
            // call then does nothing.
            Window.GetWindow(this)?.Close();
        }

        /// <summary>
        /// Fades the bar in over 200 ms, then starts a timer for milliseconds, 3000 by default,
        /// that hides the bar on its first tick.
        /// </summary>
        public void ShowSnackbar(string message, int milliseconds = 3000)
        {
            SnackbarText.Text = message;
            Snackbar.Visibility = Visibility.Visible;

            Snackbar.BeginAnimation(OpacityProperty,
                new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));

            // Stopping the previous timer before replacing it means an earlier message's timer
            // cannot hide a newer message too soon.
            _snackbarTimer?.Stop();
            _snackbarTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(milliseconds)
            };
            _snackbarTimer.Tick += (s, e) =>
            {
                _snackbarTimer.Stop();
                Snackbar.BeginAnimation(OpacityProperty,
                    new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(200)));

                Snackbar.Visibility = Visibility.Collapsed;
            };
            _snackbarTimer.Start();
        }
    }
}
