/*
 * Paginates a WPF DataGrid for printing: Print splits the grid's items into pages sized from the
 * printable height, builds a fresh styled DataGrid for each page, and wraps each one in a
 * FixedPage with copies of the header and footer plus a page counter. The pages go into one
 * FixedDocument, which is written to the dialog's print queue through an XpsDocumentWriter. Print
 * fills the static height and page-count fields before it calls fixedPage, which reads them for
 * its row heights and its "n/total" label, so fixedPage only gives correct output from inside
 * Print's loop. XamlClone duplicates an element by writing it to XAML and reading it back.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO;
using System.Windows.Documents.Serialization;
using System.Windows.Markup;
using System.Printing;

namespace ValbeRio.Admin
{
    static class PrintPerformance
    {
        /// <summary>
        /// Header and footer heights and the page counters are static so that fixedPage can read
        /// the values Print computed; Print resets them on each call.
        /// </summary>
        private static double headerHeight = 0;
        private static double footerHeight = 0;
        private static int currentpage = 1;
        private static int pagenumbers = 1;


        public static void Print(FrameworkElement header, DataGrid grid, FrameworkElement footer, PrintDialog printDialog)
        {
            //get the max height of header and footer and minus from the whole page
            headerHeight = header != null ? header.Height : 0;
            footerHeight = footer != null ? footer.Height : 0;
            // Index of the next source item. It runs across all pages and keeps rising past the
            // item count on the last page.
            int gridcount = 0;
            // Page numbering restarts at 1 for every print job. Rows per page come next: 180 units
            // are held back beyond the header and footer, and each row takes 22, matching
            // RowHeight; e.g. printable height 1056, header 100 and footer 50 give ceil(726/22) =
            // 33 rows.
            currentpage = 1;
            //get the max numbers of rows per page
            var maxrows = Math.Ceiling((printDialog.PrintableAreaHeight - headerHeight - footerHeight - 180) / 22);
            //get the total numbers of page
            pagenumbers = (int)Math.Ceiling(grid.Items.Count / maxrows);
            // Page count is items divided by rows per page, rounded up, e.g. 70 items at 33 rows
            // gives 3 pages; an empty grid gives 0, which is raised to 1 so one page with header,
            // footer and an empty table is still printed.
            if (pagenumbers < 1)
            {
                pagenumbers = 1;
            }
            //creat print document
            FixedDocument document = new FixedDocument();
            //every page will duplicate the grid in the Print()
            for (int pagecount = 0; pagecount < pagenumbers; pagecount++)
            {
                //clone the DataGrid and set the height and binding
                DataGrid cloneGrid = new DataGrid();
                // Each page gets its own new DataGrid because one element can sit in only one
                // page's tree; its width is the printable width less 50.
                cloneGrid.Width = printDialog.PrintableAreaWidth - 50;
                cloneGrid.Margin = new Thickness(0, 10, 0, 10);
                cloneGrid.BorderBrush = Brushes.Black;
                cloneGrid.Background = Brushes.White;
                cloneGrid.BorderThickness = new Thickness(1, 1, 1, 1);
                cloneGrid.HorizontalAlignment = HorizontalAlignment.Center;
                cloneGrid.AutoGenerateColumns = false;
                cloneGrid.AlternatingRowBackground = Brushes.WhiteSmoke;
                cloneGrid.AlternationCount = 2;
                // RowHeight 22 must match the divisor used for maxrows, or the rows would not fit
                // the computed page space.
                cloneGrid.RowHeight = 22;
                cloneGrid.RowHeaderWidth = 0;
                cloneGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                cloneGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                //set header style
                Style styleHeader = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
                styleHeader.Setters.Add(new Setter(Control.FontSizeProperty, 12.0));
                styleHeader.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left));
                styleHeader.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0.5, 0, 2)));
                styleHeader.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.WhiteSmoke));
                styleHeader.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Black));
                styleHeader.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
                styleHeader.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(2, 0, 0, 0)));
                cloneGrid.ColumnHeaderStyle = styleHeader;

                Style rowStyle = new Style(typeof(DataGridRow));
                rowStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.White));
                rowStyle.Setters.Add(new Setter(Control.FontSizeProperty, 11.0));
                rowStyle.Setters.Add(new Setter(FrameworkElement.HeightProperty, 22.0));
                cloneGrid.RowStyle = rowStyle;

                //clone the DataGrid with its header and binding
                foreach (DataGridTextColumn item in grid.Columns)
                {
                    // Every source column is cast to DataGridTextColumn, so a grid with another
                    // column type throws InvalidCastException here, outside the printing try
                    // block. The header and Binding are reused so the copy shows the same values,
                    // and the width keeps each column's share of the on-screen grid, e.g. 200 of
                    // 800 on a printable width of 816 gives 204 − 10 = 194.
                    cloneGrid.Columns.Add(new DataGridTextColumn()
                    {
                        Header = item.Header,
                        Binding = item.Binding,
                        Width = (item.ActualWidth / grid.ActualWidth * printDialog.PrintableAreaWidth) - 10
                    });
                }

                //add items to the cloned datagrid item
                for (int rowcount = 0; rowcount < maxrows; rowcount++)
                {
                    // Pages take consecutive slices: with 33 rows per page, page 1 gets items
                    // 0–32, page 2 gets items 33–65, and the last page stops at the final item.
                    if (gridcount < grid.Items.Count)
                    {
                        cloneGrid.Items.Add(grid.Items[gridcount]);
                    }

                    gridcount++;
                }

                //add fixedpage to fixeddocument
                PageContent page = new PageContent();
                ((IAddChild)page).AddChild(fixedPage(header, cloneGrid, footer, printDialog));
                document.Pages.Add(page);
                // Incremented only after fixedPage has read it, so each page label shows its own
                // number.
                currentpage++;
            }

            // spooling result
            try
            {
                // Only spooling is inside the try block; failures while writing to the queue are
                // shown in a message box and are not rethrown.
                System.Printing.PrintQueue prntQueue = printDialog.PrintQueue;
                System.Windows.Xps.XpsDocumentWriter DocWriter = System.Printing.PrintQueue.CreateXpsDocumentWriter(prntQueue);
                DocWriter.Write(document, printDialog.PrintTicket);

            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Lays out one page as a four-row Grid inside a FixedPage of the printable size: the
        /// header at headerHeight, the data grid filling the remaining star-sized space, the footer
        /// at footerHeight, and a 24-unit row for the "current/total" label.
        /// </summary>
        private static FixedPage fixedPage(FrameworkElement header, DataGrid dataGr, FrameworkElement footer, PrintDialog printDialog)
        {
            FixedPage fx = new FixedPage() {Width = printDialog.PrintableAreaWidth, Height = printDialog.PrintableAreaHeight };

            //create page number
            TextBlock tblpagenumber = new TextBlock();
                    tblpagenumber.Height = 22;
                    tblpagenumber.Text = $"{currentpage}/{pagenumbers}";
                    tblpagenumber.TextAlignment = TextAlignment.Right;
                    tblpagenumber.Margin = new Thickness(0, 10, 40, 0);

            Grid main = new Grid();
            main.Width = printDialog.PrintableAreaWidth - 25;
            main.Margin = new Thickness(10, 25, 10, 25);
            RowDefinition rowHeader = new RowDefinition();
            RowDefinition rowbody = new RowDefinition();
            RowDefinition footerLine = new RowDefinition();
            RowDefinition pageNumber = new RowDefinition();
            rowHeader.Height = new GridLength(headerHeight);
            rowbody.Height = new GridLength(1, GridUnitType.Star);
            footerLine.Height = new GridLength(footerHeight);
            pageNumber.Height = new GridLength(24);

            main.RowDefinitions.Add(rowHeader);
            main.RowDefinitions.Add(rowbody);
            main.RowDefinitions.Add(footerLine);
            main.RowDefinitions.Add(pageNumber);

            //setting header grid
            if (header != null) Grid.SetRow(header, 0);
            // Grid.Row is set on the originals before they are cloned, so XamlWriter writes out
            // the attached value and the copies keep it.
            if (dataGr != null) Grid.SetRow(dataGr, 1);
            if (footer != null) Grid.SetRow(footer, 2);
            if (tblpagenumber != null) Grid.SetRow(tblpagenumber, 3);
            //add the header and footer from parameter
            if (header != null) main.Children.Add(header.XamlClone());
            // The header and footer are cloned for every page because each page needs its own
            // instance and the originals stay in their current parent; the per-page data grid is
            // already new and is added directly.
            if (dataGr != null) main.Children.Add(dataGr);
            if (footer != null) main.Children.Add(footer.XamlClone());
            //add page number
            main.Children.Add(tblpagenumber);
            fx.Children.Add(main);

            return fx;
        }

        /// <summary>
        /// Deep-copies an object by serializing it with XamlWriter into a memory stream, rewinding,
        /// and parsing it back with XamlReader. Returns null for null input or when the parsed
        /// object is not a T. XamlWriter.Save writes current property values, so bindings and event
        /// handlers are not carried over.
        /// </summary>
        public static T XamlClone<T>(this T original)
            where T : class
        {
            if (original == null)
            {
                return null;
            }

            object container;
            using (var memoryStream = new MemoryStream())
            {
                XamlWriter.Save(original, memoryStream);
                // The stream has to be rewound to its start, or XamlReader would begin reading at
                // the end, where nothing is left.
                memoryStream.Seek(0, SeekOrigin.Begin);
                container = XamlReader.Load(memoryStream);
            }

            return container as T;
        }
    }


}
