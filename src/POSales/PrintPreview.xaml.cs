/*
 * A preview window whose viewer fits the content to its height once loaded.
 */
using System.Windows;

namespace ValbeRio
{
    public partial class PrintPreview : Window
    {
        public PrintPreview()
        {
            InitializeComponent();
            this.Loaded += (s, e) => Previewer.FitToHeight();
        }
    }
}
