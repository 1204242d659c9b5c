/*
 * Handles the main window's menu commands and the periodic device polling pass. Backup and restore
 * move the device tree between Util.TreePath and a password-protected .df archive through
 * WebServerService, and delete the staging tree file after each success. A DispatcherTimer calls
 * Daemon every 30 seconds. Each pass registers a CancellationTokenSource in _tokenSourceList,
 * pings every leaf node and refreshes its MDATreeNode fields, then copies those fields into the
 * matching DeviceList rows and the action bar. CancelTokenList and RestartDaemon cancel running
 * passes, and each pass stops at its next token check. UpdateDataGrid rebuilds DeviceList from the
 * tree items selected in multiSelectedManger, and in Agent mode Daemon passes reachable devices to
 * DoOffLineSettings.
 */
using Microsoft.Win32;
using mdaTool.actionbar;
using mdaTool.factory;
using mdaTool.Services;
using MQTTnet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.Management.Deployment;
using IO = System.IO;

namespace mdaTool
{
    public partial class MainWindow
    {
        /// <summary>
        /// Saves the current tree to Util.TreePath and packs that file into the chosen .df archive
        /// with a fixed password. On success the plain tree file is deleted, so only the archive
        /// holds the data. Any exception raised while saving or packing shows the failure dialog
        /// instead.
        /// </summary>
        private void MenuItemBackup_Click(object sender, RoutedEventArgs e)
        {
            // The default name and extension match the .df filter that the restore dialog uses.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = "devices.df",
                DefaultExt = ".df",
                Filter = "DMS File (.df)|*.df"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // The tree must be written first because Compression reads Util.TreePath;
                    // skipping this step would archive a stale or missing file.
                    this.saveTreeNodes();
                    // Only a true result deletes the staging file and shows the success dialog. A
                    // false result shows no message and leaves the tree file in place.
                    if (WebServerService.Compression(Util.TreePath, saveFileDialog.FileName,
                            "<backup-archive-password>", Ionic.Zlib.CompressionLevel.Default))
                    {
                        // The tree file is only a staging copy for the archive, so it is removed
                        // once the archive holds the data.
                        if (File.Exists(Util.TreePath))
                        {
                            File.Delete(Util.TreePath);
                        }

                        mdaTool.pop.Dialog inform = new mdaTool.pop.Dialog(CultureHelper.Translate("Backup_Completed"),
                            CultureHelper.Translate("The_Device_DB_backup_process_is_finished_successfully") + ".");
                        inform.ShowDialog();
                    }
                }
                catch (Exception)
                {
                    mdaTool.pop.Dialog inform = new mdaTool.pop.Dialog(CultureHelper.Translate("Failed_to_backup"),
                        CultureHelper.Translate("The_Device_DB_backup_process_is_aborted") + ".\n" +
                        CultureHelper.Translate("No_change_made") + ".\n\n" +
                        CultureHelper.Translate("Please_try_again") + ".");
                    inform.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then extracts the chosen archive into Util.MdaFolderPath with the
        /// same password Backup uses, and expects the extraction to produce the file at
        /// Util.TreePath. The tree view is rebuilt from that XML, the empty-repository state is
        /// refreshed and the extracted file is deleted. An exception during extraction, loading or
        /// building shows an error that names the selected file. A false return from Decompression
        /// shows no message.
        /// </summary>
        private void MenuItemRestore_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".df",
                Filter = "DMS File (.df)|*.df"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                mdaTool.pop.Dialog ask = new mdaTool.pop.Dialog(CultureHelper.Translate("Title_Data_lost"),
                    CultureHelper.Translate("All_existing_device_data_will_be_replaced_with_new_data_from_the_file") + ".\n" +
                    CultureHelper.Translate("This_cannot_be_undone") + ".\n\n " +
                    CultureHelper.Translate("Would_you_like_to_proceed") + "?",
                    CultureHelper.Translate("BtnYes"),
                    CultureHelper.Translate("BtnNo"));
                ask.ShowDialog();
                // Only an explicit Yes goes on. Closing the dialog leaves DialogResult not true,
                // and no data is touched.
                if (ask.DialogResult == true)
                {
                    try
                    {
                        if (WebServerService.Decompression(openFileDialog.FileName, Util.MdaFolderPath,
                                "<backup-archive-password>", ""))
                        {
                            // XDocument.Load throws into the catch below if the extraction did not
                            // place a file at Util.TreePath.
                            this.BuildTree(this.treeView, XDocument.Load(Util.TreePath), false);
                            // The repository is treated as empty when exactly one TreeViewItem is
                            // found under root.
                            this.UpdateEmptyRepository(FindVisualChildren<TreeViewItem>(this.root).Count == 1);
                            if (File.Exists(Util.TreePath))
                            {
                                File.Delete(Util.TreePath);
                            }

                            mdaTool.pop.Dialog inform =
                                new mdaTool.pop.Dialog(CultureHelper.Translate("Restore_Completed"),
                                    CultureHelper.Translate("The_Device_DB_restore_process_is_finished_successfully") +
                                    ".");
                            inform.ShowDialog();
                        }
                    }
                    catch (Exception)
                    {
                        mdaTool.pop.Dialog alert = new mdaTool.pop.Dialog(CultureHelper.Translate("Title_Error"),
                            CultureHelper.Translate("Unable_to_use_the_selected_file") + ": " +
                            openFileDialog.SafeFileName + "\n\n" +
                            CultureHelper.Translate("Please_select_another_file") + ".");
                        alert.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Marks an update as running and sets the update button tooltip to the cancel text while
        /// WebServerService.JsonFileUpdate runs. _webTokenSourceList is passed in, so its tokens
        /// can be cancelled through CancelWebTokenList. The flag and the tooltip are restored once
        /// the await completes.
        /// </summary>
        private async void MenuItemUpdateJson_Click(object sender, RoutedEventArgs e)
        {
            this.IsRefreshChecked = true;
            this.BorderRefresh.Visibility = Visibility.Collapsed;
            this.button_update.ToolTip = CultureHelper.Translate("CancelUpdate_");

            await WebServerService.JsonFileUpdate(_webTokenSourceList, false);

            this.IsRefreshChecked = false;
            this.button_update.ToolTip = CultureHelper.Translate("ButtonUpdateTooltip");
        }

        /// <summary>
        /// Switches the application into Agent mode after two confirmations: a warning about losing
        /// local control, then a data consent dialog. If there is no internet connection it shows a
        /// message and leaves the mode unchanged. Otherwise any previous AgentMode is told to
        /// close, a new one is built from the current tree items and stored in Util.AgentMode,
        /// IsLocalAgent is set, and this window is hidden.
        /// </summary>
        private void MenuItemSwitchAgent_Click(object sender, RoutedEventArgs e)
        {
            String WarningTitle = CultureHelper.Translate("No_Local_Control_Data_Switch");
            String WarningDesc = CultureHelper.Translate("Once_in_Agent_mode") + ", " +
                                 CultureHelper.Translate("device_controls_via_this_machine_will_mostly_not_be_possible") +
                                 ". " + CultureHelper.Translate("They_can_only_be_performed_via_the_cloud_service") +
                                 "\n\n" + CultureHelper.Translate("Saved_Func") + ". " +
                                 CultureHelper.Translate("Buttons_data_will_not_be_synchronized_but_only_transferred_to_the_cloud_service") +
                                 CultureHelper.Translate(
                                     "They_will_no_longer_available_on_this_machine_when_turning_Agent_mode_off") +
                                 "\n" +
                                 CultureHelper.Translate("Please_have_a_check_before_really_switching_the_system_into_Agent_mode");
            mdaTool.pop.Dialog warningInformation = new mdaTool.pop.Dialog(WarningTitle, WarningDesc,
                CultureHelper.Translate("Continue"), CultureHelper.Translate("BtnCancel"));
            warningInformation.ShowDialog();
            if (warningInformation.DialogResult == true)
            {
                String title_Legal = CultureHelper.Translate("Data_Protection_Consent");
                String description_Legal = "\n" + CultureHelper.Translate(
                    "Please_note_that_once_you_choose_to_execute_the_DMS_Local") +
                                           CultureHelper.Translate("agent_mode_all_device_data_will_be_uploaded_and_or") +
                                           CultureHelper.Translate("transferred_to_ZallaRo_DMS_Cloud_service") + "\n\n";
                mdaTool.pop.Dialog Legal = new mdaTool.pop.Dialog(title_Legal, description_Legal,
                    CultureHelper.Translate("Consent_Start_Agent_mode"), CultureHelper.Translate("BtnCancel"), false,
                    180, 100);
                Legal.ShowDialog();
                if (Legal.DialogResult == true)
                {
                    if (!WebServerService.HasInternetConnected())
                    {
                        // Show is non-modal here, so the method returns at once and Agent mode
                        // stays off.
                        new mdaTool.pop.Dialog(CultureHelper.Translate("No_Internet_Connection"),
                            CultureHelper.Translate("This_operation_requires_internet_connection") + ".\n\n" +
                            CultureHelper.Translate("Please_check_your_network_condition_and_try_again") + ".").Show();
                        return;
                    }

                    List<TreeViewItem> tList = FindVisualChildren<TreeViewItem>(this.root);
                    // An existing AgentMode, if there is one, gets AboutToClose(true) before
                    // Util.AgentMode is pointed at the new window.
                    Util.AgentMode?.AboutToClose(true);
                    var agentWindow = new AgentMode(tList);
                    Util.AgentMode = agentWindow;
                    // From here on, Daemon runs DoOffLineSettings for each reachable ZallaRo
                    // device.
                    this.IsLocalAgent = true;
                    this.Visibility = Visibility.Collapsed;
                    // The new window is shown only when Application.Current.Windows holds a window
                    // with the same Title. The main window is collapsed either way.
                    if (Application.Current.Windows.OfType<Window>().Any(w => w.Title == agentWindow.Title))
                    {
                        agentWindow.Show();
                    }
                }
            }
        }

        private void MenuItemLanguage_Click(object sender, RoutedEventArgs e)
        {
            new mdaTool.pop.LanguageSetting().ShowDialog();
        }

        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            mdaTool.pop.AboutPage dialogAboutPage = new mdaTool.pop.AboutPage();
            dialogAboutPage.ShowDialog();
        }

        /// <summary>
        /// Collapses the action bar column to zero width and gives its space to the data grid
        /// column. This happens only when the repository is empty or the data grid column already
        /// has a positive laid-out width. The splitter is disabled so the bar cannot be dragged
        /// open again, and the action bar control goes back to its first item.
        /// </summary>
        public void HideActionBar()
        {
            if (this.IsEmptyRepository || DataGridColumn.ActualWidth > 0)
            {
                this.actionSplitter.IsEnabled = false;
                ActionBarColumn.MinWidth = 0;
                ActionBarColumn.Width = new GridLength(0, GridUnitType.Star);
                // The grid column gets 1040 minus the tree column width minus the now-zero action
                // bar width, as a star value. For example, a tree column of 240 gives 800*.
                DataGridColumn.Width = new GridLength(1040 - treeViewColumn.Width.Value - ActionBarColumn.Width.Value,
                    GridUnitType.Star);
                ActionBarControl.SelectedIndex = 0;
            }
        }

        private void MenuItemChangePassword_Click(object sender, RoutedEventArgs e)
        {
            mdaTool.pop.ChangePassword checkPassword = new mdaTool.pop.ChangePassword();
            checkPassword.ShowDialog();
            var settings = mdaTool.Properties.Settings.Default;
            // Checked after the dialog closes, so Logout is enabled only if a non-empty account
            // password is stored now.
            MenuItemLogout.IsEnabled = settings.AccountPassword != string.Empty;
        }

        /// <summary>
        /// Logs out by restarting: it sets UpdateRestart, saves the settings, starts a new instance
        /// and shuts this one down. Packaged (MSIX) installs relaunch through the first app list
        /// entry of the package matched by display name. Other installs start
        /// Environment.ProcessPath. Shutdown runs in both branches, also when the package lookup or
        /// launch throws and is only logged.
        /// </summary>
        private void MenuItemLogout_Click(object sender, RoutedEventArgs e)
        {
            var settings = mdaTool.Properties.Settings.Default;
            if (Util.IsMSIX)
            {
                try
                {
                    PackageManager packageManager = new Windows.Management.Deployment.PackageManager();
                    // An empty user security identifier asks PackageManager for the packages of
                    // the current user.
                    IEnumerable<Windows.ApplicationModel.Package> packages = packageManager.FindPackagesForUser("");
                    foreach (Windows.ApplicationModel.Package pack in packages)
                    {
                        if (pack.DisplayName == "DMS Local")
                        {
                            Util.Log("find app from MS store");
                            // The setting is saved before the launch, so it is persisted before
                            // the new instance starts.
                            settings.UpdateRestart = true;
                            settings.Save();
                            // LaunchAsync is not awaited, so Shutdown below runs as soon as the
                            // launch has been started.
                            pack.GetAppListEntries().FirstOrDefault().LaunchAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Util.Log($"find app from MS store or Launch fail:{ex.Message}");
                }
            }
            else
            {
                settings.UpdateRestart = true;
                settings.Save();
                // The program's .exe; on .NET the assembly's Location is the .dll, which cannot start.
                var strTargetAppPath = Environment.ProcessPath;
                System.Diagnostics.Process.Start(strTargetAppPath);
            }

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Cancels every token source that a Daemon pass has registered and empties the list. Each
        /// running pass sees its own token cancelled and breaks out of its device loop at the next
        /// check.
        /// </summary>
        private void CancelTokenList()
        {
            foreach (var token in this._tokenSourceList)
            {
                token.Cancel();
            }

            this._tokenSourceList.Clear();
        }

        /// <summary>
        /// Works like CancelTokenList but on the list passed in. That list is cleared in place, so
        /// the caller's list is emptied too.
        /// </summary>
        private void CancelWebTokenList(List<CancellationTokenSource> _webTokenSourceList)
        {
            foreach (var token in _webTokenSourceList)
            {
                token.Cancel();
            }

            _webTokenSourceList.Clear();
        }

        /// <summary>
        /// The first tick comes one full interval after Start, so the first Daemon pass runs 30
        /// seconds after this call, not at once.
        /// </summary>
        private void InitDispatcherTimer()
        {
            daemonTimer.Tick += daemonTimer_Tick;
            this.daemonTimer.Interval = new TimeSpan(0, 0, 30);
            daemonTimer.Start();
        }

        private void daemonTimer_Tick(object sender, EventArgs e)
        {
            this.Daemon();
        }

        /// <summary>
        /// Cancels running passes and restarts the timer. Stop followed by Start resets the
        /// countdown, so the next pass begins a full 30 seconds from now.
        /// </summary>
        public void RestartDaemon()
        {
            CancelTokenList();
            this.daemonTimer.Stop();
            this.daemonTimer.Start();
        }

        /// <summary>
        /// Runs one polling pass over the device tree. Without internet it unchecks and disables
        /// the update button and ends. Otherwise each leaf node not in a firmware update is pinged
        /// with a 1.5 s timeout, then refreshed by brand or marked offline, and its fields are
        /// copied into the grid rows with the same IP. The action bar is updated for the selected
        /// device. force is passed through to ExecuteCommand.
        /// </summary>
        private async void Daemon(bool force = false)
        {
            Util.Log("Start Daemon Successfully");

            // The pass ends here before any token is created, so RestartDaemon has no token to
            // cancel for it.
            if (!WebServerService.HasInternetConnected())
            {
                this.button_update.IsChecked = false;
                this.button_update.IsEnabled = false;
                Util.Log("Stop Daemon because No Internet");
                return;
            }

            // The button is enabled only when the tree has a leaf. Otherwise it keeps its previous
            // enabled state.
            if ((this.HasLeafNode()))
            {
                this.button_update.IsEnabled = true;
            }

            // The token is added to _tokenSourceList so that CancelTokenList and RestartDaemon can
            // stop this pass. It is checked after each leaf.
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            _tokenSourceList.Add(tokenSource);
            List<TreeViewItem> treeList = FindVisualChildren<TreeViewItem>(this.root);

            foreach (TreeViewItem item in treeList)
            {
                MDATreeNode mdaTreeNode = (MDATreeNode)item.Tag;
                DMSDeviceStore dmsDeviceStore = new DMSDeviceStore(mdaTreeNode);

                // Nodes in a firmware update are skipped entirely, so their header and grid rows
                // keep their last values.
                if (!mdaTreeNode.IsFWUpdating)
                {
                    if (mdaTreeNode.nodeClass == "leaf")
                    {
                        try
                        {
                            var ping = new Ping();
                            // A timeout comes back as a non-success status. A ping that throws
                            // lands in the empty catch and leaves the node's fields as they were.
                            var reply = await ping.SendPingAsync(mdaTreeNode.IPAddress, 1500);
                            if (reply.Status == IPStatus.Success)
                            {
                                if (mdaTreeNode.brandName == "ZallaRo")
                                {
                                    // The second argument tells ExecuteCommand whether this node
                                    // is the currently selected device, matched by IP.
                                    await dmsDeviceStore.ExecuteCommand(tokenSource,
                                        mdaTreeNode.IPAddress == this.SelectedDevice.IP, force);
                                    // For projectors this value sets deviceStatus below: "N/A"
                                    // stays N/A, "None" becomes Normal, and any other text is
                                    // treated as an error message.
                                    mdaTreeNode.errorWarning = await ReadErrorWarning(mdaTreeNode, tokenSource);
                                    if (Util.IsProjector(mdaTreeNode.deviceType))
                                    {
                                        switch (mdaTreeNode.errorWarning)
                                        {
                                            case "N/A":
                                                mdaTreeNode.deviceStatus = "N/A";
                                                break;
                                            case "None":
                                                mdaTreeNode.deviceStatus = "Normal";
                                                break;
                                            default:
                                                mdaTreeNode.deviceStatus = "Error";
                                                var errorInfo = new mdaTool.pop.ErrorInfo
                                                {
                                                    Name = item.Header.ToString(),
                                                    Model = mdaTreeNode.modelName,
                                                    IP = mdaTreeNode.IPAddress,
                                                    Input = mdaTreeNode.inputSource,
                                                    Error = mdaTreeNode.errorWarning,
                                                    Time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")
                                                };
                                                // An email goes out only when _errorReport.Add
                                                // returns true and EmailAlert.CheckError accepts the
                                                // error text.
                                                if (_errorReport.Add(errorInfo))
                                                {
                                                    if (EmailAlert.CheckError(errorInfo.Error))
                                                    {
                                                        /* error happened -> send error report to receiver */
                                                        string _emailBody =
                                                            $"This message is generated automatically by \"{errorInfo.Name}\", see below information:\n" +
                                                            $"\nName: {errorInfo.Name}\nModel: {errorInfo.Model}\nIP: {errorInfo.IP}\nInput: {errorInfo.Input}" +
                                                            $"\nError: {errorInfo.Error}\nTime: {errorInfo.Time}";
                                                        string _emailBodySubject =
                                                            $"[ZallaRo DMS Local] From \"{errorInfo.Name}\" : \" {errorInfo.Error}\" ERROR";

                                                        EmailAlert.sendEmailToReceivers(_emailBody, _emailBodySubject);
                                                    }
                                                }

                                                // HasNewError is set while the error report is
                                                // hidden and cleared while it is visible.
                                                this.HasNewError = !_errorReport.IsVisible;
                                                break;
                                        }
                                    }

                                    if (Util.IsWPS(mdaTreeNode.deviceType))
                                    {
                                        // A non-empty WPS status must be a key in
                                        // ZALLARO_WPS_RXSTATUSDICTIONARY. An unknown key throws,
                                        // and the catch below swallows it, so the grid update for
                                        // that device still runs.
                                        mdaTreeNode.deviceStatus = string.IsNullOrEmpty(mdaTreeNode.deviceStatus)
                                            ? "N/A"
                                            : CultureHelper.Translate(Util.ZALLARO_WPS_RXSTATUSDICTIONARY[
                                                mdaTreeNode.deviceStatus]);
                                    }

                                    /*If DMSLocal is in Agent mode, do off line settings*/
                                    if (this.IsLocalAgent)
                                    {
                                        // DoOffLineSettings is async void and not awaited, so this
                                        // pass goes on to the grid update while the offline
                                        // settings continue.
                                        DoOffLineSettings(mdaTreeNode);
                                    }
                                }
                                else
                                {
                                    // Non-ZallaRo devices report only their PJLink power state. The
                                    // other fields are cleared.
                                    mdaTreeNode.powerStatus =
                                        await MdaCommand.Instance.PJLinkReadPowerStatus(mdaTreeNode.IPAddress);
                                    ClearTreeNode(mdaTreeNode);
                                    mdaTreeNode.errorWarning = "N/A";
                                    mdaTreeNode.deviceStatus = "N/A";
                                }
                            }
                            else
                            {
                                // Unreachable devices show Offline, and their network fields and
                                // runtime are also set to N/A. The branch for other brands does
                                // not set those fields.
                                mdaTreeNode.powerStatus = "N/A";
                                ClearTreeNode(mdaTreeNode);
                                mdaTreeNode.errorWarning = "N/A";
                                mdaTreeNode.deviceStatus = "Offline";
                                mdaTreeNode.subnetMask = "N/A";
                                mdaTreeNode.defaultGateway = "N/A";
                                mdaTreeNode.wolStatus = "N/A";
                                mdaTreeNode.DeviceRuntime = "N/A";
                                Util.Log($"{item.Header} Ping fail");
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }

                        // Checked after the try, so a cancelled pass stops before it touches this
                        // node's header or grid rows. Nodes handled earlier keep their updates.
                        if (tokenSource.Token.IsCancellationRequested)
                        {
                            break;
                        }

                        // The tree header's status template is rebuilt from the refreshed node.
                        item.HeaderTemplate = GetHeaderStatusTemplate(mdaTreeNode, false);

                        /*Update DataGrid ViewModel*/
                        foreach (DeviceInformation dataGridItem in this.DeviceList)
                        {
                            // Rows are matched by IP only, so every row that shares the node's IP
                            // gets the same values.
                            if (dataGridItem.IP != mdaTreeNode.IPAddress) continue;

                            dataGridItem.Power = mdaTreeNode.powerStatus;
                            dataGridItem.OSDLock = mdaTreeNode.osdLock;
                            dataGridItem.ColorMode = mdaTreeNode.colorMode;
                            dataGridItem.Uniformity = mdaTreeNode.uniformity;
                            dataGridItem.Error = mdaTreeNode.errorWarning;
                            dataGridItem.Status = mdaTreeNode.deviceStatus;
                            dataGridItem.Mute = mdaTreeNode.muteMode;
                            dataGridItem.AirIonizer = mdaTreeNode.airIonizer;
                            dataGridItem.Input = mdaTreeNode.inputSource;
                            dataGridItem.Light = mdaTreeNode.lightUsage;
                            dataGridItem.Light2 = mdaTreeNode.light2Usage;
                            dataGridItem.LastCalibration = mdaTreeNode.lastCalibrationStatus;
                            dataGridItem.MacAddress = mdaTreeNode.MacAddress;
                            dataGridItem.DeviceID = mdaTreeNode.DeviceID;
                            dataGridItem.Brand = mdaTreeNode.brandName;
                            dataGridItem.SubnetMask = mdaTreeNode.subnetMask;
                            dataGridItem.DefaultGateway = mdaTreeNode.defaultGateway;
                            dataGridItem.DeviceRuntime = mdaTreeNode.DeviceRuntime;
                            // An empty description is shown as N/A in the grid.
                            dataGridItem.Description =
                                mdaTreeNode.description == "" ? "N/A" : mdaTreeNode.description;
                            dataGridItem.PDP_SN = mdaTreeNode.displaySerialNumber;
                            dataGridItem.DeviceSubType = mdaTreeNode.SubType;
                        }

                        /*Update ActionBar ViewModel*/
                        if (mdaTreeNode.IPAddress == this.SelectedDevice.IP)
                        {
                            this.UpdateActionBarUI(mdaTreeNode);
                        }
                    }
                }
            }

            var dataGridList = new List<DeviceInformation>(DeviceList);
            // The daily schedule panel in BorderSchedule is refreshed only when exactly one row is
            // checked and that row is a monitor.
            if (dataGridList.FindAll(item => item.IsChecked == true).Count == 1)
            {
                if (Util.IsMonitor(dataGridList.Find(item => item.IsChecked == true).DeviceType))
                {
                    try
                    {
                        // If BorderSchedule does not hold an ActionBarDailySchedule, the cast
                        // gives null and the next access throws into the catch, which only logs.
                        ActionBarDailySchedule actionBarDailySchedule =
                            this.BorderSchedule.Child as ActionBarDailySchedule;
                        var ping = new Ping();
                        var reply = await ping.SendPingAsync(actionBarDailySchedule.DeviceIP, 1500);
                        if (reply.Status == IPStatus.Success)
                        {
                            actionBarDailySchedule.LabelDeviceOff.Visibility = Visibility.Collapsed;
                            // With fewer entries than ScheduleItemCount, for example after the
                            // offline branch cleared the list, it is rebuilt with that many
                            // default entries, so index req - 1 below is valid.
                            if (actionBarDailySchedule.ScheduleList.Count < actionBarDailySchedule.ScheduleItemCount)
                            {
                                actionBarDailySchedule.ScheduleList.Clear();
                                for (int i = 0; i < actionBarDailySchedule.ScheduleItemCount; i++)
                                {
                                    DailyScheduleInfo DailyInfo = new DailyScheduleInfo();
                                    actionBarDailySchedule.InitializeDailyObject(DailyInfo);
                                    actionBarDailySchedule.ScheduleList.Add(DailyInfo);
                                }
                            }

                            for (int req = 1; req <= actionBarDailySchedule.ScheduleItemCount; req++)
                            {
                                // The slot number is written in decimal and parsed as hex. Slots 1
                                // to 9 give 0x01 to 0x09, but slot 10 gives 0x10, which is 16.
                                byte[] data = await MdaCommand.Instance.GetRTCSchedule(
                                    actionBarDailySchedule.DeviceModel, Convert.ToByte(req.ToString(), 16),
                                    actionBarDailySchedule.DeviceIP);
                                // A null or empty reply leaves that slot's entry unchanged.
                                if (data != null && data.Length != 0)
                                {
                                    actionBarDailySchedule.UpdateScheduleInfoObj(data,
                                        actionBarDailySchedule.ScheduleList[req - 1]);
                                }
                            }
                        }
                        else
                        {
                            actionBarDailySchedule.LabelDeviceOff.Content = CultureHelper.Translate("Data_is_not_available");
                            actionBarDailySchedule.LabelDeviceOff.Visibility = Visibility.Visible;
                            actionBarDailySchedule.ScheduleList.Clear();
                        }

                        /* read RTC year/month/day/hour/minute */
                        var year = "";
                        var month = "";
                        var day = "";
                        var hour = "";
                        var minute = "";
                        // The RTC fields are read even when the ping failed. An exception in these
                        // reads lands in the catch, and UpdateDateTime is skipped.
                        year = await MdaCommand.Instance.GetCommand(actionBarDailySchedule.DeviceModel, "RTC Year",
                            actionBarDailySchedule.DeviceIP);
                        month = await MdaCommand.Instance.GetCommand(actionBarDailySchedule.DeviceModel, "RTC Month",
                            actionBarDailySchedule.DeviceIP);
                        day = await MdaCommand.Instance.GetCommand(actionBarDailySchedule.DeviceModel, "RTC Day",
                            actionBarDailySchedule.DeviceIP);
                        hour = await MdaCommand.Instance.GetCommand(actionBarDailySchedule.DeviceModel, "RTC Hour",
                            actionBarDailySchedule.DeviceIP);
                        minute = await MdaCommand.Instance.GetCommand(actionBarDailySchedule.DeviceModel, "RTC Minute",
                            actionBarDailySchedule.DeviceIP);

                        actionBarDailySchedule.UpdateDateTime(year, month, day, hour, minute);
                    }
                    catch
                    {
                        Util.Log($"DMSDaemon ActionBarDailySchedule Update Error");
                    }
                }
            }

            // More than one tree item counts as a tree with devices, so the RX version and TX
            // panels are refreshed.
            if (treeList.Count > 1)
            {
                this.UpdateActionBarRxVersion();
                this.UpdateActionBarTx();
            }

            // A cancelled pass leaves button_update as it is. An uncancelled pass unchecks it and
            // logs the end.
            if (!tokenSource.Token.IsCancellationRequested)
            {
                this.button_update.IsChecked = false;
                Util.Log("Daemon End");
            }
        }

        /// <summary>
        /// Applies the queued offline settings for one device. A smart device must first be ready:
        /// clients whose ClientAppVersion is below 205030100 count as ready, and newer ones must
        /// answer "OK" to status_ready. Matching entries are removed from the list. Schedule and
        /// control payloads are collected and sent after the list is saved, while firmware and
        /// wallpaper entries go to Util.AgentMode as they are found.
        /// </summary>
        private async void DoOffLineSettings(MDATreeNode node)
        {
            var lstOffline = Util.OffLineConfig.OffLineSettingList;
            if (lstOffline.Count > 0)
            {
                //Check whether the Client is ready
                if (Util.IsSmartDevice(node.SubType))
                {
                    string respond;
                    // ClientAppVersion must parse as an Int32, for example "205030100". A lower
                    // value skips the readiness query.
                    if (Int32.Parse(node.ClientAppVersion) < 205030100)
                    {
                        respond = "OK";
                    }
                    else
                    {
                        respond = await ClientCommunicater.TranslateMsgToClient(node.IPAddress, "status_ready", new JObject());
                    }
                    
                    if (respond != "OK")
                    {
                        Util.Log($"offline setting Client is not ready");
                        return;
                    }
                }

                var scheduleProgress = new JArray();
                var hasControls = false;
                var controlConfigs = new JArray();
                var hasSchedule = false;           

                // The loop runs over a ToArray snapshot because matched items are removed from the
                // live list inside it. Enumerating the list itself would throw after the first
                // removal.
                foreach (var item in lstOffline.ToArray())
                {
                    if (item.UniqueID == node.UniqueId)
                    {
                        var flag = item.Flag;
                        switch (flag)
                        {
                            case "scheduling-set-change":
                                Util.Log($"DoOffLineSettings schedule");
                                hasSchedule = true;
                                scheduleProgress.Add(JObject.Parse(item.Payload));
                                break;
                            case "control-config-change":
                                Util.Log($"DoOffLineSettings control");
                                hasControls = true;
                                var control = JObject.Parse(item.Payload);
                                controlConfigs.Add(control);
                                break;
                            case "fw_upgrade":
                                Util.AgentMode.FwUpdate(JObject.Parse(item.Payload));
                                break;
                            case "wallpaper_set":
                                Util.AgentMode.WallpaperSetOffLine(JObject.Parse(item.Payload), node);
                                break;
                            case "wallpaper_reset":
                                Util.AgentMode.WallpaperResetOffLine(node);
                                break;
                            default:
                                Util.Log($"Daemon can't identify off line flag");
                                break;
                        }

                        // Every matched entry is removed, including one with an unknown flag, so
                        // each entry is handled once.
                        Util.OffLineConfig.OffLineSettingList.Remove(item);
                    }
                }

                // The list is saved before the collected control and schedule sends. Those entries
                // are gone from storage even if a send then fails.
                Util.OffLineConfig.SaveOffLineSettings("all");
                if (hasControls)
                {
                    // When both kinds are queued, controls are applied before schedules.
                    await Util.AgentMode.ItemControlForOffLine(controlConfigs, node);
                }

                if (hasSchedule)
                {
                    await Util.AgentMode.ScheduleSetOffLine(scheduleProgress, node);
                }                  
            }
        }

        /// <summary>
        /// A projector's LED status as parseLED reads it; "N/A" for other devices and for a projector
        /// that gives none.
        /// </summary>
        private async Task<string> ReadErrorWarning(MDATreeNode node, CancellationTokenSource tokenSource)
        {
            // Non-projectors skip the read, and an empty reply also becomes "N/A", so parseLED
            // only gets non-empty input from here.
            string led = Util.IsProjector(node.deviceType)
                ? await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_LEDSTATUS_CMD, node.IPAddress, "", tokenSource, IPPort.TCP_CR)
                : "";
            return led == "" ? "N/A" : parseLED(led);
        }

        /// <summary>
        /// Takes the two characters after the first "P", the first "T" and the first "L" and joins
        /// them into a ledIndicator key. For example, "P01T02L03" gives "010203". A string that is
        /// too short makes Substring throw, and a key that is not in the table throws as well. An
        /// empty input and the all-normal code return "None".
        /// </summary>
        private string parseLED(string input)
        {
            if (input == "")
            {
                return "None";
            }

            // Each index is IndexOf plus 1, the position just after the letter. A missing letter
            // gives -1 + 1 = 0, so that two-character read starts at the beginning of the string.
            var firstOpenParen = input.IndexOf("P") + 1;
            var firstOpenParent = input.IndexOf("T") + 1;
            var firstOpenparenPower = input.IndexOf("L") + 1;
            var currentValueP = input.Substring(firstOpenParen, 2);
            var currentValue1P = input.Substring(firstOpenParent, 2);
            var currentValue2P = input.Substring(firstOpenparenPower, 2);
            var combineP = currentValueP + currentValue1P + currentValue2P;
            // An entry whose message is empty or Normal is reported as None. Any other message is
            // returned as the warning text.
            if (MdaCommand.Instance.ledIndicator[combineP].errorMessage is not ("" or "Normal"))
            {
                return MdaCommand.Instance.ledIndicator[combineP].errorMessage;
            }

            return "None";
        }

        /// <summary>
        /// Rebuilds DeviceList under _DataGridLock from the tree items selected in
        /// multiSelectedManger. Each selected item and its descendants add one row per leaf that is
        /// not already listed by name and IP. The group label comes from the headers shared by all
        /// selected items. A multi-selection then selects all rows, and otherwise the first row in
        /// the grid's current order is selected. With isEmpty true, the action bar is hidden after
        /// the lock is released.
        /// </summary>
        public void UpdateDataGrid(bool isEmpty = false)
        {
            lock (_DataGridLock)
            {
                this.dataGrid.Tag = "Clear";
                DeviceList.Clear();
                this.dataGrid.Tag = "None";

                // ItemsSource is bound once, and later calls refill the same collection.
                if (this.dataGrid.ItemsSource == null)
                {
                    this.dataGrid.ItemsSource = this.DeviceList;
                }

                this.DataGridClickAll.IsChecked = false;
                this.label_GroupName.Content = "";
                if (multiSelectedManger.SelectedItems.Count > 0)
                {
                    var addDevice = multiSelectedManger.SelectedItems.Aggregate(new List<List<string>>(),
                        (parents, item) =>
                        {
                            var children = new List<TreeViewItem> { item };
                            children.AddRange(FindVisualChildren<TreeViewItem>(item));
                            children.ForEach(node =>
                            {
                                var mdaTreeNode = (MDATreeNode)node.Tag;
                                // The name-and-IP check keeps a leaf that is reached through
                                // several selected items, such as a device and its parent group,
                                // from being added twice.
                                if (mdaTreeNode.nodeClass == "leaf" && !DeviceList.Any(x =>
                                    x.Name == node.Header.ToString() &&
                                    x.IP == ((MDATreeNode)node.Tag).IPAddress))
                                {
                                    // SubType comes from the model name first. A combo sub type is
                                    // then queried on the device and becomes Android when the
                                    // device answers ANDROID.
                                    mdaTreeNode.SubType = Util.GetSubTypeFromJson(mdaTreeNode.modelName);
                                    if (Util.IsComboSubType(mdaTreeNode.SubType)) 
                                    {
                                        // The SynchronizationContext is removed while .Result
                                        // blocks. This stops the awaited read from resuming on the
                                        // blocked UI thread and deadlocking. Each combo device is
                                        // read on port 8000.
                                        var syncContext = SynchronizationContext.Current;
                                        SynchronizationContext.SetSynchronizationContext(null);
                                        string deviceType = MdaCommand.Instance.AyncReadByCommand(
                                            Util.ZALLARO_PROJECTOR_SUBTYPE_CMD, ((MDATreeNode)node.Tag).IPAddress, "",
                                            null, IPPort.TCP_CR).Result;
                                        SynchronizationContext.SetSynchronizationContext(syncContext);
                                        if(deviceType == "ANDROID")
                                        {
                                            mdaTreeNode.SubType = "Android";
                                        }
                                    }
                                    DeviceList.Add(new DeviceInformation
                                    {
                                        IsChecked = false,
                                        Name = node.Header.ToString(),
                                        Group = mdaTreeNode.groupName,
                                        Brand = mdaTreeNode.brandName,
                                        Model = mdaTreeNode.modelName,
                                        Description = mdaTreeNode.description,
                                        DeviceType = Util.IsMonitor(mdaTreeNode.deviceType)
                                            ? "Public Display"
                                            : Util.IsLCD(mdaTreeNode.deviceType)
                                                ? "Monitor"
                                                : mdaTreeNode.deviceType,
                                        DeviceSubType = mdaTreeNode.SubType,
                                        PresentModel = Util.GetPresentModel(mdaTreeNode.modelName),
                                        Power = mdaTreeNode.powerStatus,
                                        Input = mdaTreeNode.inputSource,
                                        Status = mdaTreeNode.deviceStatus,
                                        MacAddress = mdaTreeNode.MacAddress,
                                        IP = mdaTreeNode.IPAddress,
                                        Error = mdaTreeNode.errorWarning,
                                        Light = mdaTreeNode.lightUsage,
                                        Light2 = mdaTreeNode.light2Usage,
                                        LastCalibration = mdaTreeNode.lastCalibrationStatus,
                                        WakeOnLAN = mdaTreeNode.wakeOnLan,
                                        SerialNumber = mdaTreeNode.serialNumber,
                                    });
                                }
                            });
                            // Each selected item adds a list of its own header plus its ancestors'
                            // headers. These lists are intersected below to find the common group.
                            var addGroup = new List<TreeViewItem> { item };
                            addGroup.AddRange(FindVisualParents<TreeViewItem>(item));
                            parents.Add(addGroup.Select(obj => obj.Header.ToString()).ToList());

                            return parents;
                        });

                    // found deviceList at least 2 groups, use LINQ Intersect Method, find Intersect of every list
                    var deviceGroups = addDevice.Skip(1)
                        .Aggregate(addDevice[0],
                            (intersectSet, parent) => intersectSet.Intersect(parent).ToList());
                    //if select one device on leaf, use second last one group, else last one group
                    var group =
                        multiSelectedManger.SelectedItems.Count == 1 &&
                        ((MDATreeNode)multiSelectedManger.SelectedItems[0].Tag).nodeClass == "leaf"
                            ? deviceGroups[1]
                            : deviceGroups[0];
                    // The indexing needs at least two shared headers for a single selected leaf
                    // and at least one otherwise. Fewer entries make the index throw.
                    this.label_GroupName.Content = "/" + group + "/";
                }

                if (multiSelectedManger.SelectedItems.Count > 1)
                {
                    foreach (DeviceInformation item in DeviceList)
                    {
                        item.IsSelected = true;
                    }
                }
                else if (DeviceList.Count > 0)
                {
                    // dataGrid.Items follows the grid's current sort, so the row shown first is
                    // selected, not the row inserted first.
                    var ItemsAfterSort =
                        dataGrid.Items.Cast<DeviceInformation>().Select(x => x).ToList();
                    var col =
                        DeviceList.FirstOrDefault(x =>
                            x == ItemsAfterSort.FirstOrDefault()); //ItemsAfterSort will have more item in it,because of Sort method in DataGrid
                    col.IsSelected = true;
                }
            }

            if (isEmpty)
            {
                // HideActionBar runs outside the lock, after the list has been rebuilt.
                this.HideActionBar();
            }
        }
    }
}
