using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace ValbeRio.Orders
{
    /// <summary>Prints the order list: the header, the date and the text columns of dg, page by page, in a preview window.</summary>
    class PrintOrder
    {
        private const int RowsPerPage = 35;
        public string header { get; set; }
        public DataGrid dg { get; set; }

        public void Main(object sender, EventArgs e)
        {
            if (dg.Items.Count < 1) { return; }
            List<object> rows = dg.Items.Cast<object>().ToList();
            int ttlPages = (int)Math.Ceiling(rows.Count / (double)RowsPerPage);

            FixedDocument fd = new FixedDocument();
            for (int p = 0; p < ttlPages; p++)
            {
                PageContent pc = new PageContent();
                ((IAddChild)pc).AddChild(fPage(rows.Skip(p * RowsPerPage).Take(RowsPerPage), p + 1, ttlPages));
                fd.Pages.Add(pc);
            }

            DocumentViewer preview = new DocumentViewer { Document = fd };
            preview.FitToHeight();
            new Window { Content = preview, WindowState = WindowState.Maximized }.Show();
        }

        private FixedPage fPage(IEnumerable<object> rows, int pageNo, int ttlPages)
        {
            FixedPage fp = MainWindow.PaperSize == "A4"
                ? new FixedPage { Width = 793.7, Height = 1122.5 }
                : new FixedPage { Width = 816, Height = 1056 };

            StackPanel page = new StackPanel { Margin = new Thickness(25), Width = fp.Width - 50, Background = Brushes.White };
            page.Children.Add(new TextBlock { Text = header, FontSize = 18, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center });
            page.Children.Add(new TextBlock { Text = DateTime.Now.ToString("yyyy-MM-dd"), FontSize = 16, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 10) });

            DataGrid dataGrid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, HeadersVisibility = DataGridHeadersVisibility.Column };
            foreach (DataGridTextColumn column in dg.Columns.OfType<DataGridTextColumn>())
                dataGrid.Columns.Add(new DataGridTextColumn { Header = column.Header, Binding = column.Binding });
            foreach (object row in rows)
                dataGrid.Items.Add(row);
            page.Children.Add(dataGrid);

            page.Children.Add(new TextBlock { Text = $"{pageNo} / {ttlPages}", TextAlignment = TextAlignment.Right, Margin = new Thickness(0, 10, 0, 0), FontSize = 13 });
            fp.Children.Add(page);
            return fp;
        }
    }
}
