using System;
using System.Windows.Controls;

namespace ValbeRio
{
    /// <summary>The small close button on a ClosableTabItem's header; Click is a plain event.</summary>
    class TabCloseButton : Button
    {
        /// <summary>
        /// Hides Button.Click so handlers get plain EventArgs. base.OnClick still raises the routed
        /// Click first.
        /// </summary>
        public new event EventHandler Click;

        public TabCloseButton()
        {
            Content = "×";
            Padding = new System.Windows.Thickness(4, 0, 4, 0);
            Margin = new System.Windows.Thickness(6, 0, 0, 0);
            ToolTip = "Close";
        }

        protected override void OnClick()
        {
            base.OnClick();
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}
