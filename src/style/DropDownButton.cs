using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace mdaTool.style
{
    /// <summary>
    /// A toggle button that drops its ContextMenu down below itself when checked, and unchecks
    /// again when the menu closes.
    /// </summary>
    public class DropDownButton : ToggleButton
    {
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (ContextMenu != null)
            {
                // The menu may be assigned after construction (object initializer or XAML property
                // element), so the Closed handler is attached here, once per menu.
                ContextMenu.Closed -= ContextMenu_Closed;
                ContextMenu.Closed += ContextMenu_Closed;
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            IsChecked = false;
        }
    }
}
