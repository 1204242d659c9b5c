/*
 * Schedules firmware updates for devices, one timed entry per device identifier, and keeps those
 * entries in the application's user settings. The outer window holds an observable list of
 * entries. Load rebuilds the list from saved settings, save writes it back, and pruning drops
 * entries whose device has left the main window's tree or whose update has finished. Each entry
 * runs its own ten-second dispatcher timer. When the clock reaches the entry's minute, it either
 * sends the saved payload through agent mode or downloads firmware from the cloud and pushes it to
 * the device over the local network, then asks the instance in Util.FWScheduleUpdate to prune the
 * list.
 */
using mdaTool.pop;
using mdaTool.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace mdaTool
{
  /// <summary>
  /// Holds the schedule list and its load, save, prune and clear operations; entries reach back to
  /// it through Util.FWScheduleUpdate.
  /// </summary>
  public class FWScheduleUpdate : Window, INotifyPropertyChanged
  {
    #region Functions

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
      }
    }

    /// <summary>
    /// Stops the timers of entries that are not updating, then replaces the list with fresh entries
    /// built from saved settings, so a reload leaves no stray idle timers. An entry that is
    /// mid-update keeps its timer running even though it leaves the list. With no saved settings
    /// the list ends up empty.
    /// </summary>
    public void LoadFWSecheduleSetting()
    {
      Util.Log($"Load FW Schedule Setting");
      foreach (var fwScheduleItem in FWScheduleList)
      {
        if (!fwScheduleItem.IsUpdating)
        {
          fwScheduleItem.StopTimer();
        }
      }

      FWScheduleList.Clear();
      var settings = mdaTool.Properties.Settings.Default;
      if (settings.FWSchedule != null)
      {
        // Aggregate is seeded with FWScheduleList itself, so each saved setting is appended to the
        // live collection in order. Each new FWSchedule starts its own timer in its constructor.
        settings.FWSchedule.SettingList.Aggregate(FWScheduleList, (fwscheduleList, setting) =>
        {
          Util.Log($"setting UniqueID={setting.UniqueID} Day={setting.Day} Time={setting.Time}");
          FWSchedule FWSchedule = new FWSchedule
          {
            UniqueID = setting.UniqueID,
            Day = setting.Day,
            Time = setting.Time,
            Payload = setting.Payload,
          };
          // Joins Day and Time with a space and parses the result by the current culture's rules.
          // A string it cannot parse throws FormatException and stops the rest of the load.
          // Seconds must be zero, or the minute-level equality in ScheduleTick never matches.
          FWSchedule.FWUpdateTime = Convert.ToDateTime($"{setting.Day} {setting.Time}");
          Util.Log($"ReLoadfwSetting UniqueID={FWSchedule.UniqueID} Day={FWSchedule.Day} Time={FWSchedule.Time}");

          fwscheduleList.Add(FWSchedule);
          return fwscheduleList;
        });
      }
    }

    /// <summary>
    /// Collects the leaf MDATreeNode held in the Tag of each TreeViewItem under the main window's
    /// root. It then stops and removes entries whose UniqueID matches no leaf or that are finished.
    /// Every Tag is cast to MDATreeNode, so the tree must carry only such tags.
    /// </summary>
    public void UpdateFWScheduleSettings()
    {
      List<MDATreeNode> NodeList = MainWindow.FindVisualChildren<TreeViewItem>(Util.MainWindow.root).Select(treeNode =>
      {
        return (MDATreeNode)treeNode.Tag;
      }).Where(mdaNode =>
      {

        return mdaNode.nodeClass == "leaf";
      }).ToList();

      // Iterates over a copy, because removing items from the ObservableCollection while
      // enumerating it directly would throw.
      foreach (var fwScheduleItem in FWScheduleList.ToList())
      {
        if (!NodeList.Any((node) => node.UniqueId == fwScheduleItem.UniqueID) || fwScheduleItem.IsFinished)
        {
          fwScheduleItem.StopTimer();
          FWScheduleList.Remove(fwScheduleItem);
        }
      }
    }

    /// <summary>
    /// Writes only UniqueID, Day, Time and Payload, replacing the whole saved list. A later load
    /// therefore recomputes FWUpdateTime from Day and Time and starts every entry unfinished and
    /// not updating.
    /// </summary>
    public void SaveFWScheduleSettings()
    {
      List<FWScheduleSetting> SettingItems = new List<FWScheduleSetting>();
      foreach (var fwScheduleItems in FWScheduleList)
      {
        FWScheduleSetting setting = new FWScheduleSetting();
        setting.UniqueID = fwScheduleItems.UniqueID;
        setting.Day = fwScheduleItems.Day;
        setting.Time = fwScheduleItems.Time;
        setting.Payload = fwScheduleItems.Payload;
        SettingItems.Add(setting);
      }

      var settings = mdaTool.Properties.Settings.Default;
      if (settings.FWSchedule == null)
      {
        settings.FWSchedule = new FWScheduleSettings();
      }
      settings.FWSchedule.SettingList = SettingItems;
      mdaTool.Properties.Settings.Default.Save();
    }

    /// <summary>
    /// With the setting null, the next LoadFWSecheduleSetting skips loading and leaves the list
    /// empty.
    /// </summary>
    public void CleanFWScheduleSettings()
    {
      mdaTool.Properties.Settings.Default.FWSchedule = null;
      mdaTool.Properties.Settings.Default.Save();
    }
    #endregion

    public ObservableCollection<FWSchedule> FWScheduleList { get; set; } = new ObservableCollection<FWSchedule>();

    public FWScheduleUpdate()
    {
    }

    #region class and method
    #region ScheduleSettints
    /// <summary>
    /// Stored as XML in user settings, so these types need public parameterless constructors and
    /// settable public properties for the XML serializer.
    /// </summary>
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class FWScheduleSettings
    {
      public List<FWScheduleSetting> SettingList { get; set; }

    }
    /// <summary>
    /// One persisted entry. Payload is JSON text that is later parsed for agent-mode updates and
    /// read for its "version" field.
    /// </summary>
    public class FWScheduleSetting
    {

      public string UniqueID { get; set; }
      public string Day { get; set; }
      public string Time { get; set; }
      public string Payload { get; set; }
    }
    #endregion

    #region ScheduleClass
    /// <summary>
    /// One scheduled update for one device. UniqueID links it to a tree node and FWUpdateTime is
    /// the minute it fires. IsUpdating blocks re-entry while an attempt runs, and IsFinished ends
    /// the schedule.
    /// </summary>
    public class FWSchedule : INotifyPropertyChanged
    {
      #region Properties
      private string _uniqueID;
      private string _day;
      private string _time;
      private DateTime _fwUpdateTime;
      private bool _isUpdating;
      private bool _isFinished;
      private ClientCommunicater _clientCommunicater;

      private CloudCommunicater _cloudCommunicater = new CloudCommunicater();
      /// <summary>
      /// Replaced by a new timer in the constructor.
      /// </summary>
      private DispatcherTimer _scheduleTimer = new DispatcherTimer();

      public event PropertyChangedEventHandler PropertyChanged;

      private void OnPropertyChanged(string propName)
      {
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
      }

      public string UniqueID
      {
        get { return _uniqueID; }
        set
        {
          _uniqueID = value;
          OnPropertyChanged("UniqueID");
        }
      }

      public string Day
      {
        get { return _day; }
        set
        {
          _day = value;
          OnPropertyChanged("Day");
        }
      }

      public string Time
      {
        get { return _time; }
        set
        {
          _time = value;
          OnPropertyChanged("Time");
        }
      }

      public DateTime FWUpdateTime
      {
        get { return _fwUpdateTime; }
        set
        {
          _fwUpdateTime = value;
          OnPropertyChanged("FWUpdateTime");
        }
      }

      public bool IsUpdating
      {
        get { return _isUpdating; }
        set
        {
          _isUpdating = value;
          OnPropertyChanged("IsUpdating");
        }
      }

      public bool IsFinished
      {
        get { return _isFinished; }
        set
        {
          _isFinished = value;
          OnPropertyChanged("IsFinished");
        }
      }
      public string Payload { get; set; }

      #endregion

      /// <summary>
      /// The timer starts here, before an object initializer assigns UniqueID, Day, Time and
      /// Payload. The first tick comes ten seconds later, after those are set. DispatcherTimer
      /// ticks on the dispatcher of the creating thread, so entries are created on the UI thread.
      /// </summary>
      public FWSchedule()
      {
        IsFinished = false;
        IsUpdating = false;
        _scheduleTimer = new DispatcherTimer();
        _scheduleTimer.Interval = new TimeSpan(0, 0, 10);
        _scheduleTimer.Tick += new EventHandler(ScheduleTick);

        _scheduleTimer.Start();
      }

      /// <summary>
      /// Unless the entry is finished or already updating, compares the current time, truncated to
      /// the minute, with FWUpdateTime. Several ten-second ticks fall inside the due minute, and
      /// only the first of them starts an attempt.
      /// </summary>
      private async void ScheduleTick(object sender, EventArgs e)
      {
        if (IsFinished == false && IsUpdating == false)
        {
          DateTime nowTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);
          if (_fwUpdateTime == nowTime)
          {
            Util.Log($"{UniqueID} fw update time up, start update");
            // Set before the awaited local update, so ticks arriving during the download skip this
            // entry.
            IsUpdating = true;
            List<MDATreeNode> NodeList = MainWindow.FindVisualChildren<TreeViewItem>(Util.MainWindow.root).Select(treeNode =>
            {
              return (MDATreeNode)treeNode.Tag;
            }).Where(mdaNode =>
            {

              return mdaNode.nodeClass == "leaf";
            }).ToList();
            foreach (MDATreeNode node in NodeList)
            {
              if (node.UniqueId == UniqueID)
              {
                // Agent-mode devices receive the saved payload. All other devices go through
                // LocalFWUpdate.
                if (node.ClientAgentState == "Agent")
                {
                  JObject jobject = JObject.Parse(Payload);
                  if (node.DeviceVersion != "")
                  {
                    string payloadVersion = jobject["version"].ToString();
                    string deviceVer = node.DeviceVersion;
                    // Only the last "v" or "V" is removed from each version, so "V1.2.3" becomes
                    // "1.2.3" and "v105" becomes "105".
                    int deviceKeywordIndex = deviceVer.LastIndexOf("v", StringComparison.CurrentCultureIgnoreCase);
                    if (deviceKeywordIndex != -1)
                    {
                      deviceVer = deviceVer.Remove(deviceKeywordIndex, 1);
                    }
                    deviceKeywordIndex = payloadVersion.LastIndexOf("v", StringComparison.CurrentCultureIgnoreCase);
                    if (deviceKeywordIndex != -1)
                    {
                      payloadVersion = payloadVersion.Remove(deviceKeywordIndex, 1);
                    }

                    Util.Log($"device version {deviceVer}, updateVersion {payloadVersion}");
                    try
                    {
                      // All-digit strings are compared as integers: device 105 and payload 103
                      // give 105 > 103, so IsDowngrade is true, and equal numbers give false.
                      // Other strings are parsed as Version: "1.2.3" against "1.3.0" gives false,
                      // and equal versions give true. An empty string passes the regex, but
                      // Int64.Parse then throws. Version also throws on a bare number such as
                      // "105" paired with "1.0.5". Both cases land in the catch and update with
                      // IsDowngrade false.
                      Regex regex = new Regex(@"^[0-9]*$");
                      bool IsDowngrade;
                      if (regex.IsMatch(deviceVer) && regex.IsMatch(payloadVersion))
                      {
                        IsDowngrade = Int64.Parse(deviceVer) > Int64.Parse(payloadVersion);
                      }
                      else
                      {
                        Version deviceV = new Version(deviceVer);
                        Version compareV = new Version(payloadVersion);
                        IsDowngrade = (deviceV < compareV) ? false : true;
                      }
                      Util.AgentMode.FwUpdate(jobject, IsDowngrade, false);
                      IsFinished = true;
                      continue;
                    }
                    catch
                    {
                      Util.Log($"compare with schedule target fw version fail, focus update");
                      Util.AgentMode.FwUpdate(jobject, false, false);
                      IsFinished = true;
                      continue;
                    }
                  }
                  else
                  {
                    Util.AgentMode.FwUpdate(jobject, false, false);
                    IsFinished = true;
                  }
                }
                else
                {
                  // A failed local update moves the due time one day later and clears IsUpdating,
                  // so the entry retries at the same minute the next day. A successful one
                  // finishes the entry.
                  if (await LocalFWUpdate(node) == false)
                  {
                    _fwUpdateTime = _fwUpdateTime.AddDays(1);
                    IsUpdating = false;
                  }
                  else
                  {
                    IsFinished = true;
                  }
                }
              }
            }
            // If no leaf matched UniqueID, the entry stays IsUpdating forever, but this call
            // removes it and stops its timer because its node is absent.
            Util.FWScheduleUpdate.UpdateFWScheduleSettings();
          }
          // A past due time moves forward one day per tick. A time several days old therefore
          // catches up over several ticks, ten seconds apart, until it is no longer before the
          // current minute.
          if (nowTime > _fwUpdateTime)
          {
            _fwUpdateTime = _fwUpdateTime.AddDays(1);
            Util.Log($"ZallaRo fwUpdateTime is expired add one day :{_fwUpdateTime}");
          }
        }
      }
      /// <summary>
      /// Returns false on any failure, which makes ScheduleTick retry the next day. It requires
      /// internet, listens for device messages, waits three seconds and asks the cloud for firmware
      /// matching the MAC, model, panel and version. It then downloads the OTA file to
      /// MdaFolderPath + UniqueID + ".zip", pings the device and sends the file. Every exit after
      /// the listener starts calls StopLocalListener.
      /// </summary>
      public async Task<bool> LocalFWUpdate(MDATreeNode node)
      {
        // Runs before the listener exists, so this early return needs no StopLocalListener.
        if (WebServerService.HasInternetConnected() == false)
        {
          var dialog = new Dialog(
                  CultureHelper.Translate("No_Internet_Connection"),
                  CultureHelper.Translate("This_operation_requires_internet_connection") + "." + "\n\n" + CultureHelper.Translate("Please_check_your_network_condition_and_try_again") + ".");
          dialog.Show();
          return false;
        }

        _clientCommunicater = new ClientCommunicater();
        _clientCommunicater.OnClientMessageReceive += LocalMsgFromClient;

        _clientCommunicater.StartListenClient();
        string fm_source_path = "";
        string fwLocalPath = Util.MdaFolderPath + UniqueID + ".zip";
        await Task.Delay(3000);
        Util.Log("LocalFWUpdate node.MacAddress : " + node.MacAddress + " node.modelName: " + node.modelName + " device.DeviceVersion: " + node.DeviceVersion + " panel:" + node.Panel);

        var version = $"V0.0.0.1";

        if (node.DeviceVersion != "")
        {
          version = node.DeviceVersion;
        }

        var response = await _cloudCommunicater.CheckFirmware(new JObject
          {
            {JsonConfig.MAC_ADDRESS, node.MacAddress},
            {JsonConfig.MODEL, node.modelName},
            {JsonConfig.PANEL, node.Panel},
            {JsonConfig.VERSION, version}
          });
        try
        {
          // Only result code "2001" supplies an OTA file path. Any exception while reading the
          // response goes to the catch below.
          if (response["result_code"].ToString() == "2001")
          {
            response[JsonConfig.DOWNLOAD_PATH].ToString();
            fm_source_path = response[JsonConfig.OTA_FILE_PATH].ToString();
          }
          else
          {
            Util.Log($"result_code: " + response["result_code"].ToString());
            StopLocalListener();
            return false;
          }
        }
        catch (Exception e)
        {
          Util.Log("Schedule local fw update Stop : " + e.Message);
          showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
          StopLocalListener();
          return false;
        }

        //Fm file
        using (WebClient webclient = new WebClient())
        {
          // Logs only when progress rises onto a multiple of ten, so a jump from 9 to 11 logs
          // nothing for 10.
          int percentage = -1;
          webclient.DownloadProgressChanged += (sender, e) =>
          {
            if (e.ProgressPercentage > percentage)
            {
              percentage = e.ProgressPercentage;
              if (percentage % 10 == 0)
              {
                Util.Log($"download {UniqueID} fw percentage is {percentage}");
              }
            }
          };
          Uri downloadUri = new Uri(fm_source_path);
          // ContinueWith turns the download into its exception text, or null on success. A failed
          // download is therefore reported through this string instead of being thrown here.
          string downloadCloudResult = await webclient.DownloadFileTaskAsync(downloadUri, fwLocalPath).ContinueWith((task) => task.Exception?.ToString());
          Util.Log("[Cloud]fm download is " + (string.IsNullOrEmpty(downloadCloudResult) ? "success" : downloadCloudResult));
          if (!string.IsNullOrEmpty(downloadCloudResult))
          {
            showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
            StopLocalListener();
            return false;
          }
        }


        try
        {
          FileInfo fileInfo = new FileInfo(fwLocalPath);
          // TYPE is "3" for projectors and "5" for all other devices. SIZE is the downloaded
          // file's length in bytes.
          JObject jObjToClient = new JObject
          {
            {JsonConfig.TYPE, (Util.IsProjector(node.deviceType))?"3":"5"},
            {JsonConfig.DOWNLOAD_PATH, "/cache/"},
            {JsonConfig.IP, Util.LocalIP},
            {JsonConfig.SIZE, fileInfo.Length.ToString()}
          };
          // The ping times out after 1500 ms. Only a successful reply lets the file be sent, and
          // the transfer counts only if TranslateFileToClient returns exactly "OK".
          var isPingReply = await (new Ping()).SendPingAsync(node.IPAddress, 1500);
          if (isPingReply.Status == IPStatus.Success)
          {
            string DownloadMessage = await _clientCommunicater.TranslateFileToClient(node.IPAddress, fwLocalPath, "local_fm_update", jObjToClient);
            if (DownloadMessage != "OK")
            {
              Util.Log("TranslateFileToClient :" + DownloadMessage);
              showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
              StopLocalListener();
              return false;
            }
          }
          else
          {
            Util.Log("Schedule local fw update ping fail");
            showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
            StopLocalListener();
            return false;
          }

        }
        catch (Exception e)
        {
          Util.Log("Schedule local fw update Stop : " + e.Message);
          showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
          StopLocalListener();
          return false;
        }
        // Keeps listening three more seconds so device progress messages can still reach
        // LocalMsgFromClient before the handler is detached.
        await Task.Delay(3000);
        StopLocalListener();
        return true;
      }

      /// <summary>
      /// A firmware progress message with status "2" shows the failure dialog. It does not change
      /// what LocalFWUpdate returns.
      /// </summary>
      public void LocalMsgFromClient(string command, JObject jObj)
      {
        if (command == "device/fw/progress/update" && jObj["message"]?["status"]?.ToString() == "2")
        {
          showErrorDialog(CultureHelper.Translate("Device_Update_Failed"), CultureHelper.Translate("Device_Update_is_not_accomplished_No_change_has_been_made_Please_try_again"));
        }
      }

      private void showErrorDialog(string title, string content)
      {
        // Queues dialog creation on the application dispatcher asynchronously, so callers on any
        // thread can use it and return before the dialog appears.
        Application.Current.Dispatcher.BeginInvoke((Action)delegate
        {
          mdaTool.pop.Dialog dialog = new Dialog(title, content);
          dialog.Topmost = true;
          dialog.Show();
        });
      }

      /// <summary>
      /// Detaches this entry's handler from the communicator created by the latest LocalFWUpdate
      /// call, then stops that communicator's listening.
      /// </summary>
      private void StopLocalListener()
      {
        _clientCommunicater.OnClientMessageReceive -= LocalMsgFromClient;
        _clientCommunicater.StopListenClient();
      }

      /// <summary>
      /// Halts only the ticks; the entry's state and handlers stay as they are.
      /// </summary>
      public void StopTimer()
      {
        _scheduleTimer?.Stop();
      }

    }
    #endregion
    #endregion
  }
}
