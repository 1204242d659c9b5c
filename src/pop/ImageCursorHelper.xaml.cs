/*
 * Builds a window with no background that shows images of the dragged tree items and moves it to
 * follow the mouse during a drag. The constructor clones the items and paints each clone onto a
 * rectangle through a VisualBrush. The caller then shows the window, calls SetImageCursorPosition
 * on each move and closes it with clearImageCursor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace mdaTool.pop
{
    /// <summary>
    /// ImageCursorHelper.xaml 的互動邏輯
    /// </summary>
    public partial class ImageCursorHelper : Window
    {
        /// <summary>
        /// The window sits 3 units right of and 30 units above the cursor: a cursor at (400, 300)
        /// puts the window's top-left corner at (403, 270).
        /// </summary>
        private int Xoffset = 3;
        private int Yoffset = -30;
        private double rectWidth = 197;
        private double rectHeight = 30;
        private double imageOpacity = 0.8;

        public ImageCursorHelper(TreeViewItem[] dragElements)
        {
            InitializeComponent();
            this.Background = null;
            CreateImageCursor(dragElements);
        }

        private void CreateImageCursor(TreeViewItem[] dragElements)
        {
            // The clones are painted rather than the originals. At least one element is needed,
            // because index 0 is read unconditionally.
            TreeViewItem[] cloneData = Clone.CloneMultiObject(dragElements);

            Rectangle rect = CreateRectangle(cloneData[0]);
            panel.Children.Add(rect);
           
            for (int i = 1; i < cloneData.Count(); i++)
            {
                rect = CreateRectangle(cloneData[i]);
                // Each later rectangle is shifted 5 units further right per index and has a top
                // margin of -25 against its height of 30. This pulls it up over the one before in
                // the panel's layout.
                rect.Margin = new Thickness(5 * i, -25, 0, 0);
                panel.Children.Add(rect);
            }

        }

        private Rectangle CreateRectangle(Visual dragElement)
        {

            return  new Rectangle
            {

                Width = rectWidth,
                Height = rectHeight,
                Opacity = imageOpacity,
                Fill = new VisualBrush(dragElement)
            };
        }

        public void ShowImageCursor()
        {
            this.Show();
        }

        public System.Windows.Point GetMousePosition()
        {
            // Reads the position from the WinForms cursor, so no WPF mouse event is needed.
            System.Drawing.Point point = System.Windows.Forms.Cursor.Position;
            Point pt = new Point(point.X,point.Y);
            return pt;
        }

        public void SetImageCursorPosition()
        {
            Point cursorPosition = GetMousePosition();
            this.Left = cursorPosition.X +Xoffset;
            this.Top = cursorPosition.Y + Yoffset;
        }

        public void clearImageCursor()
        {
            this.Close();
        }

    }
}
