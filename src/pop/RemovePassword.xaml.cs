/*
 * Removes the account password after the user re-enters the current one, which the caller supplies
 * as the exact text to compare with. A match clears AccountPassword in the settings, saves them
 * and closes with DialogResult true, while Cancel closes with false.
 */
using System.Windows;
using mdaTool.Properties;

namespace mdaTool.pop
{
    /// <summary>
    /// RemovePassword.xaml 的互動邏輯
    /// </summary>
    public partial class RemovePassword : Window
    {
        private string _password;

        public RemovePassword(string password)
        {
            this.InitializeComponent();
            this.DataContext = this;
            this._password = password;
        }

        private void PasswordBoxRemove_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Proceed stays disabled while the box is empty, so an empty entry never reaches the
            // comparison.
            ButtonProceed.IsEnabled = PasswordBoxRemove.Password == string.Empty ? false : true;
        }

        private void ButtonProceed_Click(object sender, RoutedEventArgs e)
        {

            if (PasswordBoxRemove.Password == this._password)
            {
                Settings.Default.AccountPassword = string.Empty;
                Settings.Default.Save();
                // Setting DialogResult on a window opened with ShowDialog also closes it. On a
                // mismatch the window stays open for another try after the error dialog.
                this.DialogResult = true;
            }
            else
            {
                Dialog d = new Dialog(CultureHelper.Translate("Title_Incorrect_password"),
                    CultureHelper.Translate("The_current_password_entered_is_not_correct") + $".\n" +
                    CultureHelper.Translate("Please_try_again_and_enter_the_correct_one") + ".");
                d.ShowDialog();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
