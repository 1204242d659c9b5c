/*
 * Opens a help window bound to itself as data context; its only handler, for the close button,
 * simply closes it.
 */
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// DirectCommandHelpDS.xaml
    /// </summary>
    public partial class DirectCommandHelpDS : Window
    {
        public DirectCommandHelpDS()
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
