/*
 * Builds a WPF dialog that lists network devices the main window does not have yet, and lets the
 * user pick which ones to add. The list comes either from an XML document of device attributes or
 * from scanning an IPv4 range. A scan pings each address and then queries it over several
 * protocols at once to learn its model name. Each hit is added to the bound NewDeviceList on the
 * UI thread, and the grid shows it sorted by IP address through the default collection view. The
 * shared CancellationTokenSource is cancelled by Back and Cancel, which ends a range scan at its
 * next step. Adding the checked rows puts them under the uncategorized tree node, sends a JSON zip
 * to non-projector devices through a client communicator, and shows a dialog if a firmware
 * progress message reports failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using mdaTool.Services;
using Newtonsoft.Json.Linq;

namespace mdaTool.pop
{
    /// <summary>
    /// AddNewDevice.xaml 的互動邏輯
    /// </summary>
    public partial class AddNewDevice : Window
    {
        /// <summary>
        /// Created anew in each ButtonAdd_Click. It pushes the JSON zip to devices and delivers
        /// client messages to AddMsgFromClient, and it is stopped before the window closes.
        /// </summary>
        private ClientCommunicater _clientCommunicater;
        /// <summary>
        /// Set only by ButtonCancel_Click. Scan reads it so that a cancelled scan does not end with
        /// the "no new device found" dialog.
        /// </summary>
        public bool isCancel = false;
        /// <summary>
        /// Bound to the grid. Row order here is insertion order, while the grid shows the IP-sorted
        /// default view of this collection.
        /// </summary>
        public ObservableCollection<NewDeviceInfo> NewDeviceList { get; set; }
        /// <summary>
        /// Shared by Scan and by the Back and Cancel buttons. Cancelling it stops a range scan and
        /// also suppresses the empty-result dialog.
        /// </summary>
        CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Attempt count for both the ping phase and the model-name phase in DeviceLookup. With 2,
        /// an address that never answers costs up to two 1500 ms ping timeouts.
        /// </summary>
        private int MAX_RETRY = 2;

        /// <summary>
        /// Fills the list from root child elements that carry ip, brandName, modelName, name,
        /// description and mac attributes, plus an optional sn. First throws if any required
        /// attribute is missing. Elements whose ip the main window already holds are skipped. No
        /// scan runs, so the scanning overlay is hidden at the end.
        /// </summary>
        public AddNewDevice(XDocument doc)
        {        
            InitializeComponent();
            this.DataContext = this;

            NewDeviceList = new ObservableCollection<NewDeviceInfo>();

            int i = 1;

            foreach (var node in doc.Root.Nodes())
            {
                
                XElement e = node as XElement;
                if (!Util.MainWindow.isExistedIP(e.Attributes().First(s => s.Name == "ip").Value))
                {
                    string brand = e.Attributes().First(s => s.Name == "brandName").Value;
                    string modelname = e.Attributes().First(s => s.Name == "modelName").Value;
                    
                    // For brand "ZallaRo" the model name must be a key in the models table, or the
                    // lookup throws. Every other brand is treated as a projector.
                    string type = brand == "ZallaRo" ? MdaCommand.Instance.models[modelname].response.devices[0].device_type : "projector";
                    // Identify numbers the kept rows 1, 2, 3 in document order before sorting, so
                    // a hidden skipped element leaves no gap. PowerStatus and DeviceStatus are
                    // fixed values and are not read from the document.
                    NewDeviceList.Add(new NewDeviceInfo()
                    {
                        IsChecked = true,
                        IPAddress = e.Attributes().First(s => s.Name == "ip").Value,
                        PresentModel = Util.GetPresentModel(e.Attributes().First(s => s.Name == "modelName").Value),
                        Name = e.Attributes().First(s => s.Name == "name").Value,
                        Description = e.Attributes().First(s => s.Name == "description").Value,
                        Identify = i++.ToString(),
                        Model = modelname,
                        BrandName = brand,
                        DeviceID = e.Attributes().First(s => s.Name == "mac").Value,
                        PowerStatus = "On",
                        DeviceStatus = "Normal",
                        DeviceType = type,
                        SerialNumber = e.Attributes().FirstOrDefault(s => s.Name == "sn")?.Value ?? string.Empty,
                    });
                    DataGridClickAll.IsChecked = true;
                }
                
            }

            //IP 排序
            ICollectionView view = CollectionViewSource.GetDefaultView(NewDeviceList);
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription("IPAddress", ListSortDirection.Ascending));
            view.Refresh();

            GridScanning.Visibility = Visibility.Hidden;
            // An empty list leaves the header unchecked and the Add button disabled. Otherwise
            // both are on, because every row starts checked.
            DataGridClickAll.IsChecked = NewDeviceList.Count != 0 ? true : false;
            ButtonAdd.IsEnabled = NewDeviceList.Count != 0 && DataGridClickAll.IsChecked.Value ? true : false;
        }
        /// <summary>
        /// An empty endIP scans the whole last-octet range of startIP; otherwise the scan runs from
        /// startIP to endIP inclusive. Scan is async void, so the constructor returns while lookups
        /// are still running.
        /// </summary>
        public AddNewDevice(string startIP, string endIP)
        {
            InitializeComponent();
            this.DataContext = this;

            NewDeviceList = new ObservableCollection<NewDeviceInfo>();
          
            Scan(startIP, endIP);
        }

        /// <summary>
        /// Fires DeviceLookup for each address that is not already known and waits for all of them.
        /// It then sets the header checkbox and Add button from the result, and shows a "no new
        /// device" dialog only if nothing was found and the user did not cancel. The scanning
        /// overlay is hidden in both modes.
        /// </summary>
        private async void Scan(string startIP, string endIP)
        {
            Util.Log("Scan Start");
            List<Task> tasks = new List<Task>();
            MainWindow main = Util.MainWindow;

            if (endIP == string.Empty)
            {
                string subnet = "";
                while (startIP.IndexOf(".") > -1)
                {
                    subnet += startIP.Substring(0, startIP.IndexOf(".") + 1);
                    startIP = startIP.Substring(startIP.IndexOf(".") + 1);
                }

                for (int i = 2; i <= 253; i++)
                {
                    if (i != int.Parse(startIP))
                    {
                        string ip = "";
                        ip = subnet + i.ToString();
                        if (!main.isExistedIP(ip))
                        {
                            tasks.Add(DeviceLookup(ip));
                        }
                    }
                }
                await Task.WhenAll(tasks);

                DataGridClickAll.IsChecked = NewDeviceList.Count != 0 ? true : false;
                ButtonAdd.IsEnabled = NewDeviceList.Count != 0 && DataGridClickAll.IsChecked.Value ? true : false;

                if (NewDeviceList.Count == 0 && !isCancel && !cts.IsCancellationRequested)
                {
                    String str = CultureHelper.Translate("Unable_to_find_any_new_device") + ".\n\n"
                            + CultureHelper.Translate("Please_have_a_check_if_they_are_already_added_before") + "\n";

                    var dialog = new Dialog(CultureHelper.Translate("No_new_device_found"), str, true, CultureHelper.Translate("BtnOK"));
                    dialog.ShowDialog();
                    // Confirming the dialog sets DialogResult to true, which closes this window.
                    if (dialog.DialogResult == true)
                    {
                        this.DialogResult = true;
                    }
                }
            }
            else
            {
                //對應每個IP位址的UInt32，也就是IP範圍
                UInt32 IP1 = BitConverter.ToUInt32(IPAddress.Parse(startIP).GetAddressBytes().Reverse().ToArray(), 0);
                UInt32 IP2 = BitConverter.ToUInt32(IPAddress.Parse(endIP).GetAddressBytes().Reverse().ToArray(), 0);

                try
                {
                    // The range is inclusive. A start address above the end address queues nothing
                    // and goes straight to the final wait.
                    while (IP1 <= IP2)
                    {
                        string ip = new IPAddress(BitConverter.GetBytes(IP1).Reverse().ToArray()).ToString();
                        if (main.isExistedIP(ip))
                        {
                            IP1++;
                        }
                        else
                        {
                            // Each address is queued inside a Task.Run that is awaited before the
                            // next address. After 128 queued lookups the batch is awaited and
                            // cleared, and the cancellation check there throws
                            // OperationCanceledException, which the catch below absorbs. Passing
                            // cts.Token also stops a new step from starting once cancellation is
                            // requested.
                            await Task.Run(async () =>
                            {
                                tasks.Add(DeviceLookup(ip));
                                if (tasks.Count == 128)
                                {
                                    await Task.WhenAll(tasks);
                                    tasks.Clear();
                                    cts.Token.ThrowIfCancellationRequested();
                                }
                                IP1++;
                            }, cts.Token);

                        }
                    }
                    // Waits for the last partial batch. For example, 300 new addresses run as
                    // batches of 128, 128 and then 44 here.
                    await Task.WhenAll(tasks);
                    DataGridClickAll.IsChecked = NewDeviceList.Count != 0 ? true : false;
                    ButtonAdd.IsEnabled = NewDeviceList.Count != 0 && DataGridClickAll.IsChecked.Value ? true : false;
                    if (NewDeviceList.Count == 0 && !isCancel && !cts.IsCancellationRequested)
                    {
                        // Marshalled to the application dispatcher. The OK result closes this
                        // window, the same as in the subnet branch.
                        await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            var dialog = new Dialog(CultureHelper.Translate("No_new_device_found"),
                                                   CultureHelper.Translate("Unable_to_find_any_new_device") + "\n\n" + CultureHelper.Translate("Please_have_a_check_if_they_are_already_added_before") + "\n",
                                                   true, CultureHelper.Translate("BtnOK"));
                            dialog.ShowDialog();
                            if (dialog.DialogResult == true)
                            {
                                this.DialogResult = true;
                            }
                        }));
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }
            // Reached after completion or after a swallowed cancellation, so the overlay is always
            // removed.
            GridScanning.Visibility = Visibility.Hidden;
            Util.Log("Scan Finish");
        }
        /// <summary>
        /// Probes one address in two phases, ping and then model name, each tried up to MAX_RETRY
        /// times. If either phase fails, the method logs and returns without adding anything.
        /// Scan's Task.WhenAll only waits on it and does not read a result.
        /// </summary>
        private async Task DeviceLookup(string ip)
        {
            int Retrycount = 0;
            bool result = false;
            while (Retrycount < MAX_RETRY)
            {
                try
                {
                   
                    Ping ping = new Ping();
                    // A reply other than Success, or an exception such as an unresolvable address,
                    // counts as one failed attempt.
                    PingReply pingReply = await ping.SendPingAsync(ip, 1500);
                    if (pingReply.Status == IPStatus.Success)
                    {
                        result = true;
                        Util.Log("[DeviceLookup] Ping ip: " + ip + " success, break to lookup device.");
                        break;
                    }
                }
                catch
                {
                    result = false;
                }
                Retrycount++;
            }

            if (!result)
            {
                return;
            }

            NewDeviceInfo device_info = new NewDeviceInfo();
            string strModelName = "";
            string strPowerStatus = "On";
            // The default brand. It is changed only when the PJLink query is the one that answers.
            string strBrandName = "ZallaRo";
           
            result = false;
            Retrycount = 0;
            while (Retrycount < MAX_RETRY)
            {
                try
                { 
                    //Set timer to make sure get model name in time.
                   
                    var zallaroTask = MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_MODELNAME_CMD, ip, "", null, IPPort.TCP_CR);
                    var pjlinkTASK = MdaCommand.Instance.PJLinkReadModelName(ip);
                    var wpsTASK = MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_MODELNAME_CMD, ip, "", null, IPPort.UDP_WPS);
                    var monitorTASK = MdaCommand.Instance.AsyncRead(Util.ZALLARO_MONITOR_MODELNAME, ip, IPPort.TCP_ASCII);
                    var lcdTASK = MdaCommand.Instance.AsyncCommunicate(Util.LCD_MODELNAME, ip, 5040);

                    strModelName = await zallaroTask;
                    if (!string.IsNullOrEmpty(strModelName))
                    {
                        result = true;
                        Util.Log("[DeviceLookup] get ZallaRo projector, model: " + strModelName);
                        break;
                    }
                    strModelName = await pjlinkTASK;
                    if (!string.IsNullOrEmpty(strModelName))
                    {
                        result = true;
                        // A PJLink answer marks the device as a projector of another brand,
                        // "Non-ZallaRo". Elsewhere in this file that brand is always treated as a
                        // projector.
                        strBrandName = "Non-" + strBrandName;
                        Util.Log("[DeviceLookup] get Non-ZallaRo projector, brand: " + strBrandName + ", model: " + strModelName);
                        break;
                    }
                    strModelName = await wpsTASK;
                    if (!string.IsNullOrEmpty(strModelName))
                    {
                        result = true;
                        Util.Log("[DeviceLookup] get WPS, model: " + strModelName);
                        break;
                    }
                    strModelName = await monitorTASK;
                    if (!string.IsNullOrEmpty(strModelName))
                    {
                        result = true;
                        Util.Log("[DeviceLookup] get Monitor, model: " + strModelName);
                        break;
                    }
                    strModelName = await lcdTASK;
                    if (!string.IsNullOrEmpty(strModelName))
                    {
                        result = true;
                        Util.Log("[DeviceLookup] get LCD Screen, model: " + strModelName);
                        break;
                    }
                }
                catch (Exception e)
                {
                    result = false;
                    Util.Log(e.Message);
                }
                Retrycount++;
            }

            if (!result)
            {
                Util.Log("[DeviceLookup] " + ip + " GetModelName mdaCommand fail.");
                return;
            }


            
            // These fields are not queried during discovery and stay empty. Only the IP, model,
            // name, brand and type come from the lookup.
            string strInputSource = "";
            string strLampUsage = "";
            string strMacAddress = "";
            string strSerialNum = "";
            string  strDeviceID = "";

            if (strPowerStatus == "On")
            {
                device_info.DeviceStatus = "Normal";
                device_info.PowerStatus = strPowerStatus;
            }
            else
            {
                device_info.DeviceStatus = "Normal";
                device_info.PowerStatus = "Standby";
            }

            device_info.IPAddress = ip;
            device_info.PresentModel = Util.GetPresentModel(strModelName);
            device_info.Model = strModelName;
            // The default name is the IP followed by a dash and the display model. ButtonAdd_Click
            // later passes it through getUniqueName.
            device_info.Name = IPAddress.Parse(ip)?.ToString() + "-" + device_info.PresentModel;
            device_info.InputSource = strInputSource;
            device_info.LampUsage = strLampUsage;
            device_info.MacAdress = strMacAddress;
            device_info.SerialNumber = strSerialNum;
            device_info.BrandName = strBrandName;
            device_info.DeviceID = strDeviceID;
            // DeviceType stays null for a model missing from the models table. Such a ZallaRo
            // device is filtered out again in ButtonAdd_Click.
            if (MdaCommand.Instance.models.ContainsKey(strModelName))
            {
                device_info.DeviceType = strBrandName == "ZallaRo" ? MdaCommand.Instance.models[strModelName].response.devices[0].device_type : "projector";
            }
            device_info.IsChecked = true;
            // The collection is bound to the grid, so the item is added on the window's
            // dispatcher. Identify is taken from the count at that moment, so numbers follow the
            // order in which lookups finish, not IP order.
            await this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    device_info.Identify = (NewDeviceList.Count + 1).ToString();
                    NewDeviceList.Add(device_info);

                    //IP 排序
                    ICollectionView view = CollectionViewSource.GetDefaultView(NewDeviceList);
                    view.SortDescriptions.Clear();
                    view.SortDescriptions.Add(new SortDescription("IPAddress", ListSortDirection.Ascending));
                    view.Refresh();
                })
            );
        }

        /// <summary>
        /// Copies the header checkbox state to every row. Add is enabled only when rows exist and
        /// the header is checked, and the tooltip switches to name the opposite action.
        /// </summary>
        private void DataGridClickAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (NewDeviceInfo device in NewDeviceList)
            {
                device.IsChecked = DataGridClickAll.IsChecked.Value;
            }
            ButtonAdd.IsEnabled = NewDeviceList.Count != 0 && DataGridClickAll.IsChecked.Value ? true : false;
            ((CheckBox)sender).ToolTip = ((CheckBox)sender).IsChecked.GetValueOrDefault() == true ? "Unselect All" : "Select All";
        }

        /// <summary>
        /// Recomputes the header and Add state from the rows. The header ends checked only if no
        /// row is unchecked, which is also true for an empty list, and Add is enabled as soon as
        /// one row is checked.
        /// </summary>
        private void DataGridRowClick_Click(object sender, RoutedEventArgs e)
        {
            bool result = true;
            bool resultNone = true;

            foreach (NewDeviceInfo device in NewDeviceList)
            {
                if (device.IsChecked == true)
                {
                    resultNone = false;
                }
                else if (device.IsChecked == false)
                {
                    result = false;
                }
            }
            DataGridClickAll.IsChecked = result;
            ButtonAdd.IsEnabled = !resultNone ? true : false;
        }

        /// <summary>
        /// Makes the device in this row visibly react, after first checking for an internet
        /// connection. A projector's blank state is flipped and restored 2 s later. A monitor or
        /// WPS device is power-cycled the opposite way from its current state, with a 2.5 to 6 s
        /// gap. An LCD gets a single identify command. Any other type, or a projector blank status
        /// other than "ON" or "OFF", sends nothing.
        /// </summary>
        private async void ButtonIdentify_Click(object sender, RoutedEventArgs e)
        {
            if (WebServerService.HasInternetConnected() == false)
            {
                var dialog = new Dialog(CultureHelper.Translate("No_Internet_Connection"),
                                        $"{CultureHelper.Translate("This_operation_requires_internet_connection")}.\n\n" + $"{CultureHelper.Translate("Please_check_your_network_condition_and_try_again")}.");
                dialog.ShowDialog();
                return;
            }

            Button colorButton = (Button)sender;
            // The clicked button's DataContext is the row's NewDeviceInfo, which supplies the IP,
            // type and model used below.
            string ip = ((NewDeviceInfo)colorButton.DataContext).IPAddress;
            string type = ((NewDeviceInfo)colorButton.DataContext).DeviceType;

            if (Util.IsProjector(type))
            {
                string blank_flag = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_BLANKSTATUS_CMD, ip, "", null);
                if (blank_flag == "ON")
                {
                    blank_flag = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_BLANKOFF_CMD, ip, "", null);
                    Thread.Sleep(2000);
                    blank_flag = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_BLANKON_CMD, ip, "", null);
                }
                else if (blank_flag == "OFF")
                {
                    blank_flag = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_BLANKON_CMD, ip, "", null);
                    Thread.Sleep(2000);
                    blank_flag = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_BLANKOFF_CMD, ip, "", null);
                }
            }
            else if (Util.IsMonitor(type))
            {
                string modelname = ((NewDeviceInfo)colorButton.DataContext).Model;
                string onOffStatus = await MdaCommand.Instance.GetOnOffByCommand(modelname, "power", ip);
                if (onOffStatus == "On")
                {
                    await MdaCommand.Instance.SetCommand(modelname, "power", "OFF", ip);
                    Thread.Sleep(2500);
                    await MdaCommand.Instance.SetCommand(modelname, "power", "ON", ip);
                }
                else
                {
                    await MdaCommand.Instance.SetCommand(modelname, "power", "ON", ip);
                    Thread.Sleep(3000);
                    await MdaCommand.Instance.SetCommand(modelname, "power", "OFF", ip);
                }
            }

            else if (Util.IsWPS(type))
            {
                string modelname = ((NewDeviceInfo)colorButton.DataContext).Model;
                string onOffStatus = await MdaCommand.Instance.AyncReadByFunc(modelname, ip, "Power");
                if (onOffStatus == "On")
                {
                    await MdaCommand.Instance.AyncSend(modelname, "Power", "Off", ip);
                    Thread.Sleep(6000);
                    await MdaCommand.Instance.AyncSend(modelname, "Power", "On", ip);
                }
                else
                {
                    await MdaCommand.Instance.AyncSend(modelname, "Power", "On", ip);
                    Thread.Sleep(6000);
                    await MdaCommand.Instance.AyncSend(modelname, "Power", "Off", ip);
                }
            }

            else if (Util.IsLCD(type))
            {
                await MdaCommand.Instance.AsyncCommunicate(Util.LCD_IDENTIFIED, ip, 5040);
            }
        }
        /// <summary>
        /// Cancels any running scan and sets DialogResult to true, which closes a window opened
        /// with ShowDialog. isCancel is not set, so it is the token check that suppresses a pending
        /// empty-result dialog.
        /// </summary>
        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            cts.Cancel();
            DialogResult = true;
        }

        /// <summary>
        /// Posts to the application dispatcher, so it can be called off the UI thread. The dialog
        /// is modeless and topmost, so it does not block the caller.
        /// </summary>
        void showErrorDialog(string title, string content)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var window = new Dialog(title, content) { Topmost = true };
                window.Show();
            }));
        }

        /// <summary>
        /// Message handler for the client communicator. Only a firmware progress update with status 2
        /// (failed) gets a reaction, and that reaction is a failure dialog.
        /// </summary>
        public void AddMsgFromClient(string command, JObject jObj)
        {
            // The null-conditional chain yields null when "message" or "status" is missing, so
            // such messages are ignored like any other command.
            if (command == "device/fw/progress/update" && jObj["message"]?["status"]?.ToString() == "2")
            {
                showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
                return;
            }
        }

        /// <summary>
        /// Starts the listener and extracts the JSON zip before any device is added, because
        /// non-projector devices are sent that zip in the loop. Each checked, supported row becomes
        /// a leaf under the uncategorized node. The zip is deleted only if nothing was sent.
        /// Unsupported models are then reported, the repository view is refreshed, the listener is
        /// stopped and the window is closed.
        /// </summary>
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            MainWindow main = Util.MainWindow;

            bool can_delete_zip = true;
            _clientCommunicater = new ClientCommunicater();
            _clientCommunicater.OnClientMessageReceive += AddMsgFromClient;
            _clientCommunicater.StartListenClient();
            Util.ExtractJSONZip();

            // ZallaRo devices whose model is not in the models table are held back here and listed
            // in a dialog afterwards. Devices of other brands are always allowed.
            IEnumerable<NewDeviceInfo> results = NewDeviceList.Where((device) => 
            {
                return  (device.BrandName != "ZallaRo" || MdaCommand.Instance.models.ContainsKey(device.Model)) && device.IsChecked;
            });

            // Single throws unless exactly one visual descendant of the first tree item translates
            // to the "Tree_Uncategorized" key.
            TreeViewItem root = MainWindow.FindVisualChildren<TreeViewItem>(main.treeView.Items.GetItemAt(0) as TreeViewItem)
                .Single(node => CultureHelper.TranslateToKey(node.Header.ToString()) == "Tree_Uncategorized");
            // results is a deferred query, so it is evaluated here against the current IsChecked
            // values.
            foreach (NewDeviceInfo result in results)
            {
                MDATreeNode mdaTreeNode = new MDATreeNode();
                mdaTreeNode.modelName = result.Model;
                mdaTreeNode.nodeClass = "leaf";
                mdaTreeNode.IPAddress = result.IPAddress;
                mdaTreeNode.description = result.Description;
                mdaTreeNode.groupName = "Uncategorized";
                mdaTreeNode.brandName = result.BrandName;
                mdaTreeNode.powerStatus = result.PowerStatus;
                mdaTreeNode.deviceStatus = result.DeviceStatus;
                // ZallaRo devices start with an empty MAC and other brands with "N/A".
                mdaTreeNode.MacAddress = mdaTreeNode.brandName == "ZallaRo" ? "" : "N/A";
                mdaTreeNode.errorWarning = "N/A";
                mdaTreeNode.inputSource = "";
                mdaTreeNode.lightUsage = "";
                mdaTreeNode.light2Usage = "";
                mdaTreeNode.blank = "";
                mdaTreeNode.volume = "";
                mdaTreeNode.brightness = "";
                mdaTreeNode.muteMode = "";
                mdaTreeNode.lampMode = "";
                mdaTreeNode.pictureMode = "";
                mdaTreeNode.aspectRatio = "";
                mdaTreeNode.highAltitude = "";
                mdaTreeNode.airIonizer = "";
                mdaTreeNode.network = "";
                mdaTreeNode.monitorOut = "";
                // The models lookup is safe for ZallaRo here because of the filter above.
                mdaTreeNode.deviceType = mdaTreeNode.brandName == "ZallaRo" ? MdaCommand.Instance.models[result.Model].response.devices[0].device_type : "projector";
                // Both flags are looked up by model name. The on/off timer is never enabled for
                // projectors.
                mdaTreeNode.wakeOnLan = MdaCommand.Instance.IsSupportFunctionName(mdaTreeNode.modelName, "Wake On LAN");
                mdaTreeNode.onOffTimer = (mdaTreeNode.deviceType != "projector") ? MdaCommand.Instance.IsSupportFunctionName(mdaTreeNode.modelName, "On/Off Timer") : false;
                mdaTreeNode.serialNumber = result.SerialNumber;

                // getUniqueName makes the header distinct from existing names. DeviceName is read
                // back from the header afterwards so that the two match.
                TreeViewItem item = new TreeViewItem()
                {
                    HeaderTemplate = main.GetHeaderStatusTemplate(mdaTreeNode,false),
                    Header = main.getUniqueName(result.Name, mdaTreeNode.nodeClass),
                    Tag = mdaTreeNode,
                    IsSelected = true,
                    IsExpanded = true
                };
                mdaTreeNode.DeviceName = item.Header.ToString();
                root.Items.Add(item);
                // The main window's controls and grid are refreshed after each device rather than
                // once at the end.
                main.UpdateAppControls();
                main.UpdateDataGrid(false);

                JObject obj = new JObject()
                {
                    {"version", Util.currentJsonVersion}
                };
                // Only non-projector devices are sent the zip. Clearing can_delete_zip keeps the
                // file on disk because a transfer was started from it.
                if (mdaTreeNode.deviceType != "projector")
                {
                    _clientCommunicater.TranslateFileToClient(result.IPAddress, Util.MdaFolderPath + "mda_json.zip", "local_json_file", obj);
                    can_delete_zip = false;
                }


            }

            if (can_delete_zip)
            {
                Util.deleteJSONZip();
            }
            // Uses the same condition as the filter above, negated for the model check, so each
            // checked ZallaRo device is either added or reported here.
            var notFindResult = NewDeviceList.Where(device => device.BrandName == "ZallaRo" && !MdaCommand.Instance.models.ContainsKey(device.Model) && device.IsChecked).ToList();
            if (notFindResult.Count > 0)
            {
                string title = CultureHelper.Translate("AddDeviceNotSupportListText");
                string modelNameMess = CultureHelper.Translate("AddDeviceNotSupportModelText")+ "\n " + string.Join(" , ", notFindResult.Select((item) => item.Model));
                new Dialog(title, modelNameMess).Show();

            }

            
            //Update widget visible.
            main.UpdateEmptyRepository(false);

            System.Threading.Tasks.Task.Delay(2000);
            // Stops the communicator created above before closing, which also ends firmware
            // message handling for this window.
            _clientCommunicater.StopListenClient();
            Close();
        }

        /// <summary>
        /// Marks the close as a user cancel and cancels any running scan. Close then ends the
        /// window without setting DialogResult.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            isCancel = true;
            cts.Cancel();
            Close();
        }

        /// <summary>
        /// Row model for the grid. IsChecked, IPAddress, PresentModel, Name, Description and
        /// Identify raise PropertyChanged, so changes to them refresh the bound cells. The
        /// remaining properties are plain auto-properties set before the row is added, and later
        /// changes to them are not announced.
        /// </summary>
        public class NewDeviceInfo : INotifyPropertyChanged
        {
            private bool _isChecked;
            private string _ipAddress;
            private string _presentModel;
            private string _name;
            private string _description = "";
            private string _identify;

            public bool IsChecked
            {
                get { return _isChecked; }
                set
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }

            public string IPAddress
            {
                get { return _ipAddress; }
                set
                {
                    _ipAddress = value;
                    OnPropertyChanged("IPAddress");
                }
            }

            public string PresentModel
            {
                get { return _presentModel; }
                set
                {
                    _presentModel = value;
                    OnPropertyChanged("PresentModel");
                }
            }

            public string Name
            {
                get { return _name; }
                set
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }

            public string Description
            {
                get { return _description; }
                set
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }

            public string Identify
            {
                get { return _identify; }
                set
                {
                    _identify = value;
                    OnPropertyChanged("Identify");
                }
            }

            public string Model { get; set; }
            public string PowerStatus { get; set; }
            public string DeviceStatus { get; set; }
            public string InputSource { get; set; }
            public string LampUsage { get; set; }
            public string MacAdress { get; set; }
            public string SerialNumber { get; set; }
            public string DeviceID { get; set; }
            public string BrandName { get; set; }
            public string DeviceType { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Passes the property name as a string, which must match the property's exact name for
            /// the binding to update.
            /// </summary>
            private void OnPropertyChanged(string propName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
                }
            }
        }

    }
}
