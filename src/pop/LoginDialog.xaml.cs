/*
 * Password gate shown before the main window. The typed password is compared with the stored
 * account password, decoded with the shared salt. Only a match creates, registers and shows the
 * main window, and then this dialog closes. A failed check reveals an error label that the next
 * keystroke hides again. The forgot-password link displays the stored encoded value for customer
 * care, and Cancel ends the whole application.
 */
using System.Windows;
using mdaTool.Properties;

namespace mdaTool.pop
{
    /// <summary>
    /// LoginDialog.xaml 的互動邏輯
    /// </summary>
    public partial class LoginDialog : Window
    {
        /// <summary>
        /// The salt of the stored account password and licence marker; every encode and decode of
        /// them uses this one value.
        /// </summary>
        internal const string PasswordSalt = "YOUR_PASSWORD_SALT";

        public LoginDialog()
        {
            this.InitializeComponent();
            this.DataContext = this;
        }

        private void PasswordBoxLogin_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Hides the error as soon as the text changes, so the label only ever refers to the
            // last failed attempt.
            this.LabelIncorrect.Visibility = Visibility.Collapsed;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = Settings.Default;

            string text = CultureHelper.Translate("Please_call_the_customer_care_and_provide_the_encoded_information_below_for_a_password_unlock") + ".";
            string content = settings.AccountPassword;
            Dialog d = new Dialog(true, CultureHelper.Translate("Forget_Password"), text, content, "OK");
            d.ShowDialog();
        }

        private void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = Settings.Default;
            if (this.PasswordBoxLogin.Password == Util.DecodeSaltedHash(settings.AccountPassword, PasswordSalt))
            {
                // Kept in Util.MainWindow, and shown before this dialog closes, so a window stays
                // open at every step of the switch.
                Util.MainWindow = new MainWindow();
                Util.MainWindow.InitNotifyIcon();
                Util.MainWindow.Show();
                this.Close();
            }
            else
            {
                this.LabelIncorrect.Visibility = Visibility.Visible;
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling here shuts down the application, not just this dialog, since no main
            // window exists yet.
            System.Windows.Application.Current.Shutdown();
        }
    }
}
