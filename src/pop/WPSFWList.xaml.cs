/*
 * Lists WPS devices and lets the user start a receiver firmware update for each device. The
 * constructor copies the given devices into a new collection ordered by OtaVersion, so later
 * changes to the caller's collection do not appear here. Each row's buttons find their device
 * through their DataContext. Open and close toggle the device's IsExpand flag, and update sends
 * the OTA command to every receiver of that device.
 */
using mdaTool.actionbar;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.pop
{
    /// <summary>
    /// Interaction logic for WPSFWList.xaml
    /// </summary>
    public partial class WPSFWList : Window
    {
        public ObservableCollection<WPSDeviceInfo> WpsDeviceList { get; }

        public WPSFWList(ObservableCollection<WPSDeviceInfo> wpsDeviceList)
        {
            InitializeComponent();
            DataContext = this;

            this.WpsDeviceList = new ObservableCollection<WPSDeviceInfo>(wpsDeviceList.OrderBy(rx => rx.OtaVersion));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The clicked button is relabelled and disabled first so it cannot be pressed again.
        /// Commands then go to the receivers one at a time, and each response is awaited and
        /// written to the status log under the receiver's name.
        /// </summary>
        private async void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            WPSDeviceInfo wpsDevice = bt.DataContext as WPSDeviceInfo;
            bt.Content = CultureHelper.Translate("Updating");
            bt.IsEnabled = false;

            foreach (var rx in wpsDevice.RxIPs)
            {
                string rxName = rx.Key;
                string rxIP = rx.Value;

                Util.WriteStatusLog(await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_WPS_RXOTAUPDATE_CMD, rxIP), "Rx FW Update", rxName);
                Util.Log("Send Rx fw update command to " + rxIP);
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Button close = sender as Button;

            WPSDeviceInfo deviceInfo = close.DataContext as WPSDeviceInfo;
            deviceInfo.IsExpand = false;
        }

        private void ButtonOpen_Click(object sender, RoutedEventArgs e)
        {
            Button open = sender as Button;

            WPSDeviceInfo deviceInfo = open.DataContext as WPSDeviceInfo;
            deviceInfo.IsExpand = true;
        }
    }
}
