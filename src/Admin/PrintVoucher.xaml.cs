/*
 * Shows one refund voucher as a printable page in a document viewer. When the window loads,
 * company details and the logo are read from tblcompany. LoadVoucher then builds a panel with the
 * logo and company block, the voucher type as the title, twelve label/value lines from the
 * tblrefundvouchers row whose RefundVoucher matches the given code, and a barcode. That panel is
 * placed on a single FixedPage sized by MainWindow.PaperSize and shown through fDoc.
 * LoadCompanyData must run before LoadVoucher because the panel reads the fields it fills.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace ValbeRio.Admin
{
    /// <summary>
    /// Interaction logic for PrintVoucher.xaml
    /// </summary>
    public partial class PrintVoucher : Window
    {
        /// <summary>
        /// Company details filled by LoadCompanyData; they stay null when no company row is found.
        /// </summary>
        private string CoCR { get; set; }
        private string CoVAT { get; set; }
        private string CoName { get; set; }
        private string CoAddress { get; set; }
        private string CoTel { get; set; }
        private string CoEmail { get; set; }
        private string CoWebsite { get; set; }
        private byte[] CoLogo { get; set; }
        /// <summary>
        /// The voucher code is both the lookup key and the source of the barcode text; vouchertype
        /// becomes the page title.
        /// </summary>
        private readonly string voucher;
        private readonly string vouchertype;

        public PrintVoucher(string voucher, string vouchertype)
        {
            InitializeComponent();
            this.voucher = voucher;
            this.vouchertype = vouchertype;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCompanyData();
            FixedPage fixedPage = new FixedPage();
            // Page size follows MainWindow.PaperSize: "A4" gives 793.7 × 1122.5 and any other
            // value gives 816 × 1056. LoadVoucher uses the same test for its panel width.
            if (MainWindow.PaperSize == "A4")
            {
                fixedPage.Width = 793.7;
                fixedPage.Height = 1122.5;
            }
            else
            {
                fixedPage.Width = 816;
                fixedPage.Height = 1056;
            }

            fixedPage.Children.Add(LoadVoucher());

            PageContent page = new PageContent();
            page.Child = fixedPage;
            fDoc.Pages.Add(page);

            dv.Document = fDoc;
            (dv.Template.FindName("PART_FindToolBarHost", dv) as ContentControl).Visibility = Visibility.Collapsed;
        }

        private void LoadCompanyData()
        {
            // The company ID comes from the DefaultBranch setting and falls back to 1 when that
            // setting is null or empty; a non-numeric setting makes int.Parse throw
            // FormatException, which is not caught here.
            int CoID = (Properties.Settings.Default.DefaultBranch != "" && Properties.Settings.Default.DefaultBranch != null) ? int.Parse(Properties.Settings.Default.DefaultBranch) : 1;
            DataTable dt = DoSql.ExecuteReader($"SELECT * FROM tblcompany WHERE CoID = {CoID};");
            // If several rows came back, the last row's values would win; with no rows, the fields
            // remain null.
            foreach (DataRow row in dt.Rows)
            {
                CoCR = row["CoCR"].ToString();
                CoVAT = row["CoVAT"].ToString();
                CoName = row["CoName"].ToString();
                CoAddress = row["CoAddress"].ToString();
                CoTel = row["CoTel"].ToString();
                CoEmail = row["CoEmail"].ToString();
                CoWebsite = row["CoWebsite"].ToString();
            }

            // Loading Logo
            dt = DoSql.ExecuteReader("SELECT CoID, CoLogo FROM tblcompany WHERE CoID = 1;");
            // The logo is always read from company row 1, whichever branch was chosen above. A
            // missing row or a null logo column makes the index or the cast throw, and the empty
            // catch leaves CoLogo null, so the page is drawn without a logo.
            try
            {
                DataRow r = dt.Rows[0];
                if (r.Table.Rows.Count > 1 || r != null)
                {
                    CoLogo = (byte[])r["CoLogo"];
                }
            }
            catch (Exception)
            {
            }
            
        }

        private FrameworkElement LoadVoucher()
        {
            // Outer panel that holds the whole voucher; its width matches the page width for the
            // chosen paper size.
            StackPanel grid = new StackPanel();
                grid.HorizontalAlignment = HorizontalAlignment.Center;
                grid.Margin = new Thickness(25, 25, 25, 25);
            if (MainWindow.PaperSize == "A4")
            {
                grid.Width = 793.7;
            }
            else
            {
                grid.Width = 816;
            }

            StackPanel header = new StackPanel();
                header.Orientation = Orientation.Horizontal;
            Image image = new Image();
                image.Width = 200;
                image.Height = 100;
                image.Stretch = Stretch.Fill;
                image.StretchDirection = StretchDirection.Both;
                // LoadImage returns null for missing or undecodable bytes; in that case the image
                // is left out, and the company text block alone forms the header.
                if (LoadImage(CoLogo) != null)
                {
                    image.Source = LoadImage(CoLogo);
                    header.Children.Add(image);
                }
                else
                {
                    image.Width = 0;
                }
                
            StackPanel coInfo = new StackPanel();
            TextBlock tblock = new TextBlock();
            tblock.Margin = new Thickness(25, 1, 25, 1);
            tblock.Text = CoName;
            tblock.FontSize = 14;
            tblock.FontWeight = FontWeights.Bold;
            coInfo.Children.Add(tblock);

            tblock = new TextBlock();
            tblock.Margin = new Thickness(25, 1, 25, 5);
            tblock.Text = CoAddress + " Tel. " + CoTel;
            tblock.FontSize = 12;
            tblock.FontWeight = FontWeights.Bold;
            coInfo.Children.Add(tblock);

            // headers and values are parallel arrays walked by index i, so each line reads, for
            // example, "VAT No." followed by two tabs and the VAT number.
            string[] headers = new string[3] { "CR", "VAT No.", "Email" };
            string[] values = new string[3] { CoCR, CoVAT, CoEmail };
            
            int i = 0;
            foreach (var item in values)
            {
                TextBlock tb = new TextBlock();
                tb.Margin = new Thickness(25, 1, 25, 1);
                tb.Text = $"{headers[i]}\t\t{item}";
                tb.FontSize = 12;
                coInfo.Children.Add(tb);
                i++;
            }

            header.Children.Add(coInfo);

            // Adding Header to page
            grid.Children.Add(header);

            // Voucher Title
            var cTitle = new TextBlock()
            {
                Text = vouchertype,
                TextAlignment = TextAlignment.Center,
                FontSize = 22,
                TextDecorations = TextDecorations.Underline,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 25, 0, 10)
            };

            grid.Children.Add(cTitle);

            // Voucher Data structure
            string[] structure = { 
                "ID", "Date", "Customer Name", "Tel", "Voucher No.", "Amount", "Available Amount", "Related Invoice No.", "Status", "Created By", "Issued for Invoice No.", "Date of Use"
                };
            // strDB holds the column name for each caption in structure, matched by position
            // through j; both arrays must keep the same length and order.
            string[] strDB = { 
                "ID", "VoucherDate", "CustomerName", "Tel", "RefundVoucher", "RefundVoucherAmount", "AvlAmount", "InvoiceNo", "Status", "CreatedBy", "NewInvNo", "NewDate"
                };

            // Single quotes in the voucher code are doubled so the code stays inside the SQL
            // string literal. Only rows[0] is used, so a code with no matching row makes the
            // indexer throw when the first value is read.
            var rows = DoSql.ExecuteReader($"SELECT * FROM tblrefundvouchers WHERE RefundVoucher = '{voucher.Replace("'", "''")}';").Select();
            var items = new StackPanel();
                items.Margin = new Thickness(25, 20, 25, 0);
            int j = 0;
            foreach (var item in structure)
            {
                // voucher data to print
                var voucherd = new StackPanel();
                voucherd.Orientation = Orientation.Horizontal;

                // create header
                Label fieldName = new Label();
                fieldName.Content = item;
                fieldName.FontSize = 12;
                fieldName.Width = 160;
                fieldName.BorderBrush = Brushes.Transparent;
                fieldName.BorderThickness = new Thickness(0.5, 0.5, 0.5, 0.5);
                fieldName.Margin = new Thickness(0, 4, 0, 4);
                fieldName.HorizontalContentAlignment = HorizontalAlignment.Left;
                voucherd.Children.Add(fieldName);

                // create value
                Label fieldValue = new Label();
                fieldValue.Content = rows[0][strDB[j]];
                fieldValue.FontSize = 12;
                fieldValue.Width = 540;
                fieldValue.BorderBrush = Brushes.Black;
                fieldValue.BorderThickness = new Thickness(0.5, 0.5, 0.5, 0.5);
                fieldValue.HorizontalContentAlignment = HorizontalAlignment.Center;
                voucherd.Children.Add(fieldValue);

                // add both created items to panel
                items.Children.Add(voucherd);
                j++;
            }

            grid.Children.Add(items);

            // Voucher Barcode
            var voc = voucher.Split('-');
            // The barcode text is the third '-'-separated part of the voucher code wrapped in
            // asterisks, e.g. "A-B-123" gives "*123*"; a code with fewer than three parts throws
            // IndexOutOfRangeException. The drawing comes from the BarcodeTemplate resource, and
            // FindResource throws if that resource cannot be found.
            var barcode = new ContentPresenter()
            {
                Height = 75,
                Margin = new Thickness(25, 25, 0, 0),
                Content = $"*{voc[2]}*",
                ContentTemplate = (DataTemplate)FindResource("BarcodeTemplate")
            };
            grid.Children.Add(barcode);
            return grid;
        }

        /// <summary>
        /// Decodes stored image bytes into a frozen BitmapImage, or returns null for null, empty or
        /// undecodable data. OnLoad caching makes EndInit read the whole stream, so the
        /// MemoryStream can be disposed right after. Freeze makes the bitmap immutable and usable
        /// from other threads.
        /// </summary>
        private static BitmapImage LoadImage(byte[] imageData)
        {
            try
            {
                if (imageData == null || imageData.Length == 0) return null;
                var image = new BitmapImage();
                using (var mem = new MemoryStream(imageData))
                {
                    mem.Position = 0;
                    image.BeginInit();
                    image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = null;
                    image.StreamSource = mem;
                    image.EndInit();
                }
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
