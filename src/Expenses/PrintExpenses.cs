/*
 * Builds a print preview of expense rows. Main copies each DataRowView in dg into an Expenses
 * object and splits the rows into pages of 35. fPage lays out each page as a FixedPage with a
 * header, a read-only grid and a footer, and the FixedDocument is shown in a maximized window.
 * Callers set dg, header and Totals before calling Main, and MainWindow.PaperSize picks the page
 * size.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace ValbeRio.Expenses
{
    class PrintExpenses
    {
        public string header {  get; set; }
        public string[] Totals { get; set; }
        public DataGrid dg {  get; set; }
        /// <summary>
        /// Has an event-handler signature; sender and e are not read.
        /// </summary>
        public void Main(object sender, EventArgs e)
        {
            Window viewWindow = new Window();

            DocumentViewer preview = new DocumentViewer();
            preview.FitToHeight();

            viewWindow.Content = preview;
            // With no rows it returns before anything is shown, so the window and viewer created
            // above are discarded.
            if(dg.Items.Count<1) { return; }

            FixedDocument fd = new FixedDocument();

            Queue<Expenses> exSource = new Queue<Expenses>();

            foreach (DataRowView row in dg.Items)
            {
                exSource.Enqueue(new Expenses
                { 
                    ReportDate = row.Row["ReportDate"].ToString(),
                    ExpenseCode = row.Row["ExpenseCode"].ToString(),
                    Purpose = row.Row["BusinessPurpose"].ToString(),
                    Status = row.Row["Status"].ToString(),
                    Expense = Convert.ToDouble(row.Row["TotalExpenses"])
                });
            }

            List<Expenses> data = new List<Expenses>();

            // Example: 71 rows give Math.Ceiling(71 / 35.0) = 3 pages holding 35, 35 and 1 rows.
            // Dividing by 35.0 avoids integer division, which would give 2.
            int ttlPages = (int)Math.Ceiling(exSource.Count / 35.0);

            int pageNo = 1;

            for (int p = 0; p < ttlPages; p++)
            {
                // The list is reused for each page. Clearing it is safe because fPage copies each
                // row into new Expenses objects for its grid.
                data.Clear();
                for (int i = 0; i < 35; i++)
                {
                    // Guards the last page, where fewer than 35 rows remain in the queue.
                    if (exSource.Count > 0)
                        data.Add(exSource.Dequeue());
                }

                // PageContent takes the FixedPage as its child through IAddChild. Pages are added
                // in order, so the page numbers match their positions.
                PageContent pc = new PageContent();
                ((IAddChild)pc).AddChild(fPage(data, pageNo, ttlPages));
                fd.Pages.Add(pc);
                pageNo += 1;
            }

            // After the document is assigned, the template part PART_FindToolBarHost is collapsed,
            // hiding the viewer's find toolbar.
            preview.Document = fd;
            (preview.Template.FindName("PART_FindToolBarHost", preview) as ContentControl).Visibility = Visibility.Collapsed;

            viewWindow.WindowState = WindowState.Maximized;
            viewWindow.Show();
        }

        /// <summary>
        /// Builds one page for up to 35 rows; pageNo and ttlPages feed only the footer text.
        /// </summary>
        private FixedPage fPage(List<Expenses> data, int pageNo, int ttlPages)
        {
            FixedPage fp = new FixedPage();

            // Sizes are in device-independent units of 1/96 inch. A4 is 8.267 × 11.692 inches, and
            // Letter is 8.5 × 11 inches, which gives 816 × 1056. Any PaperSize other than "A4"
            // gets Letter.
            if (MainWindow.PaperSize == "A4")
            {
                fp.Width = 793.7;//8.267*96
                fp.Height = 1122.5;//11.692*96
            }
            else
            {
                fp.Width = 816; // Letter size
                fp.Height = 1056;
            }

            // The 25-unit margin on each side is why 50 is taken from both page dimensions, so the
            // grid fits inside the page.
            Grid mainContainer = new Grid()
            {
                Margin = new Thickness(25),
                HorizontalAlignment= HorizontalAlignment.Center,
                Width = fp.Width - 50,
                Height = fp.Height - 50,
                Background = Brushes.Transparent
            };
            RowDefinition r1 = new RowDefinition();
            RowDefinition r2 = new RowDefinition();
            RowDefinition r3 = new RowDefinition();

            r1.Height = new GridLength(70);
            r2.Height = new GridLength(1, GridUnitType.Star);
            r3.Height = new GridLength(80);

            mainContainer.RowDefinitions.Add(r1);
            mainContainer.RowDefinitions.Add(r2);
            mainContainer.RowDefinitions.Add(r3);

            StackPanel headerPanel = new StackPanel();
            List<TextBlock> heads = new List<TextBlock>();
            TextBlock txtHeader = new TextBlock()
            {
                Text = header,
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center
            };
            // The date printed is the time of rendering, not a value from the data.
            TextBlock txtSubHeader = new TextBlock()
            {
                Text = DateTime.Now.ToString("yyyy-MM-dd"),
                FontSize = 16,
                TextAlignment = TextAlignment.Center,
            };
            heads.Add(txtHeader);
            heads.Add(txtSubHeader);

            foreach (TextBlock tx in heads)
            {
                headerPanel.Children.Add(tx);
            }
            Grid.SetRow(headerPanel, 0);
            mainContainer.Children.Add(headerPanel);

          
            DataGrid dataGrid = new DataGrid()
            {
                AutoGenerateColumns = false,
                IsReadOnly = true
            };
            List<DataGridTextColumn> Columns = new List<DataGridTextColumn>();
            Columns.Add(new DataGridTextColumn() { Header = "SN", Binding = new Binding("SN"), Width = new DataGridLength(35) });
            Columns.Add(new DataGridTextColumn() { Header = "Report Date", Binding = new Binding("ReportDate"), Width = new DataGridLength(90) });
            Columns.Add(new DataGridTextColumn() { Header = "Expense Code", Binding = new Binding("ExpenseCode"), Width = new DataGridLength(120) });
            Columns.Add(new DataGridTextColumn() { Header = "Business Purpose", Binding = new Binding("Purpose"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            Columns.Add(new DataGridTextColumn() { Header = "Status", Binding = new Binding("Status"), Width = new DataGridLength(80) });
            Columns.Add(new DataGridTextColumn() { Header = "Expense", Binding = new Binding("Expense") { StringFormat = "N2" }, Width = new DataGridLength(80) });
           
            // The dictionary is loaded again for every page. Its DG_CellStyle key must exist, and
            // that style is applied to the Expense column at index 5.
            ResourceDictionary rd = (ResourceDictionary)Application.LoadComponent(new Uri("/Dictionaries/DataGridDictionary.xaml", UriKind.Relative));

            Columns[5].CellStyle = (Style)rd["DG_CellStyle"];
            
            for (int i = 0; i < Columns.Count; i++)
            {
                dataGrid.Columns.Add(Columns[i]);
            }

            // SN restarts at 1 on every page because count is local to this call. For example, the
            // 36th row prints as SN 1 on page 2.
            int count = 0;

            foreach (Expenses o in data)
            {
                count++;
                // N2 shows Expense with two decimals, for example 1234.5 as 1,234.50 under WPF's
                // default en-US language.
                dataGrid.Items.Add(new Expenses
                {
                    SN = count,
                    ReportDate = o.ReportDate,
                    ExpenseCode = o.ExpenseCode,
                    Purpose = o.Purpose,
                    Status = o.Status,
                    Expense = o.Expense
                });
            }

            Grid.SetRow(dataGrid, 1);
            mainContainer.Children.Add(dataGrid);

            Grid footerPanel = new Grid();
            ColumnDefinition c1 = new ColumnDefinition();
            ColumnDefinition c2 = new ColumnDefinition();

            c1.Width = new GridLength(1, GridUnitType.Star);
            c2.Width = new GridLength(1, GridUnitType.Star);

            footerPanel.ColumnDefinitions.Add(c1);
            footerPanel.ColumnDefinitions.Add(c2);

            Grid.SetRow(footerPanel, 2);

            mainContainer.Children.Add(footerPanel);

            StackPanel footerPanelLeft = new StackPanel();

            Grid.SetColumn(footerPanelLeft, 0);

            footerPanel.Children.Add(footerPanelLeft);
            // Totals must hold at least two entries. The same overall count and total repeat on
            // every page; they are not per-page sums.
            TextBlock txtTotalItems = new TextBlock()
            {
                Margin = new Thickness(0, 2, 0, 2),
                Text = $"Total Items: {Totals[0]}",
                FontSize = 13
            };
            footerPanelLeft.Children.Add(txtTotalItems);

            TextBlock txtTotalSales = new TextBlock()
            {
                Margin = new Thickness(0, 2, 0, 2),
                Text = $"Total Expense: {Totals[1]}",
                FontSize = 13
            };
            footerPanelLeft.Children.Add(txtTotalSales);

            StackPanel footerPanelRight = new StackPanel();

            Grid.SetColumn(footerPanelRight, 1);
            footerPanelRight.HorizontalAlignment = HorizontalAlignment.Right;
            footerPanelRight.VerticalAlignment = VerticalAlignment.Bottom;

            footerPanel.Children.Add(footerPanelRight);

            TextBlock txtPageNo = new TextBlock()
            {
                Margin = new Thickness(0, 2, 0, 2),
                Text = $"{pageNo} / {ttlPages}",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 13
            };

            footerPanelRight.Children.Add(txtPageNo);

            fp.Children.Add(mainContainer);

            return fp;
        }
    }


    /// <summary>
    /// Row shape used by both the queue and the printed grid; SN is set only on the copies fPage
    /// adds to its grid.
    /// </summary>
    public class Expenses
    {
        public int SN { get; set; }
        public string ReportDate { get; set; }
        public string ExpenseCode { get;set; }
        public string Purpose { get; set; }
        public string Status { get;set;}
        public double Expense{get;set;}
    }
}
