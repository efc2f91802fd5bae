using System.Windows.Controls;

namespace ValbeRio.img
{
    /// <summary>
    /// Interaction logic for ButtonBack.xaml
    /// </summary>
    public partial class ButtonBack : Button
    {
        /// <summary>
        /// Loads the button's markup; it adds no behaviour of its own.
        /// </summary>
        public ButtonBack()
        {
            InitializeComponent();
        }

    }
}
