using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace mdaTool
{
    /// <summary>
    /// Ctrl/Shift multi-selection for a TreeView whose items are TreeViewItems. A plain click
    /// selects only the clicked item, Ctrl toggles it, and Shift selects the range from the last
    /// plain or Ctrl click in visual order. Selected items are highlighted with the system
    /// highlight colours.
    /// </summary>
    public class MultiSelectedManger
    {
        private readonly TreeView _tree;
        private readonly Func<UIElement, TreeViewItem> _findParent;
        private TreeViewItem _anchor;

        public List<TreeViewItem> SelectedItems { get; } = new List<TreeViewItem>();

        /// <summary>
        /// Set by every DoSelectAction. The caller's mouse-up handler reads it so that a click that
        /// already raised SelectedItemChanged is not handled twice, and then clears it.
        /// </summary>
        public bool IsSelectTrigger { get; set; }

        public MultiSelectedManger(TreeView tree, Func<UIElement, TreeViewItem> findParent)
        {
            _tree = tree;
            _findParent = findParent;
        }

        public void DoSelectAction(TreeViewItem item)
        {
            IsSelectTrigger = true;

            // Items deleted or moved away since the last action are dropped first.
            SelectedItems.Where(x => !IsInTree(x)).ToList().ForEach(Unselect);

            bool isShift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            bool isCtrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

            if (isShift && _anchor != null && IsInTree(_anchor))
            {
                List<TreeViewItem> visibleItems = GetVisibleItems(_tree.Items);
                int anchorIndex = visibleItems.IndexOf(_anchor);
                int itemIndex = visibleItems.IndexOf(item);
                if (anchorIndex >= 0 && itemIndex >= 0)
                {
                    ClearSelection();
                    for (int i = Math.Min(anchorIndex, itemIndex); i <= Math.Max(anchorIndex, itemIndex); i++)
                    {
                        Select(visibleItems[i]);
                    }

                    return;
                }
            }

            if (isCtrl)
            {
                // The last selected item stays, so the selection is never empty.
                if (!SelectedItems.Contains(item))
                {
                    Select(item);
                }
                else if (SelectedItems.Count > 1)
                {
                    Unselect(item);
                }
            }
            else
            {
                ClearSelection();
                Select(item);
            }

            _anchor = item;
        }

        private void Select(TreeViewItem item)
        {
            SelectedItems.Add(item);
            item.SetResourceReference(Control.BackgroundProperty, SystemColors.HighlightBrushKey);
            item.SetResourceReference(Control.ForegroundProperty, SystemColors.HighlightTextBrushKey);
        }

        private void Unselect(TreeViewItem item)
        {
            SelectedItems.Remove(item);
            item.ClearValue(Control.BackgroundProperty);
            item.ClearValue(Control.ForegroundProperty);
        }

        private void ClearSelection()
        {
            SelectedItems.ToList().ForEach(Unselect);
        }

        /// <summary>
        /// A top-level item sits in the tree's own Items; any other item still in the tree has a
        /// parent TreeViewItem.
        /// </summary>
        private bool IsInTree(TreeViewItem item)
        {
            return _tree.Items.Contains(item) || _findParent(item) != null;
        }

        /// <summary>
        /// The items a user can see, top to bottom: each item, then the children of expanded items.
        /// </summary>
        private static List<TreeViewItem> GetVisibleItems(ItemCollection items)
        {
            List<TreeViewItem> result = new List<TreeViewItem>();
            foreach (TreeViewItem item in items.OfType<TreeViewItem>())
            {
                result.Add(item);
                if (item.IsExpanded)
                {
                    result.AddRange(GetVisibleItems(item.Items));
                }
            }

            return result;
        }
    }
}
