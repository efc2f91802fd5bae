/*
 * Builds a paginated print preview of a quotation from an on-screen DataGrid and shows it in a
 * maximized DocumentViewer window. Print copies the wanted columns into one new DataGrid per page
 * and slices the items into fixed-size chunks. It wraps each grid in a FixedPage whose header
 * comes from the company table and whose totals footer appears only on the last page. The page
 * geometry, customer text, totals and page counters live in static fields that Print sets before
 * any page is built, and fixedPage, StackHeader and StackFooter read them. The UI culture is
 * switched to the configured language for the preview and restored when the preview window closes.
 */
using ValbeRio.Properties;
using ValbeRio.Resources;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValbeRio.POSales
{
    /// <summary>
    /// This window is never shown itself; it supplies the language switch and the OnClosed restore
    /// for the separate preview window that Print creates.
    /// </summary>
    public class PrintQuotation : Window
    {
        /// <summary>
        /// The header and footer heights are fixed reserves, in device-independent units, taken off
        /// the page height to size the item grid.
        /// </summary>
        private static double headerHeight = 200.00;
        private static double footerHeight = 240.00;
        private static double pageWidth = 0.00;
        private static double pageHeight = 0.00;
        private static double gridHeight = 100.0;
        /// <summary>
        /// These page counters are static and shared with fixedPage and StackFooter, which read
        /// currentpage while each page is built, so the loop in Print must advance it after each
        /// page.
        /// </summary>
        private static int currentpage = 1;
        private static int pagenumbers = 1;
        /// <summary>
        /// Customer holds "name|second line", and Totals holds discount, tax, net total and notes
        /// at indexes 0 to 3.
        /// </summary>
        private static string Customer;
        private static string[] Totals;
        /// <summary>
        /// This is captured at construction, so it is the culture in effect before
        /// SetReceiptLanguage runs in Print.
        /// </summary>
        private CultureInfo _originalUICulture;
        public PrintQuotation()
        {
            // Save original UI culture
            _originalUICulture = Thread.CurrentThread.CurrentUICulture;
        }

        /// <summary>
        /// The totals array needs at least four entries, because StackFooter reads indexes 0 to 3.
        /// </summary>
        public void Print(string cusomer, DataGrid grid, string[] totals)
        {
            // The language must be set before any page is built, because the Strings resource
            // lookups below resolve against the thread's UI culture.
            SetReceiptLanguage();

            Window win = new Window();
            DocumentViewer viewer = new DocumentViewer();

            win.Owner = Application.Current.MainWindow;            
            // Closing the preview calls this instance's OnClosed, which restores the saved UI
            // culture.
            win.Closed += (s, e) => OnClosed(e);
            viewer.Zoom = 100;
            win.Content = viewer;

            // A4 is 793.70 x 1122.50 units at 96 per inch; any other paper size falls back to 816
            // x 1056, which is 8.5 x 11 inches.
            if (MainWindow.PaperSize == "A4")
            {
                pageWidth = 793.70;
                pageHeight = 1122.50;
            }
            else
            {
                pageWidth = 816.00;
                pageHeight = 1056.00;
            }

            Customer = cusomer;
            Totals = totals;

            int index = 0;
            currentpage = 1;
            // For A4, gridHeight is 1122.5 - 200 - 240 - 180 = 502.5, so dataRows is ceil(502.5 /
            // 22) = 23 rows per page, and 50 items give ceil(50 / 23) = 3 pages. With no items,
            // pagenumbers is 0 and the document has no pages.
            gridHeight = pageHeight - headerHeight - footerHeight - 180.0;
            double dataRows = Math.Ceiling(gridHeight / 22);
            pagenumbers = (int)Math.Ceiling(grid.Items.Count / dataRows);

            FixedDocument document = new FixedDocument();
            // `index` carries across iterations, so each page continues where the previous page
            // stopped.
            for (int i = 0; i < pagenumbers; i++)
            {
                DataGrid newdatagrid = new DataGrid();
                newdatagrid.Width = pageWidth - 50.00;
                newdatagrid.Margin = new Thickness(0.00, 10, 0.00, 10);
                newdatagrid.BorderBrush = Brushes.Black;
                newdatagrid.Background = Brushes.White;
                newdatagrid.BorderThickness = new Thickness(1.00, 1.00, 1.00, 1.00);
                newdatagrid.HorizontalAlignment = HorizontalAlignment.Center;
                newdatagrid.AutoGenerateColumns = false;
                newdatagrid.AlternatingRowBackground = Brushes.WhiteSmoke;
                newdatagrid.AlternationCount = 2;
                newdatagrid.RowHeight = 22.0;
                newdatagrid.RowHeaderWidth = 0;
                newdatagrid.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                newdatagrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

                Style headerstyle = new Style(typeof(DataGridColumnHeader));
                headerstyle.Setters.Add(new Setter(DataGridColumnHeader.FontSizeProperty, 12.0));
                headerstyle.Setters.Add(new Setter(DataGridColumnHeader.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                headerstyle.Setters.Add(new Setter(DataGridColumnHeader.BorderThicknessProperty, new Thickness(0.00, 0.50, 0.00, 2.00)));
                headerstyle.Setters.Add(new Setter(DataGridColumnHeader.BackgroundProperty, Brushes.WhiteSmoke));
                headerstyle.Setters.Add(new Setter(DataGridColumnHeader.BorderBrushProperty, Brushes.Black));
                headerstyle.Setters.Add(new Setter(DataGridColumnHeader.FontWeightProperty, FontWeights.SemiBold));
                newdatagrid.ColumnHeaderStyle = headerstyle;

                Style rowstyle = new Style(typeof(DataGridRow));
                rowstyle.Setters.Add(new Setter(DataGridRow.BackgroundProperty, Brushes.White));
                rowstyle.Setters.Add(new Setter(DataGridRow.FontSizeProperty, 11.0));
                rowstyle.Setters.Add(new Setter(DataGridRow.HeightProperty, 22.0));
                newdatagrid.RowStyle = rowstyle;

                // This untyped style sets TextBlock.TextAlignment on the cells it is applied to,
                // right-aligning the numeric columns.
                Style rightalignStyle = new Style();
                rightalignStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));

                for (int col = 0; col < grid.Columns.Count; col++)
                {
                    // Only text columns are copied, and only those with one of the seven known
                    // headers, in the order they appear in the source grid.
                    if (grid.Columns[col].GetType() == typeof(DataGridTextColumn))
                    {
                        DataGridTextColumn mColumn = (DataGridTextColumn)grid.Columns[col];
                        if ((string)mColumn.Header == "Code" || (string)mColumn.Header == "Description" || (string)mColumn.Header == "Qty" ||
                            (string)mColumn.Header == "Unit Price" || (string)mColumn.Header == "Discount" || (string)mColumn.Header == "Tax" ||
                            ((string)mColumn.Header == "Net Price"))
                        {
                            string header = mColumn.Header.ToString();
                            // The English header acts as the key and is replaced by its localized
                            // resource string.
                            switch (header)
                            {
                                case "Code": header = Strings.StrCode; break;
                                case "Description": header = Strings.StrDescription; break;
                                case "Qty": header = Strings.StrQuantity; break;
                                case "Unit Price": header = Strings.StrUnitPrice; break;
                                case "Discount": header = Strings.StrDiscount; break;
                                case "Tax": header = Strings.StrTax; break;
                                case "Net Price": header = Strings.StrNetTotal; break;
                            }

                            // The binding object is reused from the source column, so each page
                            // shows the same property paths as the screen.
                            newdatagrid.Columns.Add(new DataGridTextColumn
                            {
                                Header = header,
                                Binding = mColumn.Binding
                            });
                        }
                    }
                }
                // The fixed widths add up to 100% of the grid width. They index columns 0 to 6, so
                // the source grid must yield all seven copied columns, and the percentages assume
                // its column order is Code, Description, Qty, Unit Price, Discount, Tax, Net
                // Price.
                newdatagrid.Columns[0].Width = newdatagrid.Width * 0.10;
                newdatagrid.Columns[1].Width = newdatagrid.Width * 0.35;
                newdatagrid.Columns[2].Width = newdatagrid.Width * 0.10;
                newdatagrid.Columns[2].CellStyle = rightalignStyle;
                newdatagrid.Columns[3].Width = newdatagrid.Width * 0.10;
                newdatagrid.Columns[3].CellStyle = rightalignStyle;
                newdatagrid.Columns[4].Width = newdatagrid.Width * 0.10;
                newdatagrid.Columns[4].CellStyle = rightalignStyle;
                newdatagrid.Columns[5].Width = newdatagrid.Width * 0.10;
                newdatagrid.Columns[5].CellStyle = rightalignStyle;
                newdatagrid.Columns[6].Width = newdatagrid.Width * 0.15;
                newdatagrid.Columns[6].CellStyle = rightalignStyle;

                // This runs dataRows times per page. On the last page `index` passes the item
                // count and the extra iterations add nothing.
                for (int j = 0; j <= Math.Ceiling(dataRows) - 1; j++)
                {
                    if (index < grid.Items.Count)
                    {
                        newdatagrid.Items.Add(grid.Items[index]);
                    }

                    index++;
                }

                // PageContent has no public child setter, so the page is attached through
                // IAddChild.
                PageContent pageContent = new PageContent();
                ((IAddChild)pageContent).AddChild(fixedPage(newdatagrid));
                document.Pages.Add(pageContent);

                // fixedPage has already read currentpage for the "n/total" label and the footer
                // check, so the increment must come after it.
                currentpage += 1;
            }
            try
            {
                // Any exception in this block is shown in a message box. That includes a missing
                // find-toolbar part, which leaves findBar null.
                viewer.Document = document;
                ContentControl findBar = viewer.Template.FindName("PART_FindToolBarHost", viewer) as ContentControl;
                findBar.Visibility = Visibility.Collapsed;
                win.WindowState = WindowState.Maximized;

                win.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Lays out one page as a four-row grid: the auto-sized header, the item grid, the
        /// fixed-height footer and the page number.
        /// </summary>
        static FixedPage fixedPage(DataGrid dataGr)
        {
            FixedPage fixedPage = new FixedPage();

            if (MainWindow.PaperSize == "A4")
            {
                fixedPage.Width = 793.70;
                fixedPage.Height = 1122.50;
            }
            else
            {
                fixedPage.Width = 816.00;
                fixedPage.Height = 1056.00;
            }

            TextBlock tbkpageno = new TextBlock();
            tbkpageno.Height = 22;
            // This label reads the static counters, so it shows "2/3" while Print is building the
            // second of three pages.
            tbkpageno.Text = string.Format("{0}/{1}", currentpage, pagenumbers);
            tbkpageno.TextAlignment = TextAlignment.Right;
            tbkpageno.Margin = new Thickness(0.0, 10, 40, 0.0);

            //Grid
            Grid grid = new Grid();
            grid.Width = pageWidth - 25.00;
            grid.Margin = new Thickness(10, 25, 10, 10);
            
            //Generate rows for the grid
            RowDefinition row1 = new RowDefinition();
            RowDefinition row2 = new RowDefinition();
            RowDefinition row3 = new RowDefinition();
            RowDefinition row4 = new RowDefinition();
            row1.Height = new GridLength(1, GridUnitType.Auto);
            // The item row gets gridHeight plus 48 units, which leaves room for the column header
            // and the grid's 10-unit top and bottom margins.
            row2.Height = new GridLength(gridHeight + 48);
            row3.Height = new GridLength(footerHeight);
            row4.Height = new GridLength(24);
            grid.RowDefinitions.Add(row1);
            grid.RowDefinitions.Add(row2);
            grid.RowDefinitions.Add(row3);
            grid.RowDefinitions.Add(row4);

            //Controls for grid
            Grid.SetRow(dataGr, 1);
            Grid.SetRow(tbkpageno, 3);
            grid.Children.Add(StackHeader());
            grid.Children.Add(dataGr);
            StackPanel footer = StackFooter();
            // StackFooter returns null on every page except the last, so footer row 2 stays empty
            // there.
            if (footer != null)
            {
                grid.Children.Add(footer);
            }
            grid.Children.Add(tbkpageno);
            fixedPage.Children.Add(grid);

            // The whole page layout, header included, is mirrored for right-to-left languages such
            // as Arabic.
            CultureInfo culture = new CultureInfo(Settings.Default.Language);
            if (culture.TextInfo.IsRightToLeft)
            {
                grid.FlowDirection = FlowDirection.RightToLeft;
            }

            return fixedPage;
        }

        /// <summary>
        /// Builds the logo, the company details, the quotation title, a separator and the
        /// customer/date block. It runs once per page, so the company table is queried once per
        /// page.
        /// </summary>
        public static StackPanel StackHeader()
        {
            StackPanel mHeader = new StackPanel();

            StackPanel mInfo = new StackPanel();
            mInfo.Orientation = Orientation.Horizontal;

            var query = "SELECT * FROM tblcompany;";
            DataTable dt = DoSql.ExecuteReader(query);

            // The logo always comes from company row 1, whatever the default branch is, and this
            // row must exist for rowImage[0] to be read.
            DataRow[] rowImage = dt.Select("CoID = 1");

            StackPanel imagePanel = new StackPanel();
            imagePanel.Width = 100;
            imagePanel.Height = 100;
            Image imageName = new Image();
            imageName.Stretch = Stretch.Fill;
            imageName.StretchDirection = StretchDirection.Both;

            // A null database logo adds no image panel. A logo that fails to decode still adds the
            // 100x100 panel with an empty image, because LoadImage returns null.
            if (rowImage[0]["CoLogo"] != DBNull.Value)
            {
                byte[] imagedata = (byte[])rowImage[0]["CoLogo"];
                imageName.Source = LoadImage(imagedata);

                imagePanel.Children.Add(imageName);

                mInfo.Children.Add(imagePanel);
            }
            else
            {
                imageName.Width = 0;
            }

            // An empty setting falls back to branch 1. A non-numeric value makes int.Parse throw,
            // and there is no handler around the call here.
            int branch = !string.IsNullOrEmpty(Settings.Default.DefaultBranch) ? int.Parse(Settings.Default.DefaultBranch) : 1;
            DataRow[] rowBranch = dt.Select(string.Format("CoID = {0}", branch));

            StackPanel comppanel = new StackPanel();
            comppanel.Width = 400;
            comppanel.Margin = new Thickness(25, 0, 0, 0);

            TextBlock name = new TextBlock();
            name.FontWeight = FontWeights.Bold;
            name.FontSize = 14;
            name.Text = rowBranch[0]["CoName"].ToString();

            TextBlock address = new TextBlock();
            address.Text = rowBranch[0]["CoAddress"].ToString();

            TextBlock tel = new TextBlock();
            tel.Text = Strings.StrTel + ": " + rowBranch[0]["CoTel"].ToString();

            TextBlock cr = new TextBlock();
            cr.Text = Strings.StrCR + ": " + rowBranch[0]["CoCr"].ToString();

            TextBlock vatno = new TextBlock();
            vatno.Text = Strings.StrVatNo + ": " + rowBranch[0]["CoVAT"].ToString();

            TextBlock email = new TextBlock();
            email.Text = Strings.StrEmail + ": " + rowBranch[0]["CoEmail"].ToString();

            comppanel.Children.Add(name);
            comppanel.Children.Add(address);
            comppanel.Children.Add(tel);
            comppanel.Children.Add(cr);
            comppanel.Children.Add(vatno);
            comppanel.Children.Add(email);

            mInfo.Children.Add(comppanel);

            TextBlock title = new TextBlock();
            title.Text = Strings.StrQuotation;
            title.FontSize = 24;
            title.FontWeight = FontWeights.Bold;
            title.VerticalAlignment = VerticalAlignment.Center;
            title.TextAlignment = TextAlignment.Right;
            title.Margin = new Thickness(0, 0, 20, 0);

            mInfo.Children.Add(title);

            mHeader.Children.Add(mInfo);

            //Seperator
            Border border = new Border();
            border.Width = 750;
            border.BorderThickness = new Thickness(0.0, 0.0, 0.0, 2.0);
            border.BorderBrush = Brushes.Black;
            border.Margin = new Thickness(0, 10, 0, 10);
            border.Height = 1;
            mHeader.Children.Add(border);

            //Customer/date
            TextBlock customer = new TextBlock();
            customer.Margin = new Thickness(25, 5, 0, 25);
            customer.FontWeight = FontWeights.Bold;
            customer.Text = Strings.StrBillTo + ":";            
            if (!string.IsNullOrEmpty(Customer))
            {
                // A value like "Acme|Street 5" prints the second part on an indented second line.
                // Parts after the second are dropped.
                string[] customerdata = Customer.Split('|');
                customer.Text = customerdata.Length > 1 ? Strings.StrBillTo + ":\t\t" + customerdata[0] + "\n\t\t" + customerdata[1] : Strings.StrBillTo + ":\t\t" + customerdata[0];
            }
            // DateTime.ToString() formats with the thread's CurrentCulture. SetReceiptLanguage
            // changes only CurrentUICulture, so the date format is not switched.
            customer.Text += "\n" + Strings.StrDateTime + ":\t" + DateTime.Now.ToString();
            
            CultureInfo culture = new CultureInfo(Settings.Default.Language);
            if (culture.TextInfo.IsRightToLeft)
            {
                customer.FlowDirection = FlowDirection.RightToLeft;
            }

            mHeader.Children.Add(customer);

            Grid.SetRow(mHeader, 0);
            return mHeader;
        }

        /// <summary>
        /// Returns the totals and notes panel for the last page only, which it decides by comparing
        /// the static page counters.
        /// </summary>
        public static StackPanel StackFooter()
        {
            if (currentpage == pagenumbers)
            {
                StackPanel footer = new StackPanel();
                footer.Margin = new Thickness(25, 15, 10, 10);

                TextBlock netTotal = new TextBlock();
                netTotal.FontSize = 12;
                netTotal.LineHeight = 25;
                String currency = MainWindow.Currency;

                // Discount and tax get the currency prefix, while the net total is printed as
                // passed in Totals[2].
                netTotal.Text = Strings.StrDiscount + "\t\t" + currency + " " + Totals[0] + "\n" +
                    Strings.StrTax + "\t\t" + currency + " " + Totals[1] + "\n" +
                    Strings.StrNetTotal + "\t\t" + Totals[2];
                netTotal.FontWeight = FontWeights.Bold;
                footer.Children.Add(netTotal);
               
                // The notes heading and text are added only when Totals[3] has content.
                if (!string.IsNullOrEmpty(Totals[3]))
                {
                    TextBlock remarks = new TextBlock();
                    remarks.Text = "\n" + Strings.StrCustomerNotes + ":";
                    remarks.FontWeight = FontWeights.Bold;
                    footer.Children.Add(remarks);

                    TextBlock notes = new TextBlock();
                    notes.Text = "\n" + Totals[3];
                    notes.TextWrapping = TextWrapping.Wrap;
                    footer.Children.Add(notes);
                }

                Grid.SetRow(footer, 2);
                return footer;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes image bytes into a frozen BitmapImage, or returns null if decoding throws.
        /// </summary>
        private static BitmapImage LoadImage(byte[] imageData)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                using (MemoryStream mem = new MemoryStream(imageData))
                {
                    mem.Position = 0;
                    image.BeginInit();
                    image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad makes EndInit read the whole stream, so the image stays valid after
                    // the using block disposes the MemoryStream.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = null;
                    image.StreamSource = mem;
                    image.EndInit();
                }
                // Freezing makes the bitmap read-only, which lets it be shared and used off the
                // thread that created it.
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Switches the UI culture to the configured language so that resource strings and this
        /// window's Language follow it.
        /// </summary>
        public void SetReceiptLanguage()
        {
            CultureInfo culture = new CultureInfo(Settings.Default.Language);

            //set the thread language
            Thread.CurrentThread.CurrentUICulture = culture;

            // XmlLanguage takes the culture's IETF tag, for example "ar-SA", which WPF uses for
            // language-sensitive rendering.
            this.Language = XmlLanguage.GetLanguage(culture.IetfLanguageTag);

            // This replaces the native digits on this local culture object with ASCII 0 to 9.
            culture.NumberFormat.NativeDigits = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
        }
        
        /// <summary>
        /// This runs when the preview window closes, through the handler attached in Print, as well
        /// as when this window itself closes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Restore original language when window is closed
            Thread.CurrentThread.CurrentUICulture = _originalUICulture;
            // This resets only this window's flow direction. The preview grid's direction is set
            // per page in fixedPage.
            this.FlowDirection = FlowDirection.LeftToRight;
            base.OnClosed(e);
        }
    }
}
