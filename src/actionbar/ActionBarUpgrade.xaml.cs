/*
 * Builds the upgrade panel for the devices selected in the main window and runs one of three
 * flows, picked once in the constructor. If every selected device is a WPS receiver,
 * UpdateWPSVersion asks each receiver for its over-the-air status, groups receivers by offered
 * firmware, and sets the buttons and labels from those groups. If every device supports embedded
 * firmware update, devices are grouped by model and OTA_Click or LocalFiles_Click opens the
 * firmware dialog. Otherwise UpdateDeviceInfo merges each device's installed-app list into
 * DeviceAPPList, and the add and uninstall handlers push files or commands to the devices.
 * User-edited app names and descriptions persist in Settings.Default, keyed by package name joined
 * to version.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using mdaTool.pop;
using mdaTool.Properties;
using mdaTool.Services;
using Newtonsoft.Json;
using System.Reflection.Emit;
using mdaTool.StringHelper;
using System.Web;

using Util = mdaTool.Util;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace mdaTool.actionbar
{
    public partial class ActionBarUpgrade : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound views listen on this event. The constructor sets DataContext to this control, so
        /// every OnPropertyChanged call below refreshes the matching XAML binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given property name. The null check skips raising when no
        /// binding has subscribed yet.
        /// </summary>
        public void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Only Button_AddUpgrade_Click creates this. It makes a new instance on each click, routes
        /// incoming device messages to LocalMsgFromClient, and stops listening at the end of that
        /// handler.
        /// </summary>
        private ClientCommunicater _clientCommunicater;
        /// <summary>
        /// Holds the app lists from the most recent UpdateDeviceInfo run, keyed by device name. The
        /// uninstall and app-info handlers read it to find which devices hold a partially installed
        /// app.
        /// </summary>
        private Dictionary<string, List<DeviceAPPInfo>> _infos;
        /// <summary>
        /// Holds the merged app rows shown in the grid, one per package-and-version key.
        /// InstalledApplicationCount reads its Count.
        /// </summary>
        public ObservableCollection<DeviceAPPInfo> DeviceAPPList { get; } = new ObservableCollection<DeviceAPPInfo>();

        /// <summary>
        /// Holds the WPS firmware groups the buttons and dialogs act on. Each entry is one offered
        /// firmware version plus the receivers (names and IPs) that reported it.
        /// </summary>
        private ObservableCollection<WPSDeviceInfo> _wpsDeviceList { get; } = new ObservableCollection<WPSDeviceInfo>();
        /// <summary>
        /// UpdateWPSVersion fills this while it queries. UpdateWpsDeviceList then copies it into
        /// _wpsDeviceList in one pass, so the visible list changes only after every receiver has
        /// answered.
        /// </summary>
        private ObservableCollection<WPSDeviceInfo> _wpsDeviceCache { get; } = new ObservableCollection<WPSDeviceInfo>();
        /// <summary>
        /// The selection passed to the constructor. Every flow iterates it, and isSignle, Title and
        /// the dialogs read its count.
        /// </summary>
        private List<MainWindow.DeviceInformation> _selectedDevices;
        private ObservableCollection<MainWindow.DeviceInformation> _embeddedDeviceList { get; set; } = new ObservableCollection<MainWindow.DeviceInformation>();
        /// <summary>
        /// Holds the distinct models among embedded devices, filled only in the constructor's
        /// embedded branch. Exactly one model enables LocalFileUpdateAvailable.
        /// </summary>
        private HashSet<string> _embeddedProjectorModels = new HashSet<string>();
        /// <summary>
        /// Maps each model to the order it was first seen. For devices of models A, B, A the table
        /// holds A=0 and B=1.
        /// </summary>
        private Dictionary<string, int> _modelTable = new Dictionary<string, int>();
        private ObservableCollection<EmbeddedDeviceDictionary> _embeddedProjectorDictionary = new ObservableCollection<EmbeddedDeviceDictionary>();
        /// <summary>
        /// Set in the constructor when every selected device is WPS. It routes UpdateDeviceVersion,
        /// UpdateDeviceInfo and Button_AddUpgrade_Click to the WPS paths.
        /// </summary>
        private bool _onlyWPS = false;
        private bool _onlyEmbedded = false;

        /// <summary>
        /// Bindable flag, set to true by the constructor when every selected device supports
        /// embedded firmware update.
        /// </summary>
        public bool OnlyEmbedded
        {
            get { return _onlyEmbedded; }
            set
            {
                _onlyEmbedded = value;
                OnPropertyChanged("OnlyEmbedded");
            }
        }

        public ObservableCollection<MainWindow.DeviceInformation> EmbeddedDeviceList
        {
            get { return _embeddedDeviceList; }
            set
            {
                _embeddedDeviceList = value;
                OnPropertyChanged("_embeddedDeviceList");
            }
        }

        /// <summary>
        /// Holds one entry per distinct embedded model, each with its devices. SetEmbeddedInitUI
        /// reads its Count to decide which update buttons to show.
        /// </summary>
        public ObservableCollection<EmbeddedDeviceDictionary> EmbeddedProjectorDictionary
        {
            get { return _embeddedProjectorDictionary; }
            set
            {
                _embeddedProjectorDictionary = value;
                OnPropertyChanged("EmbeddedProjectorDictionary");
            }
        }

        private string _title = string.Empty;
        /// <summary>
        /// The panel heading. It is the device's own name for a single device, or the count plus a
        /// translated word for several.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// True for zero or one selected device.
        /// </summary>
        public bool isSignle => _selectedDevices.Count <= 1;

        private string _installed_Application_Count = "";
        /// <summary>
        /// The getter builds its text from the translated label and the live DeviceAPPList.Count,
        /// for example "Installed Applications (5)", so the stored field is never read. Code that
        /// changes the list calls OnPropertyChanged("InstalledApplicationCount") to refresh the
        /// text.
        /// </summary>
        public string InstalledApplicationCount
        {
            get
            {
                return $"{CultureHelper.Translate("Installed_Application")} ({DeviceAPPList.Count})";
            }
            set
            {
                _installed_Application_Count = value;
                OnPropertyChanged("InstalledApplicationCount");
            }
        }

        private string _version = "";
        /// <summary>
        /// The text shown next to the upgrade label. Depending on the flow it holds the monitor
        /// firmware read from the device, a WPS version summary, or the translated "Updating"
        /// placeholder.
        /// </summary>
        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged("Version");
            }
        }

        /// <summary>
        /// oneKilo turns bytes into thousands of bytes, twentyMega is compared against that result
        /// (20,000,000 bytes), and FiveHundredMega is 500,000,000 bytes.
        /// </summary>
        private const int oneKilo = 1000;
        private const int FiveHundredMega = 500000000;
        private const int twentyMega = 20000;
        /// <summary>
        /// Only the constructor's embedded branch fills _embeddedProjectorModels, so this is false
        /// in the WPS and mixed flows.
        /// </summary>
        public bool LocalFileUpdateAvailable => _embeddedProjectorModels.Count == 1;

        /// <summary>
        /// Sets DataContext before anything binds, then picks the flow. The mode flags must be set
        /// before UpdateDeviceVersion runs, because that method branches on _onlyWPS.
        /// </summary>
        public ActionBarUpgrade(List<MainWindow.DeviceInformation> selectedDevices)
        {
            InitializeComponent();
            this.DataContext = this;
            _selectedDevices = selectedDevices;
            var selectedDeviceNames = new HashSet<string>(_selectedDevices.Select(device => device.Name));
            // Collects the tree nodes of the selected devices into a dictionary keyed by device
            // name. The cast requires each TreeViewItem Tag to be an MDATreeNode, and ToDictionary
            // throws if two matching nodes share a device name.
            MainWindow.FindVisualChildren<TreeViewItem>(Util.MainWindow.root)
                .Select(treeNode => (MDATreeNode)treeNode.Tag).Where(mdaNode => selectedDeviceNames.Contains(mdaNode.DeviceName))
                .ToDictionary(
                    node => node.DeviceName,
                    node => node
                );

            // Keeps only the selected devices that MdaCommand reports as supporting firmware
            // update. The embedded branch and SetEmbeddedInitUI work from this list.
            _embeddedDeviceList = new ObservableCollection<MainWindow.DeviceInformation>(_selectedDevices.
                FindAll(x => MdaCommand.Instance.IsSupportFWUpdateFunction(x)));

            int wpsDeviceCount = _selectedDevices.FindAll(x => Util.IsWPS(x.DeviceType)).Count;
            int embeddedDeviceCount = _embeddedDeviceList.Count;
            int selectedDeviceCount = _selectedDevices.Count;
            // The WPS test comes first, so a selection where every device is WPS takes the WPS
            // flow even if those devices also support embedded update. An empty selection gives 0
            // == 0 and also takes the WPS flow.
            if (wpsDeviceCount == selectedDeviceCount)
            {
                _onlyWPS = true;
                SetWPSInitUI();
            }
            else if (embeddedDeviceCount == selectedDeviceCount)
            {
                int index = 0;
                // The number of distinct models. It lets the loop mark the group created for the
                // last new model.
                int supportModelCount = _embeddedDeviceList.Select(d => d.Model).Distinct().Count();
                _embeddedProjectorModels.Clear();
                EmbeddedProjectorDictionary.Clear();
                OnlyEmbedded = true;
                // Builds one dictionary entry per model, in first-seen order. For models A, B, A:
                // A gets index 0 and both A devices, and its flag is 1 == 2, false. B gets index
                // 1, and its flag is 2 == 2, true. Later devices of an already-seen model are
                // skipped.
                foreach (var device in _embeddedDeviceList)
                {
                    string model = device.Model;

                    if (!_embeddedProjectorModels.Contains(model))
                    {
                        _modelTable[model] = index++;
                        _embeddedProjectorModels.Add(model);
                        EmbeddedDeviceDictionary embeddedDeviceDictionary = new EmbeddedDeviceDictionary(
                            model,
                            new ObservableCollection<MainWindow.DeviceInformation>(_embeddedDeviceList.Where(d => d.Model == model)),
                            index == supportModelCount
                        );
                        EmbeddedProjectorDictionary.Add(embeddedDeviceDictionary);
                    }
                }
                SetEmbeddedInitUI();
            }
            else
            {
                // Mixed selections fall through to app management. This call fetches the installed
                // apps from every device.
                UpdateDeviceInfo(_selectedDevices);
            }

            // Runs for every flow. It is async void, so the constructor continues at its first
            // await and does not wait for the device reads.
            UpdateDeviceVersion(_selectedDevices);

            Title = selectedDevices.Count == 1 ?
                selectedDevices?.FirstOrDefault()?.Name
                : $"{selectedDevices.Count} {CultureHelper.Translate("DeviceText")}";

            // This runs after SetWPSInitUI or SetEmbeddedInitUI, which hide both hints. For more
            // than one device it therefore makes the hints visible again in those flows too.
            if (_selectedDevices.Count > 1)
            {
                Label_Big_Upgrade_Hint.Visibility = Visibility.Visible;
                Label_Small_Upgrade_Hint.Visibility = Visibility.Visible;
            }
            else
            {
                Label_Big_Upgrade_Hint.Visibility = Visibility.Hidden;
                Label_Small_Upgrade_Hint.Visibility = Visibility.Hidden;
            }

            // Raises the change again when the culture switches, so the installed-app label is
            // retranslated with the current count.
            CultureHelper.CultureSubscribe(this, () =>
            {
                OnPropertyChanged("InstalledApplicationCount");
            });
        }

        /// <summary>
        /// Both steps go through the dispatcher, so worker-thread callers can use this, such as the
        /// Task.Run loops in the add-app flows. The queued order hides the refresh mask before the
        /// non-modal, topmost dialog appears.
        /// </summary>
        private void showErrorDialog(string title, string content)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                GridRefresh.Visibility = Visibility.Hidden;
            });
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var dlg = new Dialog(title, content);
                dlg.Topmost = true;
                dlg.Show();
            });
        }

        /// <summary>
        /// Handles messages routed from _clientCommunicater during a local firmware upload. Every
        /// other command or status is ignored, and the null-conditional lookups mean a message
        /// without message.status is ignored as well.
        /// </summary>
        public void LocalMsgFromClient(string command, JObject jObj)
        {
            // Only a progress message with status 2 reports a failed update.
            if (command == "device/fw/progress/update" && jObj["message"]?["status"]?.ToString() == "2")
            {
                showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
            }
        }

        public void UpdateDeviceVersion()
        {
            UpdateDeviceVersion(_selectedDevices);
        }

        /// <summary>
        /// Has three outcomes. The WPS flow refreshes WPS versions. A single monitor has its
        /// firmware read into Version, while a single device of any other type is left unchanged.
        /// Several non-WPS devices get disabled upgrade buttons and blank labels.
        /// </summary>
        public async void UpdateDeviceVersion(List<MainWindow.DeviceInformation> selectedDevices)
        {
            if (_onlyWPS)
            {
                UpdateWPSVersion();
            }
            else if (selectedDevices.Count == 1)
            {
                if (Util.IsMonitor(selectedDevices.First().DeviceType)) // Query monitor FW version
                {
                    // Reads the firmware string over the TCP ASCII port. The returned text is
                    // shown as Version without change.
                    Version = await MdaCommand.Instance.AsyncRead(Util.ZALLARO_MONITOR_FIRMWARE, selectedDevices.First().IP, IPPort.TCP_ASCII);
                }
            }
            else
            {
                Small_Button_AddUpgrade.IsEnabled = false;
                Big_Button_AddUpgrade.IsEnabled = false;
                Big_Label_Upgrade.Content = "";
                Small_Label_Upgrade.Content = "";
            }
        }

        public void UpdateDeviceInfo()
        {
            UpdateDeviceInfo(_selectedDevices);
        }

        /// <summary>
        /// Fetches every device's app list in parallel, then rebuilds DeviceAPPList. In the WPS
        /// flow it returns at once, because that flow hides the app grid.
        /// </summary>
        public async void UpdateDeviceInfo(List<MainWindow.DeviceInformation> selectedDevices)
        {
            if (_onlyWPS)
            {
                return;
            }
            // The fetches add into this call's dictionary, even if a later call has swapped the field.
            var infos = _infos = new Dictionary<string, List<DeviceAPPInfo>>();

            // Aggregate builds one Task.Run per device, and WhenAll waits for all of them.
            // ReceiveAppInfo returns an empty list on its own errors, but two devices with the
            // same Name make Dictionary.Add throw, and WhenAll rethrows that exception here.
            await Task.WhenAll(
                selectedDevices.Aggregate(new List<Task>(), (taskList, device) =>
                {
                    taskList.Add(Task.Run(async () => // 抓 App 資訊
                    {
                        var deviceApps = await ReceiveAppInfo(device.IP);
                        // The tasks run on pool threads, and Dictionary is not thread-safe, so
                        // each Add is serialized on the dictionary itself.
                        lock (infos)
                        {
                            infos.Add(device.Name, deviceApps);
                        }
                    }));

                    return taskList;
                }).ToArray()
            );

            // Saved app metadata replaces the names the devices report and supplies descriptions.
            var savedApp = Settings.Default;

            DeviceAPPList.Clear();
            // Rows are keyed by PackageName followed directly by Version. The same app at the same
            // version on several devices appears as a single row.
            foreach (var item in _infos.SelectMany(appInfo => appInfo.Value).DistinctByLambda(appinfo => (appinfo.PackageName + appinfo.Version)))
            {
                // A saved entry with the same key overrides the device-reported name. If no entry
                // matches, the name is kept and the description is set to empty.
                if (savedApp.APPInfoSetting != null)
                {
                    var matchedApp = savedApp.APPInfoSetting.APPInfoList.FirstOrDefault(appInfo => ((item.PackageName + item.Version) == (appInfo.PackageName + appInfo.Version)));
                    item.ApplicationName = matchedApp?.AppName ?? item.ApplicationName;
                    item.Description = matchedApp?.Description ?? string.Empty;
                }
                // If any device's list lacks this key, or that list is null, the name gets two
                // spaces and an asterisk. For example, an app found on 2 of 3 devices shows as
                // "Foo  *". The uninstall and info handlers detect this suffix with EndsWith("
                // *").
                if (!_infos.All(appinfos => appinfos.Value?.Any(appInfo => appInfo.PackageName + appInfo.Version == item.PackageName + item.Version) ?? false))
                {
                    item.ApplicationName = item.ApplicationName + "  *";
                }

                DeviceAPPList.Add(item);
            }
            // The rows were replaced without a binding refresh, so the count label is notified
            // here.
            OnPropertyChanged("InstalledApplicationCount");
        }

        /// <summary>
        /// Lays out the wide variant at 600 units. It shows the big update grid and right-aligns
        /// the update buttons.
        /// </summary>
        public void SetBigPage()
        {
            EmbeddedUpdateView.Width = 600;
            BorderDatagrid.Width = 600;
            ScrollViewer_Upgrade.Width = 600;
            Grid_Big_Update.Visibility = Visibility.Visible;
            Grid_Small_Update.Visibility = Visibility.Hidden;
            UpdateButtonPanel.HorizontalAlignment = HorizontalAlignment.Right;
            UpdateButtonPanel.Margin = new Thickness(0, 0, 0, 0);
        }
        /// <summary>
        /// Lays out the narrow variant at 340 units. It shows the small update grid and left-aligns
        /// the update buttons with a 20-unit margin.
        /// </summary>
        public void SetSmallPage()
        {
            EmbeddedUpdateView.Width = 340;
            BorderDatagrid.Width = 340;
            ScrollViewer_Upgrade.Width = 340;
            Grid_Big_Update.Visibility = Visibility.Hidden;
            Grid_Small_Update.Visibility = Visibility.Visible;
            UpdateButtonPanel.HorizontalAlignment = HorizontalAlignment.Left;
            UpdateButtonPanel.Margin = new Thickness(20, 0, 0, 0);
        }

        /// <summary>
        /// Runs a progress display on the clicked row. It steps from 0 to 100 percent, 100 ms per
        /// step (about 10 seconds), and keeps the row's IsNotInstallationing false for that time.
        /// </summary>
        private async void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            Button b = (sender as Button);
            var data = (b.DataContext as DeviceAPPInfo);
            data.IsNotInstallationing = false;
            for (int i = 0; i <= 100; i++)
            {
                data.InstallProgressMessage = $"Installing {i}%"; // for test
                await Task.Delay(100);
            }
            data.IsNotInstallationing = true;
        }

        /// <summary>
        /// Uploads a firmware zip to every selected device, or runs the WPS update when in the WPS
        /// flow. The refresh mask covers the panel from file selection until the final wait ends or
        /// an error hides it.
        /// </summary>
        private async void Button_AddUpgrade_Click(object sender, RoutedEventArgs e)
        {
            if (_onlyWPS)
            {
                WPSFWUpdate_Click();
                return;
            }

            // The non-WPS upload may ask the cloud service for a download path, so it needs an
            // internet connection.
            if (!WebServerService.HasInternetConnected())
            {
                Dialog dlg = new Dialog(CultureHelper.Translate("No_Internet_Connection"), $"{CultureHelper.Translate("This_operation_requires_internet_connection")}.\n\n{CultureHelper.Translate("Please_check_your_network_condition_and_try_again")}.");
                dlg.Show();
                return;
            }
            // Listening starts before the upload, so failure progress messages from the devices
            // can reach LocalMsgFromClient while files transfer.
            _clientCommunicater = new ClientCommunicater();
            _clientCommunicater.OnClientMessageReceive += LocalMsgFromClient;
            _clientCommunicater.StartListenClient();

            bool isOk = false;
            int count = 0;
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.DefaultExt = ".zip";
            openDialog.Filter = "zip File|*.zip";
            // If the file dialog is cancelled, the loop is skipped, but the code below still waits
            // 3 seconds and stops listening.
            if (openDialog.ShowDialog() == true)
            {
                GridRefresh.Visibility = Visibility.Visible;
                // Waits 3 seconds with the mask shown before the file is read.
                await Task.Delay(3000);
                FileInfo fi = new FileInfo(openDialog.FileName);

                long fileSize = fi.Length;

                // Integer division sets the later wait in minutes. For example, a
                // 1,200,000,000-byte file gives 2, and a 900,000,000-byte file gives 1, which is
                // not above 1, so the wait stays at 1.
                long delayCount = (fileSize / FiveHundredMega) > 1 ? (fileSize / FiveHundredMega) : 1;
                count = (int)delayCount;
                Util.Log("fileSize: " + fileSize + " delayCount: " + delayCount);
                foreach (var device in _selectedDevices)
                {
                    Util.Log("device.MacAddress : " + device.MacAddress + " device.Model: " + device.Model + " device.DeviceVersion: " + device.DeviceVersion);
                    // The download path comes from the model table's first device entry for this
                    // model. Only when that path is empty, or the model is not in the table, is the
                    // online service asked.
                    var dps = MdaCommand.Instance.models.TryGetValue(device.Model, out var mda) ? mda.response.devices[0].OTAdownloadPath : null;
                    string newPath = "";
                    Util.Log("download path " + dps);
                    if ((dps != null) && (dps != ""))
                    {
                        newPath = dps;
                    }
                    else
                    {
                        // Asks the cloud for a download path, sending a fixed panel and version
                        // with the device's MAC and model. Only result_code "2001" supplies
                        // download_path. For any other code the code is logged, newPath stays
                        // empty, and the file is still sent.
                        CloudCommunicater cloud = new CloudCommunicater();
                        JObject ret = await cloud.CheckFirmware(new JObject
                    {
                    { "mac_address", device.MacAddress },
                    { "model", device.Model},
                    { "panel", "WW"},
                    { "version", "V0.0.0.1" }
                    });
                        // A null reply or a missing key throws here. The catch hides the mask and
                        // shows the error dialog, but the send step below still runs for this
                        // device.
                        try
                        {
                            if (ret["result_code"].ToString() == "2001")
                            {
                                newPath = ret["download_path"].ToString();
                            }
                            else
                            {
                                Util.Log("result_code: " + ret["result_code"].ToString());
                            }

                        }
                        catch (Exception ex)
                        {
                            GridRefresh.Visibility = Visibility.Hidden;
                            Util.Log("AddUpgrade Stop : " + ex.Message);
                            showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
                        }
                    };

                    try
                    {
                        // The device receives type "3", the download path, this PC's IP and the
                        // file size in bytes as a string.
                        JObject jObjToClient = new JObject
                    {
                    { "type", "3" },
                    { "download_path", newPath },
                    { "ip", Util.LocalIP  },
                    { "size", fileSize.ToString() }
                    };
                        // The device must answer a ping within 1500 ms before its file is sent.
                        // isOk becomes true as soon as any device answers, and it enables the long
                        // wait after the loop.
                        Ping pingSender = new Ping();
                        if ((await pingSender.SendPingAsync(device.IP, 1500)).Status == IPStatus.Success)
                        {
                            isOk = true;
                            // Uploads the chosen zip under the "local_fm_update" command. Any
                            // result other than the exact string "OK" is logged and reported.
                            string result = await _clientCommunicater.TranslateFileToClient(device.IP, openDialog.FileName, "local_fm_update", jObjToClient);
                            if (result != "OK")
                            {
                                Util.Log("TranslateFileToClient :" + result);
                                showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
                            }
                        }
                        else
                        {
                            Util.Log("AddUpgrade ping fail");
                            showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
                        }
                    }
                    catch (Exception excep)
                    {
                        // Hides the mask at once, which also skips the long wait after the loop,
                        // because that wait requires a visible mask.
                        GridRefresh.Visibility = Visibility.Hidden;
                        Util.Log("AddUpgrade Stop : " + excep.Message);
                        showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
                    }

                }
            }
            // Keeps listening 3 more seconds after the last upload, so late failure messages still
            // reach LocalMsgFromClient.
            await Task.Delay(3000);
            _clientCommunicater.StopListenClient();
            // The mask stays up only if no error has hidden it. The code then waits 60 seconds per
            // delay unit, so count 2 keeps the panel covered for 120 seconds.
            if (isOk && GridRefresh.Visibility == Visibility.Visible)
            {
                await Task.Delay(60000 * count);
            }

            // Leaves a Collapsed mask as it is and hides any other state.
            if (GridRefresh.Visibility != Visibility.Collapsed)
            {
                GridRefresh.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows a loading dialog and reads each device's DLP, MCU and LAN firmware versions in
        /// parallel. Unsupported parts are set to "N/A". At the same time it queries the update
        /// server for each part. When both finish, it opens the firmware dialog modally in server
        /// mode.
        /// </summary>
        private async void OTA_Click(object sender, RoutedEventArgs e)
        {
            var loading = new mdaTool.pop.LoadingDialog();
            loading.Show();
            // Replaces the constructor's filtered list with all selected devices, in selection
            // order, before the dialog receives it.
            _embeddedDeviceList.Clear();
            List<Task> tasks = new List<Task>();
            foreach (var device in _selectedDevices)
            {
                var task = Task.Run(async () =>
                {
                    bool supportDLP = MdaCommand.Instance.IsSupportFWUpdateByType(device, "DLP");
                    bool supportMCU = MdaCommand.Instance.IsSupportFWUpdateByType(device, "MCU");
                    bool supportLAN = MdaCommand.Instance.IsSupportFWUpdateByType(device, "LAN");
                    // Reads each supported part with retries and passes the current version as the
                    // last argument. The MCU read uses 10 where the other two use 5.
                    device.DLPVersion = supportDLP ? await MdaCommand.Instance.AsyncReadByCommandWithRetry(5, 100, Util.ZALLARO_PROJECTOR_DLPFWVER_CMD, device.IP, device.DLPVersion) : "N/A";
                    device.MCUVersion = supportMCU ? await MdaCommand.Instance.AsyncReadByCommandWithRetry(10, 100, Util.ZALLARO_PROJECTOR_MCUFWVER_CMD, device.IP, device.MCUVersion) : "N/A";
                    device.LANVersion = supportLAN ? await MdaCommand.Instance.AsyncReadByCommandWithRetry(5, 100, Util.ZALLARO_PROJECTOR_LANFWVER_CMD, device.IP, device.LANVersion) : "N/A";
                    return;
                });
                _embeddedDeviceList.Add(device);
                tasks.Add(task);
            }

            var dlpInfo = new Dictionary<string, JObject>();
            var mcuInfo = new Dictionary<string, JObject>();
            var lanInfo = new Dictionary<string, JObject>();
            // The server queries run while the device-read tasks are still running. Both must
            // complete before the loading dialog closes.
            await QueryFWVersionByDevice(_embeddedDeviceList, dlpInfo, mcuInfo, lanInfo);
            await Task.WhenAll(tasks);
            loading.Close();
            var fwDlg = new EmbeddedFWUpdateTabDialog(_embeddedDeviceList, true, string.Empty, dlpInfo, mcuInfo, lanInfo);
            fwDlg.ShowDialog();
        }

        /// <summary>
        /// Opens the firmware dialog in local-file mode with the chosen zip and no server data. The
        /// device list is cleared before the file prompt, so cancelling leaves it empty.
        /// </summary>
        private void LocalFiles_Click(object sender, RoutedEventArgs e)
        {
            _embeddedDeviceList.Clear();
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.DefaultExt = ".zip";
            openDialog.Filter = "zip File|*.zip";
            if (openDialog.ShowDialog() != true)
            {
                return;
            }
            foreach (var device in _selectedDevices)
            {
                _embeddedDeviceList.Add(device);
            }
            var fwDlg = new EmbeddedFWUpdateTabDialog(_embeddedDeviceList, false, openDialog.FileName, null, null, null);
            fwDlg.ShowDialog();
        }

        /// <summary>
        /// Opens the edit dialog for one row, then saves the result. A confirmed edit updates the
        /// row and either adds a settings entry or overwrites the one with the same
        /// package-and-version key. The app lists are refetched whether or not the user confirms.
        /// </summary>
        private void MenuItem_EditApplicationInfo_Click(object sender, RoutedEventArgs e)
        {
            var data = (sender as MenuItem).DataContext as DeviceAPPInfo;

            var setting = Settings.Default;
            // Creates the settings container on first use, so the list lookups below always have a
            // list.
            setting.APPInfoSetting = setting.APPInfoSetting ?? new APPInfoSetting
            {
                APPInfoList = new List<APPInfoSetting.APPInfo>()
            };
            var newAppInfo = new APPInfoSetting.APPInfo
            {
                AppName = data.ApplicationName,
                PackageName = data.PackageName,
                Version = data.Version,
                Description = data.Description
            };
            List<string> otherAppName = new List<string>();
            foreach (var app in DeviceAPPList)
            {
                otherAppName.Add(app.ApplicationName);
            }

            // The name list holds every current row name, including this row's own. The dialog
            // receives it together with the "menu" argument.
            var dlg = new EditApplicationInfo(newAppInfo, "menu", otherAppName);
            if (dlg.ShowDialog() == true)
            {
                data.ApplicationName = newAppInfo.AppName;
                data.Description = newAppInfo.Description;
                // Matches the saved entry by the same PackageName+Version key that
                // UpdateDeviceInfo uses for overrides.
                var targetAppinfo = setting.APPInfoSetting.APPInfoList.FirstOrDefault(appInfo => (newAppInfo.PackageName + newAppInfo.Version) == (appInfo.PackageName + appInfo.Version));
                if (targetAppinfo == null)
                {
                    setting.APPInfoSetting.APPInfoList.Add(newAppInfo);
                }
                else
                {
                    // Reflection copies every public property of newAppInfo onto the stored entry.
                    // The entry keeps its identity in the list but takes all of newAppInfo's
                    // values.
                    typeof(APPInfoSetting.APPInfo)
                    .GetProperties()
                    .ToList()
                    .ForEach(prop => prop.SetValue(targetAppinfo, prop.GetValue(newAppInfo)));
                }
                Settings.Default.Save();
            };
            // Refetches from all devices, which rebuilds DeviceAPPList and reapplies saved names.
            UpdateDeviceInfo(_selectedDevices);
        }

        /// <summary>
        /// Uninstalls an app from every selected device after confirmation, then removes its saved
        /// metadata and its row. Partially installed apps get a dialog listing the devices that
        /// hold them. Other apps get a plain confirm dialog. Both branches send the same command.
        /// </summary>
        private async void MenuItem_Uninstall_Click(object sender, RoutedEventArgs e)
        {
            if (!WebServerService.HasInternetConnected())
            {
                Dialog dlg = new Dialog(CultureHelper.Translate("No_Internet_Connection"), $"{CultureHelper.Translate("This_operation_requires_internet_connection")}.\n\n{CultureHelper.Translate("Please_check_your_network_condition_and_try_again")}.");
                dlg.Show();
                return;
            }
            var data = (sender as MenuItem).DataContext as DeviceAPPInfo;

            var setting = Settings.Default;
            setting.APPInfoSetting = setting.APPInfoSetting ?? new APPInfoSetting
            {
                APPInfoList = new List<APPInfoSetting.APPInfo>()
            };
            var appInfo = new APPInfoSetting.APPInfo
            {
                AppName = data.ApplicationName,
                PackageName = data.PackageName,
                Version = data.Version,
                Description = data.Description
            };
            // Matches the "  *" suffix that UpdateDeviceInfo appends to apps missing from some
            // devices.
            if (data.ApplicationName.EndsWith(" *"))
            {
                // Lists the names of the devices whose last fetched app list contains this
                // package-and-version key.
                var devices = _infos.Where(info => info.Value.Any(app => (app.PackageName + app.Version) == (data.PackageName + data.Version)))
                    .Select(app => app.Key).ToList();
                var dlg = new UninstallPartial(appInfo, devices, _selectedDevices.Count);
                dlg.ShowDialog();
                if (dlg.DialogResult == true)
                {
                    // Operation type 3 with the package name and version code is sent to each
                    // selected device in turn, including devices that lack the app.
                    JObject jObjToClient = new JObject
                    {
                        { "package_name", data.PackageName },
                        { "version_code", data.VersionCode },
                        { "operation_type", 3 }
                    };
                    foreach (var device in _selectedDevices)
                    {
                        await ClientCommunicater.TranslateMsgToClient(device.IP, "local_app_control", jObjToClient);
                    }
                    try
                    {
                        // Removes the saved metadata by key. A missing entry is only logged, and
                        // the row is removed from the list either way, without refetching.
                        var appIndex = setting.APPInfoSetting.APPInfoList.
                            FindIndex(savedApp => (data.PackageName + data.Version) == (savedApp.PackageName + savedApp.Version));
                        if (appIndex >= 0)
                        {
                            setting.APPInfoSetting.APPInfoList.RemoveAt(appIndex);
                            Settings.Default.Save();
                        }
                        else
                        {
                            Util.Log($"MenuItem_Uninstall_Click {data.PackageName}[{data.Version}] not found in property setting");
                        }
                        DeviceAPPList.Remove(data);
                        OnPropertyChanged("InstalledApplicationCount");
                    }
                    catch (Exception ex)
                    {
                        Util.Log("error mesage:" + ex.Message.ToString());
                    }
                }
            }
            else
            {
                // Builds a confirmation naming the app, with translated Uninstall and Cancel
                // buttons.
                string title = CultureHelper.Translate("Uninstall_Application");
                string content = $"{CultureHelper.Translate("Application")} {data.ApplicationName} {CultureHelper.Translate("is_going_to_be_uninstalled")}.\n\n {CultureHelper.Translate("This_cannot_be_undone_Please_confirm_the_action")}.";
                Dialog dlg = new Dialog(title, content, CultureHelper.Translate("Uninstall"), CultureHelper.Translate("BtnCancel"), false);
                dlg.ShowDialog();
                if (dlg.DialogResult == true)
                {
                    JObject jObjToClient = new JObject
                    {
                        { "package_name", data.PackageName },
                        { "version_code", data.VersionCode },
                        { "operation_type", 3 }
                    };
                    foreach (var device in _selectedDevices)
                    {
                        await ClientCommunicater.TranslateMsgToClient(device.IP, "local_app_control", jObjToClient);
                    }
                    try
                    {
                        var appIndex = setting.APPInfoSetting.APPInfoList.
                            FindIndex(savedApp => (data.PackageName + data.Version) == (savedApp.PackageName + savedApp.Version));
                        if (appIndex >= 0)
                        {
                            setting.APPInfoSetting.APPInfoList.RemoveAt(appIndex);
                            Settings.Default.Save();
                        }
                        else
                        {
                            Util.Log($"MenuItem_Uninstall_Click {data.PackageName}[{data.Version}] not found in property setting");
                        }
                        DeviceAPPList.Remove(data);
                        OnPropertyChanged("InstalledApplicationCount");
                    }
                    catch (Exception ex)
                    {
                        Util.Log("error mesage:" + ex.Message.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Picks the Windows or Android install flow from the first selected device's subtype. Any
        /// exception from either flow, including First on an empty selection, is only logged.
        /// </summary>
        private async void Button_AddAPP_Click(object sender, RoutedEventArgs e)
        {
            if (!WebServerService.HasInternetConnected())
            {
                Dialog dlg = new Dialog(CultureHelper.Translate("No_Internet_Connection"), $"{CultureHelper.Translate("This_operation_requires_internet_connection")}.\n\n{CultureHelper.Translate("Please_check_your_network_condition_and_try_again")}.");
                dlg.Show();
                return;
            }
            try
            {
                if (Util.IsWindowsSubType(_selectedDevices.First().DeviceSubType))
                {
                    await WindowsAddAPP();
                }
                else
                {
                    await AndroidAddAPP();
                }
            }
            catch (Exception ex)
            {
                Util.Log("AddAPP Exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Installs an APK on every selected device. It parses the package, rejects versions not
        /// newer than an installed row of the same name, and confirms metadata in a dialog. Then it
        /// saves that metadata, adds a placeholder row, and sends the file with its MD5 to each
        /// device in turn.
        /// </summary>
        private async Task AndroidAddAPP()
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.DefaultExt = ".apk";
            openDialog.Filter = "apk File|*.apk";

            if (openDialog.ShowDialog() == true)
            {
                string apkFilePath = openDialog.FileName;
                ApkInfoParser appInfoParser = new ApkInfoParser();
                //Not APK file or APK read fail
                if (!appInfoParser.CreateParser(apkFilePath))
                {
                    Dialog dlg = new Dialog(CultureHelper.Translate("Not_Applicable_File"), $"{CultureHelper.Translate("The_file_selected_might_be_broken_with_incorrect_version_code")} / {CultureHelper.Translate("package_name_or_not_applicable")}. \n\n{CultureHelper.Translate("Please_try_another_one")}.");
                    dlg.Show();
                    return;
                }

                // Rejects the APK when a row of the same name has a version code greater than or
                // equal to the new one. For example, installed 12 against new 12 is rejected, and
                // new 13 passes. A non-numeric code makes int.Parse throw, and Button_AddAPP_Click
                // logs it.
                foreach (var app in DeviceAPPList)
                {
                    if ((app.ApplicationName == appInfoParser.ApplicationName) && (int.Parse(app.VersionCode) >= int.Parse(appInfoParser.VersionCode)))
                    {
                        Util.Log("installing app version duplicated or older than current app, Current app name:" + app.ApplicationName + " ver:" + app.VersionCode + " installing ver:" + appInfoParser.VersionCode);
                        showErrorDialog(CultureHelper.Translate("Version_Conflict"), CultureHelper.Translate("Version_Conflict_Message"));
                        return;
                    }
                }

                var setting = Settings.Default;
                setting.APPInfoSetting = setting.APPInfoSetting ?? new APPInfoSetting
                {
                    APPInfoList = new List<APPInfoSetting.APPInfo>()
                };
                // Reuses a saved entry whose key matches the package name plus version name.
                // Otherwise it starts a new entry that records the APK's file name.
                var appInfo = setting.APPInfoSetting.APPInfoList.FirstOrDefault(savedApp => appInfoParser.PackageName + appInfoParser.VersionName == savedApp.PackageName + savedApp.Version) ??
                new APPInfoSetting.APPInfo
                {
                    AppName = appInfoParser.ApplicationName,
                    Description = string.Empty,
                    PackageName = appInfoParser.PackageName,
                    Version = appInfoParser.VersionName,
                    FileName = openDialog.SafeFileName
                };

                // The row created after the dialog reads appInfo.Description, so the description
                // confirmed in the dialog appears on the new row.
                var addDialog = new AddApplicationInfo(appInfo);

                if (addDialog.ShowDialog() == true)
                {
                    setting.APPInfoSetting.APPInfoList.Add(appInfo);
                    Settings.Default.Save();

                    // Placeholder row with an empty date and "0 MB". The refetch at the end
                    // replaces it with the device-reported values.
                    DeviceAPPInfo item = new DeviceAPPInfo()
                    {
                        ApplicationName = appInfoParser.ApplicationName,
                        Version = appInfoParser.VersionName,
                        DateModifed = string.Empty,
                        Size = "0 MB",
                        PackageName = appInfoParser.PackageName,
                        Description = appInfo.Description
                    };
                    DeviceAPPList.Add(item);
                    OnPropertyChanged("InstalledApplicationCount");
                    // Keeps the row's IsNotInstallationing false until the install sequence ends.
                    item.IsNotInstallationing = false;

                    Ping pingSender = new Ping();
                    FileInfo fi = new FileInfo(openDialog.FileName);
                    var fileSize = fi.Length;
                    // Sets the progress pace from the size in thousands of bytes. For example,
                    // 60,000,000 bytes gives 60,000 KB, which is above 20,000, so the factor is 3.
                    // 30,000,000 bytes gives 30,000 / 20,000 = 1 by integer division. Anything up
                    // to 20,000 KB also gives 1.
                    long delayCount = (fileSize / oneKilo) > twentyMega ? ((fileSize / oneKilo) / twentyMega) : 1;

                    Util.Log("fileSize: " + fileSize + " delayCount: " + delayCount);

                    // Hashes the whole file with MD5 and formats it as lowercase hex without
                    // dashes. The hash is sent in the install message beside the file.
                    string md5String;
                    using (var md5 = MD5.Create())
                    {
                        using (var stream = File.OpenRead(openDialog.FileName))
                        {
                            var hash = md5.ComputeHash(stream);
                            md5String = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                        }
                    }
                    // Runs the per-device loop on the thread pool. A return inside the lambda ends
                    // only the lambda, so the method still sets 100 percent, waits, and refetches
                    // even after a failure.
                    await Task.Run(async () =>
                    {
                        JObject jObjToClient = new JObject
                        {
                            { "app_name", openDialog.SafeFileName },
                            { "operation_type", 1 },
                            { "md5", md5String }
                        };
                        foreach (var device in _selectedDevices)
                        {
                            // Devices are handled one at a time. A failed ping or a non-"OK"
                            // transfer shows the error and skips every remaining device.
                            if ((await pingSender.SendPingAsync(device.IP, 1500)).Status == IPStatus.Success)
                            {
                                string result = await new ClientCommunicater().TranslateFileToClient(device.IP, openDialog.FileName, "local_app_control", jObjToClient);
                                if (result != "OK")
                                {
                                    Util.Log("TranslateFileToClient :" + result);
                                    showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
                                    return;
                                }
                                // After each successful transfer, progress runs from 0 to 98
                                // percent in 50 steps of 300 ms times the delay factor. That is 15
                                // seconds per device at factor 1, and the display restarts at 0
                                // for each device.
                                await Task.Run(async () =>
                                {
                                    for (int i = 0; i < 50; i++)
                                    {
                                        item.InstallProgressMessage = $"{CultureHelper.Translate("Installing")} {i * 2}%";
                                        await Task.Delay(300 * (int)delayCount);
                                    }
                                });
                            }
                            else
                            {
                                Util.Log("ping fail, cancel app install");
                                showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
                                return;
                            }
                        }
                    });
                    // Reports 100 percent even if the loop stopped early.
                    item.InstallProgressMessage = CultureHelper.Translate("Installing") + " 100%";
                    await Task.Delay(1500); //wait for client receive status change

                    // The refetch clears and rebuilds DeviceAPPList, so this item may no longer be
                    // a row by the time its flag is reset.
                    UpdateDeviceInfo(_selectedDevices);
                    item.IsNotInstallationing = true;
                }
            }
        }

        /// <summary>
        /// Installs an EXE on every selected device. It takes the name and version from the file's
        /// version resource and compares versions with System.Version. Saving metadata and sending
        /// the file then follow the same steps as AndroidAddAPP.
        /// </summary>
        private async Task WindowsAddAPP()
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.DefaultExt = ".exe";
            openDialog.Filter = "exe File|*.exe";

            if (openDialog.ShowDialog() == true)
            {
                string exeFilePath = openDialog.FileName;
                Boolean checkResult = true;
                string updateVersion = "";

                //Not EXE file or EXE read fail
                string productVersion = "";
                string fileVersion = "";
                string productName = "";
                string fileDescription = "";
                try
                {
                    // Reads the version resource. Any exception from here to the end of the
                    // install is caught below and only logged.
                    FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(exeFilePath);
                    productVersion = myFileVersionInfo.ProductVersion;
                    fileVersion = myFileVersionInfo.FileVersion;
                    productName = myFileVersionInfo.ProductName;
                    fileDescription = myFileVersionInfo.FileDescription;
                    // Only empty strings are rejected here. A null field fails later, when Version
                    // parsing or Contains throws, and the catch below logs it.
                    if ((productVersion == "") || (productName == "") || (fileVersion == ""))
                    {
                        checkResult = false;
                    }
                    if (!checkResult)
                    {
                        Dialog dlg = new Dialog(CultureHelper.Translate("Not_Applicable_File"), $"{CultureHelper.Translate("The_file_selected_might_be_broken_with_incorrect_version_code")} / {CultureHelper.Translate("package_name_or_not_applicable")}. \n\n{CultureHelper.Translate("Please_try_another_one")}.");
                        dlg.Show();
                        return;
                    }

                    // A row matches when its name appears anywhere inside the EXE's product name.
                    // Every matching row is checked, and any one that is newer than the file
                    // blocks the install.
                    foreach (var app in DeviceAPPList)
                    {
                        if (productName.Contains(app.ApplicationName))
                        {
                            // Version parsing throws on text such as "1.2-beta", which ends the
                            // flow in the catch below. Equal versions pass the >= test, unlike the
                            // Android flow, where an equal code is rejected.
                            Version versions = new Version(app.Version);
                            Version updateVersions;
                            if (app.ApplicationName.Contains("InstaShare 2"))
                            {
                                updateVersions = new Version(productVersion);
                            }
                            else
                            {
                                updateVersions = new Version(fileVersion);
                            }
                            bool bigger = updateVersions >= versions;
                            // Holds the version from the last matching row. If no row matches, it
                            // stays empty, and the saved entry and row get an empty version.
                            updateVersion = updateVersions != null ? updateVersions.ToString() : null;
                            Util.Log($"devVersion:{versions} updateVersion:{updateVersion}");
                            if (!bigger)
                            {
                                Util.Log("installing app version duplicated or older than current app, Current app name:" + app.ApplicationName + " ver:" + app.Version + " installing ver:" + updateVersion);
                                showErrorDialog(CultureHelper.Translate("Version_Conflict"), CultureHelper.Translate("Version_Conflict_Message"));
                                return;
                            }
                        }
                    }

                    var setting = Settings.Default;
                    setting.APPInfoSetting = setting.APPInfoSetting ?? new APPInfoSetting
                    {
                        APPInfoList = new List<APPInfoSetting.APPInfo>()
                    };
                    // Looks up saved metadata by product name plus version. A new entry stores the
                    // file description in PackageName.
                    var appInfo = setting.APPInfoSetting.APPInfoList.FirstOrDefault(savedApp => productName + updateVersion.ToString() == savedApp.PackageName + savedApp.Version) ??
                    new APPInfoSetting.APPInfo
                    {
                        AppName = productName,
                        Description = string.Empty,
                        PackageName = fileDescription,
                        Version = updateVersion.ToString()
                    };
                    var addDialog = new AddApplicationInfo(appInfo);

                    if (addDialog.ShowDialog() == true)
                    {

                        setting.APPInfoSetting.APPInfoList.Add(appInfo);
                        Settings.Default.Save();
                        DeviceAPPInfo item = new DeviceAPPInfo()
                        {
                            ApplicationName = productName,
                            Version = updateVersion.ToString(),
                            DateModifed = string.Empty,
                            Size = "0 MB",
                            PackageName = fileDescription,
                            Description = appInfo.Description
                        };
                        DeviceAPPList.Add(item);
                        OnPropertyChanged("InstalledApplicationCount");

                        item.IsNotInstallationing = false;

                        Ping pingSender = new Ping();
                        FileInfo fi = new FileInfo(openDialog.FileName);
                        var fileSize = fi.Length;
                        // Uses the same pacing formula as the APK flow: the size in thousands of
                        // bytes over 20,000, with a minimum of 1.
                        long delayCount = (fileSize / oneKilo) > twentyMega ? ((fileSize / oneKilo) / twentyMega) : 1;

                        Util.Log("fileSize: " + fileSize + " delayCount: " + delayCount);

                        string md5String;
                        using (var md5 = MD5.Create())
                        {
                            using (var stream = File.OpenRead(openDialog.FileName))
                            {
                                var hash = md5.ComputeHash(stream);
                                md5String = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                            }
                        }
                        await Task.Run(async () =>
                        {
                            JObject jObjToClient = new JObject
                            {
                                { "app_name", openDialog.SafeFileName },
                                { "operation_type", 1 },
                                { "md5", md5String }
                            };
                            foreach (var device in _selectedDevices)
                            {
                                if ((await pingSender.SendPingAsync(device.IP, 1500)).Status == IPStatus.Success)
                                {
                                    string result = await new ClientCommunicater().TranslateFileToClient(device.IP, openDialog.FileName, "local_app_control", jObjToClient);
                                    if (result != "OK")
                                    {
                                        Util.Log("TranslateFileToClient :" + result);
                                        showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
                                        return;
                                    }
                                    await Task.Run(async () =>
                                    {
                                        for (int i = 0; i < 50; i++)
                                        {
                                            item.InstallProgressMessage = $"{CultureHelper.Translate("Installing")} {i * 2}%";
                                            await Task.Delay(300 * (int)delayCount);
                                        }
                                    });
                                }
                                else
                                {
                                    Util.Log("ping fail, cancel app install");
                                    showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
                                    return;
                                }
                            }
                        });
                        item.InstallProgressMessage = CultureHelper.Translate("Installing") + " 100%";
                        await Task.Delay(1500); //wait for client receive status change

                        UpdateDeviceInfo(_selectedDevices);
                        item.IsNotInstallationing = true;
                    }
                }
                catch (Exception exp)
                {
                    // Any failure in reading, comparing or sending ends the flow with only a log
                    // line, and the user sees no dialog.
                    checkResult = false;
                    Util.Log("check windows package fail :" + exp.Message);
                }
            }
        }

        /// <summary>
        /// Opens a modal list of the selected devices.
        /// </summary>
        private void ButtonListDialog_Click(object sender, RoutedEventArgs e)
        {
            DeviceListDialog deviceListDialog = new DeviceListDialog(_selectedDevices);
            deviceListDialog.ShowDialog();
        }

        /// <summary>
        /// Shows app details for a row. Partial apps open a dialog that lists the devices holding
        /// them, and its result is neither read nor saved. Other apps use the same edit-and-save
        /// steps as the context-menu edit, with the dialog created without the "menu" argument.
        /// </summary>
        private void ButtonAppInfo_Click(object sender, RoutedEventArgs e)
        {
            Button b = (sender as Button);
            var data = (b.DataContext as DeviceAPPInfo);
            var setting = Settings.Default;
            setting.APPInfoSetting = setting.APPInfoSetting ?? new APPInfoSetting
            {
                APPInfoList = new List<APPInfoSetting.APPInfo>()
            };

            var newAppInfo = new APPInfoSetting.APPInfo
            {
                AppName = data.ApplicationName,
                PackageName = data.PackageName,
                Version = data.Version,
                Description = data.Description
            };
            // Uses the same suffix test as the uninstall handler to detect apps missing from some
            // devices.
            if (data.ApplicationName.EndsWith(" *"))
            {
                var devices = _infos.Where(info => info.Value.Any(app => (app.PackageName + app.Version) == (data.PackageName + data.Version)))
                    .Select(app => app.Key).ToList();
                var dlg = new EditApplicationInfoPartial(newAppInfo, devices, _selectedDevices.Count);
                dlg.ShowDialog();
            }
            else
            {
                List<string> otherAppName = new List<string>();
                foreach (var app in DeviceAPPList)
                {
                    otherAppName.Add(app.ApplicationName);
                }

                // The name list includes the row's own name, as in the context-menu edit.
                var dlg = new EditApplicationInfo(newAppInfo, otherAppName);

                if (dlg.ShowDialog() == true)
                {
                    data.ApplicationName = newAppInfo.AppName;
                    data.Description = newAppInfo.Description;
                    var targetAppinfo = setting.APPInfoSetting.APPInfoList.FirstOrDefault(appInfo => (newAppInfo.PackageName + newAppInfo.Version) == (appInfo.PackageName + appInfo.Version));
                    if (targetAppinfo == null)
                    {
                        setting.APPInfoSetting.APPInfoList.Add(newAppInfo);
                    }
                    else
                    {
                        typeof(APPInfoSetting.APPInfo)
                        .GetProperties()
                        .ToList()
                        .ForEach(prop => prop.SetValue(targetAppinfo, prop.GetValue(newAppInfo)));
                    }
                    Settings.Default.Save();
                }
            }
            // Refetches the app lists whether or not the user saved anything.
            UpdateDeviceInfo(_selectedDevices);
        }

        /// <summary>
        /// Shows firmware details for the WPS groups. With one group, it shows the full list when
        /// the status is unknown, the version alone when every receiver is in the group, and
        /// otherwise the version with the group's description and receiver names. With zero groups
        /// or several groups it shows the full list.
        /// </summary>
        private void ButtonFWInfo_Click(object sender, RoutedEventArgs e)
        {
            // With zero groups this takes the else branch and opens the list dialog on an empty
            // collection.
            if (_wpsDeviceList.Count == 1)
            {
                if (_wpsDeviceList[0].OtaVersion == "[Status unknown]")
                {
                    var dlg = new WPSFWList(_wpsDeviceList);
                    dlg.ShowDialog();
                }
                else if (_selectedDevices.Count() == _wpsDeviceList[0].SameFWRxCount)
                {
                    WpsDeviceUpdateInfo dlg = new WpsDeviceUpdateInfo(_wpsDeviceList[0].OtaVersion, "N/A", "N/A");
                    dlg.ShowDialog();
                }
                else
                {
                    WpsDeviceUpdateInfo dlg = new WpsDeviceUpdateInfo(_wpsDeviceList[0].OtaVersion, _wpsDeviceList[0].Description, _wpsDeviceList[0].RxNameList, "N/A", "N/A");
                    dlg.ShowDialog();
                }
            }
            else
            {
                var dlg = new WPSFWList(_wpsDeviceList);
                dlg.ShowDialog();
            }

            // Logs every group's version and receiver names after the dialog closes.
            foreach (var device in _wpsDeviceList)
            {
                Util.Log($"FW version: {device.OtaVersion}, Rx name list: {device.RxNameList}");
            }
        }

        /// <summary>
        /// Asks each receiver in turn for its OTA info and expects three comma-separated fields:
        /// the current version, the offered version and a status. Status -1 and malformed replies
        /// go to an unknown-status group, and status 1 goes to a group per offered version. Status
        /// 0 and status 2 create no group and only feed the summaries passed to
        /// ProcessWpsFWUpdateUI.
        /// </summary>
        private async void UpdateWPSVersion()
        {
            _wpsDeviceCache.Clear();
            string newerVersion = string.Empty;
            string curreuntVersion = string.Empty;
            var updatingWpsCount = 0;
            foreach (var device in _selectedDevices)
            {
                var response = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_WPS_OTAINFO_CMD, device.IP);
                // A null, empty or non-three-field reply adds the device to the unknown-status
                // group with "None" as its current version.
                var infos = string.IsNullOrEmpty(response) ? null : response.Split(',');
                if (infos != null && infos.Length == 3)
                {
                    if (infos[2] == "-1") // [Status unknown]
                    {
                        AddWPSVersion(infos[0], "[Status unknown]", device.Name, device.IP);
                    }
                    else if (infos[2] == "0") // Can't find the latest version
                    {
                        // Clears the update timestamp that CheckRxFwUpdateStatus uses. The
                        // device's current version then joins the summary, which stays a single
                        // value while all devices agree and becomes "various" once two differ.
                        device.FwUpdateTimeStamp = string.Empty;
                        if (curreuntVersion == string.Empty) //first access
                        {
                            curreuntVersion = infos[1];
                        }
                        else
                        {
                            curreuntVersion = (curreuntVersion == infos[1] ? curreuntVersion : "various");
                        }
                    }
                    else if (infos[2] == "1") // Find the latest version
                    {
                        // Groups the receiver under its offered version and sums up the offered
                        // versions the same way. For example, receivers offered 1.2 and 1.2 give
                        // "1.2", while 1.2 and 1.3 give "various".
                        AddWPSVersion(infos[0], infos[1], device.Name, device.IP);
                        if (string.IsNullOrEmpty(newerVersion)) //first access
                        {
                            newerVersion = infos[1];
                        }
                        else
                        {
                            newerVersion = (newerVersion == infos[1] ? newerVersion : "various");
                        }
                    }
                    else if (infos[2] == "2") // FW update is in progress
                    {
                        // Receivers already updating are only counted. ProcessWpsFWUpdateUI
                        // compares this count with the selection size.
                        updatingWpsCount++;
                    }
                }
                else
                {
                    AddWPSVersion("None", "[Status unknown]", device.Name, device.IP);
                }
            }
            // The cache becomes visible only after every receiver has been queried, and the UI is
            // then chosen from the final groups.
            UpdateWpsDeviceList();
            ProcessWpsFWUpdateUI(newerVersion, curreuntVersion, updatingWpsCount);
        }

        /// <summary>
        /// Adds a receiver to the group for its offered version, or starts a new group. A name
        /// already in the group is ignored. Joining appends the name after ", ", records its IP,
        /// increments the count and rewrites the "N (out of M)" description.
        /// </summary>
        private void AddWPSVersion(string currentVersion, string fwVersion, string name, string ip)
        {
            foreach (var device in _wpsDeviceCache)
            {
                // Groups are matched by offered version alone. For example, receivers at current
                // 1.0 and 1.1 both offered 1.2 share one group, and its CurrentVersion becomes
                // "various".
                if (device.OtaVersion == fwVersion) //already exist
                {
                    if (device.RxIPs.ContainsKey(name))
                        return;
                    // Names accumulate in arrival order, such as "rx1, rx2". RxIPs keeps the same
                    // receivers keyed by name for WPSFWUpdate_Click.
                    device.RxNameList = device.RxNameList + ", " + name;
                    device.RxIPs[name] = ip;
                    ++device.SameFWRxCount;
                    if (device.OtaVersion == "[Status unknown]")
                    {
                        device.Description = $"{CultureHelper.Translate("Unknown_Status_Devices_")} {device.SameFWRxCount} ({CultureHelper.Translate("out_of")} {_selectedDevices.Count})";
                    }
                    else
                    {
                        device.Description = $"{CultureHelper.Translate("Applicable_devices_")} {device.SameFWRxCount} ({CultureHelper.Translate("out_of")} {_selectedDevices.Count})";
                        if (device.CurrentVersion != currentVersion)
                        {
                            device.CurrentVersion = "various"; // Set to "various" if the rx have the same firmware level but not the same current version
                        }
                    }
                    return;
                }
            }
            // A new group starts with this receiver alone, a count of 1, and the selection size as
            // the "out of" total.
            var newRxDevice = new WPSDeviceInfo()
            {
                RxNameList = name,
                RxIPs = { { name, ip } },
                OtaVersion = fwVersion,
                SameFWRxCount = 1,
                CurrentVersion = currentVersion,
                Description = $"{CultureHelper.Translate("Applicable_devices_")} 1 ({CultureHelper.Translate("out_of")} {_selectedDevices.Count})"
            };
            _wpsDeviceCache.Add(newRxDevice);
        }

        /// <summary>
        /// Confirms and starts a WPS firmware update. It proceeds only when exactly one group
        /// exists. The confirmation omits the description and names when that group holds every
        /// selected receiver. With zero or several groups it shows the list dialog and returns.
        /// </summary>
        private async void WPSFWUpdate_Click()
        {
            WpsUpdateConfirmationDialog dlg;
            if (_wpsDeviceList.Count == 1)
            {
                if (_selectedDevices.Count() == _wpsDeviceList[0].SameFWRxCount)
                {
                    dlg = new WpsUpdateConfirmationDialog(_wpsDeviceList[0].OtaVersion, _wpsDeviceList[0].CurrentVersion, "", "", "N/A", "N/A", "N/A", "N/A");
                    dlg.ShowDialog();
                }
                else
                {
                    dlg = new WpsUpdateConfirmationDialog(_wpsDeviceList[0].OtaVersion, _wpsDeviceList[0].CurrentVersion, _wpsDeviceList[0].Description, _wpsDeviceList[0].RxNameList, "N/A", "N/A", "N/A", "N/A");
                    dlg.ShowDialog();
                }
            }
            else
            {
                var fwListDlg = new WPSFWList(_wpsDeviceList);
                fwListDlg.ShowDialog();
                return;
            }

            // Sends the update command to every receiver in the group and logs each reply. The
            // reply is checked before the running flag, so a failure does not stop later receivers
            // from getting the command.
            if (dlg.DialogResult == true)
            {
                // send Rx firmware update command to MDE
                bool allRxCanUpdate = true;
                // Each receiver of the group gets the command at its IP.
                foreach (var rx in _wpsDeviceList[0].RxIPs)
                {
                    Util.Log("Send Rx fw update command to " + rx.Value);
                    var result = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_WPS_RXOTAUPDATE_CMD, rx.Value);
                    Util.WriteStatusLog(result, "Rx FW Update", rx.Key);
                    // A receiver counts as failed when its reply is empty or exactly "Block Item".
                    // The UI switches to updating only when none failed.
                    allRxCanUpdate = (!string.IsNullOrEmpty(result) && result != "Block Item") && allRxCanUpdate;
                }

                if (allRxCanUpdate)
                {
                    // Disables the button, hides the firmware info buttons and shows the refresh
                    // mask. Version is set to empty.
                    SetWpsFWUpdateUI(CultureHelper.Translate("Update_Device_Now"), false, "", "", Visibility.Collapsed, Visibility.Visible);
                }
            }
        }

        /// <summary>
        /// Hides the app area and shows the firmware info buttons, disabled until
        /// UpdateWpsDeviceList enables them. Version reads "Updating" until UpdateWPSVersion
        /// finishes.
        /// </summary>
        private void SetWPSInitUI()
        {
            BorderDatagrid.Visibility = Visibility.Hidden;
            Installed_Application_Border.Visibility = Visibility.Hidden;
            Big_Button_AddAPP.Visibility = Visibility.Hidden;
            Small_Button_AddAPP.Visibility = Visibility.Hidden;
            Big_ButtonFWInfo.Visibility = Visibility.Visible;
            Small_ButtonFWInfo.Visibility = Visibility.Visible;
            Version = CultureHelper.Translate("Updating");
            Small_Button_AddUpgrade.IsEnabled = false;
            Big_Button_AddUpgrade.IsEnabled = false;
            Big_ButtonFWInfo.IsEnabled = false;
            Small_ButtonFWInfo.IsEnabled = false;
            // Adds a 50-unit row and moves the version panel into row 2 across three columns. Each
            // call adds another row, and only the constructor calls it.
            Grid_Big_Update.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            Grid_Big_Update.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetRow(StackPanel_Device_Version, 2);
            Grid.SetColumn(StackPanel_Device_Version, 0);
            Grid.SetColumnSpan(StackPanel_Device_Version, 3);
            StackPanel_Device_Version.Width = 250;
            Label_Big_Upgrade_Hint.Visibility = Visibility.Hidden;
            Label_Small_Upgrade_Hint.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Chooses the upgrade button state and version text from the groups and the summaries
        /// gathered by UpdateWPSVersion.
        /// </summary>
        private void ProcessWpsFWUpdateUI(string newerVersion, string currentVersion, int updatingWpsCount)
        {
            // No groups means every receiver reported status 0 or 2, because unknown and malformed
            // replies always create a group.
            if (_wpsDeviceList.Count == 0) //does not check any device selected
            {
                if (updatingWpsCount > 0)
                {
                    if (updatingWpsCount == _selectedDevices.Count) //all selected are in update mode
                    {
                        if (CheckRxFwUpdateStatus())
                        {
                            SetWpsFWUpdateUI("Update_Device_Now", false, "Firmware update time out", "", Visibility.Collapsed, Visibility.Collapsed);
                        }
                        else
                        {
                            SetWpsFWUpdateUI("Update_Device_Now", false, CultureHelper.Translate("Updating"), "", Visibility.Collapsed, Visibility.Visible);
                        }
                    }
                    else
                    {
                        SetWpsFWUpdateUI("Update_Device_Now", false, CultureHelper.Translate("Updating"), "", Visibility.Collapsed, Visibility.Collapsed);
                    }
                }
                else
                {
                    SetWpsFWUpdateUI("Most_Updated", false, currentVersion, CultureHelper.Translate("Device_Version_"), Visibility.Collapsed, Visibility.Collapsed);
                }
            }
            else if (_wpsDeviceList.Count == 1)
            {
                // A single unknown-status group means the server could not say what to offer. Its
                // version text is empty when every receiver is unknown, and otherwise shows the
                // current-version summary.
                if (_wpsDeviceList[0].OtaVersion == "[Status unknown]")
                {
                    if (_wpsDeviceList[0].SameFWRxCount == _selectedDevices.Count)
                    {
                        SetWpsFWUpdateUI("Server_Unavailable", false, "", CultureHelper.Translate("Server_Unavailable"), Visibility.Visible);
                    }
                    else
                    {
                        SetWpsFWUpdateUI("Server_Unavailable", false, currentVersion, CultureHelper.Translate("Device_Version_"), Visibility.Visible);
                    }

                }
                else
                {
                    // One offered version enables the button. An asterisk marks it when some
                    // selected receivers are outside the group, for example "1.2*" when 2 of 3
                    // receivers are offered 1.2.
                    if (_wpsDeviceList[0].SameFWRxCount == _selectedDevices.Count)
                    {
                        SetWpsFWUpdateUI("Update_Device_Now", true, newerVersion, CultureHelper.Translate("Newer_version"));
                    }
                    else
                    {
                        SetWpsFWUpdateUI("Update_Device_Now", true, newerVersion + "*", CultureHelper.Translate("Newer_version"));
                    }
                }
            }
            else if (_wpsDeviceList.Count > 1)
            {
                // Several offered versions enable the button with a starred "various" text.
                // Clicking it then opens the list instead of updating.
                SetWpsFWUpdateUI("Update_Device_Now", true, "(" + CultureHelper.Translate("Various_") + ")*", CultureHelper.Translate("Newer_version"));
            }
        }

        /// <summary>
        /// Applies one state to both the big and small controls. The button text passes through
        /// translation here. By default the firmware info buttons are visible and the refresh mask
        /// is collapsed.
        /// </summary>
        private void SetWpsFWUpdateUI(string btnContent, bool btnIsEnabled, string version, string versionLabelContent, Visibility btnFWInfoVisibility = Visibility.Visible, Visibility mask = Visibility.Collapsed)
        {
            Big_Button_AddUpgrade.IsEnabled = btnIsEnabled;
            Small_Button_AddUpgrade.IsEnabled = btnIsEnabled;

            Big_Button_AddUpgrade.Content = CultureHelper.Translate(btnContent);
            Small_Button_AddUpgrade.Content = CultureHelper.Translate(btnContent);

            Big_Label_Upgrade.Content = versionLabelContent;
            Small_Label_Upgrade.Content = versionLabelContent;
            Version = version;
            Big_ButtonFWInfo.Visibility = btnFWInfoVisibility;
            Small_ButtonFWInfo.Visibility = btnFWInfoVisibility;
            GridRefresh.Visibility = mask;
        }

        /// <summary>
        /// Copies the cache into the bound list, then enables the firmware info buttons, which
        /// SetWPSInitUI leaves disabled.
        /// </summary>
        private void UpdateWpsDeviceList()
        {
            Big_ButtonFWInfo.IsEnabled = false;
            Small_ButtonFWInfo.IsEnabled = false;
            _wpsDeviceList.Clear();
            foreach (WPSDeviceInfo device in _wpsDeviceCache)
            {
                _wpsDeviceList.Add(device);
            }
            Big_ButtonFWInfo.IsEnabled = true;
            Small_ButtonFWInfo.IsEnabled = true;
        }

        /// <summary>
        /// Reports true when any receiver has shown "FW Updating" for more than 30 minutes.
        /// FwUpdateTimeStamp serves as the state: a "FW Downloading" marker, then the local time
        /// text of the first "FW Updating" check. For example, a stamp of 10:00 checked at 10:31
        /// gives 31 &gt; 30 and returns true.
        /// </summary>
        private Boolean CheckRxFwUpdateStatus()
        {
            foreach (var device in _selectedDevices)
            {
                // Marks the download phase. The first "FW Updating" check after it stores the
                // current time, so the timeout counts from that point.
                if (device.Status == "FW Downloading")
                {
                    device.FwUpdateTimeStamp = "FW Downloading";
                }
                else if (device.Status == "FW Updating")
                {
                    // Starts the clock on the first "FW Updating" check, whether the stamp holds
                    // the download marker or is empty. A timeout therefore needs a later call,
                    // made from a later UpdateWPSVersion run.
                    if (device.FwUpdateTimeStamp == "FW Downloading" || string.IsNullOrEmpty(device.FwUpdateTimeStamp))
                    {
                        device.FwUpdateTimeStamp = DateTime.Now.ToString();
                    }
                    else
                    {
                        try
                        {
                            // The stamp is written with DateTime.ToString and read back with
                            // DateTime.Parse, both in the current culture. Text that does not
                            // parse is logged, and the device is skipped.
                            if ((DateTime.Now - DateTime.Parse(device.FwUpdateTimeStamp)).TotalMinutes > 30)
                            {
                                return true;
                            }
                        }
                        catch (Exception _)
                        {
                            Util.Log($"FwUpdateTimeStamp does not conform to the format.");
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Hides the app area and the firmware info buttons. The OTA update button shows when there
        /// is at least one model group, and the local-file button only when there is exactly one.
        /// </summary>
        private void SetEmbeddedInitUI()
        {
            BorderDatagrid.Visibility = Visibility.Hidden;
            Installed_Application_Border.Visibility = Visibility.Hidden;
            Big_Button_AddAPP.Visibility = Visibility.Hidden;
            Small_Button_AddAPP.Visibility = Visibility.Hidden;
            Big_ButtonFWInfo.Visibility = Visibility.Hidden;
            Small_ButtonFWInfo.Visibility = Visibility.Hidden;
            Version = CultureHelper.Translate("Updating");
            Small_Button_AddUpgrade.IsEnabled = false;
            Big_Button_AddUpgrade.IsEnabled = false;
            Big_ButtonFWInfo.IsEnabled = false;
            Small_ButtonFWInfo.IsEnabled = false;
            Grid_Big_Update.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            Grid_Big_Update.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetRow(StackPanel_Device_Version, 2);
            Grid.SetColumn(StackPanel_Device_Version, 0);
            Grid.SetColumnSpan(StackPanel_Device_Version, 3);
            StackPanel_Device_Version.Width = 250;
            Label_Big_Upgrade_Hint.Visibility = Visibility.Hidden;
            Label_Small_Upgrade_Hint.Visibility = Visibility.Hidden;
            // The constructor fills EmbeddedProjectorDictionary before calling this, so both
            // counts reflect the grouped models.
            OTAServerFWUpdateButton.Visibility = (EmbeddedProjectorDictionary.Count >= 1) ? Visibility.Visible : Visibility.Hidden;
            LocalFileFWUpdateButton.Visibility = (EmbeddedProjectorDictionary.Count == 1) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Queries the update server for each device's DLP, MCU and LAN firmware: three GET
        /// requests per device, all run in parallel. Results go into the dictionary matching the
        /// type, keyed by device name. If any task throws, WhenAll rethrows, and the catch only
        /// logs, so the dictionaries keep whatever was added before.
        /// </summary>
        private async Task QueryFWVersionByDevice(ObservableCollection<MainWindow.DeviceInformation> deviceList, 
            Dictionary<string, JObject> dlpInfo, 
            Dictionary<string, JObject> mcuInfo,
            Dictionary<string, JObject> lanInfo)
        {
            var taskList = new List<Task>();
            try
            {
                // The list order matches the switch below: index 0 is DLP, 1 is MCU and 2 is LAN.
                var infoList = new List<Dictionary<string, JObject>> { dlpInfo, mcuInfo, lanInfo };
                var types = new List<string> { "DLP", "MCU", "LAN" };
                foreach (var device in deviceList)
                {
                    foreach (var type in types)
                    {
                        // Each request is built on the calling thread from the device's model, the
                        // part type and the device MAC. Only the send and parse run inside the
                        // task.
                        var queryPath = OTAFirmwareUpdater.CreateApiPath(device.Model, type);
                        var url = "https://ota-api.example/api/external/v1" + queryPath;
                        var headerWithoutXcheckSum = OTAFirmwareUpdater.CreaterQOTAHeader(device.MacAddress);
                        var request = WebServerService.CreateHttpWebRequest(url, headerWithoutXcheckSum, "application/json", "application/json", "GET", 3000, true);
                        Util.Log("URL: " + url);
                        // The task captures this iteration's device, type and request, so each
                        // task handles its own device and part.
                        taskList.Add(Task.Run(async () =>
                        {
                            var queryResult = await WebServerService.Query(request, ""); // 取得 Server 回傳的 JSON 字串
                            int index;
                            switch (type)
                            {
                                case "DLP":
                                    index = 0;
                                    break;
                                case "MCU":
                                    index = 1;
                                    break;
                                case "LAN":
                                    index = 2;
                                    break;
                                default:
                                    index = 0;
                                    break;
                            }
                            // An empty reply adds nothing, so that device is absent from that
                            // part's dictionary.
                            if (string.IsNullOrEmpty(queryResult)) { Util.Log("[QueryFWVersionByDevice] Empty queryResult"); return; }
                            JObject json = JObject.Parse(queryResult);
                            if (json.ContainsKey("result_code"))
                            {
                                var resultCode = json["result_code"].ToString();
                                switch (resultCode)
                                {
                                    // Server codes 200 and 403 both record a placeholder whose
                                    // version is "NIW". Code 2001 stores the whole reply, and any
                                    // other code is only logged.
                                    case "200": // device not upgraded to qota
                                    case "403": // device not exist
                                        // Json.NET accepts the single-quoted property and value
                                        // here, so the placeholder holds a single "version" field.
                                        JObject NotInWhitelist = JsonConvert.DeserializeObject<JObject>("{'version' : 'NIW'}");
                                        // Tasks for the same part type write to the same
                                        // dictionary concurrently, so each Add is serialized on
                                        // that dictionary. A repeated device name makes Add throw.
                                        lock (infoList[index])
                                        {
                                            infoList[index].Add(device.Name, NotInWhitelist);
                                        }
                                        break;
                                    case "2001": // device queried successfully
                                        lock (infoList[index])
                                        {
                                            infoList[index].Add(device.Name, json);
                                        }
                                        break;
                                    default:
                                        Util.Log($"[QueryFWVersionByDevice] Query failed, result code: {resultCode}");
                                        break; ;
                                }
                            }
                        }));
                    }
                }
                // Waits for every query. A parse or Add failure in any task surfaces here and goes
                // to the catch.
                await Task.WhenAll(taskList);
            }
            catch (Exception ex)
            {
                Util.Log($"[QueryFWVersionByDevice] Failed: {ex}");
            }
        }

        /// <summary>
        /// Asks one device for its app list and turns each entry whose type is "data" into a row. A
        /// null reply gives an empty list. Any exception, including a missing field in a single
        /// entry, also gives an empty list for the whole device.
        /// </summary>
        internal static async Task<List<DeviceAPPInfo>> ReceiveAppInfo(string ip)
        {
            try
            {
                // Sends "local_app_list" with an empty body and expects the apps under
                // message.device_app.
                JObject response = JsonConvert.DeserializeObject<JObject>(await ClientCommunicater.TranslateMsgToClientResponse(ip, "local_app_list", new JObject()));
                JArray deviceApps = null;
                if (response != null)
                {
                    deviceApps = response["message"]["device_app"] as JArray;
                }
                // If device_app is missing or is not an array, deviceApps is null and Aggregate
                // throws, so the catch returns an empty list.
                return response == null ? new List<DeviceAPPInfo>() : deviceApps.Aggregate(new List<DeviceAPPInfo>(), (list, item) =>
                {
                    // Entries of any type other than "data" are skipped.
                    if (item["type"].ToString() == "data")
                    {
                        Util.Log(ip + " 's app is " + JsonConvert.SerializeObject(item));
                        // Converts bytes to binary megabytes. For example, 5,242,880 bytes gives
                        // 5.00, shown as "5.00MB".
                        double sizeInMB = Convert.ToDouble(item["size"]) / 1024d / 1024d;
                        // tstmp is seconds since the Unix epoch in UTC, shown in local time. For
                        // example, 0 gives 1970/01/01 00:00:00 UTC shifted to the local zone.
                        DateTime modifiedTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                            .AddSeconds((double)item["tstmp"])
                            .ToLocalTime();
                        list.Add(new DeviceAPPInfo()
                        {
                            ApplicationName = item["app_name"].ToString(),
                            PackageName = item["package_name"].ToString(),
                            Version = item["version_name"].ToString(),
                            VersionCode = item["version_code"].ToString(),
                            DateModifed = modifiedTime.ToString("yyyy/MM/dd HH:mm:ss"),
                            Size = sizeInMB.ToString("F2") + "MB"
                        });
                    }
                    return list;
                });
            }
            catch (Exception ex)
            {
                // Logs the error with the device IP and returns an empty list. UpdateDeviceInfo
                // then treats that device as having no apps, so every app gets the partial marker.
                Util.Log("ReceiveAppInfo Excrption, msg:" + ex.Message + " IP is " + ip);
                return new List<DeviceAPPInfo>();
            }
        }
    }
}
