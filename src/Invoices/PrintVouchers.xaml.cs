/*
 * Prints a refund voucher receipt from voucher values passed in by the caller. PrintVoucher builds
 * a fixed-width stack panel in code with a logo, labelled fields, the amount and a barcode, lays
 * it out, and sends it to the configured or default printer. LoadImage supplies the logo from the
 * company record.
 */
using ValbeRio.Dialogs;
using ValbeRio.Properties;
using System;
using System.Data;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static ValbeRio.Dialogs.mbx;

namespace ValbeRio.Invoices
{
    public class PrintVouchers : Window
    {
        /// <summary>
        /// voucher holds customer name, invoice number, voucher number and status at indexes 0 to
        /// 3, so it needs at least four elements; an omitted amount prints as 0.00.
        /// </summary>
        public void PrintVoucher(string[] voucher, double voucherAmount = 0)
        {
            StackPanel printStackPanel = new StackPanel();
            printStackPanel.Width = 215.4;
            printStackPanel.Margin = new Thickness(0, 15, 0, 15);

            Image img = new Image();
            img.Stretch = Stretch.Uniform;
            img.MaxWidth = 75;
            img.MaxHeight = 75;
            img.Margin = new Thickness(0, 5, 0, 10);
            img.Source = LoadImage();
            printStackPanel.Children.Add(img);

            TextBlock title = new TextBlock();
            title.Height = 24;
            title.Text = "Refund Voucher";
            title.TextAlignment = TextAlignment.Center;
            title.FontSize = 14;
            title.FontWeight = FontWeights.Bold;
            printStackPanel.Children.Add(title);

            string[] label = { "Customer Name", "Invoice No.", "Voucher No.", "Status" };
            int i = 0;
            foreach (string item in label)
            {
                TextBlock lbl = new TextBlock();
                lbl.Height = 24;
                lbl.Margin = new Thickness(0, 10, 0, 0);
                lbl.Text = item;
                lbl.FontWeight = FontWeights.Bold;
                printStackPanel.Children.Add(lbl);

                TextBlock value = new TextBlock();
                value.Height = 24;
                value.Margin = new Thickness(0, 0, 0, 0);
                value.Text = voucher[i];
                // Checked on every field, so any value exactly "R" or "O" gets its suffix, e.g.
                // status "O" prints as "O (Available)".
                if (voucher[i] == "R") value.Text += " (Used)";
                if (voucher[i] == "O") value.Text += " (Available)"; 
                printStackPanel.Children.Add(value);

                i++;
            }

            // Amount
            TextBlock amt = new TextBlock();
            amt.Height = 24;
            amt.Margin = new Thickness(0, 10, 0, 0);
            // N2 gives two decimals with group separators, e.g. 1234.5 prints as 1,234.50 under an
            // en-US culture.
            amt.Text = "Amount: " + MainWindow.Currency + " " + voucherAmount.ToString("N2");
            amt.FontSize = 14;
            amt.FontWeight = FontWeights.Bold;
            printStackPanel.Children.Add(amt);

            // Barcode
            ContentPresenter barcodeContent = new ContentPresenter();
            barcodeContent.Margin = new Thickness(0, 10, 0, 0);
            // The barcode uses the third dash-separated part of the voucher number, so voucher[2]
            // must contain at least two dashes.
            string[] refVoucher = voucher[2].Split('-');
            barcodeContent.Content = "*" + refVoucher[2] + "*";
            // FindResource looks in this window's resources and then the application's, and throws
            // if BarcodeTemplate is found in neither.
            barcodeContent.ContentTemplate = (DataTemplate)FindResource("BarcodeTemplate");
            printStackPanel.Children.Add(barcodeContent);

            // Footer
            TextBlock footer = new TextBlock();
            footer.TextWrapping = TextWrapping.Wrap;
            footer.Height = 72;
            footer.Margin = new Thickness(0, 10, 0, 0);
            footer.Text = "\nThank you...";
            footer.FontSize = 12;
            footer.FontWeight = FontWeights.Bold;
            printStackPanel.Children.Add(footer);

            TextBlock end = new TextBlock();
            end.Margin = new Thickness(0, 10, 0, 0);
            end.Text = ".";
            printStackPanel.Children.Add(end);

            // The panel has no parent window, so explicit measure and arrange give it a size
            // before printing.
            printStackPanel.Measure(new Size(printStackPanel.Width, double.PositiveInfinity));
            printStackPanel.Arrange(new Rect(printStackPanel.DesiredSize));

            PrintDialog printDlg = new PrintDialog();
            PrintServer server = null;
            PrintQueue queue = null;
            try
            {
                // A configured printer name selects that queue; otherwise PrintVisual uses the
                // dialog's default queue without showing the dialog.
                if (!string.IsNullOrEmpty(Settings.Default.UsePrinter))
                {
                    printDlg.PrintQueue = queue = new PrintQueue(server = new PrintServer(), Settings.Default.UsePrinter);
                }
                printDlg.PrintVisual(printStackPanel, "Voucher");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                queue?.Dispose();
                server?.Dispose();
            }
        }

        private static BitmapImage LoadImage()
        {
            // Reads the logo of company 1; a missing row throws, and a NULL or empty logo returns
            // null, which leaves the image empty.
            DataRow row = DoSql.ExecuteReader("SELECT CoLogo FROM tblcompany WHERE CoID = 1;").Rows[0];
            if (!(row["CoLogo"] is byte[] image) || image.Length == 0)
                return null;

            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            logo.StreamSource = new System.IO.MemoryStream(image);
            logo.EndInit();
            return logo;
        }
    }
}
