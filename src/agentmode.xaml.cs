/*
 * Runs local agent mode. It registers the tree's leaf devices with the cloud, keeps an MQTT
 * session on the shadow topics of the agent and of each device, and relays work between the cloud
 * and device clients on the LAN. MsgPublishReceived routes shadow replies and commands to the
 * control, schedule, firmware, app, wallpaper, delete and status handlers, and MsgFromClient
 * forwards client reports to cloud APIs or shadows. The reporting timers start only after the
 * agent shadow returns company info to getTopicInfo. controlProgressTable passes client results to
 * waiting ItemControl calls, fwDownloadList lets FwUpdate calls share one download, and
 * OffLineSettingList queues work for unreachable devices.
 */
using Microsoft.Win32;
using mdaTool.actionbar;
using mdaTool.factory;
using mdaTool.pop;
using mdaTool.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Window = System.Windows.Window;

namespace mdaTool
{
    /// <summary>
    /// AgentMode.xaml 的互動邏輯
    /// </summary>
    public partial class AgentMode : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Number of MQTT listen attempts AgentInit makes before giving up. Each attempt is
        /// followed by a testDuration wait, so a run that never connects spends at least 6 × 3000
        /// ms = 18 s waiting, plus the time of the StartMqttListen calls themselves.
        /// </summary>
        private const int maxTestCount = 6;
        /// <summary>
        /// Milliseconds AgentInit waits after each listen attempt before it asks isMqttClosed. A
        /// session that closes within this window ends the retry loop at once as a failure instead
        /// of being retried.
        /// </summary>
        private const int testDuration = 3000;

        // MQTT command
        // Status only
        private const string STATUS_ISDELETED = "status_isDeleted";

        /// <summary>
        /// These values are compared with the key MsgPublishReceived builds from the parsed topic
        /// as Operation + "_" + Action, so operation "direct-command" with action "set" matches
        /// DIRECT_COMMAND_SET. The two wallpaper constants are instead looked up as property names
        /// inside the shadow's desired state, and they are reused as offline-queue flags.
        /// </summary>
        private const string DIRECT_COMMAND_SET = "direct-command_set";
        private const string STATUS_ALL = "status_all";
        private const string SCHEDULE_ALL = "schedule_all";
        private const string WALLPAPER_SET = "wallpaper_set";
        private const string WALLPAPER_RESET = "wallpaper_reset";

        // Control config and scheduling
        private const string SCHEDULING_SET_CHANGE = "scheduling-set-change";

        /// <summary>
        /// Besides naming the desired-state flag, this constant (like SCHEDULING_SET_CHANGE and
        /// FW_UPGRADE) is passed to SetInstallationRequest for the acknowledgement, stored as the
        /// Flag of queued offline entries, and given to CleanOffLineSettings and
        /// SaveOffLineSettings. All these uses depend on the same spelling.
        /// </summary>
        private const string CONTROL_CONFIG_CHANGE = "control-config-change";

        // Firmware update
        private const string FW_UPGRADE = "fw_upgrade";

        /// <summary>
        /// Raised for the bound display properties. The constructor sets DataContext to this
        /// window, so the bindings read these properties directly.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass property names as literal strings, so renaming a property also means
        /// changing its string, or the binding stops refreshing.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Ids of app install or uninstall progresses in flight. AppProgressFromMQTT adds an id
        /// before acting and skips any id already present, so a repeated installation_status_change
        /// does not start a second download. AppProgressUpdateToCloud removes the id when an
        /// install ends with status 2 or 3 or an uninstall with 1 or 2, which lets the same id be
        /// handled again later.
        /// </summary>
        private readonly List<string> appProgressList = new List<string>();

        /// <summary>
        /// Carries both the cloud HTTP calls (device list, pin code, progress uploads) and the MQTT
        /// session. MqttPublish, StartMqttListen and StopMQTTListen all act on the one connection
        /// this instance holds.
        /// </summary>
        private readonly CloudCommunicater _cloudCommunicater = new CloudCommunicater();

        /// <summary>
        /// Instance used for the listener that feeds MsgFromClient and for file transfers to and
        /// from device clients. Plain request and response messages go through the static
        /// ClientCommunicater methods instead.
        /// </summary>
        private readonly ClientCommunicater _clientCommunicater = new ClientCommunicater();

        /// <summary>
        /// Used for wake-on-LAN packets and for pushing schedules to monitors and projectors.
        /// </summary>
        private readonly LANCommunicater _lanCommunicater = new LANCommunicater();

        /// <summary>
        /// Fires every 30 s to run ReportDeviceConnect. Its Tick handler is attached in AgentInit,
        /// but the timer only starts when getTopicInfo calls StartReportDeviceConnect.
        /// </summary>
        private readonly DispatcherTimer _reportDeviceConnectTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 30) };

        /// <summary>
        /// Fires every 2 minutes to run ReportDeviceStates. The handler is attached in AgentInit
        /// and the timer is started by StartReportDeviceStates.
        /// </summary>
        private readonly DispatcherTimer _reportDeviceStateTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 2, 0) };

        /// <summary>
        /// Refreshes the pin code every 9 minutes 50 seconds. GetDevices stops it once every local
        /// device is managed by the cloud, and ExitAgent stops it as well.
        /// </summary>
        private readonly DispatcherTimer _getPinCodeTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 9, 50) };

        /// <summary>
        /// Refreshes ConnectionTime every 2 minutes once StartAgentOnlineTimer has run.
        /// </summary>
        private readonly DispatcherTimer _agentOnlineTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 2, 0) };

        /// <summary>
        /// Status progress ids that ItemControl or ItemControlForOffLine is currently handling.
        /// ItemControl skips an id already listed, so a control config that arrives twice while the
        /// first copy is still waiting is not executed twice. Ids are removed together after the
        /// batch result reaches the cloud.
        /// </summary>
        private readonly List<string> controlProgressList = new List<string>();

        /// <summary>
        /// Results reported by device clients through the "item_control" message, keyed by
        /// status_progress_id. ItemControlToAWS fills it. The waiting loops in ItemControl and
        /// ItemControlForOffLine poll it once a second for up to 30 s and remove the entry when
        /// they read it.
        /// </summary>
        private readonly Dictionary<string, controlResult> controlProgressTable = new Dictionary<string, controlResult>();

        /// <summary>
        /// Results the agent decides itself when it does not wait for the client (non-smart devices
        /// or older client apps). Keyed by status_progress_id and removed when the batch result is
        /// built.
        /// </summary>
        private readonly Dictionary<string, controlResult> localControlProgressTable = new Dictionary<string, controlResult>();

        /// <summary>
        /// Maps a firmware zip path to the last download percentage as a string. An entry exists
        /// from the start of a download until the download fails, fails the md5 check, or a waiting
        /// FwUpdate call hands the finished file on. The value "100" marks a verified file. A
        /// second FwUpdate for the same path reads this entry to decide whether to wait or to reuse
        /// the file.
        /// </summary>
        private readonly Dictionary<string, string> fwDownloadList = new Dictionary<string, string>();

        /// <summary>
        /// Environment segment inserted into every shadow and progress topic built here.
        /// </summary>
        private readonly string _dms = ConfigSetting.Default.DmsAgentEnvSetting;

        /// <summary>
        /// Agent identity. It is the thing name of the agent's own shadow, the content of the QR
        /// code, and the id compared with topicInfo.DeviceUId to tell agent messages from device
        /// messages.
        /// </summary>
        private readonly string _localAgentId = Util.LocalAgentID();

        /// <summary>
        /// Variant shown after the "agent_" prefix in the UniqueID text.
        /// </summary>
        private readonly string _localAgentIdWithoutAgent = Util.LocalAgentID(false);

        /// <summary>
        /// Collects the AppProgressFromMQTT tasks started from MsgPublishReceived.
        /// </summary>
        private List<Task> tasks = new List<Task>();

        /// <summary>
        /// Scheduled firmware updates, taken from Util.FWScheduleUpdate. SecheduleFwUpdate adds to
        /// this list and then asks Util.FWScheduleUpdate to save.
        /// </summary>
        public ObservableCollection<FWScheduleUpdate.FWSchedule> FWScheduleList = Util.FWScheduleUpdate.FWScheduleList;

        /// <summary>
        /// Work queued for devices that were unreachable or whose client was not ready. Each entry
        /// carries the device UniqueId, one of the command constants as Flag, and usually the
        /// original JSON as Payload.
        /// </summary>
        public ObservableCollection<OffLineConfig.OFFLineSetting> OffLineSettingList = Util.OffLineConfig.OffLineSettingList;

        public string PcName { get; } = System.Environment.MachineName;

        /// <summary>
        /// While false, Agent_Closing cancels every close and only hides the window, so the Close
        /// calls after ExitAgent leave this window object alive. AboutToClose sets the flag before
        /// closing.
        /// </summary>
        private bool confirmClose = false;

        /// <summary>
        /// Device ids (serial numbers or colon-free MACs) from the cloud's "devices" list,
        /// refreshed by each reporting method. It stays null until the first successful
        /// GetDevicesAPI call. Enumerating getDevicesNodes over a null list throws, and the
        /// callers' catch blocks absorb that.
        /// </summary>
        private List<string> _controledDeviceNames;

        /// <summary>
        /// Tree items whose Tag is an MDATreeNode. Every device lookup here casts Tag, and only
        /// nodes whose nodeClass is "leaf" are treated as devices. DeleteItem replaces this
        /// sequence after removing a device.
        /// </summary>
        private IEnumerable<TreeViewItem> _treeNodes;

        private MainWindow main = Util.MainWindow;

        /// <summary>
        /// Raw company name from the agent shadow's reported info. It is passed unchanged to
        /// NotifyClientToAgent, while CompanyName adds the translated label.
        /// </summary>
        private string _companyName = "";

        /// <summary>
        /// The getter returns "label : value", so reading CompanyName back never yields the raw
        /// name. The setter takes the raw name.
        /// </summary>
        public string CompanyName
        {
            get { return CultureHelper.Translate("Company") + " : " + _companyName; }
            set
            {
                _companyName = value;
                OnPropertyChanged("CompanyName");
            }
        }

        /// <summary>
        /// Raw company id from the shadow. It is embedded in the progress topics that FwUpdate and
        /// AppProgressFromMQTT publish to, so those topics hold an empty segment until the shadow's
        /// info has arrived.
        /// </summary>
        private string _companyID = "";

        /// <summary>
        /// Same label-plus-value pattern as CompanyName: write the raw id, read the labelled text.
        /// </summary>
        public string CompanyID
        {
            get { return CultureHelper.Translate("Company_ID") + " : " + _companyID; }
            set
            {
                _companyID = value;
                OnPropertyChanged("CompanyID");
            }
        }

        /// <summary>
        /// Raw name of who added the agent. It is sent to clients together with the company name on
        /// every bind or unbind notification.
        /// </summary>
        private string _addedBy = "";

        public string AddBy
        {
            get { return CultureHelper.Translate("Added_by") + " : " + _addedBy; }
            set
            {
                _addedBy = value;
                OnPropertyChanged("AddBy");
            }
        }

        /// <summary>
        /// Holds the full display text, label included, not just the code. GetDevices sets it to an
        /// empty string once the pin is no longer needed.
        /// </summary>
        private string _pinCode = "";

        public string PinCode
        {
            get => _pinCode;
            set
            {
                _pinCode = value;
                OnPropertyChanged("PinCode");
            }
        }

        /// <summary>
        /// Display text "label : agent_&lt;id&gt;", rebuilt on a culture change and on each pin
        /// code refresh.
        /// </summary>
        private string _uniqueID = "";

        public string UniqueID
        {
            get => _uniqueID;
            set
            {
                _uniqueID = value;
                OnPropertyChanged("UniqueID");
            }
        }

        /// <summary>
        /// Moment this window was created. It is both the "Offline since" time and the zero point
        /// of the online duration, so the duration counts from window creation rather than from the
        /// shadow reply.
        /// </summary>
        private readonly DateTime _switchAgentTime = DateTime.Now;

        /// <summary>
        /// Starts as the offline text and is replaced by AgentOnlineTime once the online timer
        /// runs.
        /// </summary>
        private string _connectionTime = "";

        public string ConnectionTime
        {
            get => _connectionTime;

            set
            {
                _connectionTime = value;
                OnPropertyChanged("ConnectionTime");
            }
        }

        /// <summary>
        /// Computed on each read. The culture callback raises PropertyChanged for it so the
        /// translated label refreshes.
        /// </summary>
        public string LocalVersion { get { return CultureHelper.Translate("Version_") + " " + ConfigSetting.Version; } }

        public string LocalIP { get { return CultureHelper.Translate("DataGridTextColumn_IP") + " : " + Util.LocalIP; } }

        /// <summary>
        /// Colons in the MAC are shown as hyphens, so 00:11:22:AA:BB:CC is shown as
        /// 00-11-22-AA-BB-CC.
        /// </summary>
        public string MacAddress { get { return CultureHelper.Translate("MAC") + " : " + Util.MacAddress.Replace(":", "-"); } }

        /// <summary>
        /// Backing field for the QR image built in GetPinCode.
        /// </summary>
        private ImageSource _qRCodeImage;

        public ImageSource QRCodeSource
        {
            get => _qRCodeImage;
            set
            {
                _qRCodeImage = value;
                OnPropertyChanged("QRCodeSource");
            }
        }

        /// <summary>
        /// Filled in AgentInit before RegistDevices and AgentInfoUpdateToCloud, which both send it.
        /// DeleteItem reuses it when re-registering devices.
        /// </summary>
        private string _countryCode = String.Empty;

        /// <summary>
        /// Seconds per year, month, day, hour and minute, largest first and parallel to _date. The
        /// month value is the year divided by 12 (31536000 / 12 = 2628000).
        /// </summary>
        private readonly int[] _totoalSeconds = new int[] { 31536000, 2628000, 86400, 3600, 60 };

        /// <summary>
        /// Translation keys for the units in _totoalSeconds, in the same order.
        /// </summary>
        private readonly string[] _date = new string[] { "year", "month", "day", "hour", "minute" };

        /// <summary>
        /// Wires the culture, network and power handlers, then calls AgentInit. AgentInit is async
        /// void, so the constructor returns while the cloud setup is still running, and any failure
        /// there is handled inside AgentInit.
        /// </summary>
        public AgentMode(IEnumerable<TreeViewItem> treeNodes)
        {
            InitializeComponent();
            DataContext = this;
            _treeNodes = treeNodes;

            Properties.Settings settings = Properties.Settings.Default;
            // The password and logout items start disabled in agent mode.
            // MenuItemChangePassword_Click re-evaluates the logout item.
            MenuItemChangePassword.IsEnabled = false;
            MenuItemLogout.IsEnabled = false;

            // On a culture change the computed properties are re-raised and the stored display
            // strings (connection time, unique id, pin code) are rebuilt with the new labels.
            // ConnectionTime is set back to the offline text here until the next online-timer tick
            // rewrites it.
            CultureHelper.CultureSubscribe(this, () =>
            {
                OnPropertyChanged("LocalVersion");
                OnPropertyChanged("LocalIP");
                OnPropertyChanged("MacAddress");
                OnPropertyChanged("AddBy");
                OnPropertyChanged("CompanyName");
                ConnectionTime = CultureHelper.Translate("Offline") + " (" + CultureHelper.Translate("Since") + " " + _switchAgentTime.ToString("yyyy/MM/dd HH:mm:s") + ")";
                UniqueID = CultureHelper.Translate("Unique_ID") + " : agent_" + _localAgentIdWithoutAgent;
                // Recovers the code from the old text by keeping everything after its first ':'
                // and then adds the new label in front. For example, "Pin Code : 1234" keeps "
                // 1234". An empty PinCode has no colon, so the result is just the label and the
                // separator.
                PinCode = CultureHelper.Translate("Pin_Code") + " : " + new string((PinCode.SkipWhile(c => c != ':').Skip(1)).ToArray());
            });

            // The "s" format gives seconds without padding, so 14:05:07 is shown as 14:05:7.
            ConnectionTime = CultureHelper.Translate("Offline") + " (" + CultureHelper.Translate("Since") + " " + _switchAgentTime.ToString("yyyy/MM/dd HH:mm:s") + ")";
            // After an address change the handler waits 5 s. It then leaves agent mode only if
            // this window is still Util.AgentMode, the main window is still a local agent, and no
            // internet connection is found. The handler stays attached after agent mode ends, so
            // these checks keep an old window from acting. Close only hides the window while
            // confirmClose is false.
            NetworkChange.NetworkAddressChanged += async (s2, e2) =>
            {
                await Task.Delay(5000);
                if (Util.AgentMode == this && Util.MainWindow.IsLocalAgent && !WebServerService.HasInternetConnected())
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ExitAgent();
                        Close();
                    });
                }
            };

            // Resuming from suspension ends agent mode for the current agent window and shows a
            // warning dialog. Suspension itself is only logged.
            SystemEvents.PowerModeChanged += (s, e) =>
            {
                switch (e.Mode)
                {
                    case PowerModes.Resume:
                        Util.Log("System Resumed");
                        if (Util.AgentMode == this && Util.MainWindow.IsLocalAgent)
                        {
                            Dialog d = new Dialog("Warning", CultureHelper.Translate("resumed_from_suspension")) { Topmost = true };
                            d.Show();
                            ExitAgent();
                            Close();
                        }
                        break;

                    case PowerModes.Suspend:
                        Util.Log("System Suspended");
                        break;
                }
            };
            AgentInit();
        }

        /// <summary>
        /// Lets the owner close the window for real (confirmClose true) or just hide it (false). If
        /// Close throws, confirmClose is forced true so the next close is not cancelled.
        /// </summary>
        public void AboutToClose(bool confirmClose)
        {
            try
            {
                this.confirmClose = confirmClose;
                this.Close();
            }
            catch
            {
                this.confirmClose = true;
                Util.Log("Force to close AgentMode");
            }
        }

        /// <summary>
        /// Cancels the close and hides the window unless confirmClose is set, so the AgentMode
        /// instance and its handlers stay alive after the user closes it.
        /// </summary>
        private void Agent_Closing(object sender, CancelEventArgs e)
        {
            // Visibility is left as it is when the close goes ahead. Otherwise the window is
            // hidden.
            Visibility = confirmClose ? Visibility : Visibility.Hidden;
            e.Cancel = !confirmClose;
        }

        /// <summary>
        /// Only runs when a close was not cancelled, that is after confirmClose was set.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Util.Log($"Agent windows closed");
        }

        /// <summary>
        /// Brings agent mode up in a fixed order: link and MQTT info, timer handlers, country code,
        /// device registration, MQTT listen with retries, client message handler, pin code, and
        /// finally a request for the agent's own shadow. The reply to that request, handled in
        /// MsgPublishReceived, starts the reporting timers through getTopicInfo. Any exception
        /// shows a retry dialog, runs ExitAgent(false) and closes the window.
        /// </summary>
        public async void AgentInit()
        {
            try
            {
                Util.Log("[Cloud]AgentInit Start");

                // Both cloud info calls run before anything else here that uses the cloud
                // connection.
                await _cloudCommunicater.GetLinkInfo();

                await _cloudCommunicater.GetMQTTInfo();

                // The handlers are attached once here. The timers do not start until getTopicInfo
                // calls StartReportDeviceStates and StartReportDeviceConnect.
                _reportDeviceStateTimer.Tick += (s, e) =>
                {
                    ReportDeviceStates();
                };

                _reportDeviceConnectTimer.Tick += (s, e) =>
                {
                    ReportDeviceConnect();
                };

                Util.Log("[Cloud]MQTT PreWork finish");

                // Companycode to get country code
                _countryCode = await WebServerService.GetCountryCode();

                // For monitor schedule
                List<MDATreeNode> devicMdaNodes = _treeNodes.Select(treeNode => (MDATreeNode)treeNode.Tag).Where(mdaNode => mdaNode.nodeClass == "leaf").ToList();

                // Register devices to Server and assign tree node tag = device name
                if (await _cloudCommunicater.RegistDevices(devicMdaNodes, _countryCode) == false)
                {
                    // A failed registration aborts start-up through the catch below, which exits
                    // agent mode.
                    throw new Exception("Register fail");
                }
                Util.Log("[Cloud]Regist deivces to Server finish");

                // MQTT Listening
                bool isListenWork = false;

                // Stops as soon as one attempt reports listening, after at most six attempts.
                // Trace: attempt 0 returns true, the 3 s wait passes with the session open, and
                // the loop condition ends the loop. If the session is closed after any wait, the
                // loop breaks with isListenWork false.
                for (int i = 0; i < maxTestCount && !isListenWork; i++)
                {
                    isListenWork = await _cloudCommunicater.StartMqttListen(MsgPublishReceived, devicMdaNodes, false);
                    await Task.Delay(testDuration);
                    if (_cloudCommunicater.isMqttClosed())
                    {
                        isListenWork = false;
                        Util.Log($"[Cloud]{i}-th MQTT isClosed");
                        break;
                    }

                    Util.Log($"[Cloud]{i}-th MQTT isListenWork is {isListenWork}");
                }

                if (!isListenWork)
                {
                    // Certificate files are deleted before failing. The catch's ExitAgent deletes
                    // them again along with the rest of the cleanup.
                    _cloudCommunicater.DeleteCertFiles();
                    throw new Exception("Listen MQTT fail");
                }
                // The handler is attached before StartListenClient below, so every client message
                // has a receiver from the start.
                _clientCommunicater.OnClientMessageReceive += MsgFromClient;

                Util.Log("[Cloud]Start MQTT Listen and assign callback finish");

                // The first pin code is fetched and shown before the timer takes over refreshing
                // it.
                await StartGetPinCode();

                MenuItemQuitAgentMode.IsEnabled = true;

                // Select agent
                string topic0 = "$aws/things/zallaro-" + _dms + "-" + _localAgentId + "/shadow/get";
                // Publishing with no payload to the agent's shadow get topic asks the cloud for
                // the agent's current shadow. The answer comes back through MsgPublishReceived as
                // a "get" for _localAgentId.
                _cloudCommunicater.MqttPublish(topic0);
                Util.Log("[Cloud]check whether Local is Agent or not " + topic0 + " finish");

                // This call is async void, so start-up carries on without waiting for the upload.
                AgentInfoUpdateToCloud();

                // Listening for device clients starts last, once the cloud side is running.
                _clientCommunicater.StartListenClient();
                Util.Log("[Cloud]start listen client finish");

                Util.Log("[Cloud]AgentInit End");
            }
            catch (Exception e)
            {
                // Start-up failure: show the retry dialog, undo what was started, and hide the
                // window.
                string failMsg = CultureHelper.Translate("Fail_To_Start_Agent_Mode");
                string reMsg = CultureHelper.Translate("Please_Retry_Again");
                new Dialog(failMsg, reMsg) { Topmost = true }.Show();
                Util.Log("[Cloud]AgentInit error : " + e.Message);
                ExitAgent(false);
                this.Close();
            }
        }

        /// <summary>
        /// Fetches the pin code once, then refreshes it on every timer tick. Each call attaches
        /// another Tick handler; AgentInit calls it once.
        /// </summary>
        public async Task StartGetPinCode()
        {
            Util.Log("[Cloud]StartGetPinCode");
            // get PinCode to get UniqueID
            await GetPinCode();

            _getPinCodeTimer.Tick += async (s, e) =>
            {
                // get PinCode to get UniqueID
                await GetPinCode();
            };
            _getPinCodeTimer.Start();
        }

        /// <summary>
        /// Reads "pincode" from the cloud reply and updates the pin, the unique id and the QR code
        /// together. The QR code encodes _localAgentId, not the pin. Any error (a missing field or
        /// a failed request) is logged, and the previous values stay on screen.
        /// </summary>
        public async Task GetPinCode()
        {
            try
            {
                Util.Log("[Cloud]GetPinCode");
                JObject responseData = await _cloudCommunicater.PinCodeAPI();

                string pinCode = responseData["pincode"].ToString();
                PinCode = CultureHelper.Translate("Pin_Code") + " : " + pinCode;
                UniqueID = CultureHelper.Translate("Unique_ID") + " : agent_" + _localAgentIdWithoutAgent;
                Util.Log("[Cloud]Pin Code to get ID : " + pinCode + "  finish");
                QRCodeSource = new QRcodeHelper().CreateQRCodeImage(_localAgentId, 200, 200);
            }
            catch (Exception e)
            {
                Util.Log("[Cloud]GetPinCode Error : " + e.Message);
            }
        }

        /// <summary>
        /// Shows the online time now and then every 2 minutes. getTopicInfo calls this for each
        /// shadow message that carries info, and each call attaches another Tick handler that
        /// recomputes the same text.
        /// </summary>
        public void StartAgentOnlineTimer()
        {
            Util.Log("[Cloud]agent mode online timer start");
            _agentOnlineTimer.Tick += (s, e) =>
            {
                AgentOnlineTime();
            };
            AgentOnlineTime();
            _agentOnlineTimer.Start();
        }

        /// <summary>
        /// Picks the largest unit that fits the elapsed seconds and shows the whole number of that
        /// unit. Trace: 7300 s is below a year, a month and a day but at least 3600, so the text is
        /// "Online 2 hour", translated (7300 / 3600 = 2). Under 60 s every unit gives an empty
        /// string, so FirstOrDefault returns null and the fallback key is used.
        /// </summary>
        public void AgentOnlineTime()
        {
            DateTime now = DateTime.Now;

            int sec = (int)(now - _switchAgentTime).TotalSeconds;

            string timeStr = _totoalSeconds.Select((tSec, ind) => sec >= tSec ? $"{CultureHelper.Translate("Online")} {sec / tSec} {CultureHelper.Translate(_date[ind])}" : string.Empty).FirstOrDefault(r => r != string.Empty);

            ConnectionTime = timeStr ?? CultureHelper.Translate("Online_0_minute");
        }

        /// <summary>
        /// Reports once right away, then restarts the timer so the next report comes a full
        /// interval later. getTopicInfo may call this repeatedly; the timer is stopped and
        /// restarted each time, so reports are not added on top of each other.
        /// </summary>
        public void StartReportDeviceConnect()
        {
            Util.Log($"[Cloud]StartReportDeviceConnect");
            try
            {
                // ReportDeviceConnect is async void, so its exceptions never reach this try; it
                // logs its own errors.
                ReportDeviceConnect();

                _reportDeviceConnectTimer.Stop();
                _reportDeviceConnectTimer.Start();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Publishes connected "0" to the shadow of each managed device so the cloud shows it
        /// offline. With deleteAllOnCloud true the cloud is not asked again, and the cached
        /// _controledDeviceNames is used. Errors are swallowed.
        /// </summary>
        private async Task ReportDeviceDisconnect(bool deleteAllOnCloud)
        {
            try
            {
                JObject response = null;
                // DeleteItem("all") passes true. The other exit paths refresh the managed list
                // from the cloud first.
                if (!deleteAllOnCloud)
                    response = await _cloudCommunicater.GetDevicesAPI();

                if (response != null)
                    _controledDeviceNames = (response["devices"] as JArray).Select(jDevice => jDevice.ToString()).ToList();

                IEnumerable<MDATreeNode> mdaNodes = getDevicesNodes(_controledDeviceNames);

                JObject jStatus = null;

                if (mdaNodes != null)
                {
                    // 產生 json: { "reported": { "connected": true } }
                    jStatus = JObject.FromObject(new
                    {
                        state = new
                        {
                            reported = new
                            {
                                connected = ""
                            }
                        }
                    });
                    foreach (MDATreeNode mdaNode in mdaNodes)
                    {
                        // Projectors with a usable serial number are addressed by their serial.
                        // Every other device is addressed by its MAC without colons, so
                        // 00:11:22:AA:BB:CC becomes 001122AABBCC. ReportDeviceConnect uses the
                        // same rule.
                        var deviceID = Util.IsProjector(mdaNode.deviceType) && !noSerialNumber(mdaNode) ? mdaNode.serialNumber : mdaNode.MacRJ45.Replace(":", "");
                        var topic = $"$aws/things/zallaro-{_dms}-{deviceID}/shadow/update";

                        // The same JObject is reused for every device; only the value is rewritten
                        // before each publish.
                        jStatus["state"]["reported"]["connected"] = "0";
                        Util.Log("[Cloud]ReportDevice Disconnect : ip " + mdaNode.IPAddress + ", topic is " + topic + " json is " + JsonConvert.SerializeObject(jStatus, Formatting.Indented));
                        _cloudCommunicater.MqttPublish(topic, JsonConvert.SerializeObject(jStatus, Formatting.Indented));
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns the leaf nodes whose serial number or colon-free MAC appears in the list, minus
        /// the devices Util.IsIgnoredDevicesToAgentMode excludes. The result is a lazy query,
        /// evaluated again against _treeNodes and the list each time it is enumerated. A null list
        /// throws only at that point.
        /// </summary>
        private IEnumerable<MDATreeNode> getDevicesNodes(List<string> list)
        {
            return _treeNodes.Select(treeNode => (MDATreeNode)treeNode.Tag)
                .Where(PreparedNode => (list.Contains(PreparedNode.serialNumber) || list.Contains(PreparedNode.MacRJ45.Replace(":", ""))) && PreparedNode.nodeClass == "leaf")
                .Where(node => !Util.IsIgnoredDevicesToAgentMode(node));
        }

        /// <summary>
        /// On each tick this refreshes the managed list, rebuilds the MQTT session if it has
        /// dropped, then pings every managed device and publishes connected "1" or "0" to its
        /// shadow. Any exception ends the round after it is logged, and the remaining devices wait
        /// for the next tick.
        /// </summary>
        private async void ReportDeviceConnect()
        {
            try
            {
                JObject response = await _cloudCommunicater.GetDevicesAPI();

                if (response != null)
                    _controledDeviceNames = (response["devices"] as JArray).Select(jDevice => jDevice.ToString()).ToList();

                IEnumerable<MDATreeNode> mdaNodes = getDevicesNodes(_controledDeviceNames);

                Util.Log("[Cloud]MQTT connect status: " + _cloudCommunicater.isMqttConnected().ToString());
                if (!_cloudCommunicater.isMqttConnected())
                {
                    // Reconnect sequence: stop the old session, start a new listen, wait 2 s, then
                    // subscribe the managed devices again.
                    _cloudCommunicater.StopMQTTListen();
                    await _cloudCommunicater.StartMqttListen(MsgPublishReceived, mdaNodes, true);
                    await Task.Delay(2000);
                    _cloudCommunicater.SubscribeDevice(MsgPublishReceived, mdaNodes);
                }

                // 產生 json: { "reported": { "connected": true } }
                var json = new
                {
                    state = new
                    {
                        reported = new
                        {
                            connected = ""
                        }
                    }
                };

                JObject jObj = JObject.FromObject(json);
                if (mdaNodes != null)
                {
                    foreach (MDATreeNode node in mdaNodes)
                    {
                        var deviceID = Util.IsProjector(node.deviceType) && !noSerialNumber(node) ? node.serialNumber : node.MacRJ45.Replace(":", "");
                        var topic = $"$aws/things/zallaro-{_dms}-{deviceID}/shadow/update";

                        // Ping for connection
                        var pingSender = new Ping();
                        // Uses a 1500 ms timeout. A reply with Success status counts as connected
                        // ("1"); any other status publishes "0".
                        PingReply reply = await pingSender.SendPingAsync(node.IPAddress, 1500);

                        jObj["state"]["reported"]["connected"] = reply.Status == IPStatus.Success ? "1" : "0";
                        pingSender.Dispose();
                        Util.Log("[Cloud]ReportDeviceConnect : ip " + node.IPAddress + ", topic is " + topic + " json is " + JsonConvert.SerializeObject(jObj, Formatting.Indented));
                        _cloudCommunicater.MqttPublish(topic, JsonConvert.SerializeObject(jObj, Formatting.Indented));
                    }
                }
            }
            catch (Exception e)
            {
                Util.Log("[Cloud]ReportDeviceConnect Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Same pattern as StartReportDeviceConnect for the 2-minute state report: report once
        /// right away, then restart the timer. ReportDeviceStates is async void and catches its own
        /// errors.
        /// </summary>
        public void StartReportDeviceStates()
        {
            Util.Log("[Cloud]StartReportDeviceStates");
            try
            {
                ReportDeviceStates();

                _reportDeviceStateTimer.Stop();
                _reportDeviceStateTimer.Start();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// For each managed device, non-smart projectors and monitors have their status read by
        /// APIAdapter and published straight to their shadow. Smart devices are told again that
        /// they belong to this agent. If the client replies, its panel, versions, architecture and
        /// flag are copied onto the node and pushed to the cloud. Finally the client's readiness
        /// goes into node.clientStatus, which clientIsReady reads before control, firmware and
        /// wallpaper work.
        /// </summary>
        private async void ReportDeviceStates()
        {
            try
            {
                JObject response = await _cloudCommunicater.GetDevicesAPI();

                if (response != null)
                    _controledDeviceNames = (response["devices"] as JArray).Select(jDevice => jDevice.ToString()).ToList();

                IEnumerable<MDATreeNode> mdaNodes = getDevicesNodes(_controledDeviceNames);

                if (mdaNodes != null)
                {
                    foreach (MDATreeNode node in mdaNodes)
                    {
                        if (Util.IsProjector(node.deviceType))
                        {
                            if (Util.IsNonSmartDevice(node.SubType))
                            {
                                // get projector status
                                JObject response2 = new APIAdapter().ReportDeviceStatus(node);

                                // publish message
                                string deviceID = !noSerialNumber(node) ? node.serialNumber : node.MacRJ45.Replace(":", "");
                                // Non-smart projectors use their serial number when they have one,
                                // otherwise their colon-free MAC.
                                string topic = "$aws/things/zallaro-" + _dms + "-" + deviceID + "/shadow/update";
                                Util.Log("[Cloud]Report NonSmart Projector DeviceStates : topic is " + topic + " json is " + JsonConvert.SerializeObject(response2, Formatting.Indented));
                                _cloudCommunicater.MqttPublish(topic, JsonConvert.SerializeObject(response2, Formatting.Indented));
                            }
                            else
                            {
                                Util.Log("[Cloud]Report projector DeviceStates : notify porjector of LocalAgent's status");
                                try
                                {
                                    // If the MQTT session is down, return ends the whole round.
                                    // Devices later in the list then get neither a notification
                                    // nor a clientStatus update on this tick.
                                    if (!_cloudCommunicater.isMqttConnected())
                                    {
                                        Util.Log("[Cloud] MQTT is not connected,So don't Notify Client ToAgent");
                                        return;
                                    }
                                    // When present, the reply is JSON with a "message" object
                                    // describing the client.
                                    string response3 = await ClientCommunicater.NotifyClientToAgent(node.IPAddress, "agent", _companyName, _addedBy, node.DeviceName);
                                    if (response3 != "" && response3 != null)
                                    {
                                        Util.Log("[Cloud]projector DeviceStates client or fw version change, update to cloud");
                                        JObject jObj = JObject.Parse(response3);
                                        // An empty panel is stored as "WW". A missing edla_flag
                                        // becomes 0 and a missing architecture becomes null.
                                        node.Panel = jObj["message"]["panel"].ToString() == "" ? "WW" : jObj["message"]["panel"].ToString();
                                        node.DeviceVersion = jObj["message"]["sys_fw_ver"].ToString();
                                        node.ClientAppVersion = jObj["message"]["version"].ToString();
                                        node.Architecture = jObj["message"]["architecture"]?.ToObject<string[]>();
                                        node.Edla_flag = (int?)jObj["message"]["edla_flag"] ?? 0;
                                        // The node fields are set first because InfoUpdateToCloud
                                        // reads Architecture and Edla_flag from the node.
                                        InfoUpdateToCloud(jObj, node);
                                    }
                                    else Util.Log("[Cloud]Projector Client not reply");
                                }
                                catch (Exception)
                                {
                                    node.ClientAgentState = "Unset";
                                }
                                node.ClientAgentState = "Agent";
                            }
                        }
                        else if (Util.IsMonitor(node.deviceType))
                        {
                            if (Util.IsNonSmartDevice(node.SubType))
                            {
                                // Require current power state
                                JObject response2 = new APIAdapter().ReportDeviceStatus(node);

                                // Non-smart monitors are always addressed by their colon-free MAC,
                                // never by serial number.
                                string deviceID = node.MacRJ45.Replace(":", "");
                                string topic = "$aws/things/zallaro-" + _dms + "-" + deviceID + "/shadow/update";
                                Util.Log("[Cloud]Report NonSmart monitor DeviceStates : topic is " + topic + " json is " + JsonConvert.SerializeObject(response2, Formatting.Indented));
                                _cloudCommunicater.MqttPublish(topic, JsonConvert.SerializeObject(response2, Formatting.Indented));
                            }
                            else
                            {
                                Util.Log("[Cloud]Report monitor DeviceStates : notify monitor of LocalAgent's status");
                                try
                                {
                                    if (!_cloudCommunicater.isMqttConnected())
                                    {
                                        Util.Log("[Cloud] MQTT is not connected,So don't Notify Client ToAgent");
                                        return;
                                    }

                                    // Same handshake as for smart projectors above: notify, copy
                                    // the reply onto the node, upload.
                                    string response3 = await ClientCommunicater.NotifyClientToAgent(node.IPAddress, "agent", _companyName, _addedBy, node.DeviceName);
                                    if (response3 != "" && response3 != null)
                                    {
                                        Util.Log("[Cloud]monitor DeviceStates client or fw version change, update to cloud");
                                        JObject jObj = JObject.Parse(response3);
                                        node.Panel = jObj["message"]["panel"].ToString() == "" ? "WW" : jObj["message"]["panel"].ToString();
                                        node.DeviceVersion = jObj["message"]["sys_fw_ver"].ToString();
                                        node.ClientAppVersion = jObj["message"]["version"].ToString();
                                        node.Architecture = jObj["message"]["architecture"]?.ToObject<string[]>();
                                        node.Edla_flag = (int?)jObj["message"]["edla_flag"] ?? 0;
                                        InfoUpdateToCloud(jObj, node);
                                    }
                                    else Util.Log("[Cloud]Monitor Client not reply");
                                }
                                catch (Exception)
                                {
                                    node.ClientAgentState = "Unset";
                                }
                                node.ClientAgentState = "Agent";
                            }
                        }
                        // Runs for every device the loop reaches, smart or not. checkClientStatus
                        // returns true without asking when the device is not smart.
                        node.clientStatus = await checkClientStatus(node);
                    }
                }
            }
            catch
            {
                Util.Log("[Cloud" +
                         "ReportDeviceStates exception");
            }
        }

        /// <summary>
        /// Publishes connected "1" to the agent's own shadow. getTopicInfo calls it each time the
        /// shadow reports company info.
        /// </summary>
        private void ReportAgentConnect()
        {
            try
            {
                // 產生 json: { "reported": { "connected": true } }
                var json = new
                {
                    state = new
                    {
                        reported = new
                        {
                            connected = ""
                        }
                    }
                };

                JObject jObj = JObject.FromObject(json);
                string deviceID = _localAgentId;
                string topic = "$aws/things/zallaro-" + _dms + "-" + deviceID + "/shadow/update";

                jObj["state"]["reported"]["connected"] = "1";
                Util.Log("[Cloud]ReportAgentConnect : local-id " + _localAgentId + ", topic is " + topic + " json is " + JsonConvert.SerializeObject(jObj, Formatting.Indented));
                _cloudCommunicater.MqttPublish(topic, JsonConvert.SerializeObject(jObj, Formatting.Indented));
            }
            catch (Exception e)
            {
                Util.Log("[Cloud]ReportAgentConnect Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Returns true without contacting the device when it is not smart or its client app
        /// version is below 205030100. Otherwise it asks the client "status_ready" and returns true
        /// only for the reply "OK". For example, version "205030099" returns true at once.
        /// ClientAppVersion must parse as an int, or this throws.
        /// </summary>
        private async Task<bool> checkClientStatus(MDATreeNode targetNode)
        {
            bool isOldApp = int.Parse(targetNode.ClientAppVersion) < 205030100;
            if (!Util.IsSmartDevice(targetNode.SubType) | isOldApp)
                return true;
            string ret = await ClientCommunicater.TranslateMsgToClient(targetNode.IPAddress, "status_ready", new JObject());
            if (ret != "OK")
            {
                Util.Log($"Client is not ready");
                return false;
            }
            return true;
        }

        /// <param name="command">  command from client side
        ///                       For example: "device/app/sync", ...</param>
        /// <param name="jObj">   Response from client side</param>
        public void MsgFromClient(string command, JObject jObj)
        {
            // Routes each client message by its command string. Most handlers are async void, so
            // this returns before the cloud call finishes. An unknown command is only logged.
            switch (command)
            {
                case "device/app/update":
                    AppUpdateToCloud(jObj);
                    break;

                case "device/app/progress/update":
                    AppProgressUpdateToCloud(jObj);
                    break;

                case "device/fw/progress/update":
                    FmProgressUpdateToCloud(jObj);
                    break;

                case "status_sync":
                    StatusSyncToAWS(jObj);
                    break;

                case "device/app/sync":
                    AppListToCloud(jObj);
                    break;

                case "device/schedule/sync":
                    ReportMonitorScheduleToCloud(jObj);
                    break;

                case "device/wallpaper/progress/update":
                    WallpaperProgressUpdateToCloud(jObj);
                    break;

                case "item_control":
                    ItemControlToAWS(jObj);
                    break;

                default:
                    Util.Log("[Cloud]MsgFromClient not match");
                    break;
            }
        }

        /// <summary>
        /// Converts the client's wallpaper progress with JsonFactory and uploads it. Errors are
        /// only logged.
        /// </summary>
        public async void WallpaperProgressUpdateToCloud(JObject jObj)
        {
            try
            {
                JObject messageFromClient = (JObject)jObj["message"];

                var jsonFactory = new JsonFactory();

                await _cloudCommunicater.WallpaperProgressUpdateAPI(jsonFactory.WallpaperToCloud(messageFromClient));
            }
            catch (Exception e)
            {
                Util.Log($"[Cloud]WallpaperProgressUpdateToCloud Exception is {e.Message}");
            }
        }

        /// <summary>
        /// Wraps the client's schedule report as an entry in the "monitors" array of the body
        /// MonitorScheduleToCloud returns, then uploads it.
        /// </summary>
        public async void ReportMonitorScheduleToCloud(JObject jObj)
        {
            JObject messageFromClient = (JObject)jObj["message"];
            var jsonFactory = new JsonFactory();
            var scheduleJobj = jsonFactory.MonitorScheduleToCloud();
            ((JArray)scheduleJobj["monitors"]).Add(jsonFactory.ScheduleToCloud(messageFromClient));

            await _cloudCommunicater.AppScheduleAPI(scheduleJobj);
        }

        /// <summary>
        /// For monitors without a client: reads every schedule slot over the LAN with
        /// GetDailySchedules and uploads them as one monitor entry keyed by the colon-free MAC.
        /// </summary>
        public async void ReportMonitorScheduleToCloud(MDATreeNode mdaNode)
        {
            JObject scheduleJobj = new JObject()
            {
                {"local_agent_unique_id", _localAgentId },
                {"monitors", new JArray() }
            };
            JArray jArray = (JArray)scheduleJobj["monitors"];
            JObject monitorInfo = new JObject();
            monitorInfo.Add("device_unique_id", mdaNode.MacRJ45.Replace(":", ""));
            var schedules = await GetDailySchedules(mdaNode);
            monitorInfo.Add("schedules", schedules);
            jArray.Add(monitorInfo);
            await _cloudCommunicater.AppScheduleAPI(scheduleJobj);
        }

        /// <summary>
        /// mac_address is sent as device_unique_id exactly as the client wrote it; colons are not
        /// stripped.
        /// </summary>
        public async void AppListToCloud(JObject jObj)
        {
            JObject messageFromClient = (JObject)jObj["message"];
            JObject syncObject = new JObject{
                { "local_agent_unique_id", _localAgentId },
                { "device_unique_id", messageFromClient["mac_address"].ToString() },
                {"apps", messageFromClient["device_app"]}
            };
            Util.Log("AppListToCloud");
            Util.Log("[Cloud]AppListToCloud");
            await _cloudCommunicater.AppSyncAPI(syncObject);
        }

        /// <summary>
        /// Only the unique id is derived here, by removing colons. The version is parsed as an int,
        /// so a non-numeric version throws here.
        /// </summary>
        public async void ClientAPPVersionToCloud(JObject jObj, string macAddress)
        {
            JObject messageFromClient = (JObject)jObj["message"];

            int intVersion = int.Parse(messageFromClient["version"].ToString());

            string uniqueID = macAddress.Replace(":", "");

            var jsonFactory = new JsonFactory();

            JObject jObject = jsonFactory.APPVersionToCloud(uniqueID, messageFromClient);

            Util.Log($"[Cloud]ClientAPPVersionToCloud 's parm json is {JsonConvert.SerializeObject(jObject, Formatting.Indented)}");

            await _cloudCommunicater.ClientAPPVersionAPI(jObject);
        }

        /// <summary>
        /// Timestamps the upload with local time in "yyyy-MM-dd HH:mm:ss" and takes the
        /// architecture and flag from the node, so callers set those node fields first.
        /// </summary>
        public async void InfoUpdateToCloud(JObject jObj, MDATreeNode node)
        {
            JObject messageFromClient = (JObject)jObj["message"];

            var updated = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            var jsonFactory = new JsonFactory();

            JObject jObject = jsonFactory.InfoUpdateToCloud(node.UniqueId, node.serialNumber, updated, messageFromClient, node.Architecture, node.Edla_flag);

            Util.Log($"[Cloud]InfoUpdateToCloud 's parm json is { JsonConvert.SerializeObject(jObject, Formatting.Indented)}");

            await _cloudCommunicater.InfoUpdateAPI(jObject);
        }

        /// <summary>
        /// Sends the OTA version together with _countryCode, which AgentInit fetches before calling
        /// this.
        /// </summary>
        public async void AgentInfoUpdateToCloud()
        {
            var jsonFactory = new JsonFactory();

            JObject jObject = jsonFactory.AgentInfoUpdateToCloud(Util.OTAVersion, _countryCode);

            Util.Log($"[Cloud]AgentInfoUpdateToCloud 's parm json is { JsonConvert.SerializeObject(jObject, Formatting.Indented)}");

            await _cloudCommunicater.AgentInfoUpdateAPI(jObject);
        }

        /// <summary>
        /// Converts the client's app update message with JsonFactory and uploads it.
        /// </summary>
        public async void AppUpdateToCloud(JObject jObject)
        {
            JObject messageFromClient = (JObject)jObject["message"];

            var jsonFactory = new JsonFactory();

            JObject jObj = jsonFactory.AppUpdateToCloud(messageFromClient);

            Util.Log($"[Cloud]AppUpdateToCloud 's parm json is { JsonConvert.SerializeObject(jObj, Formatting.Indented)}");

            await _cloudCommunicater.AppUpdateAPI(jObj);
        }

        /// <summary>
        /// Forwards firmware progress to the cloud. When the client reports status "1" at "100"
        /// percent, the device whose UniqueId equals mac_address is notified again, and its reply
        /// is uploaded through InfoUpdateToCloud. A device missing from the tree makes First throw;
        /// that, like any other error here, is only logged.
        /// </summary>
        private async void FmProgressUpdateToCloud(JObject jObject)
        {
            try
            {
                JObject messageFromClient = (JObject)jObject["message"];

                var jsonFactory = new JsonFactory();

                var jObj = jsonFactory.FmUpdateToCloud(messageFromClient);

                await _cloudCommunicater.FwProgressUpdateAPI(jObj);

                string fwStatus = messageFromClient["status"].ToString();

                string fwPercentage = messageFromClient["percentage"].ToString();

                if (fwStatus == "1" && fwPercentage == "100")
                {
                    var uniqueID = messageFromClient["mac_address"].ToString();
                    List<MDATreeNode> devicMdaNodes = _treeNodes.Select(treeNode => (MDATreeNode)treeNode.Tag).Where(mdaNode => mdaNode.nodeClass == "leaf").ToList();
                    MDATreeNode targetNode = devicMdaNodes.First(node => node.UniqueId == uniqueID);
                    var response3 = await ClientCommunicater.NotifyClientToAgent(targetNode.IPAddress, "agent", _companyName, _addedBy, targetNode.DeviceName);
                    if (response3 != "" && response3 != null)
                    {
                        JObject jObj2 = JObject.Parse(response3);
                        InfoUpdateToCloud(jObj2, targetNode);
                    }
                }
            }
            catch (Exception e)
            {
                Util.Log("FmProgressUpdateToCloud Exception:" + e.Message);
            }
        }

        private async void AppProgressUpdateToCloud(JObject jObject)
        {
            try
            {
                JObject messageFromClient = (JObject)jObject["message"];

                var jsonFactory = new JsonFactory();

                var JobjToCloud = jsonFactory.AppProgressUpdateToCloud(messageFromClient);

                // For only remove install or uninstall progress (progress = 1 or 3) from list
                var arr = JArray.Parse(messageFromClient["progresses"].ToString());
                // Only the first entry of "progresses" decides whether its id leaves
                // appProgressList.
                string operationType = arr[0]["operation_type"].ToString();
                string app_progress_id = arr[0]["app_progress_id"].ToString();
                string status = arr[0]["status"].ToString();
                // An install (operation 1) ends with status 2 or 3 and an uninstall (operation 3)
                // with status 1 or 2. Only these states release the id; a progress in any other
                // state stays blocked from being started again.
                if (operationType == "1" && (status == "2" || status == "3"))
                {
                    appProgressList.Remove(app_progress_id);
                }
                else if (operationType == "3" && (status == "1" || status == "2"))
                {
                    appProgressList.Remove(app_progress_id);
                }
                // The upload happens 1 s after the list update.
                await Task.Delay(1000);
                await _cloudCommunicater.AppProgressUpdateAPI(JobjToCloud);
            }
            catch (Exception e)
            {
                Util.Log("AppProgressUpdateToCloud exception:" + e.Message);
            }
        }

        /// <summary>
        /// Publishes the client's "message" unchanged to its device shadow. The shadow id is
        /// mac_address without colons.
        /// </summary>
        private void StatusSyncToAWS(JObject jObject)
        {
            string uniqueID = jObject["mac_address"].ToString();
            string payload = JsonConvert.SerializeObject(jObject["message"], Formatting.Indented);
            Util.Log("[Cloud]StatusSyncToAWS : " + uniqueID + "\n" + payload);
            string deviceID = uniqueID.Replace(":", "");
            string topic = "$aws/things/zallaro-" + _dms + "-" + deviceID + "/shadow/update";
            _cloudCommunicater.MqttPublish(topic, payload);
        }

        /// <summary>
        /// Stores the client's control result for the waiting ItemControl, then forwards the
        /// message to the device shadow. A missing result, or an id already in the table, makes Add
        /// throw; that is logged, and the publish still happens.
        /// </summary>
        private void ItemControlToAWS(JObject jObject)
        {
            //keep result for speed up response progress, getstatus will wait client notify
            try
            {
                var result = jObject["result"];
                string id = result["status_progress_id"].ToString();
                string itemValueStatus = result["status"].ToString();
                string itemValueReason = result["reason"].ToString();
                controlProgressTable.Add(id, new controlResult { status = itemValueStatus, reason = itemValueReason });
            }
            catch (Exception e)
            {
                Util.Log("ItemControlToAWS parse result failed : " + e.Message);
            }
            string uniqueID = jObject["mac_address"].ToString();
            string payload = JsonConvert.SerializeObject(jObject["message"], Formatting.Indented);
            Util.Log("[Cloud]ItemControlToAWS : " + uniqueID + "\n" + payload);
            string deviceID = uniqueID.Replace(":", "");
            string topic = "$aws/things/zallaro-" + _dms + "-" + deviceID + "/shadow/update";
            _cloudCommunicater.MqttPublish(topic, payload);
        }

        /// <summary>
        /// Runs whenever the agent's shadow reports state. Only when the report carries "info" does
        /// it set the company fields and start reporting. The fields are set before the reports and
        /// SubscribeDevice run, because those later send _companyName and _addedBy to clients. The
        /// quit menu is enabled in any case.
        /// </summary>
        private void getTopicInfo(JObject jObj, List<MDATreeNode> devicMdaNodes)
        {
            MenuItemQuitAgentMode.IsEnabled = true;
            if (((JObject)jObj["state"]["reported"]).ContainsKey("info"))
            {
                Util.Log("[Cloud]jObj.ContainsKey(info)");

                CompanyName = jObj["state"]["reported"]["info"]["company_name"].ToString();
                AddBy = jObj["state"]["reported"]["info"]["added_by"].ToString();
                CompanyID = jObj["state"]["reported"]["info"]["company_id"].ToString();
                ReportAgentConnect();
                RegistSchedule();
                _cloudCommunicater.SubscribeDevice(MsgPublishReceived, devicMdaNodes);
                StartReportDeviceConnect();
                StartReportDeviceStates();
                StartAgentOnlineTimer();
                GetDevices();
            }
        }

        /// <summary>
        /// Handles every MQTT message. APIAdapter parses the topic into device id, type, operation
        /// and action. "get" and "update" are shadow replies. For the agent's own id, the reported
        /// part feeds getTopicInfo, and each desired flag set to "1" starts its job on the thread
        /// pool. For a device id, the installation and wallpaper-reset flags start per-device jobs.
        /// Any other operation is routed by Operation + "_" + Action.
        /// </summary>
        public async void MsgPublishReceived(string topic, string payload)
        {
            Util.Log($"[Cloud]MsgPublishReceived : {topic} {payload}");
            List<MDATreeNode> devicMdaNodes = _treeNodes.Select(treeNode => (MDATreeNode)treeNode.Tag).Where(mdaNode => mdaNode.nodeClass == "leaf").ToList();
            var apiRouter = new APIAdapter(topic, payload, devicMdaNodes);
            APIAdapter.TopicInfomation topicInfo = apiRouter.getTopicInformation();
            Util.Log("[Cloud]topicInfo DeviceUId is " + topicInfo.DeviceUId + " DeviceType is " + topicInfo.DeviceType);
            Util.Log("[Cloud]topicInfo Operation is " + topicInfo.Operation);
            // zallaro topic response start --------------------------------------------------------------------------------------
            if (topicInfo.Operation == "get")
            {
                // Agent-level shadow: company info and jobs that cover all devices.
                if (topicInfo.DeviceUId == _localAgentId)
                {
                    // 看別量agent狀態 -> 同Local agent
                    JObject jObj = JObject.Parse(payload);
                    if (((JObject)jObj["state"]).ContainsKey("reported"))
                    {
                        getTopicInfo(jObj, devicMdaNodes);
                    }
                    if (((JObject)jObj["state"]).ContainsKey("desired"))
                    {
                        JProperty fw_upgrade = ((JObject)jObj["state"]["desired"]).Property(FW_UPGRADE);
                        JProperty control_config_change = ((JObject)jObj["state"]["desired"]).Property(CONTROL_CONFIG_CHANGE);
                        JProperty scheduling_set_change = ((JObject)jObj["state"]["desired"]).Property(SCHEDULING_SET_CHANGE);
                        JProperty device_shutdown = ((JObject)jObj["state"]["desired"]).Property("clear_data");
                        JProperty folderlist = ((JObject)jObj["state"]["desired"]).Property("delete_folders");

                        JProperty managed_devices_change = ((JObject)jObj["state"]["desired"]).Property("managed_devices_change");
                        JProperty wallpaper_set = ((JObject)jObj["state"]["desired"]).Property(WALLPAPER_SET);

                        // A change in the managed device set refreshes the cloud list (which may
                        // hide the pin) and binds every managed smart client again.
                        if (managed_devices_change != null && managed_devices_change.Value.ToString() == "1")
                        {
                            GetDevices();
                            NotifyClientSwitchAgent(true);
                        }
                        if (fw_upgrade != null && fw_upgrade.Value.ToString() == "1")
                        {
                            // Each job runs through Task.Run without being awaited, so several
                            // jobs from one message run at the same time, and their exceptions do
                            // not reach this method.
                            Task.Run(async () =>
                            {
                                await FWUpdateFromMQTT(topic);
                            });
                        }
                        if (control_config_change != null && control_config_change.Value.ToString() == "1")
                        {
                            Task.Run(async () =>
                            {
                                return await ControlConfigFromMQTT(topic, devicMdaNodes);
                            });
                        }
                        if (scheduling_set_change != null && scheduling_set_change.Value.ToString() == "1")
                        {
                            Task.Run(async () =>
                            {
                                return await SchedulingSetFromMQTT(topic, devicMdaNodes);
                            });
                        }
                        if (wallpaper_set != null && wallpaper_set.Value.ToString() == "1")
                        {
                            Task.Run(async () =>
                            {
                                return await WallpaperSetFromMQTT(topic, devicMdaNodes);
                            });
                        }
                    }
                }
                else
                {
                    // Device-level shadow: in a get reply, only installation_status_change is
                    // acted on.
                    JObject jObj = JObject.Parse(payload);
                    if (((JObject)jObj["state"]).ContainsKey("desired"))
                    {
                        JProperty deviceInstallation = ((JObject)jObj["state"]["desired"]).Property("installation_status_change");

                        if (deviceInstallation != null)
                        {
                            // The flag's presence alone starts the job. With any value other than
                            // "1", AppProgressFromMQTT does nothing and returns true.
                            var needUpdate = deviceInstallation.Value.ToString() == "1";

                            // The node's IP, client version and model are read now and passed to
                            // the job as arguments.
                            MDATreeNode targetNode = main.getTreeNode(topicInfo.DeviceUId);

                            if (targetNode != null)
                            {
                                var task = Task.Run(async () =>
                                {
                                    return await AppProgressFromMQTT(topic, topicInfo.DeviceUId, needUpdate, targetNode.IPAddress, targetNode.ClientAppVersion, targetNode.modelName);
                                });
                                // The task is kept in tasks; this handler returns without waiting
                                // for it.
                                tasks.Add(task);
                            }
                            else
                            {
                                Util.Log("can't find target on device node");
                            }
                        }
                    }
                }

                // Every get reply, agent or device, ends with UnSubscribeTopics.
                _cloudCommunicater.UnSubscribeTopics();
            }
            else if (topicInfo.Operation == "update")
            {
                // Same handling as the get branch for the agent's own shadow, but without the
                // unsubscribe at the end.
                if (topicInfo.DeviceUId == _localAgentId)
                {
                    JObject jObj = JObject.Parse(payload);
                    if (((JObject)jObj["state"]).ContainsKey("reported"))
                    {
                        getTopicInfo(jObj, devicMdaNodes);
                    }
                    if (((JObject)jObj["state"]).ContainsKey("desired"))
                    {
                        JProperty fw_upgrade = ((JObject)jObj["state"]["desired"]).Property(FW_UPGRADE);
                        JProperty control_config_change = ((JObject)jObj["state"]["desired"]).Property(CONTROL_CONFIG_CHANGE);
                        JProperty scheduling_set_change = ((JObject)jObj["state"]["desired"]).Property(SCHEDULING_SET_CHANGE);
                        JProperty device_shutdown = ((JObject)jObj["state"]["desired"]).Property("clear_data");
                        JProperty folderlist = ((JObject)jObj["state"]["desired"]).Property("delete_folders");
                        JProperty managed_devices_change = ((JObject)jObj["state"]["desired"]).Property("managed_devices_change");
                        JProperty wallpaper_set = ((JObject)jObj["state"]["desired"]).Property(WALLPAPER_SET);
                        if (managed_devices_change != null && managed_devices_change.Value.ToString() == "1")
                        {
                            GetDevices();
                            NotifyClientSwitchAgent(true);
                        }
                        if (fw_upgrade != null && fw_upgrade.Value.ToString() == "1")
                        {
                            Task.Run(async () =>
                            {
                                await FWUpdateFromMQTT(topic);
                            });
                        }
                        if (control_config_change != null && control_config_change.Value.ToString() == "1")
                        {
                            Task.Run(async () =>
                            {
                                return await ControlConfigFromMQTT(topic, devicMdaNodes);
                            });
                        }
                        if (scheduling_set_change != null && scheduling_set_change.Value.ToString() == "1")
                        {
                            Task.Run(async () =>
                            {
                                return await SchedulingSetFromMQTT(topic, devicMdaNodes);
                            });
                        }
                        if (wallpaper_set != null && wallpaper_set.Value.ToString() == "1")
                        {
                            Task.Run(async () =>
                            {
                                return await WallpaperSetFromMQTT(topic, devicMdaNodes);
                            });
                        }
                    }
                }
                else
                {
                    JObject jObj = JObject.Parse(payload);
                    if (((JObject)jObj["state"]).ContainsKey("desired"))
                    {
                        JProperty deviceInstallation = ((JObject)jObj["state"]["desired"]).Property("installation_status_change");
                        // Update replies for a device may also ask for a wallpaper reset, which
                        // get replies do not handle.
                        JProperty wallpaperReset = ((JObject)jObj["state"]["desired"]).Property(WALLPAPER_RESET);

                        if (deviceInstallation != null)
                        {
                            var needUpdate = deviceInstallation.Value.ToString() == "1";

                            MDATreeNode targetNode = main.getTreeNode(topicInfo.DeviceUId);

                            if (targetNode != null)
                            {
                                var task = Task.Run(async () =>
                                {
                                    return await AppProgressFromMQTT(topic, topicInfo.DeviceUId, needUpdate, targetNode.IPAddress, targetNode.ClientAppVersion, targetNode.modelName);
                                });
                                tasks.Add(task);
                            }
                            else
                            {
                                Util.Log("can't find target on device node");
                            }
                        }
                        if (wallpaperReset != null && wallpaperReset.Value.ToString() == "1")
                        {
                            MDATreeNode targetNode = main.getTreeNode(topicInfo.DeviceUId);
                            Task.Run(async () =>
                            {
                                return await WallpaperResetFromMQTT(topic, targetNode);
                            });
                        }
                    }
                }
            }
            else
            {
                Util.Log("[Cloud]zallaro topic is " + topicInfo.Operation + "_" + topicInfo.Action);
                // For example, operation "status" with action "all" matches STATUS_ALL. Keys that
                // match no case are ignored after the log line.
                switch (topicInfo.Operation + "_" + topicInfo.Action)
                {
                    case STATUS_ISDELETED:
                        DeleteItem(topicInfo.DeviceUId);
                        break;

                    case DIRECT_COMMAND_SET:
                        DirectCommandAsync(topicInfo.DeviceUId, payload);
                        break;

                    case STATUS_ALL:
                        StatusAll(devicMdaNodes, apiRouter, topicInfo.DeviceUId);
                        break;

                    case SCHEDULE_ALL:
                        NotifyClientReportSchedule(topicInfo.DeviceUId);
                        break;

                    default:
                        break;
                }
            }
            // zallaro topic response end ------------------------------------------------------------------------------------------
        }

        /// <summary>
        /// Serial values treated as absent are "N/A", empty, null, "embeded" and "android". Such
        /// devices fall back to their MAC as shadow id.
        /// </summary>
        private bool noSerialNumber(MDATreeNode node)
        {
            if (node.serialNumber == "N/A" || node.serialNumber == String.Empty || node.serialNumber is null || node.serialNumber == "embeded" || node.serialNumber == "android")
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Refreshes the managed list and hides the pin code once every connectable local leaf node
        /// is managed. Example: local ids {A, B} and cloud ids {A, B, C} give 2 &lt;= 3 and an
        /// intersection of 2, so the pin is cleared, hidden and its timer stopped. Cloud ids {A}
        /// leave it shown. With no local devices both tests hold and the pin is hidden.
        /// </summary>
        public async void GetDevices()
        {
            try
            {
                JObject response = await _cloudCommunicater.GetDevicesAPI();

                if (response != null)
                    _controledDeviceNames = (response["devices"] as JArray).Select(jDevice => jDevice.ToString()).ToList();

                // 過濾不可連線裝置 (ZallaRo monitor, Combo PC, Embedded...)
                IEnumerable<MDATreeNode> mdaNodes =
                _treeNodes.Select(treeNode => (MDATreeNode)treeNode.Tag)
                    .Where(mdaNode => mdaNode.nodeClass == "leaf" && !Util.IsIgnoredDevicesToAgentMode(mdaNode));

                // Intersect counts distinct ids, so two local nodes sharing one UniqueId can never
                // meet the equality below.
                var countLocalDevice = mdaNodes.Select(n => n.UniqueId).ToList();

                // If the cloud never returned a list, _controledDeviceNames is null here and Count
                // throws into the catch.
                Util.Log($"[Cloud]GetDevices count : {_controledDeviceNames.Count} local node count : {mdaNodes.Count()}");

                if (mdaNodes.Count() <= _controledDeviceNames.Count && _controledDeviceNames.Intersect(countLocalDevice).Count() == mdaNodes.Count())
                {
                    PinCode = "";
                    PinCode_Label.Visibility = Visibility.Hidden;
                    _getPinCodeTimer.Stop();
                }
            }
            catch (Exception e)
            {
                Util.Log("[Cloud]GetDevices Exception " + e.Message);
            }
        }

        /// <summary>
        /// Asks one monitor for its schedules. A non-smart monitor is read over the LAN and
        /// uploaded directly; a smart one is asked through its client with "schedule/all". Other
        /// device types are ignored.
        /// </summary>
        public async void NotifyClientReportSchedule(string deviceID)
        {
            Util.Log("[Cloud]NotifyClientReportSchedule start , deviceID is " + deviceID);
            List<MDATreeNode> devicMdaNodes = _treeNodes.Select(treeNode => (MDATreeNode)treeNode.Tag).Where(mdaNode => mdaNode.nodeClass == "leaf").ToList();

            try
            {
                // Turns the first 12 characters of the id into a colon-separated MAC, so
                // "001122AABBCC" becomes "00:11:22:AA:BB:CC". An id shorter than 12 characters
                // makes Substring throw into the catch.
                var macRJ45 = Enumerable.Range(0, 6).Select(position => deviceID.Substring(position * 2, 2)).Aggregate((l, r) => l + ":" + r);

                // Ids longer than 12 characters are treated as serial numbers, the rest as MACs.
                // First throws when no node matches.
                MDATreeNode targetNode = deviceID.Length > 12 ?
                    devicMdaNodes.First(node => node.serialNumber == deviceID) : devicMdaNodes.First(node => node.MacRJ45 == macRJ45);
                if (targetNode != null && Util.IsMonitor(targetNode.deviceType))
                {
                    if (Util.IsNonSmartDevice(targetNode.SubType))
                    {
                        Util.Log("[Cloud]Combo/Embeded monitor " + targetNode.IPAddress + " to register schedule");
                        ReportMonitorScheduleToCloud(targetNode);
                    }
                    else
                    {
                        await ClientCommunicater.TranslateMsgToClient(targetNode.IPAddress, "schedule/all", new JObject());
                    }
                }
            }
            catch (Exception e)
            {
                Util.Log("[Cloud] NotifyClientReportSchedule except:" + e.Message);
            }
        }

        /// <summary>
        /// Tells each smart client with a non-empty SubType to bind to this agent ("agent") or
        /// unbind ("none"), one device at a time, then records the state on the node. Non-smart
        /// nodes are not contacted but still get the new state. This is async void, so callers do
        /// not wait for it.
        /// </summary>
        private async void SwitchAgent(IEnumerable<MDATreeNode> Nodes, bool isBind)
        {
            if (Nodes != null)
            {
                foreach (MDATreeNode node in Nodes)
                {
                    if (node.SubType != "" && Util.IsSmartDevice(node.SubType))
                    {
                        try
                        {
                            Util.Log("[Cloud]NotifyClientSwitchAgent : " + node.MacAddress);
                            await ClientCommunicater.NotifyClientToAgent(node.IPAddress, isBind ? "agent" : "none", _companyName, _addedBy, node.DeviceName);
                        }
                        catch (Exception)
                        {
                            node.ClientAgentState = "Unset";
                        }
                    }
                    node.ClientAgentState = isBind ? "Agent" : "None";
                }
            }
        }

        /// <param name="isBind">if true:NotifyClientsSwitchAgent bind the agent
        ///                     else:NotifyClientsSwitchAgent unbind</param>
        public async void NotifyClientSwitchAgent(bool isBind)
        {
            // Binding uses the cloud's current managed list. Unbinding addresses every leaf node
            // in the tree, including devices the ignore filter would skip. Errors are swallowed.
            try
            {
                if (isBind)
                {
                    JObject response = await _cloudCommunicater.GetDevicesAPI();
                    if (response != null)
                    {
                        _controledDeviceNames = (response["devices"] as JArray).Select(jDevice => jDevice.ToString()).ToList();
                    }
                    if (_controledDeviceNames != null)
                    {
                        IEnumerable<MDATreeNode> mdaNodes = getDevicesNodes(_controledDeviceNames);

                        SwitchAgent(mdaNodes, isBind);
                    }
                }
                else
                {
                    IEnumerable<MDATreeNode> mdaNodes =
                    _treeNodes.Select(treeNode => (MDATreeNode)treeNode.Tag)
                        .Where(mdaNode => mdaNode.nodeClass == "leaf");

                    if (mdaNodes != null)
                    {
                        SwitchAgent(mdaNodes, isBind);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Reads every daily schedule slot of a monitor over the LAN and converts each one to the
        /// cloud's schedule JSON. ScheduleItemCount blank entries are created first so each slot
        /// has an object to update. A slot whose reply is null or empty keeps its blank values.
        /// </summary>
        private async Task<JArray> GetDailySchedules(MDATreeNode node)
        {
            JArray schedules = new JArray();
            ActionBarDailySchedule dailySchedule = new ActionBarDailySchedule(node.DeviceName, node.modelName, node.IPAddress);
            for (int i = 0; i < dailySchedule.ScheduleItemCount; i++)
            {
                DailyScheduleInfo dailyScheduleInfo = new DailyScheduleInfo();
                dailySchedule.InitializeDailyObject(dailyScheduleInfo);
                dailySchedule.ScheduleList.Add(dailyScheduleInfo);
            }
            int no = 1;
            while (no <= dailySchedule.ScheduleItemCount)
            {
                // The slot number is read as hexadecimal text. For slots 1 to 9 the byte equals
                // the number; slot 10 would become 0x10, which is 16.
                byte[] tempArr = await MdaCommand.Instance.GetRTCSchedule(node.modelName, Convert.ToByte(no.ToString(), 16), node.IPAddress);
                if (tempArr != null && tempArr.Length != 0)
                {
                    dailySchedule.UpdateScheduleInfoObj(tempArr, dailySchedule.ScheduleList[no - 1]);
                }
                string Frequence = dailySchedule.ScheduleList[no - 1].Frequence;
                string freq = string.Empty;
                JArray dayArray = new JArray();
                // Maps each Frequence string to freq and a day list. JArray.Add flattens a string
                // array, so "Weekday" gives day ["mon","tue","wed","thu","fri"]. Any other value
                // is split on '/' and lowercased, so "Mon/Wed" gives freq "custom" and day
                // ["mon","wed"]. "n/a" leaves both null.
                switch (Frequence)
                {
                    case "EveryDay":
                        freq = "everyday";
                        string[] everyDay = { "sun", "mon", "tue", "wed", "thu", "fri", "sat" };
                        dayArray.Add(everyDay);
                        break;

                    case "Weekday":
                        freq = "weekday";
                        string[] weekday = { "mon", "tue", "wed", "thu", "fri" };
                        dayArray.Add(weekday);
                        break;

                    case "Weekend":
                        freq = "weekend";
                        string[] weekend = { "sun", "sat" };
                        dayArray.Add(weekend);
                        break;

                    case "n/a":
                        freq = "n/a";
                        break;

                    default:
                        freq = "custom";
                        string[] arrRecordDays = Frequence.Split('/');
                        for (int j = 0; j < arrRecordDays.Length; j++)
                        {
                            string day = arrRecordDays[j].ToLower() ?? "";
                            string[] theday = new string[] { day };
                            dayArray.Add(theday);
                        }
                        break;
                }
                // "n/a" fields become JSON null, enabled is 1 or 0, and sequence_number counts
                // from 1.
                JObject scheduleInfo = new JObject()
                {
                    {"enabled", dailySchedule.ScheduleList[no-1].IsEnable == true ? 1 : 0},
                    {"sequence_number" , no},
                    {"power_on" , dailySchedule.ScheduleList[no-1].PowerOn == "n/a" ? null : dailySchedule.ScheduleList[no-1].PowerOn},
                    {"power_off" , dailySchedule.ScheduleList[no-1].PowerOff == "n/a" ? null : dailySchedule.ScheduleList[no-1].PowerOff},
                    {"input_source" , dailySchedule.ScheduleList[no-1].InputSource =="n/a" ? null: dailySchedule.ScheduleList[no-1].InputSource},
                    {"freq" , freq != "n/a"? freq : null},
                    {"day" , freq != "n/a" ? dayArray : null }
                };
                schedules.Add(scheduleInfo);
                no += 1;
            }
            return schedules;
        }

        /// <summary>
        /// Uploads the full schedule set. Smart monitors are asked one by one, through their
        /// clients, to report their schedules. Projector schedules from Util.ActionBarSchedule are
        /// converted and added to the "projectors" array of JsonFactory.Schedule(). Non-smart
        /// monitors are only logged here; NotifyClientReportSchedule reads their schedules when the
        /// cloud asks.
        /// </summary>
        public async void RegistSchedule()
        {
            Util.Log("[Cloud]RegistSchedule Start");
            var scheduleJobj = new JsonFactory().Schedule();
            // Add MonitorSchedule

            IEnumerable<MDATreeNode> mdaNodes =
            _treeNodes.Select(treeNode => (MDATreeNode)treeNode.Tag)
                .Where(mdaNode => mdaNode.nodeClass == "leaf");

            foreach (MDATreeNode mdaNode in mdaNodes)
            {
                if (Util.IsMonitor(mdaNode.deviceType))
                {
                    if (Util.IsNonSmartDevice(mdaNode.SubType))
                    {
                        Util.Log("[Cloud]Combo/Embeded monitor " + mdaNode.IPAddress + " to register schedule");
                    }
                    else
                    {
                        Util.Log("[Cloud]notify DMS Client " + mdaNode.IPAddress + " to schedule/all");
                        await ClientCommunicater.TranslateMsgToClient(mdaNode.IPAddress, "schedule/all", new JObject());
                    }
                }
            }

            // Add Projector Schedule
            foreach (var proj in Util.ActionBarSchedule.ScheduleList.Where
                (schedule => schedule.Info.DeviceList.All(device => device.MacAddress != "N/A")))
            {
                // A schedule is skipped when any of its devices has MAC "N/A". Device ids follow
                // the shadow rule: a projector's PDP_SN when it has one, otherwise the colon-free
                // MAC.
                var deviceArr = proj.Info.DeviceList.Aggregate(new JArray(), (arr, dInfo) =>
                {
                    string deviceID = dInfo.DeviceType == "projector" && !Util.noSerialNumber(dInfo.PDP_SN) ? dInfo.PDP_SN : dInfo.MacAddress.Replace(":", "");
                    arr.Add(deviceID); return arr;
                });

                // Reads the seven IsXxxChecked properties by reflection. Characters 2 to 4 of each
                // name give the day, so "IsSundayChecked" yields "Sun", stored as "sun". A missing
                // or non-bool property would throw out of the method.
                var dayArr = (new string[] { "IsSundayChecked", "IsMondayChecked", "IsTuesdayChecked", "IsWednesdayChecked", "IsThursdayChecked", "IsFridayChecked", "IsSaturdayChecked" })
                    .Aggregate(new JArray(), (JArray arr, string dayCheck) =>
                    {
                        if ((bool)(proj.Info.GetType().GetProperty(dayCheck).GetValue(proj.Info))) { arr.Add(dayCheck.Substring(2, 3).ToLower()); }
                        return arr;
                    });

                ((JArray)scheduleJobj["projectors"]).Add(new JsonFactory().ProjectorSchedule(proj, dayArr, deviceArr));
            }
            Util.Log("[Cloud]register to cloud , scheduleJobj is" + JsonConvert.SerializeObject(scheduleJobj, Formatting.Indented));
            await _cloudCommunicater.AppScheduleAPI(scheduleJobj);
            Util.Log("[Cloud]RegistSchedule End");
        }

        /// <summary>
        /// Executes one control config. For each status progress it runs the command on the device,
        /// wakes the device, or queues the progress for later. It then gathers one result per
        /// handled progress and sends all of them together with ControlProgressToCloud. When
        /// hasControl is set, results come from the client through controlProgressTable; otherwise
        /// they come from localControlProgressTable. Ids already in controlProgressList are
        /// skipped.
        /// </summary>
        private async Task ItemControl(JObject item, List<MDATreeNode> devicMdaNodes)
        {
            bool isGetResponsed = false;
            string type = item["type"].ToString();
            var deviceUId = item["unique_id"].ToString();
            Util.Log("[Cloud]ItemControl to deviceUId: " + deviceUId);
            try
            {
                // This MAC form is also the wake-on-LAN target for monitors below.
                string macRj45 = Enumerable.Range(0, 6).Select(position => deviceUId.Substring(position * 2, 2)).Aggregate((l, r) => l + ":" + r);
                MDATreeNode targetNode = deviceUId.Length > 12 ?
                    devicMdaNodes.First(node => node.serialNumber == deviceUId) : devicMdaNodes.First(node => node.MacRJ45 == macRj45);

                // A config without "progresses" does nothing and sends nothing.
                if (item.Property("progresses") != null)
                {
                    JToken[] jTokens = item["progresses"].ToArray();
                    JArray control_result = new JArray();
                    List<string> IDs = new List<string>();
                    bool hasControl = false;
                    bool wakeOnLan = false;

                    foreach (JObject progress in jTokens)
                    {
                        string commandName = progress["item"].ToString();
                        string commandValue = progress["value"].ToString();
                        string progressID = progress["status_progress_id"].ToString();
                        if (controlProgressList.Contains(progressID))
                        {
                            Util.Log($"[Cloud] control progress id:{progressID} is on process");
                            continue;
                        }
                        string reason = "";
                        string fail_code = "9999";
                        // The flags are reset for each progress, so the hasControl check after the
                        // loop reflects only the last handled progress and affects only the log
                        // line.
                        hasControl = false;
                        wakeOnLan = false;
                        JObject jobj = null;
                        var store = new DMSDeviceStore(targetNode);

                        try
                        {
                            // The id is marked before any await, so a repeat of this id arriving
                            // meanwhile is skipped. Clients with app version 205000000 or lower
                            // get a request rebuilt by SetStatusRequest; newer clients get the
                            // progress object as it is.
                            controlProgressList.Add(progressID);

                            // Control Action
                            if (int.Parse(targetNode.ClientAppVersion) <= 205000000)
                            {
                                // switch old response for client
                                jobj = new APIAdapter().SetStatusRequest(commandName, commandValue);
                            }
                            else
                            {
                                jobj = progress;
                            }
                            // Power-on for a device with wake-on-LAN enabled. A monitor that
                            // answers the ping gets the normal command, and its result is awaited
                            // from the client. A silent monitor, and every projector, gets a
                            // wake-on-LAN packet instead, and the waiting loop is skipped.
                            if (targetNode.wakeOnLan && commandName == "power" && commandValue == "1")
                            {
                                if (Util.IsMonitor(targetNode.deviceType))
                                {

                                        Ping pingSender = new Ping();
                                        PingReply reply = await pingSender.SendPingAsync(targetNode.IPAddress, 1500);

                                        hasControl = true;
                                        if (reply.Status != IPStatus.Success)
                                        {
                                            wakeOnLan = true;
                                            // Monitors are woken at the MAC derived from
                                            // unique_id; projectors (below) at node.MacAddress.
                                            await _lanCommunicater.WakeOnLAN(targetNode, macRj45);
                                        }
                                        else
                                        {
                                            await store.ItemControl(commandName, commandValue, jobj);
                                        }
                                }
                                else if (Util.IsProjector(targetNode.deviceType))
                                {
                                    {
                                        hasControl = true;
                                        wakeOnLan = true;
                                        await _lanCommunicater.WakeOnLAN(targetNode, targetNode.MacAddress);
                                    }
                                }
                            }
                            else
                            {
                                   Ping pingSender = new Ping();
                                   PingReply reply = await pingSender.SendPingAsync(targetNode.IPAddress, 1500);

                                // For an unreachable device, or a smart client not marked ready,
                                // the progress is queued in OffLineSettingList under
                                // CONTROL_CONFIG_CHANGE. continue then skips its result and its
                                // IDs entry, so nothing is reported for it in this batch.
                                if (reply.Status != IPStatus.Success || !(clientIsReady(targetNode)))
                                {
                                    OffLineSettingList.Add(new OffLineConfig.OFFLineSetting
                                    {
                                        UniqueID = targetNode.UniqueId,
                                        Flag = CONTROL_CONFIG_CHANGE,
                                        Payload = progress.ToString()
                                    });
                                    Util.Log($"add ItemControl to OffLineSettingList UniqueID={targetNode.UniqueId}");
                                    continue;
                                }

                                string ret = await store.ItemControl(commandName, commandValue, jobj);
                                // For smart clients at version 205000100 or newer, the result is
                                // awaited from the client through controlProgressTable. Every
                                // other case records a result locally.
                                if (Util.IsSmartDevice(targetNode.SubType) && int.Parse(targetNode.ClientAppVersion) >= 205000100)
                                {
                                    hasControl = true;
                                }

                                else
                                {
                                    // In this branch a smart device always records "1". A
                                    // non-smart device records "2" only when the store returned an
                                    // empty string and the version is 205030100 or newer. For
                                    // example, a non-smart device at 205030100 returning "" gives
                                    // "2"; at 205000000 it gives "1".
                                    bool notAnroid = Util.IsSmartDevice(targetNode.SubType) || int.Parse(targetNode.ClientAppVersion) < 205030100;
                                    localControlProgressTable.Add(progressID, new controlResult { status = String.IsNullOrEmpty(ret) && !notAnroid ? "2" : "1", reason = ret });
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Util.Log($"[Cloud]Handle ItemControl device={deviceUId} command={commandName} commandValue={commandValue} failed" + e.Message);
                            reason = e.Message;
                        }
                        JObject result;
                        if (hasControl)
                        {
                            // Polls up to 30 times at 1 s intervals. It stops early once the
                            // client's result arrives, and at once for wake-on-LAN.
                            for (int i = 0; i < 30; i++)
                            {
                                if (controlProgressTable.ContainsKey(progressID) || wakeOnLan) break;
                                Util.Log($"Wait controlProgressTable {i}th time");
                                await Task.Delay(1000);
                            }

                            // Priority: the client's status first, then 66 for a wake-on-LAN send,
                            // then a failure with status 2. The failure keeps the exception
                            // message and code 9999 when the control step threw; otherwise the
                            // reason becomes "timeout" with code 9995.
                            if (controlProgressTable.ContainsKey(progressID))
                            {
                                isGetResponsed = true;
                                var res = controlProgressTable[progressID];
                                result = new JObject
                            {
                                { "status_progress_id", progressID},
                                { "status", int.Parse(res.status)}
                            };
                                controlProgressTable.Remove(progressID);
                            }
                            else if (wakeOnLan)
                            {
                                result = new JObject
                            {
                                { "status_progress_id", progressID},
                                { "status", 66}
                            };
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(reason))
                                {
                                    reason = "timeout";
                                    fail_code = "9995";
                                }
                                result = new JObject
                            {
                                { "status_progress_id", progressID},
                                { "status", 2},
                                { "failed_code", fail_code},
                                { "failed_reason", reason}
                            };
                            }
                        }
                        else
                        {
                            try
                            {
                                // Indexing a missing key throws KeyNotFoundException, which the
                                // catch below turns into the failure result.
                                var res = localControlProgressTable[progressID];
                                result = new JObject
                            {
                                { "status_progress_id", progressID},
                                { "status", int.Parse(res.status)}
                            };
                                localControlProgressTable.Remove(progressID);
                            }
                            catch (Exception e)
                            {
                                // The control step threw before it stored a result: the failure is reported.
                                Util.Log($"Get Result From localControlProgressTable Failed: {e}");
                                result = new JObject
                            {
                                { "status_progress_id", progressID},
                                { "status", 2},
                                { "failed_code", fail_code},
                                { "failed_reason", reason}
                            };
                            }
                        }

                        // Only progresses that produced a result have their id released after the
                        // upload.
                        IDs.Add(progressID);
                        control_result.Add(result);
                        jobj = null;
                    }
                    if (hasControl)
                    {
                        Util.Log($"[Cloud]ItemControl ControlProgressToCloud, Success: {isGetResponsed.ToString()}");
                    }
                    else
                    {
                        Util.Log($"[Cloud]ItemControl ControlProgressToCloud, Success: Send From DMS Local.");
                    }
                    // One upload per config, carrying all results in loop order.
                    JObject controlProgressObj = new JsonFactory().ControlProgressToCloud(deviceUId, control_result);
                    await _cloudCommunicater.ControlProgressUpdateAPI(controlProgressObj);
                    // remove control progress id after control process is send to cloud early
                    controlProgressList.RemoveAll((id) => IDs.Contains(id));
                }
            }
            catch (Exception e)
            {
                Util.Log("[Cloud]ItemControl Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Replays queued control progresses for one device without ping or readiness checks.
        /// Unlike ItemControl, it records a local result for every plain command. It polls
        /// controlProgressTable only when no local result exists, that is for wake-on-LAN or a
        /// thrown error. The result is taken from the client table, then wake-on-LAN, then the
        /// local table, then a timeout, and all results go up in one upload.
        /// </summary>
        public async Task ItemControlForOffLine(JArray progresses, MDATreeNode targetNode)
        {
            var deviceType = targetNode.deviceType;

            var deviceUId = targetNode.UniqueId;
            Util.Log("[Cloud]offline ItemControl to deviceUId: " + deviceUId);
            try
            {
                // Built from the first 12 characters of UniqueId; it is used as the monitor
                // wake-on-LAN target.
                string macRj45 = Enumerable.Range(0, 6).Select(position => deviceUId.Substring(position * 2, 2)).Aggregate((l, r) => l + ":" + r);
                JArray control_result = new JArray();
                List<string> IDs = new List<string>();
                foreach (JObject progress in progresses)
                {
                    string commandName = progress["item"].ToString();
                    string commandValue = progress["value"].ToString();
                    string progressID = progress["status_progress_id"].ToString();
                    Util.Log($"offline progressID:{progressID}");
                    bool wakeOnLan = false;
                    string reason = "";
                    string fail_code = "9999";
                    JObject jobj = null;
                    var store = new DMSDeviceStore(targetNode);

                    try
                    {
                        // Added without a duplicate check, unlike in ItemControl.
                        controlProgressList.Add(progressID);

                        // Control Action
                        if (int.Parse(targetNode.ClientAppVersion) <= 205000000)
                        {
                            // switch old response for client
                            jobj = new APIAdapter().SetStatusRequest(commandName, commandValue);
                        }
                        else
                        {
                            jobj = progress;
                        }
                        if (targetNode.wakeOnLan && commandName == "power" && commandValue == "1")
                        {
                            if (Util.IsMonitor(targetNode.deviceType))
                            {
                                    Ping pingSender = new Ping();
                                    PingReply reply = await pingSender.SendPingAsync(targetNode.IPAddress, 1500);

                                    if (reply.Status != IPStatus.Success)
                                    {
                                        wakeOnLan = true;
                                        await _lanCommunicater.WakeOnLAN(targetNode, macRj45);
                                    }
                                    else
                                    {
                                        await store.ItemControl(commandName, commandValue, jobj);
                                    }
                            }
                            else if (Util.IsProjector(targetNode.deviceType))
                                {
                                    wakeOnLan = true;
                                    await _lanCommunicater.WakeOnLAN(targetNode, targetNode.MacAddress);
                                }
                        }
                        else
                        {
                            // Same local status rule as ItemControl: "2" only for a non-smart
                            // device at version 205030100 or newer whose store call returned an
                            // empty string, "1" otherwise.
                            string ret = await store.ItemControl(commandName, commandValue, jobj);

                            bool notAnroid = Util.IsSmartDevice(targetNode.SubType) || int.Parse(targetNode.ClientAppVersion) < 205030100;
                            localControlProgressTable.Add(progressID, new controlResult { status = String.IsNullOrEmpty(ret) && !notAnroid ? "2" : "1", reason = ret });
                        }
                    }
                    catch (Exception e)
                    {
                        Util.Log($"[Cloud]Handle offline ItemControl device={deviceUId} command={commandName} commandValue={commandValue} failed" + e.Message);
                        reason = e.Message;
                    }
                    // With a local result present, the wait is skipped entirely. A wake-on-LAN
                    // send breaks out on the first pass, so only a thrown error can wait the full
                    // 30 s.
                    if (!localControlProgressTable.ContainsKey(progressID))
                    {
                        for (int i = 0; i < 30; i++)
                        {
                            if (controlProgressTable.ContainsKey(progressID) || wakeOnLan) break;
                            Util.Log($"Wait offline ItemControl controlProgressTable {i}th time");
                            await Task.Delay(1000);
                        }
                    }

                    JObject result;
                    // A client result for this id takes precedence even over a local one.
                    if (controlProgressTable.ContainsKey(progressID))
                    {
                        // normal smart
                        var res = controlProgressTable[progressID];
                        result = new JObject
                        {
                            { "status_progress_id", progressID},
                            { "status", int.Parse(res.status)}
                        };
                        controlProgressTable.Remove(progressID);
                    }
                    else if (wakeOnLan)
                    {
                        // WOL
                        result = new JObject
                        {
                            { "status_progress_id", progressID},
                            { "status", 66}
                        };
                    }
                    else if (localControlProgressTable.ContainsKey(progressID))
                    {
                        // nonSmart  or old version app
                        var res = localControlProgressTable[progressID];
                        result = new JObject
                        {
                            { "status_progress_id", progressID},
                            { "status", int.Parse(res.status)}
                        };
                        localControlProgressTable.Remove(progressID);
                    }
                    else
                    {
                        // Timeout
                        if (String.IsNullOrEmpty(reason))
                        {
                            reason = "timeout";
                            fail_code = "9995";
                        }
                        result = new JObject
                        {
                            { "status_progress_id", progressID},
                            { "status", 2},
                            { "failed_code", fail_code},
                            { "failed_reason", reason}
                        };
                    }

                    IDs.Add(progressID);
                    control_result.Add(result);
                    jobj = null;
                }
                JObject controlProgressObj = new JsonFactory().ControlProgressToCloud(deviceUId, control_result);
                await _cloudCommunicater.ControlProgressUpdateAPI(controlProgressObj);
                // remove control progress id after control process is send to cloud early
                controlProgressList.RemoveAll((id) => IDs.Contains(id));
            }
            catch (Exception e)
            {
                Util.Log("[Cloud]ItemControl Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Applies the scheduling entries of one device and reports the outcome grouped by type.
        /// Type "0" (monitor) is pinged first; a silent monitor is queued under
        /// SCHEDULING_SET_CHANGE and gets no progress. Otherwise the schedule is pushed on the UI
        /// thread, and the outcome sets status 1 or 0. Type "3" is pushed without its result being
        /// checked, so its status stays 1. An exception sets 0.
        /// </summary>
        private async void ScheduleSet(JObject item, List<MDATreeNode> devicMdaNodes)
        {
            string type = item["type"].ToString();
            var uniqueID = item["unique_id"].ToString();

            try
            {
                var macRj45 = Enumerable.Range(0, 6).Select(position => uniqueID.Substring(position * 2, 2)).Aggregate((l, r) => l + ":" + r);
                MDATreeNode targetNode = uniqueID.Length > 12 ?
                    devicMdaNodes.First(node => node.serialNumber == uniqueID) : devicMdaNodes.First(node => node.MacRJ45 == macRj45);

                var progresses = item["progresses"];
                List<ScheduleProgress> scheduleProgress =new List<ScheduleProgress>();
                foreach (JObject progress in progresses)
                {
                    int status = 1;
                    try
                    {
                        if (type == "0")
                        {
                            // monitor
                            Ping pingSender = new Ping();
                            PingReply reply = await pingSender.SendPingAsync(targetNode.IPAddress, 1500);

                            if (reply.Status != IPStatus.Success)
                            {
                                OffLineSettingList.Add(new OffLineConfig.OFFLineSetting
                                {
                                    UniqueID = targetNode.UniqueId,
                                    Flag = SCHEDULING_SET_CHANGE,
                                    Payload = progress.ToString()
                                });

                                Util.Log($"add Schedulde to OffLineSettingList UniqueID={targetNode.UniqueId}");
                                continue;
                            }
                            // Dispatcher.Invoke returns the Task of the async lambda, so the await
                            // waits for ScheduleSetToMonitor to finish, and status is set before
                            // it is read below.
                            await Application.Current.Dispatcher.Invoke(async () =>
                            {
                                    bool ret = await _lanCommunicater.ScheduleSetToMonitor(progress, targetNode);
                                    status = ret ? 1 : 0;
                            });
                        }
                        else if (type == "3")
                        {
                            // DBD 831 has 2 API for schedule. If IP exist it will use API command pass schedule.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                _lanCommunicater.ScheduleSetToProjector(progress, targetNode);
                            });
                        }
                    }
                    catch(Exception e)
                    {
                        status = 0;
                        Util.Log($"[Cloud]ScheduleSet progress error {e.Message}");
                    }
                    // Read outside the inner try, so a progress without scheduling_progress_id
                    // throws into the outer catch, and no progress at all is reported for the
                    // device.
                    string pID = progress["scheduling_progress_id"].ToString();
                    scheduleProgress.Add(new ScheduleProgress { deviceType = int.Parse(type), progressID = pID, status = status });
                }
                // This call is async void, so ScheduleSet does not wait for the upload.
                schedulingProgressToCloud(scheduleProgress);
            }
            catch (Exception e)
            {
                Util.Log($"[Cloud]ScheduleSet Exception: {e.Message}");
            }
        }

        /// <summary>
        /// Replays queued schedule entries for one device and takes the type from the node, not
        /// from the message. A device that is neither monitor nor projector leaves type empty;
        /// int.Parse("") then throws, and the outer catch drops the whole batch without a report.
        /// </summary>
        public async Task ScheduleSetOffLine(JArray progresses, MDATreeNode targetNode)
        {
            var deviceType = targetNode.deviceType;
            var uniqueID = targetNode.UniqueId;
            try
            {
                Util.Log($"ScheduleSet OffLine");

                List<ScheduleProgress> scheduleProgress = new List<ScheduleProgress>();
                foreach (JObject progress in progresses)
                {
                    int status = 1;
                    string type = "";
                    try
                    {
                        if (Util.IsMonitor(targetNode.deviceType))
                        {
                            type = "0";
                            await Application.Current.Dispatcher.Invoke(async () =>
                            {
                                bool ret = await _lanCommunicater.ScheduleSetToMonitor(progress, targetNode);
                                status = ret ? 1 : 0;
                            });

                        }
                        else if (Util.IsProjector(targetNode.deviceType))
                        {
                            type = "3";
                            // DBD 831 has 2 API for schedule. If IP exist it will use API command pass schedule.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                _lanCommunicater.ScheduleSetToProjector(progress, targetNode);
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        status = 0;
                        Util.Log($"[Cloud]ScheduleSet progress error {e.Message}");
                    }
                    string pID = progress["scheduling_progress_id"].ToString();
                    scheduleProgress.Add(new ScheduleProgress { deviceType = int.Parse(type), progressID = pID, status = status });
                }
                schedulingProgressToCloud(scheduleProgress);
            }
            catch (Exception e)
            {
                Util.Log($"[Cloud]offline ScheduleSet Exception: {e.Message}");
            }
        }

        /// <summary>
        /// Downloads the wallpaper image from download_url to a per-device file, then sends it to
        /// the client with "set_wallpaper". A failed download is only logged. For an unreachable or
        /// not-ready device the whole item is queued under WALLPAPER_SET, and WallpaperSetOffLine
        /// later sends the file already saved at this path.
        /// </summary>
        public async void WallpaperSet(JObject item, List<MDATreeNode> devicMdaNodes)
        {
            try
            {
                var uniqueID = item["unique_id"].ToString();
                var macRj45 = Enumerable.Range(0, 6).Select(position => uniqueID.Substring(position * 2, 2)).Aggregate((l, r) => l + ":" + r);

                MDATreeNode targetNode = uniqueID.Length > 12 ?
                    devicMdaNodes.First(node => node.serialNumber == uniqueID) : devicMdaNodes.First(node => node.MacRJ45 == macRj45);

                string downloadUrl = item["download_url"].ToString();
                // One file per device id, overwritten by each new wallpaper.
                string downloadPath = Util.MdaFolderPath + uniqueID + ".image";

                using (WebClient webclient = new WebClient())
                {
                    Uri uri = new Uri(downloadUrl);

                    // A faulted download becomes false instead of throwing.
                    bool isComplete = await webclient.DownloadFileTaskAsync(uri, downloadPath).ContinueWith((task) =>
                    {
                        if (task.IsFaulted)
                        {
                            return false;
                        }
                        return true;
                    });

                    Util.Log($"[Cloud]{nameof(WallpaperSet)} downloadUrl is {downloadUrl} , download Success is {isComplete}");
                    if (isComplete)
                    {
                        // pass payload to Client app
                        Ping pingSender = new Ping();
                        PingReply reply = await pingSender.SendPingAsync(targetNode.IPAddress, 1500);

                        if (reply.Status != IPStatus.Success || !(clientIsReady(targetNode)))
                        {
                            OffLineSettingList.Add(new OffLineConfig.OFFLineSetting
                            {
                                UniqueID = targetNode.UniqueId,
                                Flag = WALLPAPER_SET,
                                Payload = item.ToString()
                            });

                            Util.Log($"add WallpaperSet to OffLineSettingList UniqueID={targetNode.UniqueId}");
                            return;
                        }

                        var jsonFactory = new JsonFactory();

                        await _clientCommunicater.TranslateFileToClient(targetNode.IPAddress, downloadPath, "set_wallpaper", jsonFactory.set_wallpaper(item));
                    }
                }
            }
            catch (Exception e)
            {
                Util.Log($"[Cloud]WallpaperSet Exception is {e.Message}");
            }
        }

        /// <summary>
        /// Sends the image already stored at MdaFolderPath + UniqueId + ".image" without
        /// downloading again, so the node's UniqueId must equal the unique_id that WallpaperSet
        /// used to save it.
        /// </summary>
        public async Task WallpaperSetOffLine(JObject item, MDATreeNode targetNode)
        {
            try
            {
                Util.Log($"WallpaperSet OffLine");
                string uniqueID = targetNode.UniqueId;
                string downloadPath = Util.MdaFolderPath + uniqueID + ".image";
                var jsonFactory = new JsonFactory();
                await _clientCommunicater.TranslateFileToClient(targetNode.IPAddress, downloadPath, "set_wallpaper", jsonFactory.set_wallpaper(item));
            }
            catch (Exception e)
            {
                Util.Log($"[Cloud]offline WallpaperSet Exception: {e.Message}");
            }
        }

        /// <summary>
        /// Removes devices the cloud has deleted. "all", in any case, exits agent mode, tells each
        /// managed client to unbind and hides the window. A single id removes that device's tree
        /// item, tells its client to unbind, narrows _treeNodes to the items under the grandparent,
        /// and registers the remaining leaf devices again. Both paths then save the FW schedules
        /// and offline settings.
        /// </summary>
        private async void DeleteItem(string deviceUId)
        {
            try
            {
                if (String.Compare(deviceUId, "all", true) == 0)
                {
                    // Passing true reports the disconnect with the cached device list instead of a
                    // fresh cloud query.
                    await ExitAgent(true);

                    // state node
                    IEnumerable<MDATreeNode> mdaNodes =
                    _treeNodes.Select(treeNode => (MDATreeNode)treeNode.Tag)
                        .Where(mdaNode => _controledDeviceNames.Contains(mdaNode.UniqueId));
                    // Matches UniqueId against _controledDeviceNames, so only managed devices are
                    // told to unbind here, in addition to the unbind that ExitAgent sends.
                    foreach (MDATreeNode item in mdaNodes)
                    {
                        try
                        {
                            Util.Log($"[Cloud]DeleteAllItem - {item.IPAddress} {item.MacRJ45}");
                            await ClientCommunicater.NotifyClientToAgent(item.IPAddress, "none", _companyName, _addedBy, item.DeviceName);
                        }
                        catch
                        {
                            item.ClientAgentState = "Unset";
                        }
                        item.ClientAgentState = "None";
                    }
                    // Close hides the window unless confirmClose was set.
                    Close();
                }
                else
                {
                    // Same id rule as elsewhere: longer than 12 characters means a serial number,
                    // otherwise a MAC.
                    var macRj45 = Enumerable.Range(0, 6).Select(position => deviceUId.Substring(position * 2, 2)).Aggregate((l, r) => l + ":" + r);
                    TreeViewItem target = deviceUId.Length > 12 ?
                    _treeNodes.First(treeNode => ((MDATreeNode)treeNode.Tag).serialNumber == deviceUId) : _treeNodes.First(treeNode => ((MDATreeNode)treeNode.Tag).MacRJ45 == macRj45);

                    TreeViewItem pnode = MainWindow.FindVisualParent<TreeViewItem>(target);
                    MDATreeNode targetMdaNode = (MDATreeNode)target.Tag;
                    // The parent is selected and both the parent and the grandparent are refreshed
                    // so the tree view shows the removal.
                    pnode.Items.RemoveAt(pnode.Items.IndexOf(target));
                    pnode.IsSelected = true;
                    pnode.Items.Refresh();

                    var gParent = MainWindow.FindVisualParent<TreeViewItem>(pnode);
                    gParent.Items.Refresh();

                    targetMdaNode.ClientAgentState = "None";
                    await ClientCommunicater.NotifyClientToAgent(targetMdaNode.IPAddress, "none", _companyName, _addedBy, targetMdaNode.DeviceName);
                    Util.Log($"[Cloud]DeleteItem - {deviceUId} - " + (pnode != null ? "success" : "failed"));
                    // From here on, every lookup in this window uses only the items under this
                    // grandparent.
                    _treeNodes = MainWindow.FindVisualChildren<TreeViewItem>(gParent);

                    List<MDATreeNode> devicMdaNodes = _treeNodes.Select(treeNode => (MDATreeNode)treeNode.Tag).Where(mdaNode => mdaNode.nodeClass == "leaf").ToList();
                    Util.Log("[Cloud]DeleteItem and Register deivces to Server finish count : " + devicMdaNodes.Count);
                    // The cloud receives the reduced device list. A failure throws into the catch
                    // and is only logged.
                    if (await _cloudCommunicater.RegistDevices(devicMdaNodes, _countryCode) == false)
                    {
                        throw new Exception("Register fail");
                    }
                    Util.Log("[Cloud]Regist deivces to Server finish");
                    targetMdaNode = null;
                }

                // Saves after either path. The null-conditional calls do nothing when the helpers
                // are null.
                Util.FWScheduleUpdate?.UpdateFWScheduleSettings();
                Util.OffLineConfig?.UpdateOffLineSettings();
            }
            catch (Exception e)
            {
                Util.Log("[Cloud]DeleteItem Exception " + e.Message);
            }
        }

        /// <summary>
        /// Sends a raw command from the cloud to one device and logs whether the reply starts with
        /// "401+". The transport depends on the node. For the brand named in the condition,
        /// projectors use MdaCommand's direct read over TCP_CR, and other devices use
        /// DirectSendCommand over TCP_ASCII. Every other brand uses a PJLink read. All errors are
        /// swallowed.
        /// </summary>
        private async void DirectCommandAsync(string deviceUID, string payload)
        {
            try
            {
                JObject jObj = JObject.Parse(payload);
                string command = jObj["command"].ToString();
                List<MDATreeNode> devicMdaNodes = _treeNodes.Select(treeNode => (MDATreeNode)treeNode.Tag).Where(mdaNode => mdaNode.nodeClass == "leaf").ToList();

                var macRj45 = Enumerable.Range(0, 6).Select(position => deviceUID.Substring(position * 2, 2)).Aggregate((l, r) => l + ":" + r);

                MDATreeNode targetNode = deviceUID.Length > 12 ?
                    devicMdaNodes.First(node => node.serialNumber == deviceUID) : devicMdaNodes.First(node => node.MacRJ45 == macRj45);

                string deviceIP = targetNode.IPAddress;

                // The conditional picks one of three lambdas, and the trailing () invokes it, so
                // only the chosen transport runs.
                string result = await
                (targetNode.brandName == "ZallaRo" ?
                    (Util.IsProjector(targetNode.deviceType)
                        ? new Func<Task<string>>(async () => await MdaCommand.Instance.AyncReadByDirectCommand(command, deviceIP, null, IPPort.TCP_CR))
                        : new Func<Task<string>>(async () => await Communication.DirectSendCommand(deviceIP, command, IPPort.TCP_ASCII)))
                    : new Func<Task<string>>(async () => await MdaCommand.Instance.PJLinkRead(command, deviceIP)))();
                // Math.Min keeps Substring within short replies, so "OK" is compared as "OK" and
                // logs failed.
                Util.Log($"[Cloud]DirectCommandAsync {command} - {(result.Substring(0, Math.Min(4, result.Length)) == "401+" ? "success" : "failed")}");
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Answers a status request for one device. Non-smart projectors and monitors have their
        /// status read and published to the shadow under the id exactly as received. Every other
        /// device's client is asked with STATUS_ALL to report itself.
        /// </summary>
        private async void StatusAll(List<MDATreeNode> devicMdaNodes, APIAdapter aPIAdapter, string DeviceUId)
        {
            try
            {
                if (devicMdaNodes != null)
                {
                    var macRj45 = Enumerable.Range(0, 6).Select(position => DeviceUId.Substring(position * 2, 2)).Aggregate((l, r) => l + ":" + r);
                    MDATreeNode targetNode = DeviceUId.Length > 12 ?
                        devicMdaNodes.First(item => item.serialNumber == DeviceUId) : devicMdaNodes.First(item => item.MacRJ45 == macRj45);
                    // The status is read before the branch, so smart devices are also queried
                    // through APIAdapter, although the result is used only for non-smart ones.
                    string jsonToCloud = JsonConvert.SerializeObject(aPIAdapter.ReportDeviceStatus(targetNode));
                    if (Util.IsProjector(targetNode.deviceType) || Util.IsMonitor(targetNode.deviceType))
                    {
                        if (Util.IsNonSmartDevice(targetNode.SubType))
                        {
                            string topic1 = "$aws/things/zallaro-" + _dms + "-" + DeviceUId + "/shadow/update";
                            _cloudCommunicater.MqttPublish(topic1, jsonToCloud);
                            Util.Log("[Cloud]StatusAll finish json is " + jsonToCloud);
                            return;
                        }
                    }
                    Util.Log("[Cloud]StatusAll of smart projector/monitor - Notify Client to report device status when it is ready");
                    JObject empty = new JObject();
                    Util.Log("[Cloud]response is " + await ClientCommunicater.TranslateMsgToClient(targetNode.IPAddress, STATUS_ALL, empty));
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <param name="item"></param>
        /// <param name="checkOffline">For mqtt msg = false,
        ///                            For WOL = true</param>
        public async Task FwUpdate(JObject item, bool reportFail = false, bool checkOffline = false)
        {
            // Downloads, verifies and hands one firmware package to a device client, reporting
            // progress to the cloud. With reportFail it only sends the failure progress. Otherwise
            // the zip is reused if present, awaited if another call is downloading it (polled
            // every 5 s), or downloaded and md5-checked. The finished file goes to the client with
            // "fm_update", and any failure reports status 2.
            Util.Log("Start Fw Update");
            string downloadPath = String.Empty;
            if (reportFail)
            {
                var fail = new JsonFactory().fw_progress(item, 2);
                await _cloudCommunicater.FwProgressUpdateAPI(fail);
                Util.Log("FW update report Fail");
                return;
            }

            try
            {
                // The id gives two MAC forms: hyphen-separated for CheckFirmware and
                // colon-separated for the tree lookup. For example, "001122AABBCC" gives
                // 00-11-22-AA-BB-CC and 00:11:22:AA:BB:CC.
                string unique_id = item["unique_id"].ToString(), version = item["version"].ToString();
                string mac_Address = Enumerable.Range(0, 6).Select(position => unique_id.Substring(position * 2, 2)).Aggregate((l, r) => l + "-" + r);
                string macRj45 = Enumerable.Range(0, 6).Select(position => unique_id.Substring(position * 2, 2)).Aggregate((l, r) => l + ":" + r);
                TreeViewItem target = unique_id.Length > 12 ?
                    _treeNodes.First(treeNode => ((MDATreeNode)treeNode.Tag).serialNumber == unique_id) : _treeNodes.First(treeNode => ((MDATreeNode)treeNode.Tag).MacRJ45 == macRj45);
                MDATreeNode targetMdaNode = (MDATreeNode)target.Tag;

                string model = targetMdaNode.modelName;

                // With checkOffline set, an unreachable or not-ready device has the item queued
                // under FW_UPGRADE, and nothing is downloaded.
                if (checkOffline)
                {
                    Ping pingSender = new Ping();
                    PingReply reply = await pingSender.SendPingAsync(targetMdaNode.IPAddress, 1500);

                    if (reply.Status != IPStatus.Success || !(clientIsReady(targetMdaNode)))
                    {
                        OffLineSettingList.Add(new OffLineConfig.OFFLineSetting
                        {
                            UniqueID = targetMdaNode.UniqueId,
                            Flag = FW_UPGRADE,
                            Payload = item.ToString()
                        });
                        Util.Log($"add fw update to OffLineSettingList UniqueID={targetMdaNode.UniqueId}");
                        return;
                    }
                }

                // The name is model_version.zip: model "M1" with version "2.0" gives M1_2.0.zip in
                // the folder MdaFolderPath + "M1". The name also decides which files survive the
                // old-version cleanup.
                string fwName = model + "_" + version + ".zip"; // file name for verify md5
                string downloadFolder = Util.MdaFolderPath + model;
                downloadPath = downloadFolder + "\\" + fwName;

                // Check fw exist
                bool isFWExisted = false;
                bool isDownloadComplete = false;

                if (!Directory.Exists(downloadFolder))
                {
                    Directory.CreateDirectory(downloadFolder);
                }

                // An existing file counts as complete when it is not in fwDownloadList (left by an
                // earlier run) or is listed at "100". Any other listed value means another call is
                // still downloading it.
                if (File.Exists(downloadPath))
                {
                    isFWExisted = true;
                    if (fwDownloadList.ContainsKey(downloadPath))
                    {
                        if (fwDownloadList[downloadPath] == "100")
                        {
                            isDownloadComplete = true;
                        }
                        else
                        {
                            isDownloadComplete = false;
                        }
                    }
                    else
                    {
                        isDownloadComplete = true;
                    }
                    Util.Log($"[Cloud]Fw Update {fwName} is existed, and Download Completed:{isDownloadComplete}");
                }

                // API response for check fm result jobj
                JObject checkFirmware = await _cloudCommunicater.CheckFirmware(new JsonFactory().checkFirmware(mac_Address, targetMdaNode));
                // Queried in every case, because the md5, ota_file_path and the fm_update payload
                // all come from this reply.
                string result_code = checkFirmware["result_code"].ToString();
                Util.Log("checkFirmware result_code:" + result_code);

                // Built with 0 here. The failure reports use the same builder with 2.
                JObject fw_progress = new JsonFactory().fw_progress(item, 0);

                if (isFWExisted)
                {
                    if (isDownloadComplete)
                    {
                        fw_progress["percentage"] = "100";
                        await _cloudCommunicater.FwProgressUpdateAPI(fw_progress);
                        Util.Log($"[Cloud]Fw Existed and Download completed report to server");
                    }
                    else
                    {
                        Util.Log($"[Cloud]Fw is downloading");
                        // Instead of downloading again, this call polls the other call's progress
                        // every 5 s.
                        var reportProgressTimer = new DispatcherTimer();
                        reportProgressTimer.Interval = new TimeSpan(0, 0, 5);
                        reportProgressTimer.Tick += async (sender, e) =>
                        {
                            // The entry is gone once another request's timer took the finished file, or
                            // once the download failed and its file was deleted.
                            string percentage = fwDownloadList.ContainsKey(downloadPath) ? fwDownloadList[downloadPath] : File.Exists(downloadPath) ? "100" : null;
                            if (percentage == null)
                            {
                                reportProgressTimer.Stop();
                                await _cloudCommunicater.FwProgressUpdateAPI(new JsonFactory().fw_progress(item, 2));
                                return;
                            }
                            fw_progress["percentage"] = percentage;
                            Util.Log($"[Cloud]Fw is downloading, percentage={percentage} ");
                            // Percentages 0, 1 and 100 go to the cloud API on the thread pool
                            // without waiting. Every other value is published on the device's
                            // progress topic.
                            if (percentage == "0" || percentage == "1" || percentage == "100")
                            {
                                System.Threading.Tasks.Task.Run(async () => await _cloudCommunicater.FwProgressUpdateAPI(fw_progress));
                                Util.Log($"[Cloud]Fw progress to server , percentage is {percentage}");
                                // The waiting call takes the finished file: it removes the list
                                // entry, stops polling, and sends the file to its own client.
                                if (percentage == "100")
                                {
                                    Util.Log($"[Cloud]stop report progress timer");
                                    fwDownloadList.Remove(downloadPath);
                                    reportProgressTimer.Stop();
                                    FileInfo fwFile = new FileInfo(downloadPath);
                                    Util.Log($"[Cloud]pass fw file to client, and fw size {fwFile.Length}");
                                    JObject fm_update = new JsonFactory().fm_update(item, checkFirmware,
                                        fwFile.Length);
                                    if (await _clientCommunicater.TranslateFileToClient(targetMdaNode.IPAddress, downloadPath,
                                            "fm_update",
                                            fm_update) == "FAILED")
                                    {
                                        JObject fw_fail = new JsonFactory().fw_progress(item, 2);
                                        await _cloudCommunicater.FwProgressUpdateAPI(fw_fail);
                                    }
                                }
                            }
                            else
                            {
                                string topicChange = "zallaro/" + _dms + "/companyid" + _companyID + "/device/" + unique_id + "/fwProgressUpdate";
                                _cloudCommunicater.MqttPublish(topicChange, JsonConvert.SerializeObject(fw_progress));
                                Util.Log("[Cloud]publish progress to front-end for another device by MQTT");
                            }
                        };
                        reportProgressTimer.Start();
                    }
                }
                else
                {
                    // download fw
                    string download_link = checkFirmware["ota_file_path"].ToString();
                    // Registered at "0" before the download starts, so a parallel call for the
                    // same path waits instead of downloading.
                    fwDownloadList.Add(downloadPath, "0");
                    using (WebClient webclient = new WebClient())
                    {
                        // Tracks the highest percentage seen, so each value is reported at most
                        // once.
                        int percentage = -1;

                        webclient.DownloadProgressChanged += (sender, e) =>
                        {
                            if (e.ProgressPercentage > percentage)
                            {
                                percentage = e.ProgressPercentage;
                                fw_progress["percentage"] = e.ProgressPercentage.ToString();
                                fwDownloadList[downloadPath] = e.ProgressPercentage.ToString();
                                Util.Log($"[Cloud]percentage is {percentage}");
                                // Same split as the waiting path: 0, 1 and 100 go to the API,
                                // everything else to the MQTT progress topic.
                                if (percentage == 0 || percentage == 1 || percentage == 100)
                                {
                                    System.Threading.Tasks.Task.Run(async () => await _cloudCommunicater.FwProgressUpdateAPI(fw_progress));
                                    Util.Log($"[Cloud]Fw progress to server , percentage is {percentage}");
                                }
                                else
                                {
                                    string topicChange = "zallaro/" + _dms + "/companyid" + _companyID + "/device/" + unique_id + "/fwProgressUpdate";
                                    _cloudCommunicater.MqttPublish(topicChange, JsonConvert.SerializeObject(fw_progress));
                                    Util.Log("[Cloud]publish progress {topic} to front-end by MQTT");
                                }
                            }
                        };

                        // The continuation turns the outcome into a string: null for success,
                        // "DownloadIsCanceled" for cancellation, or the exception text.
                        var task = webclient.DownloadFileTaskAsync(new Uri(download_link), downloadPath).ContinueWith((task) =>
                        {
                            if (task.IsCanceled)
                            {
                                return "DownloadIsCanceled";
                            }
                            else
                                // get error string
                                return task.Exception?.ToString();
                        });
                        var result = await task;
                        bool isSuccess = (result == null);

                        Util.Log("[Cloud]fm download is " + (isSuccess ? "success" : "failed"));
                        if (isSuccess)
                        {
                            // md5 check
                            byte[] hash;
                            // The md5 of the downloaded file, in lowercase hex without separators,
                            // is compared with the cloud's "md5".
                            using (var md5 = MD5.Create())
                                using (var stream = File.OpenRead(downloadPath))
                                    hash = md5.ComputeHash(stream);

                            string md5local = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();

                            string md5OnCloud = checkFirmware["md5"].ToString();

                            // On a mismatch, the entry and the file are removed.
                            // isDownloadComplete stays false, and the missing entry makes the
                            // failure report below fire.
                            if (md5OnCloud != md5local)
                            {
                                Util.Log("[Cloud]check fm md5 is failed");
                                fwDownloadList.Remove(downloadPath);
                                File.Delete(downloadPath);
                            }
                            else
                            {
                                Util.Log("[Cloud]check fm md5 is pass");
                                isDownloadComplete = true;

                                // Marks the verified file so that calls polling this path hand it
                                // to their own clients.
                                fwDownloadList[downloadPath] = "100";
                            }
                        }
                        else
                        {
                            // A failed download leaves neither a list entry nor a partial file.
                            fwDownloadList.Remove(downloadPath);
                            if (File.Exists(downloadPath))
                            {
                                File.Delete(downloadPath);
                                Util.Log("[Cloud]delete incomplete fw file");
                            }
                        }
                    }
                }

                // Files in the model folder other than fwName are deleted as old versions. A
                // delete error stops the cleanup but not the hand-off.
                if (isDownloadComplete)
                {
                    DirectoryInfo dir = new DirectoryInfo(downloadFolder);
                    FileInfo[] files = dir.GetFiles("*");

                    try
                    {
                        foreach (FileInfo f in files)
                        {
                            //Delete old version
                            if (f.Name != fwName)
                            {
                                File.Delete(f.FullName);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Util.Log($"delete old version fw Exception:{e.Message}");
                    }

                    FileInfo fwFile = new FileInfo(downloadPath);
                    Util.Log($"[Cloud]pass fw file to client, and fw size {fwFile.Length}");
                    JObject fm_update = new JsonFactory().fm_update(item, checkFirmware,
                        fwFile.Length);
                    // A "FAILED" reply from the client transfer reports status 2.
                    if (await _clientCommunicater.TranslateFileToClient(targetMdaNode.IPAddress, downloadPath,
                            "fm_update", fm_update) == "FAILED")
                    {
                        JObject fw_fail = new JsonFactory().fw_progress(item, 2);
                        await _cloudCommunicater.FwProgressUpdateAPI(fw_fail);
                    }
                }
                else if (!fwDownloadList.ContainsKey(downloadPath))
                {
                    //fail case
                    JObject fw_fail = new JsonFactory().fw_progress(item, 2);
                    // Reached when the file is not complete and the path has no entry, which is
                    // the failed-download case. While another call's entry still exists, nothing
                    // is reported here.
                    await _cloudCommunicater.FwProgressUpdateAPI(fw_fail);
                }
            }
            catch (Exception e)
            {
                // Any exception drops the entry and reports status 2 without waiting for the
                // upload.
                fwDownloadList.Remove(downloadPath);
                JObject fw_fail = new JsonFactory().fw_progress(item, 2);
                Task.Run(async () => await _cloudCommunicater.FwProgressUpdateAPI(fw_fail));
                Util.Log($"[Cloud]FwUpdate Exception : {e.Message}");
            }
        }

        /// <summary>
        /// Stores a scheduled firmware update. The existing schedule for this unique_id is updated,
        /// otherwise a new one is added, and the list is saved. FWUpdateTime comes from
        /// Convert.ToDateTime(date + " " + time), which uses the current culture and throws on text
        /// it cannot parse.
        /// </summary>
        private async void SecheduleFwUpdate(JObject item)
        {
            string unique_id = item["unique_id"].ToString();
            string date = item["schedule"]["date"].ToString();
            string time = item["schedule"]["time"].ToString();
            // A lazy query, evaluated again by each Count and First call.
            var fWSchedules = FWScheduleList.Where(schedule => schedule.UniqueID == unique_id);
            FWScheduleUpdate.FWSchedule fWSchedule = fWSchedules.Count() > 0 ? fWSchedules.First() : new FWScheduleUpdate.FWSchedule();
            fWSchedule.UniqueID = unique_id;
            fWSchedule.Day = date;
            fWSchedule.Time = time;
            fWSchedule.Payload = item.ToString();
            fWSchedule.IsFinished = false;
            fWSchedule.FWUpdateTime = Convert.ToDateTime(date + " " + time);
            // Init progress
            if (fWSchedules.Count() == 0)
            {
                // A new schedule is added only after all its fields are set.
                FWScheduleList.Add(fWSchedule);
            }

            Util.FWScheduleUpdate.SaveFWScheduleSettings();
        }

        /// <summary>
        /// Handles a device's installation_status_change. It acknowledges on the same topic,
        /// fetches the pending app operations, and processes each progress id not already in
        /// appProgressList. An install reuses a cached APK or downloads it with a 20 s stall
        /// timeout, checks the md5, and sends the file with "app_install". An uninstall sends
        /// "app_uninstall". An unreachable device or a failed step is reported through
        /// AppProgressUpdateToCloud.
        /// </summary>
        private async Task<bool> AppProgressFromMQTT(string topic, string deviceUId, bool needUpdate, string Ip_Address, string clientAppVersion, string model)
        {
            Util.Log($"[Cloud]AppProgressFromMQTT : topic is {topic} deviceUId is {deviceUId} needUpdate {needUpdate}");
            if (needUpdate)
            {
                try
                {
                    // The acknowledgement is published before the query.
                    JObject responJobj = new APIAdapter().SetInstallationRequest("installation_status_change");
                    Util.Log($"[Cloud]responJobj is {JsonConvert.SerializeObject(responJobj, Formatting.Indented)}");
                    _cloudCommunicater.MqttPublish(topic, JsonConvert.SerializeObject(responJobj, Formatting.Indented));

                    JObject installationInfo = await _cloudCommunicater.QueryForInstalledApp(deviceUId);
                    JToken appInfoList = installationInfo["installation_status_change"];

                    var pingSender = new Ping();
                    Util.Log($"[Cloud]AppProgressFromMQTT ping start");
                    foreach (JObject info in appInfoList)
                    {
                        string macRj45 = Enumerable.Range(0, 6).Select(position => deviceUId.Substring(position * 2, 2)).Aggregate((l, r) => l + ":" + r);
                        // A device id longer than 12 characters is cut to its first 12, so
                        // "ABCDEFGHIJKLMN" gives "ABCDEFGHIJKL". A 12-character id is kept as it
                        // is.
                        string uniqueID = deviceUId.Length > 12 ? macRj45.Replace(":", "") : deviceUId;
                        string operationType = info["operation_type"].ToString();
                        string app_progress_id = info["app_progress_id"].ToString();
                        if (appProgressList.Contains(app_progress_id))
                        {
                            Util.Log($"[Cloud] app progress id:{app_progress_id} is on process");
                            continue;
                        }
                        // Added before any await, so a second message for the same id is skipped
                        // while this one runs.
                        appProgressList.Add(app_progress_id);

                        // install
                        if (operationType == "1")
                        {
                            JObject appProgress = new JObject
                            {
                                { app_progress_id, new JsonFactory().appProgress(info) }
                            };

                            string download_link = info["download_url"].ToString();
                            string app_name = appProgress[app_progress_id]["app_name"].ToString();
                            string appVersion = appProgress[app_progress_id]["version_code"].ToString();
                            // File name app_version_model.apk. The per-device folder holds the
                            // download in progress. The shared downloadCompleted folder keeps
                            // finished APKs, so another device with the same app, version and
                            // model skips the download.
                            string APKFileName = app_name + "_" + appVersion + "_" + model + ".apk";
                            string deviceFolder = Util.MdaFolderPath + deviceUId;
                            string downloadPath = deviceFolder + "\\" + APKFileName;
                            string downloadCompletedFolder = Util.MdaFolderPath + "downloadCompleted";
                            string downloadCompletedPath = downloadCompletedFolder + "\\" + APKFileName;

                            bool isAppExisted = false;
                            bool isDownloadComplete = false;
                            // Check APK exist
                            if (app_name == "DMS Client APP")
                            {
                                Util.Log("install DMS Client");
                                // For the app whose name matches the literal above, a device whose
                                // client version is 202040000 or lower gets a failure report.
                                // return true ends the whole method, so later entries in this
                                // reply are not processed.
                                if (int.Parse(clientAppVersion) <= 202040000)
                                {
                                    Util.Log($"DMS Client on device too old ({clientAppVersion}), report failed");
                                    JObject result = new JsonFactory().JProgress(app_progress_id, 0, 1, 3);
                                    JObject jObj1 = new JObject()
                                        {
                                            { "unique_id" , uniqueID},
                                            {"progresses", new JArray() { result } }
                                        };

                                    JObject jObj2 = new JObject()
                                        {
                                            { "message", jObj1}
                                        };
                                    Util.Log($"[Cloud]AppProgressFromMQTT download fail, parm jObj is {JsonConvert.SerializeObject(jObj2, Formatting.Indented)}");
                                    AppProgressUpdateToCloud(jObj2);
                                    return true;
                                }
                            }

                            Util.Log("[Cloud]AppProgressFromMQTT download_link is " + download_link + " , downloadPath is " + downloadPath);
                            // Only one branch runs. Creating the completed folder means no cached
                            // file exists yet; a cached file marks the app as already downloaded;
                            // otherwise the device folder is created if it is missing.
                            if (!Directory.Exists(downloadCompletedFolder))
                            {
                                Directory.CreateDirectory(downloadCompletedFolder);
                            }
                            else if (File.Exists(downloadCompletedPath))
                            {
                                isAppExisted = true;
                                isDownloadComplete = true;
                                Util.Log($"[Cloud]AppProgressFromMQTT {app_name} is existed!");
                            }

                            // For offLine_Install
                            else if (!Directory.Exists(deviceFolder))
                            {
                                Directory.CreateDirectory(deviceFolder);
                            }

                            // A cached APK is reported at 100 percent on the device's
                            // appProgressUpdate topic instead of being downloaded.
                            if (isAppExisted)
                            {
                                appProgress[app_progress_id]["percentage"] = 100;
                                string topicChange = "zallaro/" + _dms + "/companyid" + _companyID + "/device/" + deviceUId + "/appProgressUpdate";
                                _cloudCommunicater.MqttPublish(topicChange, JsonConvert.SerializeObject(appProgress));
                            }
                            else
                            {
                                bool isProgressChanged = false;

                                // Stall watchdog: the download is cancelled after a 20 s interval
                                // with no progress events.
                                var timer = new System.Timers.Timer(new TimeSpan(0, 0, 20).TotalMilliseconds);

                                if (!Directory.Exists(deviceFolder))
                                {
                                    Directory.CreateDirectory(deviceFolder);
                                }

                                using (WebClient webclient = new WebClient())
                                {
                                    int percentage = -1;
                                    // Progress events keep only increasing percentages, and
                                    // multiples of 10 are published on the progress topic.
                                    webclient.DownloadProgressChanged += (sender, e) =>
                                    {
                                        if (e.ProgressPercentage > percentage)
                                        {
                                            isProgressChanged = true;
                                            percentage = e.ProgressPercentage;
                                            appProgress[app_progress_id]["percentage"] = e.ProgressPercentage;
                                            if (percentage % 10 == 0)
                                            {
                                                // report progress every 10%
                                                string topicChange = "zallaro/" + _dms + "/companyid" + _companyID + "/device/" + deviceUId + "/appProgressUpdate";
                                                _cloudCommunicater.MqttPublish(topicChange, JsonConvert.SerializeObject(appProgress));
                                            }
                                        }
                                    };

                                    // Sets isDownloadComplete only for a download without error or
                                    // cancellation, copies the file into the shared cache if it is
                                    // not there yet, and stops the watchdog.
                                    webclient.DownloadFileCompleted += (sender, e) =>
                                    {
                                        isDownloadComplete = false;
                                        if (e.Error != null)
                                        {
                                            Util.Log("[Cloud]AppProgressFromMQTT " + info["app_name"].ToString() + " download error: " + e.Error.ToString());
                                            return;
                                        }

                                        if (e.Cancelled)
                                        {
                                            Util.Log("[Cloud]AppProgressFromMQTT " + info["app_name"].ToString() + " download is canceled");
                                            return;
                                        }

                                        Util.Log("[Cloud]AppProgressFromMQTT " + info["app_name"].ToString() + " download completed");
                                        Util.Log($"[Cloud]AppProgressFromMQTT timer stop");
                                        isDownloadComplete = true;
                                        if (!File.Exists(downloadCompletedPath))
                                        {
                                            File.Copy(downloadPath, downloadCompletedPath);
                                        }
                                        timer.Stop();
                                    };

                                    bool isSuccess = false;
                                    try
                                    {
                                        Uri fromURL = new Uri(download_link);

                                        // On each elapse the timer stops. If progress changed
                                        // since the last check, it restarts and clears the flag;
                                        // otherwise CancelAsync aborts the download. Example:
                                        // progress at 10 s and none afterwards gives a restart at
                                        // 20 s and a cancel at 40 s.
                                        timer.Elapsed += new System.Timers.ElapsedEventHandler((s, e) =>
                                        {
                                            Util.Log($"[Cloud]AppProgressFromMQTT timer stop");
                                            timer.Stop();
                                            if (isProgressChanged)
                                            {
                                                Util.Log($"[Cloud]AppProgressFromMQTT timer start");
                                                timer.Start();
                                                isProgressChanged = false;
                                            }
                                            else
                                            {
                                                webclient.CancelAsync();
                                            }
                                        });
                                        Util.Log($"[Cloud]AppProgressFromMQTT timer init start");
                                        timer.Start();
                                        // A fault or a cancellation becomes false, and the failure
                                        // report follows.
                                        isSuccess = await webclient.DownloadFileTaskAsync(fromURL, downloadPath).ContinueWith((task) =>
                                        {
                                            if (task.IsFaulted || task.IsCanceled)
                                            {
                                                return false;
                                            }
                                            return true;
                                        });
                                    }
                                    catch (Exception e)
                                    {
                                        Util.Log("[Cloud]AppProgressFromMQTT download fail error message: " + e.Message.ToString());
                                    }

                                    if (!isSuccess)
                                    {
                                        JObject result = new JsonFactory().JProgress(app_progress_id, 0, 1, 3);
                                        JObject jObj1 = new JObject()
                                        {
                                            {"unique_id" , uniqueID},
                                            {"progresses", new JArray() { result } }
                                        };

                                        JObject jObj2 = new JObject()
                                        {
                                            { "message", jObj1}
                                        };
                                        Util.Log($"[Cloud]AppProgressFromMQTT download fail, parm jObj is {JsonConvert.SerializeObject(jObj2, Formatting.Indented)}");
                                        AppProgressUpdateToCloud(jObj2);
                                    }
                                }
                                Util.Log("[Cloud]AppProgressFromMQTT appProgress " + app_progress_id + "'s json is \n" + JsonConvert.SerializeObject(appProgress, Formatting.Indented));
                            }
                            // The device is pinged after the download step, in both the cached and
                            // the downloaded case.
                            PingReply reply = await pingSender.SendPingAsync(Ip_Address, 1500);
                            if (reply.Status == IPStatus.Success)
                            {
                                if (isDownloadComplete)
                                {
                                    // The md5 check and the transfer run on the thread pool. The
                                    // cached copy is preferred over the copy in the device folder.
                                    await Task.Run(async () =>
                                    {
                                        Util.Log($"[Cloud]AppProgressFromMQTT send {info["app_name"].ToString()} to {Ip_Address}");

                                        byte[] hash;
                                        string zipPath = "";
                                        using (var md5 = MD5.Create())
                                        {
                                            if (File.Exists(downloadCompletedPath))
                                            {
                                                zipPath = downloadCompletedPath;
                                            }
                                            else if (File.Exists(downloadPath))
                                            {
                                                zipPath = downloadPath;
                                            }
                                            using (var stream = File.OpenRead(zipPath))
                                                hash = md5.ComputeHash(stream);
                                        }
                                        string md5local = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                                        // When the app flag field is "1", the local md5 is written
                                        // into info instead of being checked. Otherwise a mismatch
                                        // with the cloud's md5 reports failure, and nothing is
                                        // sent.
                                        if (info["zallaro_app_flag"].ToString() == "1")
                                        {
                                            info["md5"] = md5local;
                                        }
                                        else if (info["md5"].ToString() != md5local)
                                        {
                                            Util.Log($"[Cloud]check md5 fail");

                                            JObject result = new JsonFactory().JProgress(app_progress_id, 0, 1, 3);
                                            JObject jObj1 = new JObject()
                                            {
                                                {"unique_id" , macRj45.Replace(":", "")},
                                                {"progresses", new JArray() { result } }
                                            };

                                            JObject jObj2 = new JObject()
                                            {
                                                { "message", jObj1}
                                            };
                                            Util.Log($"[Cloud]AppProgressFromMQTT install app check md5 fail, parm jObj is {JsonConvert.SerializeObject(jObj2, Formatting.Indented)}");
                                            AppProgressUpdateToCloud(jObj2);
                                            return;
                                        }
                                        else
                                        {
                                            Util.Log($"[Cloud]check md5 success");
                                        }

                                        // info, with its md5 possibly replaced, travels to the
                                        // client as the install parameters.
                                        if (File.Exists(downloadCompletedPath))
                                        {
                                            await _clientCommunicater.TranslateFileToClient(Ip_Address, downloadCompletedPath, "app_install", info);
                                        }
                                        else if (File.Exists(downloadPath))
                                        {
                                            await _clientCommunicater.TranslateFileToClient(Ip_Address, downloadPath, "app_install", info);
                                        }
                                    });
                                }
                            }
                            else
                            {
                                // A silent device gets an install failure report.
                                Util.Log($"[Cloud]install app ping fail");
                                JObject result = new JsonFactory().JProgress(app_progress_id, 0, 1, 3);
                                JObject jObj1 = new JObject()
                                {
                                    {"unique_id" , macRj45.Replace(":", "")},
                                    {"progresses", new JArray() { result } }
                                };

                                JObject jObj2 = new JObject()
                                {
                                    { "message", jObj1}
                                };
                                Util.Log($"[Cloud]AppProgressFromMQTT install app ping fail, parm jObj is {JsonConvert.SerializeObject(jObj2, Formatting.Indented)}");
                                AppProgressUpdateToCloud(jObj2);

                            }
                        }
                        else if (operationType == "3")
                        {
                            // Uninstall
                            var Ip_AddressCache = Ip_Address;
                            var uniqueIDCache = uniqueID;
                            var app_progress_idCache = app_progress_id;
                            Util.Log($"[Cloud]AppProgressFromMQTT uninstall");
                            // An uninstall needs no file. A reachable device is asked to
                            // uninstall; a silent one gets a failure report.
                            PingReply reply = await pingSender.SendPingAsync(Ip_AddressCache, 1500);
                            if (reply.Status == IPStatus.Success)
                            {
                                await ClientCommunicater.TranslateMsgToClient(Ip_AddressCache, "app_uninstall", info);
                            }
                            else
                            {
                                JObject result = new JsonFactory().JProgress(app_progress_idCache, 0, 3, 2);
                                JObject jObj1 = new JObject()
                                {
                                    {"unique_id" , uniqueIDCache},
                                    {"progresses", new JArray() { result } }
                                };

                                JObject jObj2 = new JObject()
                                {
                                    { "message", jObj1}
                                };
                                Util.Log($"[Cloud]AppProgressFromMQTT uninstall app ping fail, parm jObj is {JsonConvert.SerializeObject(jObj2, Formatting.Indented)}");
                                AppProgressUpdateToCloud(jObj2);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Util.Log($"[Cloud]AppProgressFromMQTT - " + e.Message);
                }
            }
            // Returns true whatever the outcome.
            return true;
        }

        /// <summary>
        /// Acknowledges the fw_upgrade flag and fetches the firmware list. On result_code "200" it
        /// rebuilds the FW schedules and the queued FW work from that list: scheduled entries are
        /// stored, and the others start FwUpdate with the offline check. Both run on the UI thread,
        /// and the unscheduled updates run one after another.
        /// </summary>
        private async Task FWUpdateFromMQTT(string topic)
        {
            JObject responJobj = new APIAdapter().SetInstallationRequest(FW_UPGRADE);
            Util.Log($"[Cloud]responJobj is {JsonConvert.SerializeObject(responJobj, Formatting.Indented)}");
            _cloudCommunicater.MqttPublish(topic, JsonConvert.SerializeObject(responJobj, Formatting.Indented));

            JObject response = await _cloudCommunicater.QueryForFWUpdateList();

            if (response["result_code"].ToString() == "200")
            {
                JToken fw_update = response["fw_update"];
                // Clearing first makes the saved schedules and FW offline entries hold only this
                // list, plus anything FwUpdate queues during the loop.
                Util.FWScheduleUpdate.CleanFWScheduleSettings();
                Util.OffLineConfig.CleanOffLineSettings(FW_UPGRADE);
                foreach (JObject fwUpdateInfo in fw_update)
                {
                    if (fwUpdateInfo.Property("schedule") != null)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SecheduleFwUpdate(fwUpdateInfo);
                        });
                    }
                    else
                    {
                        // Invoke returns the Task of the async lambda, so the loop waits for each
                        // FwUpdate before starting the next.
                        await Application.Current.Dispatcher.Invoke(async () =>
                        {
                            await FwUpdate(fwUpdateInfo, checkOffline: true);
                        });
                    }
                }
                // Saved after the loop, so entries FwUpdate queued are included.
                Util.OffLineConfig.SaveOffLineSettings(FW_UPGRADE);
            }
        }

        /// <summary>
        /// Acknowledges the control-config flag and fetches the pending configs. On result_code
        /// "200" it clears the queued control work and runs ItemControl for each config in turn.
        /// The queue is saved afterwards, so entries ItemControl added for unreachable devices are
        /// kept.
        /// </summary>
        private async Task<bool> ControlConfigFromMQTT(string topic, List<MDATreeNode> devicMdaNodes)
        {
            Util.Log($"[Cloud]ControlConfigFromMQTT : topic is {topic}");
            JObject responJobj = new APIAdapter().SetInstallationRequest(CONTROL_CONFIG_CHANGE);
            Util.Log($"[Cloud]responJobj is {JsonConvert.SerializeObject(responJobj, Formatting.Indented)}");

            _cloudCommunicater.MqttPublish(topic, JsonConvert.SerializeObject(responJobj, Formatting.Indented));
            JObject response = await _cloudCommunicater.QueryForControlConfigList();

            if (response["result_code"].ToString() == "200")
            {
                Util.OffLineConfig.CleanOffLineSettings(CONTROL_CONFIG_CHANGE);
                JToken control_configs = response["control-configs"];
                foreach (JObject control_config in control_configs)
                {
                    await ItemControl(control_config, devicMdaNodes);
                }
                Util.OffLineConfig.SaveOffLineSettings(CONTROL_CONFIG_CHANGE);
            }
            else
            {
                Util.Log("QueryForControlConfigList fail");
            }

            return true;
        }

        /// <summary>
        /// Same pattern for schedules, but it also clears Util.ActionBarSchedule first. ScheduleSet
        /// is async void, so the loop starts each device without waiting for it.
        /// </summary>
        private async Task<bool> SchedulingSetFromMQTT(string topic, List<MDATreeNode> devicMdaNodes)
        {
            Util.Log($"[Cloud]SchedulingSet");

            JObject responJobj = new APIAdapter().SetInstallationRequest(SCHEDULING_SET_CHANGE);
            _cloudCommunicater.MqttPublish(topic, JsonConvert.SerializeObject(responJobj, Formatting.Indented));

            JObject response = await _cloudCommunicater.QueryForSchedulingSetList();

            if (response["result_code"].ToString() == "200")
            {
                JToken fw_update = response["scheduling_set"];
                Util.ActionBarSchedule.CleanScheduleSettings();
                Util.OffLineConfig.CleanOffLineSettings(SCHEDULING_SET_CHANGE);
                foreach (JObject schedule_change in fw_update)
                {
                    ScheduleSet(schedule_change, devicMdaNodes);
                }
                Util.OffLineConfig.SaveOffLineSettings(SCHEDULING_SET_CHANGE);
            }
            else
            {
                Util.Log("QueryForSchedulingSetList fail");
            }

            return true;
        }

        /// <summary>
        /// Same pattern for wallpapers; each WallpaperSet is started without waiting for it.
        /// </summary>
        private async Task<bool> WallpaperSetFromMQTT(string topic, List<MDATreeNode> devicMdaNodes)
        {
            Util.Log("[Cloud]WallpaperSetFromMQTT");
            JObject responJobj = new APIAdapter().SetInstallationRequest(WALLPAPER_SET);

            _cloudCommunicater.MqttPublish(topic, JsonConvert.SerializeObject(responJobj, Formatting.Indented));
            JObject response = await _cloudCommunicater.QueryForWallpaperSet();

            if (response["result_code"].ToString() == "200")
            {
                JToken wallpaper_set = response[WALLPAPER_SET];

                Util.OffLineConfig.CleanOffLineSettings(WALLPAPER_SET);

                foreach (JObject wallpaper in wallpaper_set)
                {
                    WallpaperSet(wallpaper, devicMdaNodes);
                }
                Util.OffLineConfig.SaveOffLineSettings(WALLPAPER_SET);
            }
            else
            {
                Util.Log("QueryForWallpaperSet fail");
            }

            return true;
        }

        /// <summary>
        /// Acknowledges the reset, then either resets the wallpaper now or, when the device is
        /// silent or its client is not ready, queues a WALLPAPER_RESET entry without payload.
        /// </summary>
        private async Task<bool> WallpaperResetFromMQTT(string topic, MDATreeNode targetNode)
        {
            Util.Log("[Cloud]WallpaperResetFromMQTT");
            JObject responJobj = new APIAdapter().SetInstallationRequest(WALLPAPER_RESET);

            _cloudCommunicater.MqttPublish(topic, JsonConvert.SerializeObject(responJobj, Formatting.Indented));

            Ping pingSender = new Ping();
            PingReply reply = await pingSender.SendPingAsync(targetNode.IPAddress, 1500);

            if (reply.Status != IPStatus.Success || !(clientIsReady(targetNode)))
            {
                OffLineSettingList.Add(new OffLineConfig.OFFLineSetting
                {
                    UniqueID = targetNode.UniqueId,
                    Flag = WALLPAPER_RESET
                });
                Util.Log($"add WallpaperSet to OffLineSettingList UniqueID={targetNode.UniqueId}");
            }
            else
            {
                await ClientCommunicater.TranslateMsgToClient(targetNode.IPAddress, "reset_wallpaper", new JObject());
            }

            return true;
        }

        /// <summary>
        /// Replays a queued reset; errors are only logged.
        /// </summary>
        public async void WallpaperResetOffLine(MDATreeNode targetNode)
        {
            try
            {
                Util.Log($"WallpaperReset OffLine");
                await ClientCommunicater.TranslateMsgToClient(targetNode.IPAddress, "reset_wallpaper", new JObject());
            }
            catch (Exception e)
            {
                Util.Log($"[Cloud]offline WallpaperReset Exception: {e.Message}");
            }
        }

        /// <summary>
        /// Collects a device's logs and uploads them. For deviceUId "ABC", the log folder is
        /// MdaFolderPath + "ABC\Log\", with today's file "yyyy-MM-dd.zip" inside. The client's log
        /// is received there, the agent's own log is copied beside it, and the folder is compressed
        /// to MdaFolderPath + "ABClog.zip". Returns false only when the client or the upload URL
        /// request fails; an upload failure is logged and still returns true.
        /// </summary>
        private async Task<bool> UploadLog(string deviceUId, string ip_Address)
        {
            string deviceFolder = Util.MdaFolderPath + deviceUId;
            string logFolder = deviceFolder + "\\Log\\";
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string logPath = logFolder + date + ".zip";

            bool isUploadComplete = false;
            bool isSuccess = false;

            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

            // A file from the same day is deleted first. A failed delete is logged, and the
            // receive still runs.
            if (File.Exists(logPath))
            {
                try
                {
                    File.Delete(logPath);
                }
                catch (Exception e)
                {
                    Util.Log("delete client Log fail path:" + logPath + " Exception:" + e.Message);
                }
            }

            // 1. 取得 client 端的 LOG file
            string result = await _clientCommunicater.ReceiveFileFromClient(ip_Address, logPath, "get_log", new JObject());

            if (result == "" || result == null)
            {
                Util.Log("[Cloud]Translate Msg To Client get Log failed");
                return false;
            }
            // 2. copy local log file
            File.Copy(Util.DMSLocalLogFile, logFolder + Path.GetFileName(Util.DMSLocalLogFile), true);

            // 3. 壓縮
            string zipPath = deviceFolder + "log.zip";
            // CompressionLevel.None stores the files without compressing them.
            WebServerService.Compression(logFolder, zipPath, "", Ionic.Zlib.CompressionLevel.None);

            // The size and the lowercase md5 of the zip go into the upload URL request.
            string zipSize = new FileInfo(zipPath).Length.ToString();
            byte[] hash;
            using (var md5 = MD5.Create())
                using (var stream = File.OpenRead(zipPath))
                    hash = md5.ComputeHash(stream);
            string zipmd5 = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            // 4. request upload url

            // get_log
            JObject jObj = new JsonFactory().GetUploadUrl(new JObject(), zipPath, zipSize, zipmd5);

            JObject resJObj = await _cloudCommunicater.UploadUrlAPI(jObj);

            if (resJObj["result_code"].ToString() != "200")
            {
                Util.Log("[Cloud]get UploadUrlAPI failed");
                return false;
            }

            // 5. 傳 zip 檔到 cloud
            string uploadURL = resJObj["upload_url"].ToString();

            using (WebClient webclient = new WebClient())
            {
                int percentage = -1;

                // Progress is tracked but not reported anywhere.
                webclient.UploadProgressChanged += (sender, e) =>
                {
                    if (e.ProgressPercentage > percentage)
                    {
                        percentage = e.ProgressPercentage;
                    }
                };

                webclient.UploadFileCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        Util.Log("[Cloud]Upload Log " + deviceUId + " Upload error: " + e.Error.ToString());
                        return;
                    }

                    if (e.Cancelled)
                    {
                        Util.Log("[Cloud]Upload Log " + deviceUId + " is Cancelled");
                        return;
                    }

                    Util.Log("[Cloud]Upload Log " + deviceUId + " is Completed");
                    isUploadComplete = true;
                };

                try
                {
                    Uri url = new Uri(uploadURL);
                    Util.Log("[Cloud]start upload log to cloud");
                    // Success needs both a task that was neither faulted nor cancelled and a
                    // completed handler that ran without error.
                    isSuccess = await webclient.UploadFileTaskAsync(url, zipPath).ContinueWith((task) =>
                     {
                         if (task.IsFaulted || task.IsCanceled)
                         {
                             return false;
                         }
                         return true;
                     });
                }
                catch (Exception e)
                {
                    Util.Log("[Cloud]upload log to cloud fail error message: " + e.Message.ToString());
                }

                if (!isSuccess || !isUploadComplete)
                {
                    Util.Log("[Cloud]upload log to cloud fail");
                }
            }

            return true;
        }

        /// <summary>
        /// Leaves agent mode in this order: clear IsLocalAgent first, so the network and power
        /// handlers, which check it, do not run this again; stop the report and pin timers; report
        /// devices offline while the internet is up; unbind clients; stop both listeners; delete
        /// the certificate files; save the FW schedules; and show the main window again.
        /// </summary>
        private async Task ExitAgent(bool deleteAllOnCloud = false)
        {
            Util.Log("[Cloud]ExitAgent");

            // 切換成非 agent mode
            Util.MainWindow.IsLocalAgent = false;

            // Stop Timer
            _reportDeviceStateTimer.Stop();
            _reportDeviceConnectTimer.Stop();
            _getPinCodeTimer.Stop();

            // clear cloud device check connect
            if (WebServerService.HasInternetConnected())
            {
                // Without internet the offline report is skipped.
                await ReportDeviceDisconnect(deleteAllOnCloud);
            }

            // clear monitor AgentMode
            NotifyClientSwitchAgent(false);

            // stop  clientListener and mqttClient
            _clientCommunicater.StopListenClient();
            _cloudCommunicater.StopMQTTListen();

            // delete certificate files
            _cloudCommunicater.DeleteCertFiles();
            // DeleteCZF runs after the certificate files are deleted, and both run before the main
            // window is shown.
            _cloudCommunicater.DeleteCZF();

            Util.FWScheduleUpdate.SaveFWScheduleSettings();

            Util.MainWindow.Visibility = Visibility.Visible;
        }

        private void MenuItemQuitAgentMode_Click(object sender, RoutedEventArgs e)
        {
            // ExitAgent is not awaited, so Close (which hides the window) runs once ExitAgent
            // reaches its first await.
            ExitAgent();
            Close();
        }

        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            new pop.AboutPage().ShowDialog();
        }

        private void MenuItemLanguage_Click(object sender, RoutedEventArgs e)
        {
            new pop.LanguageSetting().ShowDialog();
        }

        private void MenuItemEmailAlert_Click(object sender, RoutedEventArgs e)
        {
            // The explanatory dialog is modal, so the email alert window opens only after it is
            // dismissed.
            Dialog d = new Dialog(CultureHelper.Translate("ZallaRo_Projectors_Only"),
                CultureHelper.Translate("This_function_supports_only_ZallaRo") + "\n"
                + CultureHelper.Translate("projectors") + ".\n\n" +
                CultureHelper.Translate("Please_click_Ok_to_continue") + ".");
            d.ShowDialog();
            EmailAlert em = new EmailAlert();
            em.ShowDialog();
        }

        private void MenuItemChangePassword_Click(object sender, RoutedEventArgs e)
        {
            pop.ChangePassword changePassword = new pop.ChangePassword();
            changePassword.ShowDialog();

            Properties.Settings settings = Properties.Settings.Default;
            // Logout becomes available only when a password is now set.
            MenuItemLogout.IsEnabled = !(settings.AccountPassword == string.Empty);
        }

        private void MenuItemLogout_Click(object sender, RoutedEventArgs e)
        {
            // Shutdown followed by Restart starts a new instance of the application.
            System.Windows.Application.Current.Shutdown();
            System.Windows.Forms.Application.Restart();
        }

        /// <summary>
        /// Groups scheduling results by device type (0 monitor, 3 projector) and by status (1
        /// success, 0 failure). It sends at most one upload per type, with one entry per non-empty
        /// status. Example: monitor p1 succeeding and p2 failing give
        /// [{"scheduling_progress_id":["p1"],"status":1},{"scheduling_progress_id":["p2"],"status":0}]
        /// under type 0. Other types and statuses are dropped.
        /// </summary>
        private async void schedulingProgressToCloud(List<ScheduleProgress> scheduleProgress)
        {
            Util.Log($"schedulingProgressToCloud");
            List<string> monitorSuccessID = new List<string>();
            List<string> monitorFailID = new List<string>();
            List<string> projectorSuccessID = new List<string>();
            List<string> projectorFailID = new List<string>();
            foreach (var info in scheduleProgress)
            {
                if (info.deviceType == 0)
                {
                    if (info.status == 1)
                    {
                        monitorSuccessID.Add(info.progressID);
                    }
                    else if (info.status == 0)
                    {
                        monitorFailID.Add(info.progressID);
                    }
                }
                else if (info.deviceType == 3)
                {
                    if (info.status == 1)
                    {
                        projectorSuccessID.Add(info.progressID);
                    }
                    else if (info.status == 0)
                    {
                        projectorFailID.Add(info.progressID);
                    }
                }
            }
            // monitor
            JArray resultMonitor = new JArray();
            if(monitorSuccessID.Count > 0)
            {
                JArray successArr = new JArray();
                // JArray.Add flattens the list, so the ids form one flat array rather than a
                // nested one.
                successArr.Add(monitorSuccessID);
                JObject success = new JObject
                {
                    { "scheduling_progress_id", successArr},
                    { "status", 1}
                };
                resultMonitor.Add(success);
            }
            if(monitorFailID.Count > 0)
            {
                JArray failArr = new JArray();
                failArr.Add(monitorFailID);
                JObject fail = new JObject
                {
                    { "scheduling_progress_id", failArr},
                    { "status", 0}
                };
                resultMonitor.Add(fail);
            }
            if (resultMonitor.Count > 0)
            {
                JObject schedulingProgressObj = new JsonFactory().SchedulingProgressToCloud(0, resultMonitor);
                await _cloudCommunicater.SchedulingProgressUpdateAPI(schedulingProgressObj);
            }

            // projector
            JArray result = new JArray();
            if (projectorSuccessID.Count > 0)
            {
                JArray successArr = new JArray();
                successArr.Add(projectorSuccessID);
                JObject success = new JObject
                {
                    { "scheduling_progress_id", successArr},
                    { "status", 1}
                };
                result.Add(success);
            }
            if(projectorFailID.Count > 0)
            {
                JArray failArr = new JArray();
                failArr.Add(projectorFailID);
                JObject fail = new JObject
                {
                    { "scheduling_progress_id", failArr},
                    { "status", 0}
                };
                result.Add(fail);
            }
            
            if (result.Count > 0)
            {
                JObject schedulingProgressObj = new JsonFactory().SchedulingProgressToCloud(3, result);
                await _cloudCommunicater.SchedulingProgressUpdateAPI(schedulingProgressObj);
            }
        }

        /// <summary>
        /// Returns false only for a smart device whose clientStatus is false; ReportDeviceStates
        /// sets that field from checkClientStatus. Every non-smart device counts as ready.
        /// </summary>
        private bool clientIsReady(MDATreeNode targetNode)
        {
            //Smart device and status is false -> not ready
            if (Util.IsSmartDevice(targetNode.SubType) && !(targetNode.clientStatus))
            {
                return false;
            }
            else return true;
        }

        /// <summary>
        /// status holds a numeric string, which the result builders parse with int.Parse.
        /// </summary>
        private class controlResult
        {
            public string status { get; set; } = "";
            public String reason { get; set; } = "";
        }

        /// <summary>
        /// deviceType is 0 for monitors and 3 for projectors, and status is 1 or 0, matching how
        /// schedulingProgressToCloud groups them.
        /// </summary>
        private class ScheduleProgress
        {
            public int deviceType { get; set; }
            public String progressID { get; set; }
            public int status { get; set; }
        }
    }
}
