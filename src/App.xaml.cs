using System.Windows;
using ValbeRio.Activation;

namespace ValbeRio
{
    /// <summary>
    /// The start: the database choice when none is set yet, the licence check, the login, then the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (string.IsNullOrEmpty(ValbeRio.Properties.Settings.Default.DBType))
            {
                MainWindow = new DatabaseFile();
                MainWindow.ShowDialog();
                if (string.IsNullOrEmpty(ValbeRio.Properties.Settings.Default.DBType))
                {
                    Shutdown();
                    return;
                }
            }
            CheckLicense.Main();
            ShowLogin();
        }

        /// <summary>Shows the login window; after a good login the main window opens, else the program ends.</summary>
        public void ShowLogin()
        {
            var login = new LoginWindow();
            MainWindow = login;
            if (login.ShowDialog() != true)
            {
                Shutdown();
                return;
            }
            var main = new MainWindow(login.UserRow);
            MainWindow = main;
            main.Show();
        }
    }
}
