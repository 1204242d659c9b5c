using System.Windows;
using mdaTool.pop;
using mdaTool.Properties;

namespace mdaTool
{
    /// <summary>
    /// The start: log and culture first, then the licence gate, the password login and the main window.
    /// Every exit calls Shutdown; closing the licence or login window by its X ends the program too,
    /// because the main window and its dialogs only hide and so stay open until Shutdown.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LogSystem.Init();
            CultureHelper.SetCulture(ConfigSetting.Default.CurrentLangue);
            if (Util.DecodeSaltedHash(Settings.Default.License, LoginDialog.PasswordSalt) != "123456789")
            {
                new licenseLogInDialog(ShowFirstWindow).Show();
            }
            else
            {
                ShowFirstWindow();
            }
        }

        private void ShowFirstWindow()
        {
            if (Settings.Default.AccountPassword != string.Empty)
            {
                new LoginDialog().Show();
                return;
            }
            Util.MainWindow = new MainWindow();
            Util.MainWindow.InitNotifyIcon();
            Util.MainWindow.Show();
        }
    }
}
