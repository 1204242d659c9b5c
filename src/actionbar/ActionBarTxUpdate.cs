/*
 * Shows, for each selected receiver, the transmitters it reports and their firmware state, and
 * lets the user start a transmitter firmware update for one receiver or for all of them. GetTxList
 * asks each receiver for its transmitter MAC list and then for each transmitter's info. The
 * results fill two private caches: one row per transmitter, and one summary row per receiver built
 * from that receiver's transmitter rows. Only after every device has been polled are the caches
 * copied into the bound collections and the update buttons enabled or disabled. Update clicks
 * first ask the receiver whether it is already updating, then send the update command and log the
 * reply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using mdaTool.pop;
using static mdaTool.MainWindow;
using mdaTool.Properties;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

/// <summary>
/// RC: RxCast
/// RX: Receiver
/// TX: Transmitter
/// </summary>
namespace mdaTool.actionbar
{
    /// <summary>
    /// Marked to be stored as XML in application settings, so the list and its elements round-trip
    /// through that serializer by way of their public get/set properties.
    /// </summary>
    [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
    public class ScheduleSettings
    {
        /// <summary> This is LIST of the each switch on/off setting and delay time for general schedule. </summary>
        public List<ScheduleSetting> SettingList { get; set; }
    }

    /// <summary>
    /// Thr element of SettingList
    /// </summary>
    public class ScheduleSetting
    {
        /// <summary> Hash ID for getting schedule info from DB </summary>
        public string ScheduleHashId { get; set; }
        /// <summary> Disable or enable Switch on/off for general schedule </summary>
        public bool isEnabled { get; set; }
        /// <summary> Switch on / off for general schedule </summary>
        public bool isChecked { get; set; }
        /// <summary> This info is for showing Delay Time in UI and Sending commadn </summary>
        public ScheduleInfo Info { get; set; }
    }

    /// <summary>
    /// One-way converter that turns a bool into the label of the menu action that would flip it.
    /// </summary>
    public class MenuEnableConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a bool: true gives "Disable" and false gives "Enable". Any other
            // type makes the cast throw.
            return (bool)value ? "Disable" : "Enable";
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws, so this converter only works in one-way bindings.
            throw new NotImplementedException();
        }
        #endregion

    }

    public partial class ActionBarTxUpdate : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// The receivers this control was opened for. Fetching, the list dialog and update-all all
        /// walk this same list.
        /// </summary>
        private List<DeviceInformation> _selectedDevices;

        #region Notify
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property so that bindings to this control refresh.
        /// </summary>
        public void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Binding
        private string _title;
        /// <summary>
        /// Binding string _title
        /// </summary>
        public string Title
        {
            set { this._title = value; OnPropertyChanged("Title"); }
            get { return this._title; }
        }
        private int _txCount;
        /// <summary>
        /// Binding int TxConut
        /// </summary>
        public int TxConut
        {
            // The notification string matches the property's own spelling, so XAML bindings must
            // use TxConut as written.
            set { this._txCount = value; OnPropertyChanged("TxConut"); }
            get { return this._txCount; }
        }
        /// <summary>
        /// Filled while receivers are being polled, and kept apart from TxDeviceList so the bound
        /// grid is only swapped in once all devices have answered.
        /// </summary>
        ObservableCollection<TxDeviceInfo> _txDeviceCache { get; } = new ObservableCollection<TxDeviceInfo>();
        /// <summary>
        /// Bound to the transmitter grid. UpdateUIList refills it from _txDeviceCache.
        /// </summary>
        public ObservableCollection<TxDeviceInfo> TxDeviceList { get; } = new ObservableCollection<TxDeviceInfo>();
        ObservableCollection<TxFWUpdateInfo> _txFWUpdateCache { get; } = new ObservableCollection<TxFWUpdateInfo>();
        public ObservableCollection<TxFWUpdateInfo> TxFWUpdateList { get; } = new ObservableCollection<TxFWUpdateInfo>();
        #endregion
        public ActionBarTxUpdate(List<DeviceInformation> selectedDevices)
        {
            this.InitializeComponent();
            // Makes the control its own binding source, so XAML binds straight to Title, TxConut
            // and the two public lists.
            this.DataContext = this;

            this._selectedDevices = selectedDevices;
            // With one device the title is that device's name. With three it is "3" followed by
            // the translated "DeviceText".
            this.Title = selectedDevices.Count == 1 ? selectedDevices?.FirstOrDefault()?.Name : $"{selectedDevices.Count} {CultureHelper.Translate("DeviceText")}";

            // GetTxList is async void, so the constructor returns before any reply arrives and the
            // lists fill in later.
            GetTxList();
            InitOtaStatusDictionary();
            LoadColumnWidth();
        }

        /// <summary>
        /// Polls each selected receiver in turn, awaiting each one before the next. It adds
        /// transmitter rows first and then that receiver's summary row, because the summary is
        /// computed from the rows just added.
        /// </summary>
        private async void GetTxList()
        {
            foreach (DeviceInformation device in this._selectedDevices)
            {
                // Get Tx
                string reply = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_WPS_GETTXLIST_CMD, device.IP);
                // A null or empty reply adds no transmitter rows, but the receiver still gets a
                // summary row, which then reads "N/A".
                if (!string.IsNullOrEmpty(reply))
                {
                    // The reply is treated as a comma-separated list of transmitter MAC addresses.
                    string[] txMacList = reply.Split(',');
                    await GetTxInfo(device.IP, device.Name, txMacList);
                }
                // Keyed by the receiver's IP, so it sees exactly the transmitter rows added above
                // for this same IP.
                AddTxFWInfo(device.Name, device.IP);
            }

            // Runs only after every device has been polled, so the button state and grids reflect
            // all receivers at once.
            this.UpdateAllUpdateButton();
            this.UpdateUIList();
        }

        /// <summary>
        /// Asks the receiver at ip about each MAC in order and adds one row per MAC, using
        /// placeholder values when the reply is missing or malformed. The returned 0 carries no
        /// information.
        /// </summary>
        private async Task<int> GetTxInfo(string ip, string rxName, string[] txMacAddressList)
        {
            foreach (string mac in txMacAddressList)
            {
                var reply = await MdaCommand.Instance.AyncReadByCommand(Util.BenQWPSTxInfoCmd(mac), ip);
                if (!string.IsNullOrEmpty(reply))
                {
                    string[] txPresentingOtaInfo = reply.Split(',');
                    // Only a reply of exactly six comma fields is used. Field 0 is skipped, and
                    // fields 1 to 5 map to model, presenting flag, current version, available
                    // version and status code.
                    if (txPresentingOtaInfo.Length == 6)
                    {
                        this.AddTxInfo(macAddress: mac, 
                            modelName: txPresentingOtaInfo[1], 
                            isPresenting: txPresentingOtaInfo[2], 
                            currentVersion: txPresentingOtaInfo[3], 
                            otaVersion: txPresentingOtaInfo[4], 
                            otaStatus: txPresentingOtaInfo[5],
                            ip: ip,
                            rxName: rxName);

                    }
                    else
                    {
                        // Status "-1" maps to "None" in _otaStatusDictionary, so a malformed reply
                        // still yields a displayable row.
                        this.AddTxInfo(macAddress: mac,
                            modelName: "None",
                            isPresenting: "None",
                            currentVersion: "None",
                            otaVersion: "None",
                            otaStatus: "-1",
                            ip: ip,
                            rxName: rxName);
                    }
                }
                else
                {
                    this.AddTxInfo(macAddress: mac,
                        modelName: "None",
                        isPresenting: "None",
                        currentVersion: "None",
                        otaVersion: "None",
                        otaStatus: "-1",
                        ip: ip,
                        rxName: rxName);
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds one TxDeviceInfo from raw reply fields and appends it to the cache, unless that
        /// receiver already has a row for the MAC.
        /// </summary>
        private void AddTxInfo(string macAddress, string modelName, string isPresenting, string currentVersion, string otaVersion, string otaStatus, string ip, string rxName)
        {
            // Rows are deduplicated by receiver name plus MAC, so the same MAC under two different
            // receivers gives two rows.
            if (_txDeviceCache.Where(tx => tx.BelongToRxName == rxName && tx.MacAddress == macAddress).Count() > 0)
            {
                return;
            }

            TxDeviceInfo tx = new TxDeviceInfo()
            {
                TxName = modelName,
                MacAddress = macAddress,
                TxCurrentVersion = currentVersion,
                OTAStatus = this._otaStatusDictionary[otaStatus],
                OTAVersion = otaVersion,
                IsPresenting = isPresenting == "1" ? "yes" : "no",
                BelongToRxIP = ip,
                BelongToRxName = rxName
            };
            this._txDeviceCache.Add(tx);
        }

        /// <summary>
        /// Builds the per-receiver summary row from the cached transmitter rows that have this
        /// receiver's IP, and skips receivers that already have one.
        /// </summary>
        private void AddTxFWInfo(string name, string rxIP)
        {
            if (_txFWUpdateCache.Where(tx => tx.RxIP == rxIP).Count() > 0)
            {
                return;
            }
            IEnumerable<TxDeviceInfo> txs = _txDeviceCache.Where(tx => tx.BelongToRxIP == rxIP);
            // Max compares the version strings as strings. With no transmitters for this IP it
            // yields null.
            string otaVersion = txs.Max(x => x.OTAVersion);

            int txCount = txs.ToList().Count;
            int mostUpdatedCount = txs.Where(tx => tx.OTAStatus == "Most Updated").Count();
            int canUpdateCount = txs.Where(tx => tx.OTAStatus == "Can Update").Count();
            int updatingCount = txs.Where(tx => tx.OTAStatus == "Updating...").Count();

            string description = string.Empty;
            // Checked in priority order. If two transmitters are "Most Updated" and "Can Update",
            // the description is the highest version. If both are "Most Updated", it is the
            // translated Most_Updated. A mix of "Most Updated" and "Updating...", or zero
            // transmitters, gives "N/A".
            if (canUpdateCount > 0) // Buttons can update
            {
                description = otaVersion;
            }
            else if (txCount > 0 && mostUpdatedCount == txCount) // All buttons are the newest FW
            {
                description = CultureHelper.Translate("Most_Updated");
            }
            else if (txCount > 0 && updatingCount == txCount) // Updating...
            {
                description = CultureHelper.Translate("Updating");
            }
            else
            {
                description = "N/A";
            }

            // RowHeight gives 30 per transmitter, so three transmitters give 90 and the summary
            // row lines up with its rows in the transmitter grid. The update label is collapsed
            // only when the receiver can update and has exactly one transmitter.
            TxFWUpdateInfo tx = new TxFWUpdateInfo()
            {
                RxName = name,
                RxIP = rxIP,
                Description = description,
                OtaVersion = otaVersion,
                RowHeight = txCount * 30,
                CanUpdate = canUpdateCount > 0,
                ShowUpdateLabel = canUpdateCount > 0 && txCount == 1 ? Visibility.Collapsed : Visibility.Visible,
            };
            this._txFWUpdateCache.Add(tx);
        }

        /// <summary>
        /// Empties both caches and polls again. The bound lists keep their old contents until the
        /// new poll finishes and UpdateUIList runs.
        /// </summary>
        public void UpdateTxList()
        {
            this._txDeviceCache.Clear();
            this._txFWUpdateCache.Clear();
            this.GetTxList();
        }

        /// <summary>
        /// Both update-all buttons are enabled if at least one receiver row can update.
        /// </summary>
        private void UpdateAllUpdateButton()
        {
            int allCanUpdateCount = this._txFWUpdateCache.Where(rx => rx.CanUpdate).Count();
            Big_Button_AllTxUpdate.IsEnabled = allCanUpdateCount > 0;
            Small_Button_AllUpdate.IsEnabled = allCanUpdateCount > 0;
        }
        
        /// <summary>
        /// Copies the caches into the bound collections and sets the count from the transmitter
        /// rows that were copied.
        /// </summary>
        private void UpdateUIList()
        {
            this.TxDeviceList.Clear();
            foreach (TxDeviceInfo txDevice in this._txDeviceCache)
            {
                this.TxDeviceList.Add(txDevice);
            }

            this.TxFWUpdateList.Clear();
            foreach (TxFWUpdateInfo txDevice in this._txFWUpdateCache)
            {
                this.TxFWUpdateList.Add(txDevice);
            }
            this.TxConut = this.TxDeviceList.Count();
        }

        private void ButtonListDialog_Click(object sender, RoutedEventArgs e)
        {
            // Shows the selected receivers in a modal dialog.
            DeviceListDialog dialog = new DeviceListDialog(this._selectedDevices);
            dialog.ShowDialog();
        }

        /// <summary>
        /// Wide layout: the grid and the scroll area are widened to 600 and the big button panel is
        /// shown in place of the small one.
        /// </summary>
        public void SetBigPage()
        {
            BorderDatagrid.Width = 600;
            ScrollViewer_Update.Width = 600;
            this.Grid_Big_TxUpdate.Visibility = Visibility.Visible;
            this.Grid_Small_TxUpdate.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Narrow layout that mirrors SetBigPage at 340 wide, with the small panel shown instead.
        /// </summary>
        public void SetSmallPage()
        {
            BorderDatagrid.Width = 340;
            ScrollViewer_Update.Width = 340;
            this.Grid_Big_TxUpdate.Visibility = Visibility.Collapsed;
            this.Grid_Small_TxUpdate.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Per-receiver update. The clicked button's DataContext is its summary row, which supplies
        /// the receiver's IP and name.
        /// </summary>
        private async void ButtonFWUpdate_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            TxFWUpdateInfo update = button.DataContext as TxFWUpdateInfo;

            // Stops here if the receiver is busy or does not answer. The update command is sent
            // only after this check passes.
            if (!await CheckRxStatus(update.RxIP))
                return;

            var reply = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_WPS_UPDATEALLTX_CMD, update.RxIP);
            Util.WriteStatusLog(reply, "Rx button FW Update", update.RxName);
        }

        /// <summary>
        /// Tries every selected receiver, including ones with nothing to update. A busy receiver is
        /// skipped after its own dialog, and the loop goes on with the rest.
        /// </summary>
        private async void Button_UpdateAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (DeviceInformation device in _selectedDevices)
            {
                if (!await CheckRxStatus(device.IP))
                {
                    continue;
                }

                var reply = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_WPS_UPDATEALLTX_CMD, device.IP);
                Util.WriteStatusLog(reply, "Rx button FW Update", device.Name);
            }
        }

        /// <summary>
        /// Returns true only when the receiver answers with something other than "1" or "2". An
        /// empty or null reply returns false without a dialog, while "1" or "2" shows the busy
        /// dialog first.
        /// </summary>
        private async Task<bool> CheckRxStatus(string ip)
        {
            string updateStatusReply = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_WPS_RXUPDATINGSTATUS, ip);
            if (!string.IsNullOrEmpty(updateStatusReply))
            {
                if (updateStatusReply == "1" || updateStatusReply == "2")
                {
                    Dialog dialog = new Dialog(CultureHelper.Translate("Button_Update_Failed"), CultureHelper.Translate("Rx_is_Updating_Please_try_again"));
                    dialog.ShowDialog();
                    return false;
                }
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Maps the receiver's numeric status codes to the display strings that AddTxFWInfo later
        /// compares against. It is filled by InitOtaStatusDictionary, which must run once only,
        /// since adding the same key again throws.
        /// </summary>
        private Dictionary<string, string> _otaStatusDictionary = new Dictionary<string, string>();
        private void InitOtaStatusDictionary()
        {
            this._otaStatusDictionary.Add("-1", "None");
            this._otaStatusDictionary.Add("0", "Most Updated");
            this._otaStatusDictionary.Add("1", "Can Update");
            this._otaStatusDictionary.Add("2", "Updating...");
        }

        /// <summary>
        /// Creates the settings object on first use, copies each column's current width value into
        /// it, and persists it with Save.
        /// </summary>
        public void SaveColumnWidth()
        {
            Settings setting = Settings.Default;
            if (setting.WpsTxDataGridWidthSetting == null)
            {
                setting.WpsTxDataGridWidthSetting = new WpsTxDataGridWidthSetting();
            }
            setting.WpsTxDataGridWidthSetting.BelongToWidth = this.HeaderBelongTo.Width.Value;
            setting.WpsTxDataGridWidthSetting.MacAddressWidth = this.HeaderMacAddress.Width.Value;
            setting.WpsTxDataGridWidthSetting.ModelWidth = this.HeaderModel.Width.Value;
            setting.WpsTxDataGridWidthSetting.PresentingWidth = this.HeaderPresenting.Width.Value;
            setting.WpsTxDataGridWidthSetting.VersionWidth = this.HeaderVersion.Width.Value;
            setting.WpsTxDataGridWidthSetting.FWUpdateWidth = this.HeaderFWUpdate.Width.Value;
            setting.Save();
        }

        /// <summary>
        /// Leaves the XAML default widths when nothing has been saved yet. Otherwise it assigns
        /// each stored number back to its column.
        /// </summary>
        public void LoadColumnWidth()
        {
            Settings setting = Settings.Default;
            if (setting.WpsTxDataGridWidthSetting == null)
            {
                return;
            }
            this.HeaderBelongTo.Width = setting.WpsTxDataGridWidthSetting.BelongToWidth;
            this.HeaderMacAddress.Width = setting.WpsTxDataGridWidthSetting.MacAddressWidth;
            this.HeaderModel.Width = setting.WpsTxDataGridWidthSetting.ModelWidth;
            this.HeaderPresenting.Width = setting.WpsTxDataGridWidthSetting.PresentingWidth;
            this.HeaderVersion.Width = setting.WpsTxDataGridWidthSetting.VersionWidth;
            this.HeaderFWUpdate.Width = setting.WpsTxDataGridWidthSetting.FWUpdateWidth;
        }
    }

    /// <summary>
    /// One transmitter row in the grid. Each setter raises PropertyChanged with its property name,
    /// so bound cells update when a value is replaced.
    /// </summary>
    public class TxDeviceInfo : INotifyPropertyChanged
    {
        private string _txName = string.Empty;

        public string TxName
        {
            get { return _txName; }
            set { _txName = value; OnPropertyChanged("TxName"); }
        }
        private string _macAddress = string.Empty;

        public string MacAddress
        {
            get { return _macAddress; }
            set { _macAddress = value; OnPropertyChanged("MacAddress"); }
        }

        private string _txCurrentVersion = string.Empty;

        public string TxCurrentVersion
        {
            get { return _txCurrentVersion; }
            set { _txCurrentVersion = value; OnPropertyChanged("TxCurrentVersion"); }
        }
        private string _otaVersion = string.Empty;

        public string OTAVersion
        {
            get { return _otaVersion; }
            set { _otaVersion = value; OnPropertyChanged("OTAVersion"); }
        }
        private string _otaStatus = string.Empty;

        public string OTAStatus
        {
            get { return _otaStatus; }
            set { _otaStatus = value; OnPropertyChanged("OTAStatus"); }
        }
        private string _isPresenting;

        public string IsPresenting
        {
            get { return _isPresenting; }
            set { _isPresenting = value; OnPropertyChanged("IsPresenting"); }
        }
        private string _belongToRxIP;

        public string BelongToRxIP
        {
            get { return _belongToRxIP; }
            set { _belongToRxIP = value; OnPropertyChanged("BelongToRxIP"); }
        }

        private string _belongToRxName;

        public string BelongToRxName
        {
            get { return _belongToRxName; }
            set { _belongToRxName = value; OnPropertyChanged("BelongToRxName"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// One summary row per receiver, holding the update button state and description for all
    /// transmitters behind that receiver.
    /// </summary>
    public class TxFWUpdateInfo : INotifyPropertyChanged
    {
        private string _rxIP = string.Empty;
        public string RxIP
        {
            get { return _rxIP; }
            set { _rxIP = value; OnPropertyChanged("RxIP"); }
        }

        private string _rxName = string.Empty;
        public string RxName
        {
            get { return _rxName; }
            set { _rxName = value; OnPropertyChanged("RxName"); }
        }

        private string _description = string.Empty;
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        private int _rowHeight;
        public int RowHeight
        {
            get { return _rowHeight; }
            set { _rowHeight = value; OnPropertyChanged("RowHeight"); }
        }

        private string _otaVersion = string.Empty;
        public string OtaVersion
        {
            get { return _otaVersion; }
            set { _otaVersion = value; OnPropertyChanged("OtaVersion"); }
        }

        /// <summary>
        /// Computed on every read from OtaVersion, so a null or empty version shows "New Update".
        /// </summary>
        public string UpdataButtonTooltip
        {
            get
            {
                return string.IsNullOrEmpty(OtaVersion) ? "New Update" : "Update Buttons to " + OtaVersion;
            }
        }

        private bool _canUpdate;
        public bool CanUpdate
        {
            get { return _canUpdate; }
            set { _canUpdate = value; OnPropertyChanged("CanUpdate"); }
        }
        /// <summary>
        /// Derived from CanUpdate each time it is read rather than stored.
        /// </summary>
        public Visibility ShowUpdateButton
        {
            get
            {
                return CanUpdate ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        private Visibility _showUpdateLabel;
        public Visibility ShowUpdateLabel
        {
            get { return _showUpdateLabel; }
            set { _showUpdateLabel = value; OnPropertyChanged("ShowUpdateLabel"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// Holds the six grid column widths, serialized as XML into user settings by SaveColumnWidth
    /// and read back by LoadColumnWidth.
    /// </summary>
    [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
    public class WpsTxDataGridWidthSetting
    {
        public double BelongToWidth { get; set; }

        public double MacAddressWidth { get; set; }

        public double ModelWidth { get; set; }

        public double PresentingWidth { get; set; }

        public double VersionWidth { get; set; }

        public double FWUpdateWidth { get; set; }
    }

}
