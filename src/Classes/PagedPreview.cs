/*
 * Splits a DataGrid's current items into fixed-size pages, has a caller-supplied function build
 * each page from its slice of rows, and shows the resulting FixedDocument maximized in a
 * DocumentViewer. Paper supplies the blank page at the user's paper size and Copy rebuilds the
 * grid's text columns over one slice, so a page builder typically calls both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace ValbeRio
{
    /// <summary>Lays a grid's rows out page by page on the user's paper size and shows them in a preview window to print.</summary>
    static class PagedPreview
    {
        public static void Show(DataGrid dg, int rowsPerPage, Func<IEnumerable<object>, int, int, FixedPage> page)
        {
            List<object> rows = dg.Items.Cast<object>().ToList();
            // There is always at least one page, so an empty grid still gets one page for the
            // builder. For example, 31 rows at 30 per page give Ceiling(1.033) = 2 pages.
            int ttlPages = Math.Max(1, (int)Math.Ceiling(rows.Count / (double)rowsPerPage));
            FixedDocument fd = new FixedDocument();
            for (int p = 0; p < ttlPages; p++)
            {
                PageContent pc = new PageContent();
                ((IAddChild)pc).AddChild(page(rows.Skip(p * rowsPerPage).Take(rowsPerPage), p + 1, ttlPages));
                fd.Pages.Add(pc);
            }
            DocumentViewer preview = new DocumentViewer { Document = fd };
            preview.FitToHeight();
            new Window { Content = preview, WindowState = WindowState.Maximized }.Show();
        }

        /// <summary>
        /// Sizes are in WPF units of 1/96 inch: 210 by 297 mm for A4, and any other setting falls
        /// back to US Letter, 8.5 by 11 inches.
        /// </summary>
        public static FixedPage Paper() => MainWindow.PaperSize == "A4"
            ? new FixedPage { Width = 793.7, Height = 1122.5 }
            : new FixedPage { Width = 816, Height = 1056 };

        /// <summary>A grid with the text columns of dg, holding the given rows.</summary>
        public static DataGrid Copy(DataGrid dg, IEnumerable<object> rows)
        {
            DataGrid dataGrid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, HeadersVisibility = DataGridHeadersVisibility.Column, Margin = new Thickness(0, 10, 0, 10) };
            // Only text columns are copied, so template or checkbox columns are left out; each
            // copy reuses the source column's Binding, so a row shows the same values as in the
            // original grid.
            foreach (DataGridTextColumn column in dg.Columns.OfType<DataGridTextColumn>())
                dataGrid.Columns.Add(new DataGridTextColumn { Header = column.Header, Binding = column.Binding, Width = column.Width });
            foreach (object row in rows)
                dataGrid.Items.Add(row);
            return dataGrid;
        }
    }
}
