/*
 * Shows one saved custom command either read-only with a Send button or as an editable form with
 * Save and Help. It reports which button ended it through the window's Tag: "Send", "Save",
 * "Cancel", or the initial empty string when closed another way. The first two constructors open
 * in send mode. The third opens straight in edit mode, using command and port text supplied by the
 * caller instead of the stored ones. Save writes the edited name, command and port back into the
 * same SavedFunc object the caller passed in; every other outcome leaves it untouched. ZallaRo
 * commands hide the port and skip format checks.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace mdaTool.pop
{
    /// <summary>
    /// SavedFuncDialog.xaml 的互動邏輯
    /// </summary>
    public partial class SavedFuncDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The command being shown; its fields change only in ButtonSave_Click.
        /// </summary>
        SavedFunc _func = null;
        Visibility _menuButtonVisibility;
        /// <summary>
        /// Device type used only to choose the ZallaRo help window; only the two-argument
        /// constructor changes it from "projector".
        /// </summary>
        string _type = "projector";

        public SavedFuncDialog(SavedFunc func)
        {
            this.InitializeComponent();
            this.DataContext = this;
            this.Tag = "";
            _func = func;
            this.LabelNameContent.Content = func.Name;
            this.LabelPortContent.Content = func.Port;
            this.TextBoxName.Text = func.Name;
            this.TextBoxCommand.Text = func.Command;
            this.TextBoxPort.Text = func.Port.ToString();
            // ZallaRo commands carry no editable port, so the whole port row is collapsed.
            this.StackPanelPort.Visibility = func.IsZallaRo ? Visibility.Collapsed : Visibility.Visible;
            SetSendDialog();
        }

        public SavedFuncDialog(SavedFunc func, string deviceType)
        {
            this.InitializeComponent();
            this.DataContext = this;
            this.Tag = "";
            this._type = deviceType;
            _func = func;
            this.LabelNameContent.Content = func.Name;
            this.LabelPortContent.Content = func.Port;
            this.TextBoxName.Text = func.Name;
            this.TextBoxCommand.Text = func.Command;
            this.TextBoxPort.Text = func.Port.ToString();
            this.StackPanelPort.Visibility = func.IsZallaRo ? Visibility.Collapsed : Visibility.Visible;
            SetSendDialog();
        }

        public SavedFuncDialog(SavedFunc func, string command, string port)
        {
            this.InitializeComponent();
            this.DataContext = this;
            this.Tag = "";
            _func = func;
            this.LabelNameContent.Content = func.Name;
            this.LabelPortContent.Content = func.Port;
            this.TextBoxName.Text = func.Name;
            this.TextBoxCommand.Text = command;
            this.TextBoxPort.Text = port;
            this.StackPanelPort.Visibility = func.IsZallaRo ? Visibility.Collapsed : Visibility.Visible;
            SetEditDialog();
        }

        private void MenuEdit_Click(object sender, RoutedEventArgs e)
        {
            SetEditDialog();
        }

        private void MenuReset_Click(object sender, RoutedEventArgs e)
        {
            // Asks first only when the stored command, not the text boxes, has something to lose:
            // a non-empty command, or for non-ZallaRo a port other than the default 4352. For
            // example, a non-ZallaRo entry with an empty command and port 5000 still prompts,
            // while one with port 4352 goes straight to edit mode.
            if (_func.Command != "" || (!_func.IsZallaRo && _func.Port != 4352))
            {
                Dialog d = new Dialog(CultureHelper.Translate("Title_Data_lost"),
                    $"{CultureHelper.Translate("Data_lost_Text1")} \"{_func.Name}\" {CultureHelper.Translate("Data_lost_Text2")}" +
                    $"\n" +
                    $"\n" +
                    $"{CultureHelper.Translate("Data_lost_Text3")}",
                    CultureHelper.Translate("BtnYes"),
                    CultureHelper.Translate("BtnCancel"),
                    false);
                d.ShowDialog();
                if (d.DialogResult == true)
                {
                    this.TextBoxCommand.Text = "";
                    this.TextBoxPort.Text = 4352.ToString();
                }
                else
                {
                    // Declining leaves the dialog in its current mode with the text boxes
                    // unchanged.
                    return;
                }
            }

            // Reset only refills the form, and nothing is stored until Save. A func with FuncNum 3
            // gets the name "Saved Func. 3".
            SetEditDialog();
            this.TextBoxName.Text = $"Saved Func. {_func.FuncNum}";
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // For ZallaRo only a non-empty name is required; command and port are neither
            // validated nor coloured.
            if (this._func.IsZallaRo == true)
            {
                this.ButtonSave.IsEnabled = this.TextBoxName.Text != "" ? true : false;
                return;
            }
            // Invalid command or port text turns red. Save is enabled only when the name is
            // non-empty and both Util checks pass.
            this.TextBoxCommand.Foreground = Util.IsHexFormat(this.TextBoxCommand.Text) ? Brushes.Black : Brushes.Red;
            this.TextBoxPort.Foreground = Util.IsValidPort(this.TextBoxPort.Text) ? Brushes.Black : Brushes.Red;
            if (this.TextBoxName.Text != "" && Util.IsHexFormat(this.TextBoxCommand.Text) && Util.IsValidPort(this.TextBoxPort.Text))
                this.ButtonSave.IsEnabled = true;
            else
                this.ButtonSave.IsEnabled = false;
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            if (this._func.IsZallaRo == true)
            {
                // Any device type other than exactly "projector" gets the DS help window.
                if (this._type == "projector")
                {
                    DirectCommandHelp d = new DirectCommandHelp();
                    d.ShowDialog();
                }
                else
                {
                    DirectCommandHelpDS d = new DirectCommandHelpDS();
                    d.ShowDialog();
                }
                return;
            }
            DirectCommandHelpNonZallaRo d1 = new DirectCommandHelpNonZallaRo();
            d1.ShowDialog();
        }

        private void ButtonSend_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = "Send";
            this.Close();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = "Save";
            _func.Name = TextBoxName.Text;
            _func.Command = TextBoxCommand.Text;

            // If the port text does not parse as an int, the previous port is kept while name and
            // command are still updated.
            if (int.TryParse(TextBoxPort.Text, out int port))
                _func.Port = port;

            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = "Cancel";
            this.Close();
        }

        private void SetSendDialog()
        {
            this.Title = this._func.Name;
            this.MenuButtonVisibility = Visibility.Visible;
            this.LabelNameContent.Visibility = Visibility.Visible;
            this.LabelPortContent.Visibility = Visibility.Visible;
            // Hidden rather than Collapsed still reserves the text boxes' layout space while the
            // read-only labels are shown.
            this.TextBoxName.Visibility = Visibility.Hidden;
            this.TextBoxPort.Visibility = Visibility.Hidden;
            this.TextBoxCommand.IsReadOnly = true;
            this.ButtonSend.Visibility = Visibility.Visible;
            this.ButtonSave.Visibility = Visibility.Hidden;
            this.ButtonHelp.Visibility = Visibility.Hidden;
        }

        private void SetEditDialog()
        {
            // The edit-mode title is the translated MenuEdit text, a space and the stored name,
            // which edits do not change until Save.
            this.Title = CultureHelper.Translate("MenuEdit") + " " + this._func.Name;
            this.MenuButtonVisibility = Visibility.Collapsed;
            this.LabelNameContent.Visibility = Visibility.Hidden;
            this.LabelPortContent.Visibility = Visibility.Hidden;
            this.TextBoxName.Visibility = Visibility.Visible;
            this.TextBoxPort.Visibility = Visibility.Visible;
            this.TextBoxCommand.IsReadOnly = false;
            this.ButtonSend.Visibility = Visibility.Hidden;
            this.ButtonSave.Visibility = Visibility.Visible;
            this.ButtonHelp.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Raises PropertyChanged on every set, so bindings against this window, whose DataContext
        /// is itself, pick up each mode switch.
        /// </summary>
        public Visibility MenuButtonVisibility
        {
            get
            {
                return _menuButtonVisibility;
            }
            set
            {
                _menuButtonVisibility = value;
                OnPropertyChanged("MenuButtonVisibility");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            // PropertyChanged is null when nothing has subscribed, so the event is raised only
            // when a listener exists.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
