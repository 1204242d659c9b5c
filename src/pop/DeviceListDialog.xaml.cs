/*
 * Shows a read-only list of either device names or color mode strings, one per line, titled with
 * the item count and a translated label.
 */
using System.Collections.Generic;
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// DeviceListDialog.xaml
    /// </summary>
    public partial class DeviceListDialog : Window
    {
        public DeviceListDialog(List<MainWindow.DeviceInformation> DeviceList)
        {
            InitializeComponent();
            DataContext = this;
            string deviceCount = string.Format("{0} {1}", DeviceList.Count, CultureHelper.Translate("DeviceText"));
            string deviceNameList = "";
            foreach(MainWindow.DeviceInformation info in DeviceList)
            {
                // The empty check avoids a leading newline: devices A and B give "A\nB", and a
                // first entry with an empty name leaves no blank line.
                deviceNameList = (deviceNameList == "") ? info.Name : deviceNameList + "\n" + info.Name;
            }

            Title = deviceCount;
            TextBlock.Text = deviceNameList;
        }

        public DeviceListDialog(List<string> colorModeList)
        {
            InitializeComponent();
            DataContext = this;
            // Same layout as the device constructor, e.g. three entries are titled "3 " plus the
            // translated ColorMode_ text.
            string filterCount = string.Format("{0} {1}", colorModeList.Count, CultureHelper.Translate("ColorMode_"));
            string filterList = "";
            foreach (string info in colorModeList)
            {
                filterList = (filterList == "") ? info : filterList + "\n" + info;
            }
            Title = filterCount;
            TextBlock.Text = filterList;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
