/*
 * Warns the user to check a named JSON file and shows only the OK button. Pressing OK removes that
 * name through Util.removeFromJSONLiest and closes the window.
 */
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// JSONDialog.xaml 的互動邏輯
    /// </summary>
    public partial class JSONDialog : Window
    {
        private string _json;
        public JSONDialog(string json)
        {
            InitializeComponent();
            this._json = json;
            this.Title = CultureHelper.Translate("Title_Warning");
            TextBlock.Text = CultureHelper.Translate("Please_check_whether_the") + " " + json + CultureHelper.Translate("json_exist_or_not");
            LeftButton.Visibility = Visibility.Collapsed;
            RightButton.Visibility = Visibility.Collapsed;
            OkButton.Visibility = Visibility.Visible;
            OkButton.Content = "OK";
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Util.removeFromJSONLiest(this._json);
            this.Close();
        }

        /// <summary>
        /// The hidden left and right buttons set DialogResult, which WPF accepts only when the
        /// window was opened with ShowDialog. Setting it also closes the window.
        /// </summary>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
