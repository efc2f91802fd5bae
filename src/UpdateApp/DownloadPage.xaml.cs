/*
 * Downloads the application executable into a temp folder, shows its progress, then starts it and
 * ends this process. Page_Loaded picks the folder into the shared path field and starts the
 * download. WebClient then drives client_DownloadProgressChanged and client_DownloadFileCompleted,
 * which use that same field to find and start the file. Failures are shown by navigating to a
 * MessagePage with an Ok button.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;

namespace ValbeRio.UpdateApp
{
    /// <summary>
    /// Interaction logic for DownloadPage.xaml
    /// </summary>
    public partial class DownloadPage : Page
    {
        public DownloadPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Target folder chosen by Page_Loaded, always ending in a backslash because the file name
        /// is appended directly; empty until the page loads.
        /// </summary>
        string path = string.Empty;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Folders are tried in order: the fixed Windows Temp folder, then the user temp
                // path, then a Temp folder at the root of the system drive.
                if (Directory.Exists("C:\\Windows\\Temp\\"))
                {
                    path = @"C:\Windows\Temp\";
                }
                else if (Directory.Exists(Path.GetTempPath()))
                {
                    path = Path.GetTempPath();

                }
                else
                {
                    // For a system folder of C:\Windows\System32 the root is C:\, giving C:\Temp\
                    // below.
                    string envFolder = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));

                    string tempFolder = envFolder + "Temp" + @"\";

                    if (!Directory.Exists(tempFolder))
                    {
                        Directory.CreateDirectory(tempFolder);
                    }
                    path = tempFolder;
                }

                StartDownloading();
            }
            catch (Exception ex)
            {
                NavigationService?.Navigate(new MessagePage(ex.Message, "Ok"));
            }
        }

        private void StartDownloading()
        {
            try
            {
                if (File.Exists(path + "ValbeRio.exe"))
                    File.Delete(path + "ValbeRio.exe");

                WebClient webClient = new WebClient();
                webClient.DownloadProgressChanged += client_DownloadProgressChanged;
                webClient.DownloadFileCompleted += client_DownloadFileCompleted;
                // The call returns at once; WebClient raises its events through the
                // synchronization context captured here, so when started from Page_Loaded the
                // handlers run on the UI thread and may update progressBar.
                webClient.DownloadFileAsync(new Uri("https://downloads.example/2021/downloads/ZallaNix/ValbeRio.exe"), path + "ValbeRio.exe");                
            }
            catch (Exception ex)
            {
               NavigationService?.Navigate(new MessagePage(ex.Message, "Ok"));
            }
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                double received = e.BytesReceived;
                double total = e.TotalBytesToReceive;
                // Example: 512 of 2048 bytes gives 25, and a value of 37.9 is truncated to 37 for
                // the bar.
                double percentage = received / total * 100;
                progressBar.Value = Math.Truncate(percentage);
            }
            catch (Exception ex)
            {
                NavigationService?.Navigate(new MessagePage(ex.Message, "Ok"));
            }
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            (sender as WebClient)?.Dispose();
            // A failed download stops here, before anything is launched.
            if (e.Error != null)
            {
                NavigationService?.Navigate(new MessagePage(e.Error.Message, "Ok"));
                return;
            }
            try
            {
                CloseConnection();
                Process.Start(path + "ValbeRio.exe");
                // Exit runs only after Process.Start returns, so the new executable is already
                // started when this process ends with code 1.
                Environment.Exit(1);
            }
            catch (Exception ex)
            {
                NavigationService?.Navigate(new MessagePage(ex.Message, "Ok"));
            }
        }

        private void CloseConnection()
        {
            // Any exception from the MySQL client is swallowed so that the launch which follows in
            // the completion handler still proceeds.
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ValbeRio.Properties.Settings.Default.MySQLString))
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
