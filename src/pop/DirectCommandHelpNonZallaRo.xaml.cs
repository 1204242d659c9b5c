/*
 * Opens a help window bound to itself as data context; its one handler, for the close button,
 * simply closes the window.
 */
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// DirectCommandHelpNonZallaRo.xaml
    /// </summary>
    public partial class DirectCommandHelpNonZallaRo : Window
    {
        public DirectCommandHelpNonZallaRo()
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
