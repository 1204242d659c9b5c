/*
 * Lets the user set, change or remove the account password kept in application settings, stored
 * through Util's salted-hash helpers with LoginDialog's salt. The constructor reads any stored
 * value into _currentPassword and enables the current-password box and remove button only when one
 * exists. PasswordBox_PasswordChanged gates the save button on matching new and confirm entries.
 * ButtonSave_Click checks the current entry against _currentPassword before writing, and
 * ButtonRemovePassword_Click hands _currentPassword to a RemovePassword dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.pop
{
    /// <summary>
    /// ChangePassword.xaml
    /// </summary>
    public partial class ChangePassword : Window
    {
        /// <summary>
        /// Empty string when no password is stored, so the disabled, still-empty current box
        /// matches it in ButtonSave_Click.
        /// </summary>
        private string _currentPassword;

        public ChangePassword()
        {
            InitializeComponent();
            DataContext = this;
            if (Properties.Settings.Default.AccountPassword != string.Empty)
            {
                _currentPassword = Util.DecodeSaltedHash(Properties.Settings.Default.AccountPassword, LoginDialog.PasswordSalt);
                PasswordBoxCurrent.IsEnabled = true;
                ButtonRemovePassword.IsEnabled = true;
            }
            else
            {
                _currentPassword = string.Empty;
                PasswordBoxCurrent.IsEnabled = false;
                ButtonRemovePassword.IsEnabled = false;
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Example: new "abc" and confirm "ab" give isSame false and isFill true, so the
            // mismatch label shows and save stays off; with confirm empty instead, isFill is false
            // and the label stays hidden.
            bool isSame = string.Compare(PasswordBoxNew.Password, PasswordBoxConfirm.Password) == 0;
            bool isNull = PasswordBoxNew.Password == string.Empty && PasswordBoxConfirm.Password == string.Empty;
            bool isFill = PasswordBoxNew.Password != string.Empty && PasswordBoxConfirm.Password != string.Empty;
            
            ButtonSave.IsEnabled = isSame && !isNull ? true : false;
            LabelNotMatch.Visibility = !isSame && isFill ? Visibility.Visible : Visibility.Hidden;
        }

        private void ButtonRemovePassword_Click(object sender, RoutedEventArgs e)
        {
            RemovePassword removePassword = new RemovePassword(_currentPassword);
            removePassword.ShowDialog();

            // Only this window's fields and controls are reset here; this method does not write
            // the settings value.
            if (removePassword.DialogResult == true)
            {
                _currentPassword = string.Empty;
                PasswordBoxCurrent.IsEnabled = false;
                ButtonRemovePassword.IsEnabled = false;
                Close();
            }
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Only the current box is checked here, because the new/confirm match was already
            // required to enable the save button.
            if (PasswordBoxCurrent.Password == _currentPassword)
            {
                Properties.Settings.Default.AccountPassword = Util.EncodeSaltedHash(PasswordBoxNew.Password, LoginDialog.PasswordSalt);
                Properties.Settings.Default.Save();
                Close();
            }
            else
            {
                Dialog dialog = new Dialog(CultureHelper.Translate("ChangePasswordIncorrectPasswordTitle"),
                                               CultureHelper.Translate("ChangePasswordIncorrectPasswordContent"));
                dialog.ShowDialog();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
