/*
 * Asks the user to confirm a device update and shows the new and current versions with their
 * descriptions and sizes side by side. Pressing Update returns true through DialogResult.
 */
using System.Windows;

namespace mdaTool.pop
{
    public partial class WpsUpdateConfirmationDialog : Window
    {
        public WpsUpdateConfirmationDialog()
        {
            InitializeComponent();
        }

        public WpsUpdateConfirmationDialog(string newVersion, string currentVersion,
            string applicableDeviceCount = "", string deviceList = "",
            string newDescription = "N/A", string newSize = "N/A", string currentDescription = "N/A", string currentSize = "N/A")
        {
            InitializeComponent();
            NewVersion.Text = newVersion;
            NewDescription.Text = newDescription;
            NewSize.Text = newSize;
            CurrentVersion.Text = currentVersion;
            CurrentDescription.Text = currentDescription;
            CurrentSize.Text = currentSize;

            // When the applicable device count is null or empty, the device list is hidden and its
            // expander header and text are left unset.
            if (string.IsNullOrEmpty(applicableDeviceCount))
            {
                MultiDevicesList.Visibility = Visibility.Collapsed;
                return;
            }

            myExpander.Header = applicableDeviceCount;
            DeviceList.Text = deviceList;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            // When the window was opened with ShowDialog, setting DialogResult closes it and makes
            // that call return true.
            DialogResult = true;
        }
    }
}
