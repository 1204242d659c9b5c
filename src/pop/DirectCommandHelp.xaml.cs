/*
 * Opens a help window bound to itself as data context; its only handler, for the close button,
 * simply closes it.
 */
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// DirectCommandHelp.xaml
    /// </summary>
    public partial class DirectCommandHelp : Window
    {
        public DirectCommandHelp()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
