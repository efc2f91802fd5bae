/*
 * Lets the signed-in user change the password, edit security questions and answers, choose invoice
 * paper settings and pick a receipt language. Each account change takes two steps: a button checks
 * the current password and opens a confirmation panel, and a hyperlink handler re-validates before
 * writing to tblusers through DoSql. Passwords are compared and stored as SHA-256 hashes in
 * Base64. Paper settings are read from the active user's row on load, written back and mirrored
 * into MainWindow's static fields, while the printer name and language are kept in the application
 * settings.
 */
using ValbeRio.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Printing;
using System.Reflection;
using System.Globalization;
using ValbeRio.Dialogs;
using System.Security.Cryptography;
using System.Text;
using ValbeRio;
using HandyControl.Controls;

namespace ValbeRio.User
{
    /// <summary>
    /// Interaction logic for UserSettings.xaml
    /// </summary>
    public partial class UserSettings : Page
    {
        public UserSettings()
        {
            InitializeComponent();
            // Languages are filled here, before Page_Loaded, so the combo box holds its list as
            // soon as the page exists.
            LoadLanguages();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            retrievePaperSettings();
            txtCurrentPass.Focus();
        }

        /// <summary>
        /// Hashes the typed current password and compares it with the stored hash of the active
        /// user, reading only the first row returned.
        /// </summary>
        private Boolean CheckCredentials()
        {
            DataRow[] dr = DoSql.ExecuteReader("SELECT UserPassword FROM tblusers WHERE Username= '" + MainWindow.ActiveUser + "';").Select();
            if (HashPassword(txtCurrentPass.Password) != dr[0]["UserPassword"].ToString())
                return false;
            else
                return true;
        }

        private void btnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            // The credential check runs before the empty-field check, so a blank current password
            // is normally reported as incorrect rather than missing.
            if (CheckCredentials() == false)
            {
                MyMessageBox.Show("Please re-enter your current password and try again.", "Incorrect password", "error", MessageBoxButton.OK);
                return;
            }
            if (txtCurrentPass.Password == "" || txtNewPass.Password == "" || txtConfPass.Password == "")
            {
                MyMessageBox.Show("Password fields are required. Please try again.", "Password fields are required", "error", MessageBoxButton.OK);
                return;
            }

            if (txtNewPass.Password != txtConfPass.Password)
            {
                MyMessageBox.Show("Incorrect match. Please try again.", "Password fields", "error", MessageBoxButton.OK);
                return;
            }

            // Nothing is saved yet; writing happens only in hypChangePass.
            txtChangePass.Text = "Ready to change password?";
            PasswordPanel.Visibility = Visibility.Visible;
        }              
      
        private void hypCancelChangePass(object sender, RoutedEventArgs e)
        {
            txtChangePass.Text = "Ready to change password?";
            PasswordPanel.Visibility = Visibility.Collapsed;
        }

        private void hypChangePass(object sender, RoutedEventArgs e)
        {
            // All checks are repeated because the fields can be edited after the panel was opened.
            if (txtCurrentPass.Password == "" || txtNewPass.Password == "" || txtConfPass.Password == "")
            {
                txtChangePass.Text = "Password fields are required. Please try again and press 'Yes' to change password.";
                return;
            }

            if (CheckCredentials() == false || txtNewPass.Password != txtConfPass.Password)
            {
                txtChangePass.Text = "Current password is wrong or new passwords don't match. Please try again and press 'Yes' to change password.";
                return;
            }

            // The confirmation field is hashed; it equals the new password after the check above.
            DoSql.ExecuteNonQuery("UPDATE tblusers SET UserPassword='" +  HashPassword(txtConfPass.Password) + "' WHERE Username='" + MainWindow.ActiveUser + "';");
            txtChangePass.Text = "Ready to change password?";
            PasswordPanel.Visibility = Visibility.Collapsed;
            HandyControl.Controls.Growl.Success("Password has been changed successfully.");
        }

        private void btnUpdateSecurity_Click(object sender, RoutedEventArgs e)
        {
            if (CheckCredentials() == false)
            {
                MyMessageBox.Show("Please re-enter your current password and try again.", "Incorrect password", "error", MessageBoxButton.OK);
                return;
            }
            txtChangeSecurity.Text = "Ready to update security questions?";
            SecurityPanel.Visibility = Visibility.Visible;
        }

        private void hypCancelUpdateSecurityQuestions(object sender, RoutedEventArgs e)
        {
            txtChangeSecurity.Text = "Ready to update security questions?";
            SecurityPanel.Visibility = Visibility.Collapsed;
        }

        private void hypUpdateSecurityQuestions(object sender, RoutedEventArgs e)
        {
            // Only the current password is re-checked; empty questions or answers are written as
            // they are.
            if (CheckCredentials() == false)
            {
                txtChangeSecurity.Text = "Wrong current password. Please re-enter your current password and try again.";
                return;
            }

            // Single quotes are doubled, so text such as it's becomes it''s inside the SQL
            // literal.
            DoSql.ExecuteNonQuery("UPDATE tblusers SET Q1='" + txtQ1.Text.Replace("'", "''") + "', A1='" + txtA1.Text.Replace("'", "''") + "', Q2='" + txtQ2.Text.Replace("'", "''") + "', A2='" + txtA2.Text.Replace("'", "''") + "' WHERE Username='" + MainWindow.ActiveUser + "';");

            SecurityPanel.Visibility = Visibility.Collapsed;
            HandyControl.Controls.Growl.Success("Security questions and answers have been updated successfully.");
        }

        private void btnUpdateInvoiceSetting_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other panels, this one opens without a password check.
            PaperSettingPanel.Visibility = Visibility.Visible;
        }

        private void hypCancelUpdatePaperSettings(object sender, RoutedEventArgs e)
        {
            PaperSettingPanel.Visibility = Visibility.Collapsed;
        }

        private void btnReteiveSettings_Click(object sender, RoutedEventArgs e)
        {
            // All confirmation panels are hidden before the password check, so a failed check also
            // closes any panel left open.
            PasswordPanel.Visibility = System.Windows.Visibility.Hidden;
            SecurityPanel.Visibility = System.Windows.Visibility.Hidden;
            PaperSettingPanel.Visibility = System.Windows.Visibility.Hidden;

            txtUpdatePaperSettings.Text = "Update invoices paper settings and sizes?";


            if (CheckCredentials() == false)
            {
                MyMessageBox.Show("Current password is incorrect. Please try again.", "Settings", "error", MessageBoxButton.OK);

                return;
            }

            // Fills the security fields from the first user row so they can be edited and saved
            // with hypUpdateSecurityQuestions.
            DataRow[] dr = DoSql.ExecuteReader("SELECT * FROM tblusers WHERE Username='" + MainWindow.ActiveUser + "';").Select();
            txtQ1.Text = dr[0]["Q1"].ToString();
            txtA1.Text = dr[0]["A1"].ToString();
            txtQ2.Text = dr[0]["Q2"].ToString();
            txtA2.Text = dr[0]["A2"].ToString();
        }

        private void retrievePaperSettings()
        {
            DataTable dt = DoSql.ExecuteReader("SELECT * FROM tblusers WHERE Username='" + MainWindow.ActiveUser + "';");

            // A missing or empty result leaves the controls at their defaults.
            if (dt == null || dt.Rows.Count == 0)
                return;
            DataRow[] dr = dt.Select();

            string paperSize = dr[0]["PaperSize"].ToString();

            // Any stored value other than A4 or Letter, including an empty one, selects thermal.
            if (paperSize == "A4")
                rdA4.IsChecked = true;
            else if (paperSize == "Letter")
                rdLT.IsChecked = true;
            else
                rdTH.IsChecked = true;

            // The stored width gets an mm suffix, e.g. 80 becomes 80mm; hypUpdatePaperSettings
            // strips it again.
            cmbThermalSize.Text = dr[0]["ThermalSize"].ToString() + "mm";
            cmbPrinter.Text = ValbeRio.Properties.Settings.Default.UsePrinter;

            // PrintHeader and PrintFooter must hold integer text, as int.Parse throws otherwise;
            // only 1 checks the box.
            if (int.Parse(dr[0]["PrintHeader"].ToString()) == 1)
                chkHeader.IsChecked = true;
            else
                chkHeader.IsChecked = false;

            if (int.Parse(dr[0]["PrintFooter"].ToString()) == 1)
                chkFooter.IsChecked = true;
            else
                chkFooter.IsChecked = false;
        }

        private void hypUpdatePaperSettings(object sender, RoutedEventArgs e)
        {
            // Radio buttons are tested in order, so thermal is the fallback when neither A4 nor
            // Letter is checked.
            string paperSize = rdA4.IsChecked == true ? "A4" : rdLT.IsChecked == true ? "Letter" : "Thermal";
            // Keeps the first two characters, turning 80mm back into 80; text shorter than two
            // characters throws.
            string thermalSize = cmbThermalSize.Text.Substring(0, 2);
            int hasHeader = chkHeader.IsChecked == true ? 1 : 0;
            int hasFooter = chkFooter.IsChecked == true ? 1 : 0;

           // Header and footer flags are stored as 1 or 0, matching what retrievePaperSettings
           // reads back.
           DoSql.ExecuteNonQuery(string.Format("UPDATE tblusers SET PaperSize='{0}', ThermalSize='{1}', PrintHeader='{2}', PrintFooter='{3}' WHERE Username='{4}';",
                paperSize, thermalSize, hasHeader, hasFooter, MainWindow.ActiveUser));

            // MainWindow's static fields are updated so other code reading them sees the new
            // choices without querying the database again.
            MainWindow.PaperSize = paperSize;
            MainWindow.ThermalSize = thermalSize;


            // The printer name goes to the application settings, not to tblusers, and only for
            // thermal paper with a printer chosen.
            if (paperSize == "Thermal" && !string.IsNullOrEmpty(cmbPrinter.Text))
            {
                ValbeRio.Properties.Settings.Default.UsePrinter = cmbPrinter.Text;
                ValbeRio.Properties.Settings.Default.Save();
            }

            MainWindow.PaperSize = rdA4.IsChecked == true ? "A4" : rdLT.IsChecked == true ? "Letter" : "Thermal";
            MainWindow.PrintHeader = chkHeader.IsChecked == true ? "1" : "0";
            MainWindow.PrintFooter = chkFooter.IsChecked == true ? "1" : "0";

            PaperSettingPanel.Visibility = Visibility.Collapsed;
            HandyControl.Controls.Growl.Success("Paper settings have been updated successfully.");
        }

        private void rdTH_Checked(object sender, RoutedEventArgs e)
        {
            stackThermalSize.Visibility = System.Windows.Visibility.Visible;
            // Selecting the thermal option resets the width to the first list entry.
            cmbThermalSize.SelectedIndex = 0;

            using LocalPrintServer pServers = new LocalPrintServer();

            using PrintQueueCollection pQueues = pServers.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

            // The list is rebuilt from local and connected print queues on each check; the using
            // declarations above dispose the server and collection when the method returns.
            cmbPrinter.Items.Clear();
            foreach (PrintQueue pQueue in pQueues)
                cmbPrinter.Items.Add(pQueue.Name);

            // Without a saved printer the combo box keeps no selection.
            if (string.IsNullOrEmpty(ValbeRio.Properties.Settings.Default.UsePrinter))
                return;

            cmbPrinter.SelectedItem = ValbeRio.Properties.Settings.Default.UsePrinter;
        }

        private void rdLT_Checked(object sender, RoutedEventArgs e)
        {
            stackThermalSize.Visibility = Visibility.Collapsed;
        }

        private void rdA4_Checked(object sender, RoutedEventArgs e)
        {
            stackThermalSize.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// UTF-8 bytes are hashed with SHA-256 and the 32-byte digest is Base64 encoded, always
        /// giving a 44-character string to compare with UserPassword.
        /// </summary>
        private string HashPassword(string password)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                return Convert.ToBase64String(hash);
            }
        }

        private void SaveLanguage_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the click does nothing.
            var selected = LanguageComboBox.SelectedItem as LanguageItem;
            if (selected != null)
            {
                // Only the culture code is stored, e.g. en or a folder name such as de.
                ValbeRio.Properties.Settings.Default.Language = selected.Code;
                ValbeRio.Properties.Settings.Default.Save();
                MyMessageBox.Show("Language has been applied.", "Receipt Language", "info", MessageBoxButton.OK);
            }
        }

        private void LoadLanguages()
        {
            // Add Default (English) option
            var items = new List<LanguageItem>
            {
                new LanguageItem { Code = "en", DisplayName = "Default (English)" }
            };

            // Scan for subfolders that are valid cultures with resource DLLs
            foreach (var dir in System.IO.Directory.GetDirectories(System.AppDomain.CurrentDomain.BaseDirectory))
            {
                // Example: a folder named de holding the entry assembly's .resources.dll is listed
                // by its native name, Deutsch; a folder named en would add a second English entry.
                var folder = System.IO.Path.GetFileName(dir);
                try
                {
                    // Folder names that are not cultures throw CultureNotFoundException here and
                    // are skipped by the catch below.
                    var culture = new System.Globalization.CultureInfo(folder);
                    var resFile = System.IO.Path.Combine(dir, System.Reflection.Assembly.GetEntryAssembly().GetName().Name + ".resources.dll");
                    if (System.IO.File.Exists(resFile))
                        items.Add(new LanguageItem { Code = folder, DisplayName = culture.NativeName });
                }
                catch (System.Globalization.CultureNotFoundException) { }
            }

            LanguageComboBox.ItemsSource = items;
            // Select saved or default
            var savedLang = ValbeRio.Properties.Settings.Default.Language;
            // The default English item is added first, so items.First() is the fallback when the
            // saved code matches no entry.
            var sel = items.FirstOrDefault(l => l.Code == savedLang) ?? items.First();
            LanguageComboBox.SelectedItem = sel;
        }

    }
}
