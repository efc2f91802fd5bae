/*
 * Code-behind for a page that only loads its XAML.
 */
using System.Windows.Controls;

namespace ValbeRio
{
    public partial class EmptyPage : Page
    {
        public EmptyPage()
        {
            InitializeComponent();
        }
    }
}
