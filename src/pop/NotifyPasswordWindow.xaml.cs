/*
 * Re-entry password prompt tied to an already running main window. It is kept alive and hidden
 * rather than closed after each use. A correct password, checked the same way as at login with the
 * salt from LoginDialog, asks that main window to show itself. Every exit path clears the password
 * box, so the next showing starts empty.
 */
using System.Windows;
using mdaTool.Properties;

namespace mdaTool.pop
{
    /// <summary>
    /// NotifyPasswordWindow.xaml 的互動邏輯
    /// </summary>
    public partial class NotifyPasswordWindow : Window
    {
        /// <summary>
        /// Main window that a correct password reveals through ShowMainWindow; it is never replaced
        /// after construction.
        /// </summary>
        private MainWindow main;

        public NotifyPasswordWindow(MainWindow w)
        {
            this.InitializeComponent();
            this.main = w;
            // The one prompt is shown again on every tray double-click, so the title-bar X hides it
            // like Cancel does.
            this.Closing += (sender, e) =>
            {
                e.Cancel = true;
                // ButtonCancel_Click never reads its event arguments, so passing null here is
                // harmless.
                ButtonCancel_Click(sender, null);
            };
        }

        private void PasswordBoxLogin_PasswordChanged(object sender, RoutedEventArgs e)
        {
            LabelIncorrect.Visibility = Visibility.Collapsed;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = Settings.Default;

            string text = CultureHelper.Translate("Please_call_the_customer_care_and_provide_the_encoded_information_below_for_a_password_unlock") + ".";
            string content = settings.AccountPassword;
            Dialog d = new Dialog(true, CultureHelper.Translate("Forget_Password"), text, content, "OK");
            // Topmost puts the unlock information above all non-topmost windows while it is open.
            d.Topmost = true;
            d.ShowDialog();

        }

        private void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = Settings.Default;
            if (PasswordBoxLogin.Password == Util.DecodeSaltedHash(settings.AccountPassword, LoginDialog.PasswordSalt))
            {
                this.main.ShowMainWindow();
                // Cleared before hiding so the reused window never shows the previous entry; a
                // failed attempt instead keeps the text and shows the error label.
                this.PasswordBoxLogin.Password = "";
                this.Hide();
            }
            else
            {
                LabelIncorrect.Visibility = Visibility.Visible;
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.PasswordBoxLogin.Password = "";
            this.Hide();
        }
    }
}
