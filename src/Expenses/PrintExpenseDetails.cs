/*
 * Prints an expense report through PagedPreview at 30 item rows per page. Each page repeats the
 * header and the label and value lines, then shows its slice of dg. Only the last page adds the
 * item and cost totals, and every page ends with a page counter. All the properties must be set
 * before Main runs, since fPage reads each of them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ValbeRio.Expenses
{
    /// <summary>Prints an expense report: its fields (txtBlocks as labels, txtBoxes as values), its items from dg and the totals.</summary>
    class PrintExpenseDetails
    {
        public string header { get; set; }
        public string[] txtBlocks { get; set; }
        public string[] txtBoxes { get; set; }
        public DataGrid dg { get; set; }
        public string[] Totals { get; set; }

        public void Main(object sender, RoutedEventArgs e)
        {
            PagedPreview.Show(dg, 30, fPage);
        }

        private FixedPage fPage(IEnumerable<object> rows, int pageNo, int ttlPages)
        {
            FixedPage fp = PagedPreview.Paper();
            StackPanel page = new StackPanel { Margin = new Thickness(25), Width = fp.Width - 50, Background = Brushes.White };
            page.Children.Add(new TextBlock { Text = header, FontSize = 18, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 10) });
            // txtBlocks and txtBoxes are paired by index, so txtBoxes needs at least as many
            // entries as txtBlocks.
            for (int i = 0; i < txtBlocks.Length; i++)
                page.Children.Add(new TextBlock { Text = txtBlocks[i] + ": " + txtBoxes[i], TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) });
            page.Children.Add(PagedPreview.Copy(dg, rows));
            // The totals follow only the final page's rows: Totals[0] fills the item count line
            // and Totals[1] the cost line.
            if (pageNo == ttlPages)
            {
                page.Children.Add(new TextBlock { Text = $"Total Items: {Totals[0]}", FontSize = 13 });
                page.Children.Add(new TextBlock { Text = $"Total Cost: {Totals[1]}", FontSize = 13 });
            }
            // Shows the page counter as, for example, "2 / 3".
            page.Children.Add(new TextBlock { Text = $"{pageNo} / {ttlPages}", TextAlignment = TextAlignment.Right, FontSize = 13 });
            fp.Children.Add(page);
            return fp;
        }
    }
}
