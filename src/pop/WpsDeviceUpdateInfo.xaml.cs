/*
 * Shows the details of a new device update in one of two layouts, chosen by which constructor is
 * called.
 */
using System.Windows;

namespace mdaTool.pop
{
    public partial class WpsDeviceUpdateInfo : Window
    {
        public WpsDeviceUpdateInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// In the single-version layout, the multi-device list and the partial-update section are
        /// hidden and the window is narrowed to 330. Size and description default to N/A.
        /// </summary>
        public WpsDeviceUpdateInfo(string version, string size = "N/A", string description = "N/A")
        {
            InitializeComponent();

            this.Title = CultureHelper.Translate("New_Device_Update_Info");
            this.MultiDevicesList.Visibility = Visibility.Collapsed;
            this.PartialDeviceUpdateInfo.Visibility = Visibility.Collapsed;

            this.Width = 330;

            NewVersion.Text = version;
            Size.Text = size;
            Description.Text = description;
        }

        /// <summary>
        /// The partial-update layout uses a wider window of 400, with the applicable device count
        /// as the expander header and the device names shown below it.
        /// </summary>
        public WpsDeviceUpdateInfo(string version, string applicableDeviceCount, string deviceList, string size = "N/A", string description = "N/A")
        {
            InitializeComponent();

            this.Width = 400;

            this.Title = CultureHelper.Translate("New_Device_Update_Info_partial_");
            NewVersion.Text = version;
            myExpander.Header = applicableDeviceCount;
            DeviceList.Text = deviceList;
            Size.Text = size;
            Description.Text = description;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
