/*
 * A general dialog window whose constructors choose which parts are used: a message, a text box
 * (editable or read-only), a single OK button, or left and right buttons. Left and right end a
 * modal ShowDialog call by setting DialogResult to true or false, while OK closes without setting
 * it. The input form adds a character counter, an optional ban on empty text, and a regular
 * expression that LeftButton_Click tests against each typed character before accepting.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.pop
{
    /// <summary>
    /// Dialog.xaml
    /// </summary>
    public partial class Dialog : Window
    {
        /// <summary>
        /// Regex pattern for forbidden characters; null or empty turns off the check in
        /// LeftButton_Click.
        /// </summary>
        private string _characterLimit = string.Empty;
        /// <summary>
        /// Stays false unless the input constructor sets it, so TextBox_TextChanged then disables
        /// the left button whenever the box becomes empty.
        /// </summary>
        private bool _allowTextEmpty;

        public Dialog(string title, string message)
        {
            InitializeComponent();
            Title = title;
            TextBlock.Text = message;
            TextBox.Visibility = Visibility.Collapsed;
            LeftButton.Visibility = Visibility.Collapsed;
            RightButton.Visibility = Visibility.Collapsed;
            OkButton.Visibility = Visibility.Visible;
            OkButton.Content = CultureHelper.Translate("BtnOK");
        }

        public Dialog(string title, string message, string btnContent)
        {
            InitializeComponent();
            Title = title;
            TextBlock.Text = message;
            TextBox.Visibility = Visibility.Collapsed;
            LeftButton.Visibility = Visibility.Collapsed;
            RightButton.Visibility = Visibility.Collapsed;
            OkButton.Visibility = Visibility.Visible;
            OkButton.Content = btnContent;
        }

        /// <summary>
        /// Shows just one of the two buttons, chosen by left, and sets the same content on both.
        /// </summary>
        public Dialog(string title, string message, bool left, string ButtonContent)
        {
            InitializeComponent();
            Title = title;
            TextBlock.Text = message;
            TextBox.Visibility = Visibility.Collapsed;
            LeftButton.Visibility = left ? Visibility.Visible : Visibility.Collapsed;
            RightButton.Visibility = left ? Visibility.Collapsed : Visibility.Visible;
            LeftButton.Content = ButtonContent;
            RightButton.Content = ButtonContent;
        }

        public Dialog(bool hasTextBlock, string title, string message, string editMessage, string buttonContent = "OK")
        {
            InitializeComponent();

            Title = title;
            TextBlock.Text = message;
            TextBlock.Visibility = hasTextBlock ? Visibility.Visible : Visibility.Collapsed;
            TextBox.Text = editMessage;
            TextBox.BorderThickness = new Thickness(0);
            // Read-only and borderless, so the text box shows selectable text rather than acting
            // as an input.
            TextBox.IsReadOnly = true;
            LeftButton.Visibility = Visibility.Collapsed;
            RightButton.Visibility = Visibility.Collapsed;
            OkButton.Visibility = Visibility.Visible;
            OkButton.Content = buttonContent;
        }

        public Dialog(string title, string message, string leftButtonContent, string rightButtonContent, bool hasTextBox = false)
        {
            InitializeComponent();

            Title = title;
            TextBlock.Text = message;
            TextBox.Visibility = hasTextBox ? Visibility.Visible : Visibility.Collapsed;
            LeftButton.Content = leftButtonContent;
            RightButton.Content = rightButtonContent;
        }

        public Dialog(string title, string message, string leftButtonContent, string rightButtonContent, int wordLimitation, bool allowTextEmpty, string characterLimit = null, bool hasTextBox = false)
        {
            InitializeComponent();

            Title = title;
            // The pattern's first and last characters are cut off for display, e.g. "[<>]" appends
            // "<>"; patterns shorter than two characters append nothing, which keeps the Substring
            // length from going negative.
            TextBlock.Text = message + (characterLimit == null || characterLimit.Length < 2 ? string.Empty : characterLimit.Substring(1, characterLimit.Length - 2));
            TextBox.Visibility = hasTextBox ? Visibility.Visible : Visibility.Collapsed;
            LeftButton.Content = leftButtonContent;
            RightButton.Content = rightButtonContent;
            TextBoxWordLimitation.Visibility = wordLimitation == 0 ? Visibility.Collapsed : Visibility.Visible;
            // A MaxLength of 0 means no limit in WPF, matching the hidden counter set just above.
            TextBox.MaxLength = wordLimitation;
            _characterLimit = characterLimit;
            TextBoxWordLimitation.Text = TextBox.Text.Length.ToString() + "/" + TextBox.MaxLength.ToString();
            _allowTextEmpty = allowTextEmpty;
        }

        public Dialog(string title, string message, string leftButtonContent, string rightButtonContent, bool hasTextBox, int leftButtonWidth, int righttButtonWidth = 100)
        {
            InitializeComponent();

            Title = title;
            TextBlock.Text = message;
            TextBox.Visibility = hasTextBox ? Visibility.Visible : Visibility.Collapsed;
            LeftButton.Width = leftButtonWidth;
            LeftButton.Content = leftButtonContent;
            RightButton.Content = rightButtonContent;
        }
        /// <summary>
        /// Closing without a DialogResult makes ShowDialog return false.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Each character is matched on its own, so the pattern only catches single forbidden
            // characters; the first match shows a warning and returns, leaving this dialog open
            // for correction.
            if (!string.IsNullOrEmpty(_characterLimit))
            {
                string inputText = TextBox.Text;
                for (int i = 0; i < inputText.Length; i++)
                {
                    if (Regex.IsMatch(inputText[i].ToString(), _characterLimit))
                    {
                        Dialog dialog = new Dialog(CultureHelper.Translate("Title_Warning"),
                                               CultureHelper.Translate("Input_Message_Include_Invalid_Character"));
                        dialog.ShowDialog();
                        return;
                    }
                }
            }
            // Setting DialogResult closes the dialog and becomes the return value of ShowDialog.
            DialogResult = true;
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_allowTextEmpty)
            {
                LeftButton.IsEnabled = TextBox.Text != "" ? true : false;
            }

            if (TextBox.MaxLength > 0)
            {
                // MaxLength only limits typing, so text set from code can be longer; the counter
                // is then capped, e.g. 25 characters against a limit of 20 shows "20/20".
                if (TextBox.Text.Length > TextBox.MaxLength)
                {
                    TextBoxWordLimitation.Text = TextBox.MaxLength.ToString() + "/" + TextBox.MaxLength.ToString();
                }
                else
                {
                    TextBoxWordLimitation.Text = TextBox.Text.Length.ToString() + "/" + TextBox.MaxLength.ToString();
                }
            }
        }
    }
}
