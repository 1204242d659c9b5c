/*
 * Shows the firmware-update dialog for a set of selected projectors and runs the update. The
 * constructor counts devices per model and asks FirmwareUpdaterFactory for an updater that sorts
 * the devices into available, latest and unavailable lists. It then sizes the three tabs, cards
 * and hint texts from those counts. Pressing Update switches to the status page and starts the
 * updater, which reports each finished device through ThreadDoneHandler. Once every available
 * device has reported, that handler sets the result message, raises AllTasksDone and deletes the
 * downloaded firmware folders. Cancelling on the status page goes through a CancelWarningDialog
 * that shares this window's cancellation token source.
 */
using mdaTool.factory;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace mdaTool.pop
{
    public partial class EmbeddedFWUpdateTabDialog : Window, INotifyPropertyChanged
    {
        #region async variable
        /// <summary>
        /// Localized texts are resolved once at construction. The Zero variants are chosen when the
        /// matching device list is empty and the Normal ones otherwise.
        /// </summary>
        private readonly string _normalAvailableHintMsg = CultureHelper.Translate("NormalAvailableHintMsg_");
        private readonly string _zeroAvailableHintMsg = CultureHelper.Translate("ZeroAvailableHintMsg_");
        private readonly string _normalLatestHintMsg = CultureHelper.Translate("NormalLatestHintMsg_");
        private readonly string _zeroLatestHintMsg = CultureHelper.Translate("ZeroLatestHintMsg_");
        private readonly string _normalUnavailableHintMsg = CultureHelper.Translate("NormalUnavailableHintMsg_");
        private readonly string _zeroUnavailableHintMsg = CultureHelper.Translate("ZeroUnavailableHintMsg_");
        /// <summary>
        /// These three are shown in WarningMsg while updating, after every device succeeded, and
        /// after at least one failure.
        /// </summary>
        private readonly string _updatingWarningMsg = CultureHelper.Translate("UpdatingWarningMsg_");
        private readonly string _succeedWarningMsg = "";
        private readonly string _failedWarningMsg = CultureHelper.Translate("FailedWarningMsg_");

        /// <summary>
        /// The same source is handed to the updater and to the cancel warning dialog, so a cancel
        /// requested in the dialog reaches the running update.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// EnterUpdateStatusPage resets these counters and ThreadDoneHandler increments them
        /// atomically. _threadsDone counts every reported device, while _failedCount counts only
        /// those that did not reach transfer-complete.
        /// </summary>
        private int _failedCount;
        private int _threadsDone;
        private bool _allTasksDone;

        #endregion

        private bool _isOTA;

        /// <summary>
        /// Only ThreadDoneHandler sets this to true, when the last available device has reported.
        /// The setter raises PropertyChanged so bindings follow it.
        /// </summary>
        public bool AllTasksDone
        {
            get => _allTasksDone;
            set
            {
                _allTasksDone = value;
                OnPropertyChanged("AllTasksDone");
            }
        }

        /// <summary>
        /// Besides notifying, the setter rearranges the tab strip, so it touches named controls and
        /// can only be set after InitializeComponent.
        /// </summary>
        public bool IsOTA
        {
            get => _isOTA;
            set
            {
                _isOTA = value;
                OnPropertyChanged("IsOTA");

                if (value == true)
                {
                    SetOTAServerUpdateUI();
                }
                else
                {
                    SetLocalFileUpdateUI();
                }
            }
        }

        private string _availableDeviceNameList = string.Empty;
        private string _unavailableDeviceNameList = string.Empty;
        private string _warningMsg = string.Empty;
        public string AvailableDeviceNameList
        {
            get => _availableDeviceNameList;
            set
            {
                _availableDeviceNameList = value;
                OnPropertyChanged("AvailableDeviceNameList");
            }
        }
        public string UnavailableDeviceNameList
        {
            get => _unavailableDeviceNameList;
            set
            {
                _unavailableDeviceNameList = value;
                OnPropertyChanged("UnavailableDeviceNameList");
            }
        }
        public string WarningMsg
        {
            get => _warningMsg;
            set
            {
                _warningMsg = value;
                OnPropertyChanged("WarningMsg");
            }
        }
        /// <summary>
        /// These are get-only and assigned once in the constructor from the list counts, so they
        /// raise no change notification.
        /// </summary>
        public string AvailableHintMsg { get; }
        public string LatestHintMsg { get; }
        public string UnavailableHintMsg { get; }

        /// <summary>
        /// Holds the number of selected devices per model name; for example, models A, A and B give
        /// {A: 2, B: 1}.
        /// </summary>
        public Dictionary<string, int> ModelWiseCounts { get; }

        private ObservableCollection<MainWindow.DeviceInformation> _selectedDeviceList;
        public ObservableCollection<MainWindow.DeviceInformation> SelectedDeviceList
        {
            get => _selectedDeviceList;
            set
            {
                _selectedDeviceList = value;
                OnPropertyChanged("SelectedDeviceList");
            }
        }

        private FirmwareUpdater _projectorFWUpdater;
        public FirmwareUpdater ProjectorFWUpdater
        {
            get => _projectorFWUpdater;
            set
            {
                _projectorFWUpdater = value;
                OnPropertyChanged("ProjectorFWUpdater");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private CancelWarningDialog _cancelWarningDialog;
        public EmbeddedFWUpdateTabDialog(ObservableCollection<MainWindow.DeviceInformation> selectedDeviceList,
            bool isOTA, string zipFilePath,
            Dictionary<string, Newtonsoft.Json.Linq.JObject> dlpInfo, Dictionary<string, Newtonsoft.Json.Linq.JObject> mcuInfo,
            Dictionary<string, Newtonsoft.Json.Linq.JObject> lanInfo)
        {
            InitializeComponent();
            DataContext = this;

            SelectedDeviceList = selectedDeviceList;
            ModelWiseCounts = new Dictionary<string, int>();

            foreach (MainWindow.DeviceInformation dev in selectedDeviceList)
            {
                // The first time a model is seen it is added at zero, so the increment below works
                // for every device.
                if (!ModelWiseCounts.ContainsKey(dev.Model))
                {
                    ModelWiseCounts.Add(dev.Model, 0);
                }
                ModelWiseCounts[dev.Model]++;
            }

            FirmwareUpdaterFactory firmwareUpdaterFactory = new FirmwareUpdaterFactory();
            // ThreadDoneHandler is passed as the per-device completion callback, and the shared
            // token source lets the cancel dialog stop the run.
            ProjectorFWUpdater = firmwareUpdaterFactory.Create(isOTA, selectedDeviceList, ThreadDoneHandler, _cancellationTokenSource,
                zipFilePath, dlpInfo, mcuInfo, lanInfo);

            // Each tab header shows its count against the whole selection; for example, 3
            // updatable devices out of 5 give the header text followed by (3/5). An empty list
            // collapses its card and picks the zero hint.
            AvailableModelCard.Visibility = ProjectorFWUpdater.AvailableDeviceList.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            AvailableHintMsg = ProjectorFWUpdater.AvailableDeviceList.Count == 0 ? _zeroAvailableHintMsg : _normalAvailableHintMsg;
            AvailableTab.Content = $"{CultureHelper.Translate("AvailableTabHeader_")} ({ProjectorFWUpdater.AvailableDeviceList.Count}/{selectedDeviceList.Count})";

            LatestModelCard.Visibility = ProjectorFWUpdater.LatestDeviceList.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            LatestHintMsg = ProjectorFWUpdater.LatestDeviceList.Count == 0 ? _zeroLatestHintMsg : _normalLatestHintMsg;
            LatestTab.Content = $"{CultureHelper.Translate("LatestTabHeader_")} ({ProjectorFWUpdater.LatestDeviceList.Count}/{selectedDeviceList.Count})";
            // The Latest tab is shown only for OTA updates. The IsOTA assignment below sets the
            // same visibility again and, for OTA, also widens the tabs.
            LatestTab.Visibility = isOTA ? Visibility.Visible : Visibility.Collapsed;

            UnavailableModelCard.Visibility = ProjectorFWUpdater.UnavailableDeviceList.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            UnavailableHintMsg = ProjectorFWUpdater.UnavailableDeviceList.Count == 0 ? _zeroUnavailableHintMsg : _normalUnavailableHintMsg;
            UnavailableTab.Content = $"{CultureHelper.Translate("UnavailableTabHeader_")} ({ProjectorFWUpdater.UnavailableDeviceList.Count}/{selectedDeviceList.Count})";

            IsOTA = isOTA;
            
            // The dialog starts on the Available tab. With no available devices there is no Update
            // button, so the dialog can only be closed.
            AvailableTab.IsChecked = true;
            UpdateButton.Visibility = ProjectorFWUpdater.AvailableDeviceList.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

            // The warning dialog is created once and reused for every cancel. This window watches
            // its visibility changes rather than a dialog result.
            _cancelWarningDialog = new CancelWarningDialog(_cancellationTokenSource);
            _cancelWarningDialog.IsVisibleChanged += CancelWarningDialogButtonClickHandler;
        }

        private void SetOTAServerUpdateUI()
        {
            LatestTab.Visibility = Visibility.Visible;

            // With three visible tabs, each one gets the same fixed width of 166. The local-file
            // layout leaves the widths unchanged.
            LatestTab.Width = AvailableTab.Width = UnavailableTab.Width = 166;
        }

        private void SetLocalFileUpdateUI()
        {
            LatestTab.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Removes each available projector's firmware folder together with its contents. Each
        /// exception is logged per folder, so the remaining folders are still tried.
        /// </summary>
        private void DeleteFWFiles()
        {
            foreach (ProjectorsDictionary projectors in ProjectorFWUpdater.AvailableProjectorTable)
            {
                try
                {
                    var path = projectors.FolderPath;
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                }
                catch (Exception ex)
                {
                    Util.Log($"[DeleteFWFiles] Exceptions: {ex}");
                }
            }
        }

        /// <summary>
        /// The counters must be zeroed before the updater starts, because ThreadDoneHandler
        /// compares _threadsDone with the number of available devices.
        /// </summary>
        private void EnterUpdateStatusPage()
        {
            _threadsDone = 0;
            _failedCount = 0;

            // The title is bound to the Update_Status entry of the application's "resource" object
            // rather than set as a fixed string.
            Binding bind = new Binding("Update_Status")
            {
                Source = Application.Current.FindResource("resource")
            };
            BindingOperations.SetBinding(UpdateDialog, Window.TitleProperty, bind);
            WarningMsg = _updatingWarningMsg;
            UpdateDeviceList.Visibility = Visibility.Collapsed;
            UpdateStatus.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Restores the device-update title, clears the message and brings the device list back in
        /// place of the status panel.
        /// </summary>
        private void LeaveUpdateStatusPage()
        {
            Binding bind = new Binding("Device_Update_Title")
            {
                Source = Application.Current.FindResource("resource")
            };
            BindingOperations.SetBinding(this, Window.TitleProperty, bind);

            WarningMsg = string.Empty;
            UpdateStatus.Visibility = Visibility.Collapsed;
            UpdateDeviceList.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each tab handler first clears all tabs and all content, so afterwards exactly one tab is
        /// checked and one content panel is visible.
        /// </summary>
        private void AvailableTab_Click(object sender, RoutedEventArgs e)
        {
            UncheckAllTabs();
            HideAllTabContent();

            AvailableTab.IsChecked = true;
            AvailableTabContent.Visibility = Visibility.Visible;
        }
        private void LatestTab_Click(object sender, RoutedEventArgs e)
        {
            UncheckAllTabs();
            HideAllTabContent();

            LatestTab.IsChecked = true;
            LatestTabContent.Visibility = Visibility.Visible;
        }
        private void UnavailableTab_Click(object sender, RoutedEventArgs e)
        {
            UncheckAllTabs();
            HideAllTabContent();

            UnavailableTab.IsChecked = true;
            UnavailableTabContent.Visibility = Visibility.Visible;
        }

        private void UncheckAllTabs()
        {
            AvailableTab.IsChecked = false;
            LatestTab.IsChecked = false;
            UnavailableTab.IsChecked = false;
        }

        private void HideAllTabContent()
        {
            AvailableTabContent.Visibility = Visibility.Collapsed;
            LatestTabContent.Visibility = Visibility.Collapsed;
            UnavailableTabContent.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Order matters here: the status page resets the counters before Execute can start
        /// reporting finished devices.
        /// </summary>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            Util.WriteStatusLog("Starting F/W upgrade process.");
            EnterUpdateStatusPage();
            ProjectorFWUpdater.Execute();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // only work on the update status page
            if (UpdateStatus.Visibility == Visibility.Visible)
            {
                // The modal warning asks for confirmation; any closing of this window is left to
                // CancelWarningDialogButtonClickHandler.
                _cancelWarningDialog.ShowDialog();
                return;
            }

            Close(); // close the tab window
        }

        /// <summary>
        /// Runs whenever the warning dialog is shown or hidden and acts only when it is hidden. It
        /// closes this window only if the token source has been cancelled; otherwise the window
        /// stays open.
        /// </summary>
        private void CancelWarningDialogButtonClickHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                return;
            if (_cancellationTokenSource.IsCancellationRequested)
                Close();
        }

        /// <summary>
        /// The updater calls this once per device. A device whose status is transfer-complete is
        /// promoted to update-complete, and any other status counts as a failure. For example, with
        /// three available devices of which one fails, the third call finds _threadsDone at 3 and
        /// _failedCount at 1, and shows the failure message.
        /// </summary>
        private void ThreadDoneHandler(ProjectorObject projector)
        {
            if (projector.Status == Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER_COMPLETE))
            {
                projector.Status = Convert.ToInt32(FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE.ENUM_CJOB4TRANFER_WORK_TYPE_UPDATE_COMPLETE);
            }
            else
            {
                Interlocked.Add(ref _failedCount, 1);
            }

            // Clears the device's updating flag if it has a tree node; otherwise the device is
            // only logged.
            if (_projectorFWUpdater.AvailableMDATreeNodes.ContainsKey(projector.DeviceName))
            {
                _projectorFWUpdater.AvailableMDATreeNodes[projector.DeviceName].IsFWUpdating = false;
                Util.Log(string.Format("thread[{0}] {1}'s IsFWUpdating is set as false", projector.Index, projector.DeviceName));
            }

            Util.Log(string.Format("{0}'s task is done. Status: {1}", projector.DeviceName, projector.Status));
            Interlocked.Add(ref _threadsDone, 1);
            // Only the call that brings the count up to the number of available devices ends the
            // run, by setting the result message, raising AllTasksDone and removing the firmware
            // folders.
            if (_threadsDone == _projectorFWUpdater.AvailableDeviceList.Count)
            {
                WarningMsg = _failedCount == 0 ? _succeedWarningMsg : _failedWarningMsg;
                AllTasksDone = true;
                DeleteFWFiles();
            }
        }
    }
}
