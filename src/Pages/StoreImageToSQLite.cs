/*
 * Lets the user pick an image file and writes its raw bytes, passed as a binary parameter, into
 * CoLogo of the tblcompany row with CoID 1 in the SQLite file named by the DBFile setting.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace ValbeRio
{
    /// <summary>Picks an image file and stores it as the company logo (tblcompany.CoLogo of the main branch) in the SQLite database.</summary>
    class StoreImageToSQLite
    {
        public void insertImage()
        {
            var dlg = new OpenFileDialog { Filter = "Image files|*.bmp;*.jpg;*.gif;*.png;*.tif|All files|*.*", FilterIndex = 1 };
            // ShowDialog returns a nullable bool, so both cancel (false) and null end here without
            // touching the database.
            if (dlg.ShowDialog() != true)
                return;
            try
            {
                using (var con = new SQLiteConnection($"Data Source = {Properties.Settings.Default.DBFile}; Version = 3;"))
                using (var cmd = new SQLiteCommand("UPDATE tblcompany SET CoLogo= @photo WHERE CoID= 1;", con))
                {
                    cmd.Parameters.Add("@photo", System.Data.DbType.Binary).Value = File.ReadAllBytes(dlg.FileName);
                    con.Open();
                    // If no row has CoID 1, the update changes nothing and no error is shown.
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
    }
}
