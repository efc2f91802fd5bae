using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace ValbeRio.Expenses
{
    /// <summary>Prints an expense report: its fields (txtBlocks as labels, txtBoxes as values), its items from dg and the totals.</summary>
    class PrintExpenseDetails
    {
        private const int RowsPerPage = 30;
        public string header { get; set; }
        public string[] txtBlocks { get; set; }
        public string[] txtBoxes { get; set; }
        public DataGrid dg { get; set; }
        public string[] Totals { get; set; }

        public void Main(object sender, RoutedEventArgs e)
        {
            List<object> rows = dg.Items.Cast<object>().ToList();
            int ttlPages = Math.Max(1, (int)Math.Ceiling(rows.Count / (double)RowsPerPage));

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
            page.Children.Add(new TextBlock { Text = header, FontSize = 18, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 10) });
            for (int i = 0; i < txtBlocks.Length; i++)
                page.Children.Add(new TextBlock { Text = txtBlocks[i] + ": " + txtBoxes[i], TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) });

            DataGrid dataGrid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, HeadersVisibility = DataGridHeadersVisibility.Column, Margin = new Thickness(0, 10, 0, 10) };
            foreach (DataGridTextColumn column in dg.Columns.OfType<DataGridTextColumn>())
                dataGrid.Columns.Add(new DataGridTextColumn { Header = column.Header, Binding = column.Binding, Width = column.Width });
            foreach (object row in rows)
                dataGrid.Items.Add(row);
            page.Children.Add(dataGrid);

            if (pageNo == ttlPages)
            {
                page.Children.Add(new TextBlock { Text = $"Total Items: {Totals[0]}", FontSize = 13 });
                page.Children.Add(new TextBlock { Text = $"Total Cost: {Totals[1]}", FontSize = 13 });
            }
            page.Children.Add(new TextBlock { Text = $"{pageNo} / {ttlPages}", TextAlignment = TextAlignment.Right, FontSize = 13 });
            fp.Children.Add(page);
            return fp;
        }
    }
}
