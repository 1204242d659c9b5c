/*
 * Handles the device grid in the main window. When the selection changes, it copies selection into
 * each device's checkbox flag, opens or collapses the action bar, and rebuilds the Tx update,
 * information, control, upgrade and schedule panels for either one device or several. For a single
 * device it then starts ReadInfo. ReadInfo pings and queries the device, files error reports or
 * sends email alerts, and copies the node's values back onto SelectedDevice unless its token was
 * cancelled. The select-all checkbox uses dataGrid.Tag as a shared flag that makes the selection
 * handler return early while it changes many rows. The other members size the last column and save
 * column order and widths to Settings.
 */
using mdaTool.actionbar;
using mdaTool.factory;
using mdaTool.pop;
using mdaTool.Properties;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static mdaTool.Util;
using DataGridRow = System.Windows.Controls.DataGridRow;
using TreeViewItem = System.Windows.Controls.TreeViewItem;

namespace mdaTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region UI Call Back

        /// <summary>
        /// Runs on every selection change of dataGrid. selectedDeviceList is refreshed before the
        /// Tag check, so SelectedDevice matches the new selection even when the rest of the handler
        /// is skipped during select-all or clear. SaveWpsTxDatagridSettings runs first because the
        /// Tx update panel that holds those column widths may be replaced further down.
        /// </summary>
        private async void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveWpsTxDatagridSettings();
            selectedDeviceList = dataGrid.SelectedItems.OfType<DeviceInformation>().ToList();

            // onlyLCD is also true for an empty selection, because All over no items returns true.
            // It is passed to the shared schedule panel to tell an all-LCD selection from a mixed
            // one.
            var onlyLCD = selectedDeviceList.All(device => IsLCD(device.DeviceType));
            //when dataGrid load after automatically add device, AllClickButton status to be changed alone its device selection
            //BUG #275 [個人] 在add device時會發生click all會自動在最後一台device按下去。
            if (dataGrid.Tag.ToString() == "AllClick" || dataGrid.Tag.ToString() == "Clear")
            {
                return;
            }
            // Each row's checkbox flag is made to match its selection, and CheckAllCheckBox then
            // works out the header checkbox from those flags.
            foreach (var device in DeviceList)
            {
                device.IsChecked = device.IsSelected;
            }
            CheckAllCheckBox();
            if (selectedDeviceList.Count == 0)
            {
                // With nothing selected, the action bar collapses to zero width, its splitter is
                // disabled and the tab at index 0 is selected.
                actionSplitter.IsEnabled = false;
                ActionBarColumn.MinWidth = 0;
                ActionBarColumn.Width = new GridLength(0, GridUnitType.Star);
                // The grid column gets what remains. With a tree view column of 240 it becomes
                // 1040 - 240 - 0 = 800.
                DataGridColumn.Width = new GridLength(1040 - treeViewColumn.Width.Value - ActionBarColumn.Width.Value, GridUnitType.Star);
                ActionBarControl.SelectedIndex = 0;
            }
            else
            {
                // Auto Expend ActionBar
                if (ActionBarColumn.Width.Value == 0)
                {
                    // The action bar only widens, to 54, when it was fully collapsed, so a width
                    // the user already set is kept. With a tree view column of 240 the grid column
                    // gets 1040 - 240 - 54 = 746.
                    ActionBarColumn.MinWidth = 54;
                    ActionBarColumn.Width = new GridLength(54, GridUnitType.Star);
                    DataGridColumn.Width = new GridLength(1040 - treeViewColumn.Width.Value - ActionBarColumn.Width.Value, GridUnitType.Star);
                    actionButton.IsChecked = false;
                }

                if (selectedDeviceList.Count == 1)
                {
                    // ReadInfo registers a token source in _tokenSourceList and skips applying its
                    // results once that token is cancelled. CancelTokenList is called here before
                    // the new panel set and the new ReadInfo are built.
                    CancelTokenList();

                    // Tx Update
                    if (IsWPS(SelectedDevice.DeviceType))
                    {
                        // The Tx update tab exists only for WPS devices. Otherwise its content is
                        // set to null so no earlier panel stays attached.
                        var actionBarTxUpdate = new ActionBarTxUpdate(selectedDeviceList);
                        BorderTxUpdate.Child = actionBarTxUpdate;
                        TabTxUpdate.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        TabTxUpdate.Visibility = Visibility.Collapsed;
                        BorderTxUpdate.Child = null;
                    }

                    // Information
                    TabInformation.Visibility = Visibility.Visible;
                    // Empty strings for description, MAC address and device ID are shown as N/A. A
                    // null value passes through unchanged, since only "" is compared.
                    ActionBarInfo actionBarInfo = new ActionBarInfo
                    {
                        DeviceName = SelectedDevice.Name,
                        Model = GetPresentModel(SelectedDevice.Model),
                        Group = SelectedDevice.Group,
                        IPAddress = SelectedDevice.IP,
                        Description = SelectedDevice.Description == "" ? "N/A" : SelectedDevice.Description,
                        MACAddress = SelectedDevice.MacAddress == "" ? "N/A" : SelectedDevice.MacAddress,
                        DeviceID = SelectedDevice.DeviceID == "" ? "N/A" : SelectedDevice.DeviceID,
                        Type = SelectedDevice.DeviceType,
                    };
                    // Only a real brand is shown. The placeholder "Non-ZallaRo" leaves the Brand
                    // field at its default.
                    if (SelectedDevice.Brand != "Non-ZallaRo")
                    {
                        actionBarInfo.Brand = SelectedDevice.Brand;
                    }
                    BorderInfo.Child = actionBarInfo;


                    // Control
                    ActionBarControl actionBarControl = new ActionBarControl(selectedDeviceList);
                    // Dispose is called only on the outgoing control panel. The new one has
                    // already been built from the current selection just above.
                    if (BorderControl.Child != null)
                    {
                        (BorderControl.Child as ActionBarControl).Dispose();
                    }
                    BorderControl.Child = actionBarControl;

                    // An exact match on this brand literal picks the full single-device control
                    // layout. Every other brand, including the placeholder used for unknown
                    // brands, gets the other layout.
                    if (SelectedDevice.Brand == "ZallaRo")
                    {
                        actionBarControl.ShowZallaRoSingleSelect();
                    }
                    else
                    {
                        actionBarControl.ShowNonZallaRoSingleSelect();
                    }

                    // Upgrade
                    TabUpgrade.Visibility = IsLCD(SelectedDevice.DeviceType) ? Visibility.Collapsed : Visibility.Visible;
                    var actionBarUpgrade = new ActionBarUpgrade(selectedDeviceList);
                    BorderUpgrade.Child = actionBarUpgrade;

                    // Schedule
                    TabSchedule.Visibility = Visibility.Visible;
                    // Projectors, WPS and LCD devices share one schedule panel held in
                    // Util.ActionBarSchedule. It is created on first use and then reused, so each
                    // selection change reloads its settings and retargets it instead of building a
                    // new one.
                    if (IsProjector(SelectedDevice.DeviceType) || IsWPS(SelectedDevice.DeviceType) || IsLCD(SelectedDevice.DeviceType))
                    {
                        if (Util.ActionBarSchedule == null)
                        {
                            Util.ActionBarSchedule = new ActionBarSchedule();
                        }
                        Util.ActionBarSchedule.IsOnlyLCD = onlyLCD;
                        Util.ActionBarSchedule.ReLoadSetting(false);

                        ActionBarSchedule schedule = Util.ActionBarSchedule;
                        BorderSchedule.Child = schedule;
                        schedule.Label_Schedule_Title.Content = SelectedDevice.Name;
                        // The device-list button is hidden for a single device. The multi-device
                        // branch shows it.
                        schedule.ButtonScheduleDeviceList.Visibility = Visibility.Collapsed;
                        schedule.UpdateScheduleBySelectedDevice();
                    }
                    else if (IsMonitor(SelectedDevice.DeviceType))
                    {
                        // Monitors get a schedule tab only when their model reports the "On/Off
                        // Timer" function. Otherwise the tab is collapsed and no daily schedule
                        // panel is built.
                        bool scheduleSupport = MdaCommand.Instance.IsSupportFunctionName(SelectedDevice.Model, "On/Off Timer") ? true : false;
                        TabSchedule.Visibility = scheduleSupport ? Visibility.Visible : Visibility.Collapsed;

                        if (scheduleSupport)
                        {
                            // A fresh daily schedule panel is built on each selection, unlike the
                            // shared panel used for the other device types.
                            var schedule = new ActionBarDailySchedule(SelectedDevice.Name, SelectedDevice.Model, SelectedDevice.IP);
                            BorderSchedule.Child = schedule;

                            UpdateBigSmallPage();
                            try
                            {
                                // The device is queried only when an internet connection is
                                // reported. Otherwise no ping is sent and the panel keeps its
                                // initial state.
                                if (WebServerService.HasInternetConnected())
                                {
                                    var pingSenderObj = new Ping();
                                    // A ping with a 1500 ms timeout decides between loading
                                    // schedule data and showing the Data_is_not_available message.
                                    if ((await pingSenderObj.SendPingAsync(schedule.DeviceIP, 1500)).Status == IPStatus.Success)
                                    {
                                        schedule.LabelDeviceOff.Visibility = Visibility.Collapsed;

                                        // ScheduleList is first filled with ScheduleItemCount
                                        // default entries, so the per-slot loop below can write
                                        // into index rtcNo - 1.
                                        for (int i = 0; i < schedule.ScheduleItemCount; i++)
                                        {
                                            DailyScheduleInfo temp = new DailyScheduleInfo();
                                            schedule.InitializeDailyObject(temp);
                                            schedule.ScheduleList.Add(temp);
                                        }

                                        string year = "";
                                        string month = "";
                                        string day = "";
                                        string hour = "";
                                        string minute = "";
                                        // The five RTC fields are read one after another, each
                                        // awaited, and passed as strings to UpdateDateTime.
                                        year = await MdaCommand.Instance.GetCommand(schedule.DeviceModel, "RTC Year", schedule.DeviceIP, IPPort.TCP_ASCII);
                                        month = await MdaCommand.Instance.GetCommand(schedule.DeviceModel, "RTC Month", schedule.DeviceIP, IPPort.TCP_ASCII);
                                        day = await MdaCommand.Instance.GetCommand(schedule.DeviceModel, "RTC Day", schedule.DeviceIP, IPPort.TCP_ASCII);
                                        hour = await MdaCommand.Instance.GetCommand(schedule.DeviceModel, "RTC Hour", schedule.DeviceIP, IPPort.TCP_ASCII);
                                        minute = await MdaCommand.Instance.GetCommand(schedule.DeviceModel, "RTC Minute", schedule.DeviceIP, IPPort.TCP_ASCII);
                                        schedule.UpdateDateTime(year, month, day, hour, minute);

                                        for (int rtcNo = 1; rtcNo <= schedule.ScheduleItemCount; rtcNo++)
                                        {
                                            // The decimal text of rtcNo is parsed as hexadecimal.
                                            // Slots 1 to 9 become bytes 1 to 9, and a slot 10
                                            // would become 0x10 (16). A null or empty reply leaves
                                            // that slot's default entry as it was.
                                            var returnByte = await MdaCommand.Instance.GetRTCSchedule(schedule.DeviceModel, Convert.ToByte(rtcNo.ToString(), 16), schedule.DeviceIP);
                                            if (returnByte != null && returnByte.Length > 0)
                                            {
                                                schedule.UpdateScheduleInfoObj(returnByte, schedule.ScheduleList[rtcNo - 1]);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        schedule.LabelDeviceOff.Content = CultureHelper.Translate("Data_is_not_available");
                                        schedule.LabelDeviceOff.Visibility = Visibility.Visible;
                                        // When the ping fails, the list is emptied so no schedule
                                        // entries remain beside the not-available message.
                                        schedule.ScheduleList.Clear();
                                    }
                                }
                            }
                            catch
                            {
                                // Any exception during the ping or the queries is only logged. The
                                // panel stays as far as it had been filled.
                                Log("DMSDataGrid ActionBarDailySchedule Update Error");
                            }
                        }
                    }

                    // ReadInfo is async void, so it is started here and this handler finishes
                    // without waiting for the device queries.
                    UpdateBigSmallPage();
                    ReadInfo();
                }
                else if (selectedDeviceList.Count > 1)
                {
                    // For several devices the Information tab is hidden and the control panel
                    // switches to its multi-select layout.
                    CancelTokenList();

                    // Control
                    TabInformation.Visibility = Visibility.Collapsed;
                    ActionBarControl actionBarControl = new ActionBarControl(selectedDeviceList);
                    if (BorderControl.Child != null)
                    {
                        (BorderControl.Child as ActionBarControl).Dispose();
                    }
                    BorderControl.Child = actionBarControl;
                    actionBarControl.ShowMultiSelect();

                    // Upgrade
                    bool allAndroid = selectedDeviceList.All((device) => device.DeviceSubType == "Android");
                    bool allWindow = selectedDeviceList.All((device) => device.DeviceSubType == "Windows");
                    bool allWPS = selectedDeviceList.All((device) => IsWPS(device.DeviceType));
                    // Upgrade is offered when every selected device shares one of these traits:
                    // all Android, all Windows, all WPS, all projectors supporting firmware
                    // update, or none of them LCD.
                    bool allClassOneProjector = selectedDeviceList.All((device) => IsProjector(device.DeviceType) && MdaCommand.Instance.IsSupportFWUpdateFunction(device) == true);
                    bool allNoLCD = selectedDeviceList.All((device) => IsLCD(device.DeviceType) == false);
                    bool all = allAndroid || allWindow || allWPS || allClassOneProjector || allNoLCD;
                    TabUpgrade.Visibility = all ? Visibility.Visible : Visibility.Collapsed;
                    if (all)
                    {
                        var actionBarUpgrade = new ActionBarUpgrade(selectedDeviceList);
                        BorderUpgrade.Child = actionBarUpgrade;
                    }
                    else if (ActionBarControl.SelectedIndex == 2)
                    {
                        ActionBarControl.SelectedIndex = 1;
                    }

                    // Schedule
                    if (selectedDeviceList.Any((item) => IsMonitor(item.DeviceType)) || (!onlyLCD && selectedDeviceList.Any((item) => IsLCD(item.DeviceType))))
                    {
                        // Schedule is hidden when any monitor is selected, or when LCD devices are
                        // mixed with other types. The selection then moves to the first tab that
                        // is still visible.
                        TabSchedule.Visibility = Visibility.Collapsed;
                        ActionBarControl.SelectedItem = ActionBarControl.Items.OfType<TabItem>().Where((n) => n.Visibility == Visibility.Visible).FirstOrDefault();
                    }
                    else
                    {
                        TabSchedule.Visibility = Visibility.Visible;
                        // This is the same shared schedule panel as in the single-device path,
                        // titled with the device count, for example "3 Devices".
                        if (Util.ActionBarSchedule == null)
                        {
                            Util.ActionBarSchedule = new ActionBarSchedule();
                        }
                        Util.ActionBarSchedule.IsOnlyLCD = onlyLCD;
                        Util.ActionBarSchedule.ReLoadSetting(false);

                        ActionBarSchedule schedule = Util.ActionBarSchedule;
                        BorderSchedule.Child = schedule;
                        schedule.IsOnlyLCD = onlyLCD;
                        schedule.Label_Schedule_Title.Content = selectedDeviceList.Count + " Devices";
                        schedule.ButtonScheduleDeviceList.Visibility = Visibility.Visible;
                        schedule.UpdateScheduleBySelectedDevice();
                    }

                    // Tx Update
                    if (selectedDeviceList.All((device) => IsWPS(device.DeviceType)))
                    {
                        var actionBarTxUpdate = new ActionBarTxUpdate(selectedDeviceList);
                        BorderTxUpdate.Child = actionBarTxUpdate;
                        TabTxUpdate.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        TabTxUpdate.Visibility = Visibility.Collapsed;
                        BorderTxUpdate.Child = null;
                    }

                    UpdateBigSmallPage();

                    // A multi-device selection never leaves index 0 selected; it moves to index 1.
                    if (ActionBarControl.SelectedIndex == 0)
                    {
                        ActionBarControl.SelectedIndex = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes one selected device from the network. It looks for the tree item whose node IP
        /// equals SelectedDevice.IP. If none matches, a blank item and node are used, and since
        /// their IPAddress is null nothing is queried or copied. Otherwise the node is filled
        /// according to its brand and the ping result, then copied onto SelectedDevice and the
        /// action bar unless the token registered here was cancelled in the meantime.
        /// </summary>
        private async void ReadInfo()
        {
            Log($"{SelectedDevice.Name} ReadInfo Successfully");
            RestartDaemon();
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            // The token source is added to the shared list, so whatever holds that list can cancel
            // this read before its results are applied.
            _tokenSourceList.Add(tokenSource);
            TreeViewItem item = new TreeViewItem();
            MDATreeNode node = new MDATreeNode();
            foreach (var child in FindVisualChildren<TreeViewItem>(root))
            {
                // The search stops at the first tree item whose node IP equals the selected
                // device's IP.
                if (((MDATreeNode)child.Tag).IPAddress == SelectedDevice.IP)
                {
                    item = child;
                    node = (MDATreeNode)child.Tag;
                    break;
                }
            }
            DMSDeviceStore localStore = new DMSDeviceStore(node);

            if (node.IPAddress != null)
            {
                try
                {
                    var pingSenderObj = new Ping();
                    // A 1500 ms ping separates reachable devices from unreachable ones.
                    // Unreachable nodes get N/A fields and an Offline status.
                    if ((await pingSenderObj.SendPingAsync(node.IPAddress, 1500)).Status == IPStatus.Success)
                    {
                        // Only devices with this exact brand literal get the full query. Other
                        // brands get a power read only.
                        if (node.brandName == "ZallaRo")
                        {
                            // ZallaRo devices are queried through DMSDeviceStore. Others only get a
                            // PJLink power read and, for an unknown brand, a PJLink brand read.
                            await localStore.ExecuteCommand(tokenSource, node.IPAddress == SelectedDevice.IP, true);
                            // ReadErrorWarning provides the error text. For projectors, "N/A" maps
                            // to status N/A, "None" maps to Normal, and anything else maps to
                            // Error plus an error report entry.
                            node.errorWarning = await ReadErrorWarning(node, tokenSource);
                            if (Util.IsProjector(node.deviceType))
                            {
                                switch (node.errorWarning)
                                {
                                    case "N/A":
                                        node.deviceStatus = "N/A";
                                        break;
                                    case "None":
                                        node.deviceStatus = "Normal";
                                        break;
                                    default:
                                        node.deviceStatus = "Error";
                                        ErrorInfo errorInfo = new ErrorInfo
                                        {
                                            Name = item.Header.ToString(),
                                            Model = node.modelName,
                                            IP = node.IPAddress,
                                            Input = node.inputSource,
                                            Error = node.errorWarning,
                                            Time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                                        };

                                        // The report entry and any email are produced only when
                                        // _errorReport.Add returns true. EmailAlert.CheckError
                                        // must also accept the error text before mail is sent.
                                        if (_errorReport.Add(errorInfo))
                                        {
                                            if (EmailAlert.CheckError(errorInfo.Error))
                                            {
                                                string emailContent = $"This message is generated automatically by \"{errorInfo.Name}\", see below information:" +
                                                                      "\n\n" + $"Name: {errorInfo.Name}" +
                                                                      "\n" + $"Model: {errorInfo.Model}" +
                                                                      "\n" + $"IP: {errorInfo.IP}" +
                                                                      "\n" + $"Input: {errorInfo.Input}" +
                                                                      "\n" + $"Error: {errorInfo.Error}" +
                                                                      "\n" + $"Time: {errorInfo.Time}";
                                                string emailTitle = $"[ZallaRo DMS Local] From \"" + $"{errorInfo.Name}" + $"\" : \" " + $"{errorInfo.Error}" + $"\" ERROR";
                                                EmailAlert.sendEmailToReceivers(emailContent, emailTitle);
                                            }
                                        }
                                        // HasNewError is set each time a projector error is seen.
                                        // It is true only while the error report is not visible.
                                        HasNewError = !_errorReport.IsVisible;
                                        break;
                                }

                            }


                            if (Util.IsWPS(node.deviceType))
                            {
                                // A status missing from ZALLARO_WPS_RXSTATUSDICTIONARY throws here.
                                // The empty catch swallows it, and the copy to SelectedDevice
                                // below still runs with whatever node values were set before that
                                // point.
                                node.deviceStatus = string.IsNullOrEmpty(node.deviceStatus)
                                    ? "N/A"
                                    : CultureHelper.Translate(
                                            Util.ZALLARO_WPS_RXSTATUSDICTIONARY[
                                                    node.deviceStatus
                                            ]
                                    );
                            }
                        }
                        else
                        {
                            node.powerStatus = await MdaCommand.Instance.PJLinkReadPowerStatus(node.IPAddress);

                            ClearTreeNode(node);
                            // No error query is made for these brands, so error and status are
                            // fixed to N/A.
                            node.errorWarning = "N/A";
                            node.deviceStatus = "N/A";
                            if (node.brandName == "Non-ZallaRo")
                            {
                                // The placeholder brand is replaced with the brand name read over
                                // PJLink.
                                node.brandName = await MdaCommand.Instance.PJLinkReadBrandName(node.IPAddress);
                            }
                        }
                    }
                    else
                    {
                        ClearTreeNode(node);
                        node.powerStatus = "N/A";
                        node.errorWarning = "N/A";
                        node.deviceStatus = "Offline";
                        node.subnetMask = "N/A";
                        node.defaultGateway = "N/A";
                        node.wolStatus = "N/A";
                        // When no tree item matched, the header is null, so only " Ping fail" is
                        // logged.
                        Log(item.Header + " Ping fail");
                    }
                }
                catch
                {
                }
                // A read whose token was cancelled leaves the tree header, SelectedDevice and the
                // action bar untouched.
                if (!tokenSource.Token.IsCancellationRequested)
                {
                    item.HeaderTemplate = GetHeaderStatusTemplate(node, false);
                    // SelectedDevice is read again after the awaits. It returns the single
                    // selected device, or a new unlinked object if the selection no longer has
                    // exactly one entry.
                    SelectedDevice.Power = node.powerStatus;
                    SelectedDevice.Error = node.errorWarning;
                    SelectedDevice.Status = node.deviceStatus;
                    SelectedDevice.Mute = node.muteMode;
                    SelectedDevice.Input = node.inputSource;
                    SelectedDevice.Light = node.lightUsage;
                    SelectedDevice.Light2 = node.light2Usage;
                    SelectedDevice.LastCalibration = node.lastCalibrationStatus;
                    SelectedDevice.MacAddress = node.MacAddress;

                    SelectedDevice.DeviceID = node.DeviceID;
                    SelectedDevice.PDP_SN = node.displaySerialNumber;
                    SelectedDevice.SerialNumber = node.serialNumber;
                    SelectedDevice.Brand = node.brandName;
                    SelectedDevice.Description = node.description;
                    SelectedDevice.SubnetMask = node.subnetMask;
                    SelectedDevice.DefaultGateway = node.defaultGateway;
                    SelectedDevice.DeviceRuntime = node.DeviceRuntime;
                    // This second assignment sets the final Description: an empty node description
                    // is shown as N/A.
                    SelectedDevice.Description = node.description == "" ? "N/A" : node.description;
                    SelectedDevice.DeviceVersion = node.DeviceVersion;
                    SelectedDevice.KeyLock = node.keyLock;
                    SelectedDevice.RemoteLock = node.remoteLock;
                    SelectedDevice.AirIonizer = node.airIonizer;
                    SelectedDevice.DeviceSubType = node.SubType;
                    SelectedDevice.ColorMode = node.colorMode;
                    SelectedDevice.Uniformity = node.uniformity;
                    SelectedDevice.OSDLock = node.osdLock;
                    // UpdateActionBarUI is given the node only after every value has been copied.
                    UpdateActionBarUI(node);
                }
            }
        }

        /// <summary>
        /// Handles the select-all toggle. Tag "AllClick" makes dataGrid_SelectionChanged return
        /// early while rows change. When checking, trailing rows that are already selected are
        /// skipped: with 5 devices and the last two selected, totalCount becomes 3. Tag goes back
        /// to "None" just before the last assigned row, so a selection change from that assignment
        /// runs the full handler once. If every row is already selected, totalCount is 0, the loop
        /// does not run and Tag stays "AllClick".
        /// </summary>
        private void DataGridClickAll_Click(object sender, RoutedEventArgs e)
        {
            dataGrid.Tag = "AllClick";
            int totalCount = DeviceList.Count;
            if (DataGridClickAll.IsChecked == true)
            {
                while (totalCount > 0 && DeviceList[totalCount - 1].IsSelected == true)
                {
                    totalCount--;
                }
            }
            for (int i = 0; i < totalCount; i++)
            {
                if (i == totalCount - 1)
                {
                    dataGrid.Tag = "None";
                }
                DeviceList[i].IsChecked = (bool)DataGridClickAll.IsChecked;
            }
            ((CheckBox)sender).ToolTip = (((CheckBox)sender).IsChecked == true) ? CultureHelper.Translate("Unselect_All") : CultureHelper.Translate("Select_All");
        }
        /// <summary>
        /// The header checkbox is checked only when every device is checked. The first unchecked
        /// device unchecks it and ends the scan. An empty DeviceList leaves it checked.
        /// </summary>
        private void CheckAllCheckBox()
        {
            foreach (var item in DeviceList)
            {
                if (item.IsChecked == false)
                {
                    DataGridClickAll.IsChecked = false;
                    return;
                }
            }
            DataGridClickAll.IsChecked = true;
        }
        /// <summary>
        /// Clicking a row checkbox toggles that row's selection directly. The loop climbs the
        /// visual tree from the clicked element to its DataGridRow, and if none is found the event
        /// is left alone. Marking the event handled stops the mouse-down from routing on, so the
        /// default handling does not also change the selection.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            while ((dep != null) && !(dep is DataGridRow))
            {
                dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
            }
            if (dep == null)
                return;
            if (dep is DataGridRow)
            {
                (dep as DataGridRow).IsSelected = !(dep as DataGridRow).IsSelected;
                e.Handled = true;
            }
        }

        private void ShowHideColumnMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ShowHideColumn();
            // The column dialog is modal, so the last column is resized only after it closes,
            // using the new column visibility.
            dialog.ShowDialog();
            SetColumnLastWidth();
        }

        /// <summary>
        /// Sizes the last column to the space that is left: the DataGridColumn width value minus
        /// the MinWidth of each visible column except the last. For example, 800 with three visible
        /// columns of MinWidth 150 gives 350. A negative result is clamped to 0.
        /// </summary>
        private void SetColumnLastWidth()
        {
            var allColumnWidth = DataGridColumn.Width.Value;
            foreach (var column in dataGrid.Columns)
            {
                if (column != dataGrid.Columns.Last())
                {
                    if (column.Visibility == Visibility.Visible)
                    {
                        allColumnWidth -= column.MinWidth;
                    }
                }
            }
            ColumnLast.Width = allColumnWidth < 0 ? new DataGridLength(0) : new DataGridLength(allColumnWidth);
        }

        public void SaveWpsTxDatagridSettings()
        {
            // This only acts when the Tx update border holds an ActionBarTxUpdate; otherwise
            // nothing is saved.
            if (BorderTxUpdate.Child is ActionBarTxUpdate update)
            {
                update.SaveColumnWidth();
            }
        }
        /// <summary>
        /// Stores each grid column's display index and width in the user settings, creating the
        /// DatagridSettings object on the first save. The values are set in memory first and
        /// written once by Save at the end.
        /// </summary>
        public void SaveDatagridSettings()
        {
            Settings mySettings = Settings.Default;
            if (mySettings.Datagrid == null)
            {
                mySettings.Datagrid = new DatagridSettings();
            }
            // Column - Name
            mySettings.Datagrid.NameIndex = ColumnName.DisplayIndex;
            // Width.Value keeps only the number; the unit type of the column width is not stored.
            mySettings.Datagrid.NameWidth = ColumnName.Width.Value;
            // Column - Description
            mySettings.Datagrid.DescriptionIndex = ColumnDescription.DisplayIndex;
            mySettings.Datagrid.DescriptionWidth = ColumnDescription.Width.Value;
            // Column - Group
            mySettings.Datagrid.GroupIndex = ColumnGroup.DisplayIndex;
            mySettings.Datagrid.GroupWidth = ColumnGroup.Width.Value;
            // Column - Type
            mySettings.Datagrid.TypeIndex = ColumnType.DisplayIndex;
            mySettings.Datagrid.TypeWidth = ColumnType.Width.Value;
            // Column - Brand
            mySettings.Datagrid.BrandIndex = ColumnBrand.DisplayIndex;
            mySettings.Datagrid.BrandWidth = ColumnBrand.Width.Value;
            // Column - Model
            mySettings.Datagrid.ModelIndex = ColumnModel.DisplayIndex;
            mySettings.Datagrid.ModelWidth = ColumnModel.Width.Value;
            // Column - DeviceID
            mySettings.Datagrid.DeviceIDIndex = ColumnDeviceID.DisplayIndex;
            mySettings.Datagrid.DeviceIDWidth = ColumnDeviceID.Width.Value;
            // Column - Power
            mySettings.Datagrid.PowerIndex = ColumnPower.DisplayIndex;
            mySettings.Datagrid.PowerWidth = ColumnPower.Width.Value;
            // Column - Source
            mySettings.Datagrid.SourceIndex = ColumnSource.DisplayIndex;
            mySettings.Datagrid.SourceWidth = ColumnSource.Width.Value;
            // Column - Status
            mySettings.Datagrid.StatusIndex = ColumnStatus.DisplayIndex;
            mySettings.Datagrid.StatusWidth = ColumnStatus.Width.Value;
            // Column - Error
            mySettings.Datagrid.ErrorIndex = ColumnError.DisplayIndex;
            mySettings.Datagrid.ErrorWidth = ColumnError.Width.Value;
            // Column - IPAddress
            mySettings.Datagrid.IPAddressIndex = ColumnIPAddress.DisplayIndex;
            mySettings.Datagrid.IPAddressWidth = ColumnIPAddress.Width.Value;
            // Column - DeviceRuntime
            mySettings.Datagrid.DeviceRuntimeIndex = ColumnDeviceRuntime.DisplayIndex;
            mySettings.Datagrid.DeviceRuntimeWidth = ColumnDeviceRuntime.Width.Value;
            // Column - LightUsed
            mySettings.Datagrid.LightUsedIndex = ColumnLightUsed.DisplayIndex;
            mySettings.Datagrid.LightUsedWidth = ColumnLightUsed.Width.Value;
            // Column - Light2Used
            mySettings.Datagrid.Light2UsedIndex = ColumnLight2Used.DisplayIndex;
            mySettings.Datagrid.Light2UsedWidth = ColumnLight2Used.Width.Value;
            // Column - LastCalibration
            mySettings.Datagrid.LastCalibrationIndex = ColumnLastCalibration.DisplayIndex;
            mySettings.Datagrid.LastCalibrationWidth = ColumnLastCalibration.Width.Value;
            mySettings.Save();
        }
        #endregion

        /// <summary>
        /// Returns the only entry of selectedDeviceList when exactly one device is selected. For
        /// zero, several or a null list it returns a new DeviceInformation on each call, so writes
        /// to it reach no list entry.
        /// </summary>
        public DeviceInformation SelectedDevice
        {
            get
            {
                if (selectedDeviceList!= null && selectedDeviceList.Count == 1)
                {
                    return selectedDeviceList[0];
                }
                else
                {
                    return new DeviceInformation();
                }
            }
        }
    }
}
