using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace mdaTool
{
    public static class Clone
    {
        /// <summary>
        /// Makes stand-alone copies of the given tree items (header and tag only, no children) so
        /// they can be drawn elsewhere, e.g. as the drag cursor image. The header goes through a
        /// XamlWriter/XamlReader round trip, so an element header is copied and not moved.
        /// </summary>
        public static TreeViewItem[] CloneMultiObject(TreeViewItem[] items)
        {
            TreeViewItem[] clones = new TreeViewItem[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                TreeViewItem clone = new TreeViewItem
                {
                    Header = XamlReader.Parse(XamlWriter.Save(items[i].Header)),
                    HeaderTemplate = items[i].HeaderTemplate,
                    Tag = items[i].Tag
                };
                // A copy outside any window has no layout, and a VisualBrush of it would be empty.
                clone.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                clone.Arrange(new Rect(clone.DesiredSize));
                clones[i] = clone;
            }

            return clones;
        }
    }
}
