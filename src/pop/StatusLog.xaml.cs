/*
 * Shows the given text in its text box and closes when OK is clicked.
 */
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// Interaction logic for StatusLog.xaml
    /// </summary>
    public partial class StatusLog : Window
    {
        public StatusLog(string text)
        {
            InitializeComponent();
            DataContext = this;
            textBox.Text = text;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
