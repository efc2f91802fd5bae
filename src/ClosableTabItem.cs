/*
 * Builds a tab header as a DockPanel that holds the given element and a TabCloseButton; clicking
 * that button removes this tab from its parent ItemsControl's Items.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValbeRio
{
    // TabItem that is closable with a close button on its header
    class ClosableTabItem : TabItem
    {
        public void SetHeader(UIElement header)
        {
            DockPanel panel = new DockPanel();
            panel.Children.Add(header);

            var closeButton = new TabCloseButton();
            closeButton.Click += new EventHandler(delegate
            {
                (Parent as ItemsControl).Items.Remove(this);
            });
            panel.Children.Add(closeButton);

            Header = panel;
        }
    }

}
