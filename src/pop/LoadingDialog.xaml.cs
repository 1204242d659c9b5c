/*
 * A window that only loads its XAML layout and adds no behavior of its own.
 */
using System.Windows;

namespace mdaTool.pop
{
    public partial class LoadingDialog : Window
    {
        public LoadingDialog()
        {
            InitializeComponent();
        }
    }

}
