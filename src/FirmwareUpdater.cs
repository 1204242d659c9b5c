/*
 * Coordinates firmware updates for a group of selected projectors. A derived class builds device
 * lists and per-model projector tables through the abstract Build methods, which Initialize calls
 * in a fixed order; Initialize also uses the available list to collect the matching tree nodes.
 * Execute then starts, for each model group, one task that fetches update files. For each
 * projector in the group it starts another task that waits for that fetch and hands the file paths
 * to a ThreadWorker. The worker pings the device, sends LAN and then DLP firmware, moves a
 * progress counter through fixed waits, and reports through enum Status codes and a done callback.
 */
using Microsoft.Win32;
using mdaTool;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool
{
    public abstract class FirmwareUpdater : IFirmwareUpdater, INotifyPropertyChanged
    {
        #region Ctor
        protected readonly ObservableCollection<MainWindow.DeviceInformation> _selectedDeviceList;
        protected readonly Action<ProjectorObject> _threadDoneHandler;
        protected readonly CancellationTokenSource _cts;
        /// <summary>
        /// Firmware info maps keyed by device model; a derived class reads each entry's "version"
        /// value for display. They may be null, as the local updater passes them.
        /// </summary>
        protected readonly Dictionary<string, JObject> _dlpInfo;
        protected readonly Dictionary<string, JObject> _mcuInfo;
        protected readonly Dictionary<string, JObject> _lanInfo;
        /// <summary>
        /// Initialize fills these lists and tables by assigning the fields directly, so no
        /// PropertyChanged is raised for them at that point; only the property setters below raise
        /// it.
        /// </summary>
        protected ObservableCollection<MainWindow.DeviceInformation> _availableDeviceList;
        protected ObservableCollection<MainWindow.DeviceInformation> _latestDeviceList;
        protected ObservableCollection<MainWindow.DeviceInformation> _unavailableDeviceList;
        protected ObservableCollection<ProjectorsDictionary> _availableProjectorTable;
        protected ObservableCollection<ProjectorsDictionary> _latestProjectorTable;
        protected ObservableCollection<ProjectorsDictionary> _unavailableProjectorTable;
        protected Dictionary<string, MDATreeNode> _availableMDATreeNodes;

        #region Properties
        /// <summary>
        /// Each setter stores the new value and then raises PropertyChanged with the property's
        /// name so bound views refresh.
        /// </summary>
        public ObservableCollection<MainWindow.DeviceInformation> AvailableDeviceList { get => _availableDeviceList;
            set
            {
                _availableDeviceList = value;
                OnPropertyChanged("AvailableDeviceList");
            }
        }
        public ObservableCollection<MainWindow.DeviceInformation> LatestDeviceList { get => _latestDeviceList;
            set
            {
                _latestDeviceList = value;
                OnPropertyChanged("LatestDeviceList");
            }
        }
        public ObservableCollection<MainWindow.DeviceInformation> UnavailableDeviceList { get => _unavailableDeviceList;
            set { 
                _unavailableDeviceList = value;
                OnPropertyChanged("UnavailableDeviceList");
            }
        }
        public ObservableCollection<ProjectorsDictionary> AvailableProjectorTable { get => _availableProjectorTable;
            set
            {
                _availableProjectorTable = value;
                OnPropertyChanged("AvailableProjectorTable");
            }
        }
        public ObservableCollection<ProjectorsDictionary> LatestProjectorTable { get => _latestProjectorTable;
            set
            {
                _latestProjectorTable = value;
                OnPropertyChanged("LatestProjectorTable");
            }
        }
        public ObservableCollection<ProjectorsDictionary> UnavailableProjectorTable { get => _unavailableProjectorTable;
            set
            {
                _unavailableProjectorTable = value;
                OnPropertyChanged("UnavailableProjectorTable");
            }
        }
        public Dictionary<string, MDATreeNode> AvailableMDATreeNodes { get => _availableMDATreeNodes;
            set
            {
                _availableMDATreeNodes = value;
                OnPropertyChanged("AvailableMDATreeNodes");
            }
        }
        #endregion

        /// <summary>
        /// Status codes written to ProjectorObject.Status. Numbering starts at 10001 and counts up,
        /// so INITIAL is 10002, TRANSFER_COMPLETE 10009, ERROR_CONNECT 10016, ERROR_TRANSFER 10017
        /// and ERROR_WRONGFILEFORMAT 10021. The failure logs print these numbers, e.g.
        /// "Failed(10016)" for a device that never answered the ping.
        /// </summary>
        public enum ENUM_CJOB4TRANFER_WORK_TYPE
        {
            ENUM_CJOB4TRANFER_WORK_TYPE_START = 10001,
            ENUM_CJOB4TRANFER_WORK_TYPE_INITIAL,
            ENUM_CJOB4TRANFER_WORK_TYPE_SET_FLASH_DATA,
            ENUM_CJOB4TRANFER_WORK_TYPE_SET_IMG_DATA,
            ENUM_CJOB4TRANFER_WORK_TYPE_LANIC_REBOOT,
            ENUM_CJOB4TRANFER_WORK_TYPE_MCU_UPDATE,
            ENUM_CJOB4TRANFER_WORK_TYPE_START_TRANSFER,
            ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER,
            ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER_COMPLETE,
            ENUM_CJOB4TRANFER_WORK_TYPE_UPDATE_COMPLETE,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_INITIAL,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_FLASH_SETTING,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_GET_FLASH_PARAMETER,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_READ_FLASH_DATA,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_IMG_SETTING,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_CONNECT,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_TRANSFER,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_TRANSFER_TIMEOUT,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_RECEIVE_TIMEOUT,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_COMPLETE,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_WRONGFILEFORMAT,
            ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_CANCELED,
        }

        /// <summary>
        /// Passed as an int to the 958 file client to tell it which firmware is being sent: LAN is
        /// 0, DLP is 1.
        /// </summary>
        public enum FWType
        {
            LAN = 0,
            DLP,
        }

        /// <summary>
        /// Runs the update sequence for one projector. It shares the ProjectorObject with the
        /// caller and reports only by setting that object's Status, ProgressValue and
        /// ProgressMaxValue, and by invoking ThreadDone once Working returns.
        /// </summary>
        public class ThreadWorker
        {
            #region Properties
            public Action<ProjectorObject> ThreadDone;

            /// <summary>
            /// Passed to both file clients as the boot loader size; the two update times are counts
            /// of one-second progress steps used by Delay.
            /// </summary>
            private const int _bootLoaderSize = 128;
            private const int _lanUpdateTime = 120;
            private const int _mcuUpdateTime = 120;
            private readonly Func<string, int, Task<int>> _lanUpdate;
            private readonly Func<string, int, Task<int>> _dlpUpdate;
            private readonly string _filePathLAN;
            private readonly string _filePathMCU;
            private readonly string _filePathDLP;
            private readonly ProjectorObject _projector;
            private CancellationToken _token;
            #endregion
            #region Ctor
            /// <summary>
            /// A LAN or DLP path other than the empty string enables that step and adds 320 to the
            /// progress maximum. A maximum of 1 is treated as the idle placeholder and reset to 0
            /// before adding, so with both paths set and a starting value of 1 the maximum goes 1,
            /// 0, 320, 640. With neither path set, a maximum of 0 is raised back to 1. The MCU path
            /// is stored but enables no step.
            /// </summary>
            public ThreadWorker(string filePathLAN, string filePathMCU, string filePathDLP, ProjectorObject projector, CancellationToken token)
            {
                if (filePathLAN != string.Empty)
                {

                    if (projector.ProgressMaxValue == 1)
                    {
                        projector.ProgressMaxValue = 0;
                    }
                    projector.ProgressMaxValue += 320;
                    // Create Update Delegate
                    _lanUpdate = UpdateHandler;
                }
                if (filePathDLP != string.Empty)
                {
                    if (projector.ProgressMaxValue == 1)
                    {
                        projector.ProgressMaxValue = 0;
                    }
                    projector.ProgressMaxValue += 320;
                    // Create Update Delegate
                    _dlpUpdate = UpdateHandler;
                }
                if (projector.ProgressMaxValue == 0)
                {
                    projector.ProgressMaxValue = 1;
                }
                _filePathLAN = filePathLAN;
                _filePathMCU = filePathMCU;
                _filePathDLP = filePathDLP;
                _projector = projector;
                _token = token;
            }
            #endregion
            #region Methods
            /// <summary>
            /// Started without being awaited. ThreadDone fires after Working finishes, including
            /// after its early returns on failure, because Working catches its own exceptions.
            /// Anything that still escapes is logged here, and ThreadDone is then skipped.
            /// </summary>
            public async void Run()
            {
                try
                {
                    await Working();
                    ThreadDone?.Invoke(_projector);
                }
                catch (Exception e)
                {
                    Util.Log("Exception Thrown: " + e.StackTrace);
                }
            }

            private async Task Working()
            {
                try
                {
                    // Execute clears HasAnyUpdatableFile when no file path was found or the
                    // download task failed. The projector then ends with ERROR_WRONGFILEFORMAT
                    // (10021) and no transfer is tried.
                    if (!_projector.HasAnyUpdatableFile)
                    {
                        int status = Convert.ToInt32(ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_WRONGFILEFORMAT);
                        _projector.Status = status;
                        Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", _projector.DeviceName, status));
                        return;
                    }
                    Util.Log("[" + _projector.DeviceName + "] is about to update.");

                    if (_lanUpdate != null)
                    {
                        Util.StatusLogAndLog("[" + _projector.DeviceName + "] LanIC Updating");
                        var result = await _lanUpdate(_filePathLAN, Convert.ToInt32(FWType.LAN));

                        // A -1 leaves whatever Status UpdateHandler or the file client last set,
                        // and returning here skips the DLP step as well.
                        if (result == -1)
                        {
                            return;
                        }

                        _projector.Status = Convert.ToInt32(ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_LANIC_REBOOT);
                        Util.Log(string.Format("thread[{0}] lan reboot start...", _projector.Index));
                        // Waits 120 seconds for the LAN chip to reboot, adding one progress step
                        // per second.
                        await Delay(_lanUpdateTime);
                        Util.Log(string.Format("thread[{0}] lan reboot end...", _projector.Index));

                        _projector.Status = Convert.ToInt32(ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER_COMPLETE);
                        Util.StatusLogAndLog("[" + _projector.DeviceName + "] LanIC Updating Finished");
                    }

                    if (_dlpUpdate != null)
                    {
                        Util.StatusLogAndLog("[" + _projector.DeviceName + "] DLP Updating");
                        var result = await _dlpUpdate(_filePathDLP, Convert.ToInt32(FWType.DLP));

                        if (result == -1)
                        {
                            return;
                        }

                        // MCU DUMMY
                        _projector.Status = Convert.ToInt32(ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_MCU_UPDATE);
                        Util.Log("[" + _projector.DeviceName + "] mcu update start...");
                        // The MCU stage only waits 120 seconds, adding one progress step per
                        // second, while Status shows MCU_UPDATE.
                        await Delay(_mcuUpdateTime);
                        Util.Log("[" + _projector.DeviceName + "] mcu update end...");

                        _projector.Status = Convert.ToInt32(ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER_COMPLETE);
                        Util.StatusLogAndLog("[" + _projector.DeviceName + "] DLP Updating Finished");
                    }
                }
                catch (Exception e)
                {
                    Util.Log("Exception Thrown: " + e.StackTrace);
                    int status = Convert.ToInt32(ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_TRANSFER);
                    _projector.Status = status;
                    Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", _projector.DeviceName, status));
                }
            }

            /// <summary>
            /// Waits the given number of seconds, one second at a time, and increments
            /// ProgressValue after each second so the bar moves during fixed waits. It does not
            /// observe the cancellation token.
            /// </summary>
            private async Task Delay(int time)
            {
                for (int t = 0; t < time; ++t)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    _projector.ProgressValue++;
                }
            }

            /// <summary>
            /// Pings the projector until it answers, allowing 1.5 seconds per ping. The two-minute
            /// timer is created only after the first ping returns. The loop gives up only when a
            /// ping fails after that timer has finished, so the total wait can run somewhat past
            /// two minutes.
            /// </summary>
            private async Task<bool> Ready()
            {
                Util.Log("[Ready] : ping " + _projector.DeviceName);
                Ping pingSender = new Ping();

                PingReply reply = await pingSender.SendPingAsync(_projector.ipAddress, 1500);
                var timeout = Task.Delay(new TimeSpan(00, 02, 00));
                while (reply.Status != IPStatus.Success)
                {
                    reply = await pingSender.SendPingAsync(_projector.ipAddress, 1500);
                    Util.Log(string.Format("[PING] : {0}'s result = {1}", _projector.DeviceName, reply.Status));

                    // Checking the timer's status instead of awaiting it lets pings repeat back to
                    // back until the two minutes have passed.
                    if (reply.Status != IPStatus.Success && timeout.Status == TaskStatus.RanToCompletion)
                    {
                        Util.Log("[TIMEOUT] : " + _projector.DeviceName);
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Sends one firmware file and maps the outcome to 0 or -1. An unreachable device gets
            /// ERROR_CONNECT. Otherwise Status goes to START and the file client is called
            /// synchronously; the result is 0 only if the client left Status at TRANSFER_COMPLETE.
            /// </summary>
            private async Task<int> UpdateHandler(string filePath, int type)
            {
                if (await Ready() == false)
                {
                    Util.Log(string.Format("thread[{0}] Can't send {1} ...", _projector.Index, filePath));
                    int status = Convert.ToInt32(ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_CONNECT);
                    _projector.Status = status;
                    Util.StatusLogAndLog(string.Format("[{0}] Failed({1})", _projector.DeviceName, status));
                    return -1;
                }
                _projector.Status = Convert.ToInt32(ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_START);
                Util.Log(string.Format("thread[{0}] is ready to send {1} ...", _projector.Index, filePath));
                // LAN chips reporting model "958" use a client that also takes the firmware type;
                // any other model uses the client without it.
                if (_projector.LanICModel == "958")
                {
                    FirmwareUpdateUtil.FTClientCode958.SendFile(filePath, _projector, _bootLoaderSize, type, _token);
                    Util.Log(string.Format("[Sending File Done] thread[{0}] {1}", _projector.Index, filePath));
                    return _projector.Status == Convert.ToInt32(ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER_COMPLETE) ? 0 : -1;
                }
                else
                {
                    FirmwareUpdateUtil.FTClientCode.SendFile(filePath, _projector, _bootLoaderSize, _token);
                    Util.Log(string.Format("[Sending File Done] thread[{0}] {1}", _projector.Index, filePath));
                    return _projector.Status == Convert.ToInt32(ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER_COMPLETE) ? 0 : -1;
                }
            }
            #endregion
        }

        #endregion
        /// <summary>
        /// Stores the shared inputs only. A derived constructor must call Initialize after setting
        /// whatever its Build methods need.
        /// </summary>
        protected FirmwareUpdater(ObservableCollection<MainWindow.DeviceInformation> selectedDeviceList, Action<ProjectorObject> threadDoneHandler, CancellationTokenSource cts, Dictionary<string, JObject> dlpInfo, Dictionary<string, JObject> mcuInfo, Dictionary<string, JObject> lanInfo)
        {
            _selectedDeviceList = selectedDeviceList;
            _threadDoneHandler = threadDoneHandler;
            _cts = cts;
            _dlpInfo = dlpInfo;
            _mcuInfo = mcuInfo;
            _lanInfo = lanInfo;
        }

        /// <summary>
        /// The order matters. The unavailable list may be derived from the available list, as the
        /// local updater does, and the three tables are built from the finished lists.
        /// </summary>
        protected void Initialize()
        {
            _availableDeviceList = BuildAvailableDeviceList();
            _latestDeviceList = BuildLatestDeviceList();
            _unavailableDeviceList = BuildUnavailableDeviceList();

            _availableProjectorTable = BuildProjectorTable(_availableDeviceList);
            _latestProjectorTable = BuildProjectorTable(_latestDeviceList);
            _unavailableProjectorTable = BuildProjectorTable(_unavailableDeviceList);

            // Collects every TreeViewItem under the main window's root and reads its Tag as an
            // MDATreeNode, keeping those whose device name is in the available list. ToDictionary
            // throws if two kept nodes share a device name.
            HashSet<string> availableDeviceNames = new HashSet<string>(_availableDeviceList.Select(device => device.Name));
            List<TreeViewItem> mdaTreeNodes = MainWindow.FindVisualChildren<TreeViewItem>(Util.MainWindow.root);
            _availableMDATreeNodes = mdaTreeNodes
                .Select(treeNode => (MDATreeNode)treeNode.Tag)
                .Where(mdaNode => availableDeviceNames.Contains(mdaNode.DeviceName))
                .ToDictionary(node => node.DeviceName, node => node);
        }

        public abstract ObservableCollection<ProjectorsDictionary> BuildProjectorTable(ObservableCollection<MainWindow.DeviceInformation> devices);

        public abstract Task GetUpdateFiles(ProjectorsDictionary projectorsDictionary);

        public abstract ObservableCollection<MainWindow.DeviceInformation> BuildAvailableDeviceList();
        public abstract ObservableCollection<MainWindow.DeviceInformation> BuildLatestDeviceList();
        public abstract ObservableCollection<MainWindow.DeviceInformation> BuildUnavailableDeviceList();

        #region IFirmwareUpdater implementation
        /// <summary>
        /// Starts the work and returns without waiting for it. Tasks are queued with the shared
        /// cancellation token, so a token that is already cancelled keeps them from starting.
        /// </summary>
        public virtual void Execute()
        {
            foreach (var projectorsDictionary in _availableProjectorTable)
            {
                Task downloadTask = Task.Run(() => GetUpdateFiles(projectorsDictionary));

                foreach (var projector in projectorsDictionary.Projectors)
                {
                    Task.Run(async () =>
                    {
                        // Marks the projector's tree node as updating, if it has one, before the
                        // waits begin.
                        if (_availableMDATreeNodes.ContainsKey(projector.DeviceName))
                        {
                            _availableMDATreeNodes[projector.DeviceName].IsFWUpdating = true;
                            Util.Log(string.Format("thread[{0}] {1}'s IsFWUpdating is set as true", projector.Index, projector.DeviceName));
                        }

                        Util.Log(string.Format("thread[{0}] Wait for last daemon & donwloadTask end...", projector.Index));
                        try
                        {
                            // Waits for both the download and a fixed 30 seconds, so each worker
                            // starts no sooner than 30 seconds after Execute even when the files
                            // are ready early. A faulted download is logged and marks the
                            // projector as having nothing to update.
                            await Task.WhenAll(downloadTask, Task.Delay(TimeSpan.FromSeconds(30)));
                        }
                        catch (Exception e)
                        {
                            Util.Log("Exception Thrown: " + e.StackTrace);
                            projector.HasAnyUpdatableFile = false;
                        }

                        //存在本地(mdaToolLocalized)已经没有下载文件却获取到最新的文件路径的问题，所以在更新前需要判空
                        if (string.IsNullOrEmpty(projectorsDictionary.FilePathLAN) &&
                            string.IsNullOrEmpty(projectorsDictionary.FilePathMCU) &&
                            string.IsNullOrEmpty(projectorsDictionary.FilePathDLP))
                        {
                            projector.HasAnyUpdatableFile = false;
                        }
                        // Each projector gets its own worker, and all projectors in the group
                        // share the group's file paths. The done handler is attached before Run,
                        // so the completion callback cannot fire before a listener exists.
                        var tWorker = new ThreadWorker(projectorsDictionary.FilePathLAN, projectorsDictionary.FilePathMCU, projectorsDictionary.FilePathDLP, projector, _cts.Token);
                        tWorker.ThreadDone += _threadDoneHandler;
                        tWorker.Run();
                    }, _cts.Token);
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property; with no subscribers it does nothing.
        /// </summary>
        public void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
