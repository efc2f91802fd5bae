/*
 * Builds one issued invoice for output in two shapes. InvoiceLayout loads the company, the invoice
 * header and the item rows once in its constructor, then hands out header, item-grid and totals
 * panels. PreviewInvoice stacks those panels on A4 or Letter pages for PrintPreview, while
 * PrintToThermal stacks them at the receipt width and sends them straight to a printer. Labels
 * come from Strings in the culture of Settings.Language, amounts are prefixed with
 * MainWindow.Currency, and the totals panel carries a QR code built from the invoice fields.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValbeRio.QRCodes;
using ValbeRio.Resources;

namespace ValbeRio.POSales
{
    /// <summary>
    /// An issued invoice laid out for printing from tblcompany (the default branch), tblposmain and tblpos,
    /// with the user's header and footer choices, labels in the receipt language and the QR code.
    /// </summary>
    class InvoiceLayout
    {
        /// <summary>
        /// Company is the default branch's row from tblcompany, and Invoice is the tblposmain row
        /// for the invoice number.
        /// </summary>
        public readonly DataRow Company, Invoice;
        /// <summary>
        /// The logo always comes from company row 1, whichever branch is the default.
        /// </summary>
        private readonly object logo;
        public readonly DataRow[] Items;
        /// <summary>
        /// This is the form of payment printed in the header; a value passed by the caller
        /// overrides the one stored on the invoice.
        /// </summary>
        private readonly string fop;

        public InvoiceLayout(string invNo, string fop = null)
        {
            // Strings.Culture is set first so that every label this layout builds later comes out
            // in the receipt language.
            Strings.Culture = new CultureInfo(Properties.Settings.Default.Language);
            // An empty DefaultBranch means branch 1; a value that is not a number makes int.Parse
            // throw FormatException.
            int branch = string.IsNullOrEmpty(Properties.Settings.Default.DefaultBranch) ? 1 : int.Parse(Properties.Settings.Default.DefaultBranch);
            // Doubling single quotes keeps an invoice number that contains an apostrophe inside
            // the SQL string literal.
            string no = invNo.Replace("'", "''");
            DataTable company = DoSql.ExecuteReader("SELECT * FROM tblcompany;");
            // Select(...)[0] throws IndexOutOfRangeException when no company row has that CoID. In
            // the same way, Rows[0] below throws when the invoice number is not found.
            Company = company.Select($"CoID = {branch}")[0];
            logo = company.Select("CoID = 1")[0]["CoLogo"];
            Invoice = DoSql.ExecuteReader($"SELECT * FROM tblposmain WHERE InvNo='{no}';").Rows[0];
            // Select() with no filter returns every item row as an array, in table order.
            Items = DoSql.ExecuteReader($"SELECT * FROM tblpos WHERE ItemInv='{no}';").Select();
            this.fop = fop ?? Invoice["InvFOP"].ToString();
        }

        /// <summary>
        /// Parses the stored value and prints it with two decimals and group separators after the
        /// currency. For example, currency "USD" and 1234.5 give "USD 1,234.50" under an English
        /// culture.
        /// </summary>
        private static string Money(object value) => MainWindow.Currency + " " + double.Parse(value.ToString()).ToString("N2");

        /// <summary>
        /// Every text in the invoice goes through this helper, so font size, weight and wrapping
        /// are set in one place.
        /// </summary>
        private static TextBlock Text(string text, double size = 11, bool bold = false, TextAlignment align = TextAlignment.Left) =>
            new TextBlock { Text = text, FontSize = size, FontWeight = bold ? FontWeights.Bold : FontWeights.Normal, TextAlignment = align, TextWrapping = TextWrapping.Wrap };

        /// <summary>
        /// compact selects the centred receipt layout; otherwise the company block is left-aligned
        /// and the title right-aligned.
        /// </summary>
        public StackPanel Header(bool compact)
        {
            var panel = new StackPanel();
            // A PrintHeader of "1" turns the company block on; the invoice title and the invoice's
            // own fields are printed either way.
            if (MainWindow.PrintHeader == "1")
            {
                BitmapImage bitmap = Logo();
                if (bitmap != null)
                    panel.Children.Add(new Image { Source = bitmap, MaxHeight = 80, HorizontalAlignment = compact ? HorizontalAlignment.Center : HorizontalAlignment.Left });
                TextAlignment align = compact ? TextAlignment.Center : TextAlignment.Left;
                panel.Children.Add(Text(Company["CoName"].ToString(), 14, true, align));
                panel.Children.Add(Text(Company["CoAddress"].ToString(), 11, false, align));
                panel.Children.Add(Text(Strings.StrTel + ": " + Company["CoTel"] + "   " + Strings.StrEmail + ": " + Company["CoEmail"], 11, false, align));
                panel.Children.Add(Text(Strings.StrCR + ": " + Company["CoCr"] + "   " + Strings.StrVatNo + ": " + Company["CoVAT"], 11, false, align));
                panel.Children.Add(Text(Company["CoWebsite"].ToString(), 11, false, align));
            }
            // An empty CoInvTitle falls back to the localized tax invoice title.
            string title = string.IsNullOrEmpty(Company["CoInvTitle"].ToString()) ? Strings.StrTaxInvoice : Company["CoInvTitle"].ToString();
            panel.Children.Add(Text(title, compact ? 14 : 22, true, compact ? TextAlignment.Center : TextAlignment.Right));
            panel.Children.Add(Text(Strings.StrInvNo + ": " + Invoice["InvNo"]));
            // Prints InvDate as yyyy-MM-dd, followed by InvTime exactly as stored.
            panel.Children.Add(Text(Strings.StrDateTime + ": " + Convert.ToDateTime(Invoice["InvDate"]).ToString("yyyy-MM-dd") + " " + Invoice["InvTime"]));
            panel.Children.Add(Text(Strings.StrCustomer + ": " + Invoice["InvCustomerName"] + " " + Invoice["InvCustomerContact"]));
            panel.Children.Add(Text(Strings.StrFOP + ": " + fop));
            panel.Margin = new Thickness(0, 0, 0, 10);
            return panel;
        }

        /// <summary>The company logo, or null when none is stored or the stored bytes are not an image.</summary>
        private BitmapImage Logo()
        {
            // No logo is shown when the column value is not a byte array (for example DBNull) or
            // when the array is empty.
            if (!(logo is byte[] image) || image.Length == 0)
                return null;
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the bitmap does not rely on
                // the stream after this method returns.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new MemoryStream(image);
                bitmap.EndInit();
                return bitmap;
            }
            catch (Exception)
            {
                // Any decoding failure just leaves the logo out and lets the invoice print without
                // it.
                return null;
            }
        }

        /// <summary>
        /// Row 0 holds the headers and row r holds item r-1, so the grid has rows.Length + 1 rows;
        /// compact gives 3 columns (description, quantity, total), otherwise there are 7.
        /// </summary>
        public Grid Lines(DataRow[] rows, bool compact)
        {
            string[] headers = compact
                ? new[] { Strings.StrDescription, Strings.StrQuantity, Strings.StrTotal }
                : new[] { Strings.StrCode, Strings.StrDescription, Strings.StrQuantity, Strings.StrUnitPrice, Strings.StrDiscount, Strings.StrTax, Strings.StrNetTotal };
            var grid = new Grid();
            for (int c = 0; c < headers.Length; c++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = c == (compact ? 0 : 1) ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            for (int r = 0; r <= rows.Length; r++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
                string[] cells = r == 0 ? headers : Cells(rows[r - 1], compact);
                for (int c = 0; c < cells.Length; c++)
                {
                    // Header cells are bold, and the numeric columns after the description are
                    // right-aligned.
                    var cell = Text(cells[c], 11, r == 0, c > (compact ? 0 : 1) ? TextAlignment.Right : TextAlignment.Left);
                    cell.Margin = new Thickness(4, 2, 4, 2);
                    Grid.SetRow(cell, r);
                    Grid.SetColumn(cell, c);
                    grid.Children.Add(cell);
                }
            }
            return grid;
        }

        private static string[] Cells(DataRow item, bool compact)
        {
            string description = item["ItemDescription"].ToString();
            // A refunded quantity above zero adds the localized refunded label and the count, in
            // parentheses, to the description. ItemRefundedQty must parse as an integer.
            if (int.Parse(item["ItemRefundedQty"].ToString()) > 0)
                description += " (" + Strings.StrRefunded + ": " + item["ItemRefundedQty"] + ")";
            // Compact rows show only the net amount; full rows show code, price, discount, tax and
            // net, with every amount to two decimals.
            return compact
                ? new[] { description, item["ItemQty"].ToString(), double.Parse(item["ItemNet"].ToString()).ToString("N2") }
                : new[] { item["ItemCode"].ToString(), description, item["ItemQty"].ToString(), double.Parse(item["ItemPrice"].ToString()).ToString("N2"),
                          double.Parse(item["ItemDiscount"].ToString()).ToString("N2"), double.Parse(item["ItemTax"].ToString()).ToString("N2"),
                          double.Parse(item["ItemNet"].ToString()).ToString("N2") };
        }

        /// <summary>
        /// The figures come from the invoice row and are not summed from the items. The subtotal is
        /// the price minus the discount; for example, a price of 100 with a discount of 10 gives a
        /// subtotal of 90.
        /// </summary>
        public StackPanel Totals(bool compact)
        {
            var panel = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
            panel.Children.Add(Text(Strings.StrTotal + ": " + Money(Invoice["InvPrice"]), 11, false, TextAlignment.Right));
            panel.Children.Add(Text(Strings.StrDiscount + ": " + Money(Invoice["InvDiscount"]), 11, false, TextAlignment.Right));
            panel.Children.Add(Text(Strings.StrSubTotal + ": " + Money(double.Parse(Invoice["InvPrice"].ToString()) - double.Parse(Invoice["InvDiscount"].ToString())), 11, false, TextAlignment.Right));
            panel.Children.Add(Text(Strings.StrTax + ": " + Money(Invoice["InvTax"]), 11, false, TextAlignment.Right));
            panel.Children.Add(Text(Strings.StrGrandTotal + ": " + Money(Invoice["InvNet"]), 14, true, TextAlignment.Right));

            // The QR fields use invariant two-decimal numbers and a date and time joined by T, so
            // the code's text does not change with the display culture.
            var qr = new QrInvoice
            {
                Seller = Company["CoName"].ToString(),
                VatNumber = Company["CoVAT"].ToString(),
                InvoiceNo = Invoice["InvNo"].ToString(),
                Timestamp = Convert.ToDateTime(Invoice["InvDate"]).ToString("yyyy-MM-dd") + "T" + Invoice["InvTime"],
                Total = double.Parse(Invoice["InvNet"].ToString()).ToString("0.00", CultureInfo.InvariantCulture),
                VatTotal = double.Parse(Invoice["InvTax"].ToString()).ToString("0.00", CultureInfo.InvariantCulture)
            };
            // The code image is 120 units wide on a receipt and 140 on a page.
            panel.Children.Add(new Image { Source = QrCode.Image(QrCode.ForInvoice(qr)), Width = compact ? 120 : 140, Margin = new Thickness(0, 10, 0, 10) });

            // A PrintFooter of "1" adds the footer line and the policy text below the QR code.
            if (MainWindow.PrintFooter == "1")
            {
                panel.Children.Add(Text(Company["CoFooterLine"].ToString(), 11, true, TextAlignment.Center));
                panel.Children.Add(Text(Company["CoPolicy"].ToString(), 10, false, TextAlignment.Center));
            }
            return panel;
        }
    }

    /// <summary>The issued invoice on A4 or Letter, shown in PrintPreview to print.</summary>
    public class PreviewInvoice
    {
        /// <summary>
        /// This is the number of item rows per page; for example, 23 items give two pages.
        /// </summary>
        private const int RowsPerPage = 22;
        private readonly string invNo;

        public PreviewInvoice(string invNo)
        {
            this.invNo = invNo;
        }

        public void Main(object sender, RoutedEventArgs e)
        {
            var layout = new InvoiceLayout(invNo);
            // Letter is used only for the value "Letter", and any other setting gives A4.
            // PagedPreview.Paper instead falls back to Letter for anything other than "A4".
            Size page = MainWindow.PaperSize == "Letter" ? new Size(816.0, 1056.0) : new Size(793.7, 1122.5);
            var document = new FixedDocument();
            // There is always at least one page, so an invoice with no items still prints its
            // header and totals.
            int pages = Math.Max(1, (int)Math.Ceiling(layout.Items.Length / (double)RowsPerPage));
            for (int p = 0; p < pages; p++)
            {
                var content = new StackPanel { Width = page.Width - 80, Margin = new Thickness(40) };
                // Each page repeats the invoice header; only the last page gets the totals and the
                // QR code.
                content.Children.Add(layout.Header(false));
                content.Children.Add(layout.Lines(layout.Items.Skip(p * RowsPerPage).Take(RowsPerPage).ToArray(), false));
                if (p == pages - 1)
                    content.Children.Add(layout.Totals(false));
                content.Children.Add(new TextBlock { Text = $"{p + 1}/{pages}", TextAlignment = TextAlignment.Right });
                // For right-to-left cultures the whole page content is mirrored, including the
                // column order.
                if (new CultureInfo(Properties.Settings.Default.Language).TextInfo.IsRightToLeft)
                    content.FlowDirection = FlowDirection.RightToLeft;

                var fixedPage = new FixedPage { Width = page.Width, Height = page.Height, Background = Brushes.White };
                fixedPage.Children.Add(content);
                var pageContent = new PageContent();
                ((IAddChild)pageContent).AddChild(fixedPage);
                document.Pages.Add(pageContent);
            }
            var preview = new PrintPreview();
            preview.Previewer.Document = document;
            preview.Show();
        }
    }

    /// <summary>The issued invoice as a receipt at the user's thermal width, printed to the printer in Settings.UsePrinter.</summary>
    public class PrintToThermal
    {
        private readonly string invNo, invDate, fop;

        public PrintToThermal(string invNo, string invDate, string fop)
        {
            this.invNo = invNo;
            this.invDate = invDate;
            this.fop = fop;
        }

        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var layout = new InvoiceLayout(invNo, fop);
            // Converts millimetres to WPF units at 96 per inch and 25.4 mm per inch, so the
            // default of 80 mm gives about 302.4 units. The content is 10 units narrower to leave
            // a 5-unit margin on each side.
            double width = (int.TryParse(MainWindow.ThermalSize, out int mm) ? mm : 80) * 96 / 25.4;
            var receipt = new StackPanel { Width = width - 10, Margin = new Thickness(5) };
            receipt.Children.Add(layout.Header(true));
            receipt.Children.Add(layout.Lines(layout.Items, true));
            receipt.Children.Add(layout.Totals(true));
            // The panel is measured and arranged by hand because it is never placed in a window,
            // and PrintVisual prints the visual with the layout it already has.
            receipt.Measure(new Size(width, double.PositiveInfinity));
            receipt.Arrange(new Rect(receipt.DesiredSize));

            var dialog = new PrintDialog();
            PrintServer server = null;
            PrintQueue queue = null;
            try
            {
                // An empty UsePrinter keeps the dialog's default print queue.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.UsePrinter))
                    dialog.PrintQueue = queue = new PrintQueue(server = new PrintServer(), Properties.Settings.Default.UsePrinter);
                dialog.PrintVisual(receipt, "Invoice " + invNo + " " + invDate);
            }
            catch (Exception ex)
            {
                // Any failure, such as an unknown printer name, is shown in a message box instead
                // of being thrown.
                MessageBox.Show(ex.Message, "Invoices", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Disposing in finally releases the queue and the server whether or not printing
                // succeeded.
                queue?.Dispose();
                server?.Dispose();
            }
        }
    }
}
