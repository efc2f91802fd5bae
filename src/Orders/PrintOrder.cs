/*
 * Prints the order list through PagedPreview at 35 rows per page. Each page carries the header,
 * today's date, its slice of dg's text columns and a page counter at the bottom.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ValbeRio.Orders
{
    /// <summary>Prints the order list: the header, the date and the text columns of dg, page by page, in a preview window.</summary>
    class PrintOrder
    {
        public string header { get; set; }
        public DataGrid dg { get; set; }

        public void Main(object sender, EventArgs e)
        {
            // An empty grid prints nothing, whereas PagedPreview on its own would still build one
            // empty page.
            if (dg.Items.Count < 1) { return; }
            PagedPreview.Show(dg, 35, fPage);
        }

        private FixedPage fPage(IEnumerable<object> rows, int pageNo, int ttlPages)
        {
            FixedPage fp = PagedPreview.Paper();
            StackPanel page = new StackPanel { Margin = new Thickness(25), Width = fp.Width - 50, Background = Brushes.White };
            page.Children.Add(new TextBlock { Text = header, FontSize = 18, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center });
            // This is the date the preview is built, not any order's date, and it is the same on
            // every page.
            page.Children.Add(new TextBlock { Text = DateTime.Now.ToString("yyyy-MM-dd"), FontSize = 16, TextAlignment = TextAlignment.Center });
            page.Children.Add(PagedPreview.Copy(dg, rows));
            page.Children.Add(new TextBlock { Text = $"{pageNo} / {ttlPages}", TextAlignment = TextAlignment.Right, FontSize = 13 });
            fp.Children.Add(page);
            return fp;
        }
    }
}
