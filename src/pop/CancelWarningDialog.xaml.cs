using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// Asks whether a running firmware update should be cancelled. It is built once and shown
    /// again as needed, so it only ever hides; the owner watches IsVisibleChanged and then checks
    /// the token source.
    /// </summary>
    public partial class CancelWarningDialog : Window
    {
        private readonly CancellationTokenSource _cancellationTokenSource;

        public CancelWarningDialog(CancellationTokenSource cts)
        {
            InitializeComponent();
            _cancellationTokenSource = cts;
            Title = CultureHelper.Translate("Cancel_Update_Title");
            TextBlock.Text = CultureHelper.Translate("FWUpdateCancelMsg_");
            YesButton.Content = CultureHelper.Translate("BtnYes");
            NoButton.Content = CultureHelper.Translate("BtnNo");
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            _cancellationTokenSource.Cancel();
            Hide();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing with the title-bar button counts as No.
            e.Cancel = true;
            Hide();
        }
    }
}
