/*
 * Routes commands and schedules received from the cloud to local devices. Monitors go through
 * MdaCommand, smart devices through ClientCommunicater and projectors through Communication, and a
 * wake-on-LAN path is included. Schedule JSON items become either daily schedule commands sent to
 * a monitor, or entries in the shared Util.ActionBarSchedule lists for projectors, which are then
 * saved and reloaded. GetDailySchedules goes the other way: it reads each RTC schedule slot from a
 * monitor into JSON objects that use the same field names the setters read. The command methods
 * catch every exception and return an empty string in its place.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace mdaTool.Services
{
    internal class LANCommunicater
    {
        public LANCommunicater() { }
        public async Task<string> ItemControlToEmbeddedMonitor(string modelName, string command, string value, string ip)
        {
            try
            {
                Util.Log("[Cloud]ItemControlToEmbeddedMonitor");
                // The value goes in the last argument position, and the other optional arguments
                // are empty strings.
                return await MdaCommand.Instance.SetCommand(modelName, command, "", ip, "", value);
            }
            catch
            {
                return "";
            }
            
        }
        public async Task<string> ItemControlToSmartDevices(string ip,JObject jObj)
        {
            try
            {
                Util.Log("[Cloud][ItemControl] notify client " + ip);
                return await ClientCommunicater.TranslateMsgToClient(ip, "item_control", jObj);
            }
            catch
            {
                return "";
            }            
        }

        /// <summary>
        /// Sends a wake packet only when the node supports wake-on-LAN and its address shares the
        /// first two octets with the local address. In any other case it only writes a log entry.
        /// </summary>
        public async Task WakeOnLAN(MDATreeNode targetNode,string macRj45)
        {
            string localIP = Util.LocalIP;
            string deviceIP = targetNode.IPAddress;
            string localClassB = localIP.Substring(0, localIP.LastIndexOf("."));
            string localClassA = localClassB.Substring(0, localClassB.LastIndexOf("."));
            string deviceClassB = deviceIP.Substring(0, deviceIP.LastIndexOf("."));
            string deviceClassA = deviceClassB.Substring(0, deviceClassB.LastIndexOf("."));

            Util.Log("[Cloud][ItemControl] localIP : " + localIP + " deviceIP: " + deviceIP);

            if (targetNode.wakeOnLan == true)
            {                

                if (string.Compare(localClassA, deviceClassA) == 0 )
                {
                    Util.Log("[Cloud][ItemControl] " + localIP + " try to Wake On LAN to " + targetNode.IPAddress);
                    await Communication.WakeOnLAN(macRj45, targetNode.IPAddress);
                }
                else
                {
                    Util.Log("[Cloud][ItemControl] " + localIP + " " + deviceIP + " is not in the same Class B");
                }
                
            }
            else
            {
                Util.Log("[Cloud][ItemControl] Do nothing : Ping fail but not support Wake On LAN");
            }
        }

        public async Task<string> ItemControlToEmbeddedProjector(string ip,string command)
        {
            try
            {
                Util.Log("[Cloud]ItemControlToEmbeddedProjector command:" + command);
                return await Communication.SendCommand(ip, command);
            }
            catch
            {
                return "";
            }            
        }

        /// <summary>
        /// Maps one cloud schedule item onto a monitor daily schedule and sends it to the slot
        /// given by sequence_number.
        /// </summary>
        public async Task<bool> ScheduleSetToMonitor(JObject item, MDATreeNode targetNode)
        {
            Util.Log("[Cloud]ScheduleSetToMonitor");
            actionbar.ActionBarDailySchedule dailySchedule = new actionbar.ActionBarDailySchedule(targetNode.DeviceName, targetNode.modelName, targetNode.IPAddress);
            actionbar.DailyScheduleInfo schedule = new actionbar.DailyScheduleInfo();            
            string days = string.Empty;
            string seqNum = item["sequence_number"].ToString();
            schedule.IsEnableChecked = item["enabled"].ToString() == "1" ? true : false;
            // A JSON null reads as an empty string here, so the power flags are true only when a
            // time string is present.
            schedule.IsPowerOn = item["power_on"].ToString() == "" ? false : true;
            schedule.IsPowerOff = item["power_off"].ToString() == "" ? false : true;
            schedule.PowerOn = item["power_on"].ToString();
            schedule.PowerOff = item["power_off"].ToString();
            schedule.InputSource = item["input_source"].ToString();
            schedule.Frequence = item["freq"].ToString();

            // Joins the day names with slashes, so ["mon","wed"] becomes "mon/wed". Each token is
            // cast to string as the loop runs.
            if(item["day"].Type != JTokenType.Null)
            {
                JToken[] days2 = item["day"].ToArray();
                int tmp = 0;
                foreach (string day in days2)
                {
                    tmp++;
                    days += day + (tmp != days2.Length ? "/" : "");
                }
            }            

            // A disabled item with neither a power-on nor a power-off time is sent with days set
            // to "default", and the day list is ignored.
            if(schedule.PowerOn== "" && schedule.PowerOff == "" && schedule.IsEnableChecked==false)
            {
                days = "default";
            }

            // Convert.ToByte throws when the sequence number is not a whole number from 0 to 255.
            return await dailySchedule.SendScheduleCommand(schedule, Convert.ToByte(seqNum), days);
        }

        /// <summary>
        /// Adds, updates or deletes one projector schedule in the shared schedule lists, keyed by
        /// schedule_hash_id. The lists are then saved and reloaded.
        /// </summary>
        public void ScheduleSetToProjector(JObject item, MDATreeNode targetNode)
        {
            bool bDelete = false;
            string schedule_hash_id = item["schedule_hash_id"].ToString();
            string power_on = item["power_on"].ToString();
            string power_off = item["power_off"].ToString();
            string chk_active = item["enabled"].ToString();

            // An item counts as a delete request only when power_on, power_off and enabled all
            // read as empty, which includes JSON nulls.
            if (power_on == "" && power_off == "" && chk_active == "")
            {
                bDelete = true;
            }

            var appSettings = Properties.Settings.Default;
            // Makes sure the settings object exists before UpdateScheduleSettings writes to it at
            // the end.
            if (appSettings.Schedule == null) appSettings.Schedule = new actionbar.ScheduleSettings();

            // HashIdList and ScheduleList are kept in step: every branch adds to both lists or
            // removes from both.
            if (Util.ActionBarSchedule.HashIdList.Contains(schedule_hash_id))
            {
                // First throws if the hash id is in HashIdList but no schedule in ScheduleList
                // carries it.
                var oldSchedule = Util.ActionBarSchedule.ScheduleList.First(schedule => schedule.ScheduleHashId == schedule_hash_id);

                if (bDelete)
                {
                    oldSchedule.StopTimer();
                    Util.ActionBarSchedule.ScheduleList.Remove(oldSchedule);
                    Util.ActionBarSchedule.HashIdList.Remove(schedule_hash_id);
                    Util.Log("ScheduleSet delete hash id:" + schedule_hash_id);
                }
                else
                {
                    // When the device is already on the schedule, the schedule fields are
                    // overwritten from the item. Otherwise only the device is appended and the
                    // existing timing is kept.
                    bool bDeviceExisted = false;
                    foreach (var item2 in oldSchedule.Info.DeviceList)
                    {
                        if (item2.DeviceID == targetNode.DeviceID)
                        {
                            bDeviceExisted = true;
                            break;
                        }
                    }
                    if (bDeviceExisted == true)
                    {
                        bool isEnabled = item["enabled"].ToString() == "1" ? true : false;
                        oldSchedule.IsChecked = isEnabled;
                        // The flag is true whenever the key exists, even when its value is null.
                        // In that case the earlier time stays.
                        oldSchedule.Info.IsPowerOnChecked = item.ContainsKey("power_on");
                        if(oldSchedule.Info.IsPowerOnChecked)
                        {
                            if (item["power_on"].Type != JTokenType.Null)
                            {
                                oldSchedule.Info.PowerOnTime = Convert.ToDateTime(item["power_on"].ToString());
                            }
                            
                        }

                        oldSchedule.Info.IsPowerOffChecked = item.ContainsKey("power_off");
                        if (oldSchedule.Info.IsPowerOffChecked)
                        {
                            if(item["power_off"].Type != JTokenType.Null)
                            {
                                oldSchedule.Info.PowerOffTime = Convert.ToDateTime(item["power_off"].ToString());
                            }
                        }
                        
                        
                        string freq = item["freq"].ToString();
                        // Capitalises the first letter, so "weekly" becomes "Weekly". An empty
                        // freq makes Substring throw.
                        oldSchedule.Info.Frequency = freq.Substring(0, 1).ToUpper() + freq.Substring(1);

                        if (item["repeat_interval"].Type != JTokenType.Null)
                        {
                            oldSchedule.Info.WeekNum = Convert.ToInt32(item["repeat_interval"]);
                        }
                        
                        if(item["start_date"].Type != JTokenType.Null)
                        {
                            oldSchedule.Info.StartDate = Convert.ToDateTime(item["start_date"].ToString());
                        }
                        
                        if (item["day"].Type != JTokenType.Null)
                        {
                            var days = item["day"].ToArray();
                            // Each day flag is set from whether the day array holds that
                            // three-letter name, so ["mon","fri"] checks only Monday and Friday.
                            oldSchedule.Info.IsSundayChecked = days.Contains("sun");
                            oldSchedule.Info.IsMondayChecked = days.Contains("mon");
                            oldSchedule.Info.IsTuesdayChecked = days.Contains("tue");
                            oldSchedule.Info.IsWednesdayChecked = days.Contains("wed");
                            oldSchedule.Info.IsThursdayChecked = days.Contains("thu");
                            oldSchedule.Info.IsFridayChecked = days.Contains("fri");
                            oldSchedule.Info.IsSaturdayChecked = days.Contains("sat");
                        }

                    }
                    else
                    {
                        oldSchedule.Info.DeviceList.Add(new MainWindow.DeviceInformation
                        {
                            Group = targetNode.groupName,
                            Name = targetNode.DeviceName,
                            SubnetMask = targetNode.subnetMask,
                            DeviceID = targetNode.DeviceID,
                            Power = targetNode.powerStatus,
                            Input = targetNode.inputSource,
                            DefaultGateway = targetNode.defaultGateway,
                            Brand = targetNode.brandName,
                            IP = targetNode.IPAddress,
                            DeviceType = targetNode.deviceType,
                            Model = targetNode.modelName,
                            WakeOnLAN = targetNode.wakeOnLan,
                            MacAddress = targetNode.MacAddress,
                            PDP_SN = targetNode.serialNumber
                        });
                    }
                    // This is logged after both the update and the add branch.
                    Util.Log("ScheduleSet add device:" + targetNode.DeviceID + " to hash id:" + schedule_hash_id + " device list");
                }
            }
            else
            {
                if (bDelete == true)
                {
                    // In this branch the hash id is not in HashIdList, so a matching schedule is
                    // expected to be missing and the delete is then ignored.
                    var delSchedule = Util.ActionBarSchedule.ScheduleList.FirstOrDefault(schedule => schedule.ScheduleHashId == schedule_hash_id);
                    delSchedule?.StopTimer();
                    Util.ActionBarSchedule.ScheduleList.Remove(delSchedule);
                    Util.ActionBarSchedule.HashIdList.Remove(schedule_hash_id);
                    Util.Log("ScheduleSet delete hash id:" + schedule_hash_id);
                }
                else
                {
                    // Builds a new schedule that holds only the target device.
                    var info = new pop.ScheduleInfo();
                    bool isEnabled = item["enabled"].ToString() == "1" ? true : false;
                    // As in the update path, a present key sets the flag even when its value is
                    // null, and the time is then left unset.
                    info.IsPowerOnChecked = item.ContainsKey("power_on");
                    if (info.IsPowerOnChecked)
                    {
                        if (item["power_on"].Type != JTokenType.Null)
                        {
                            info.PowerOnTime = Convert.ToDateTime(item["power_on"].ToString());
                        }                        
                    }

                    info.IsPowerOffChecked = item.ContainsKey("power_off");
                    if (info.IsPowerOffChecked)
                    {
                        if(item["power_off"].Type != JTokenType.Null)
                        {
                            info.PowerOffTime = Convert.ToDateTime(item["power_off"].ToString());
                        }
                    }

                    string freq = item["freq"].ToString();
                    info.Frequency = freq.Substring(0, 1).ToUpper() + freq.Substring(1);
                    if (item["repeat_interval"].Type != JTokenType.Null)
                    {
                        info.WeekNum = Convert.ToInt32(item["repeat_interval"]);
                    }
                    // Unlike the update path, a null start_date is not skipped here. It becomes
                    // DateTime.MinValue.
                    info.StartDate = item["start_date"].Type != JTokenType.Null ? Convert.ToDateTime(item["start_date"].ToString()) : DateTime.MinValue;
                    if (item["day"].Type != JTokenType.Null)
                    {
                        var days = item["day"].ToArray();
                        info.IsSundayChecked = days.Contains("sun");
                        info.IsMondayChecked = days.Contains("mon");
                        info.IsTuesdayChecked = days.Contains("tue");
                        info.IsWednesdayChecked = days.Contains("wed");
                        info.IsThursdayChecked = days.Contains("thu");
                        info.IsFridayChecked = days.Contains("fri");
                        info.IsSaturdayChecked = days.Contains("sat");
                    }

                    info.DeviceList = new System.Collections.Generic.List<MainWindow.DeviceInformation>();
                    info.DeviceList.Add(new MainWindow.DeviceInformation
                    {
                        Group = targetNode.groupName,
                        Name = targetNode.DeviceName,
                        SubnetMask = targetNode.subnetMask,
                        DeviceID = targetNode.DeviceID,
                        Power = targetNode.powerStatus,
                        Input = targetNode.inputSource,
                        DefaultGateway = targetNode.defaultGateway,
                        Brand = targetNode.brandName,
                        IP = targetNode.IPAddress,
                        DeviceType = targetNode.deviceType,
                        Model = targetNode.modelName,
                        WakeOnLAN = targetNode.wakeOnLan,
                        MacAddress = targetNode.MacAddress,
                        PDP_SN = targetNode.serialNumber
                    });

                    Util.Log(string.Format(" ScheduleSet add schedule checked={0} hash id={1}", isEnabled, schedule_hash_id));
                    // IsEnabled is always true for schedules created here. Only IsChecked follows
                    // the item's enabled value.
                    var CaleSchedule = new mdaTool.actionbar.ActionBarSchedule.Schedule
                    {
                        ScheduleHashId = schedule_hash_id,
                        IsEnabled = true,
                        IsChecked = isEnabled,
                        Info = info
                    };
                    Util.ActionBarSchedule.ScheduleList.Add(CaleSchedule);
                    Util.ActionBarSchedule.HashIdList.Add(schedule_hash_id);
                }
            }            
            // Saves the changed lists to settings and then reloads them, so running timers match
            // the new list.
            Util.ActionBarSchedule.UpdateScheduleSettings();
            Util.ActionBarSchedule.ReLoadSetting(false);
        }

        /// <summary>
        /// Reads every schedule slot of a monitor and returns one JSON object per slot. Slots are
        /// numbered from 1 to ScheduleItemCount.
        /// </summary>
        private async Task<JArray> GetDailySchedules(MDATreeNode node)
        {
            var schedules = new JArray();

            var dailySchedule = new actionbar.ActionBarDailySchedule(node.DeviceName, node.modelName, node.IPAddress);
            // Pre-fills the list with default objects so that slot no can be reached as
            // ScheduleList[no - 1]. A slot whose read returns nothing keeps these defaults.
            for (int i = 0; i < dailySchedule.ScheduleItemCount; i++)
            {
                var schedule = new actionbar.DailyScheduleInfo();
                dailySchedule.InitializeDailyObject(schedule);
                dailySchedule.ScheduleList.Add(schedule);
            }

            int no = 1;
            while (no <= dailySchedule.ScheduleItemCount)
            {
                // The decimal text of no is parsed as hexadecimal. Slots 1 to 9 keep their value,
                // while slot 10 turns into 0x10, which is 16.
                byte[] result = await MdaCommand.Instance.GetRTCSchedule(node.modelName, Convert.ToByte(no.ToString(), 16), node.IPAddress);

                if (result != null && result.Length > 0)
                {
                    dailySchedule.UpdateScheduleInfoObj(result, dailySchedule.ScheduleList[no - 1]);
                }

                string frequency = dailySchedule.ScheduleList[no - 1].Frequence;
                string days = string.Empty;

                JArray repeatDays = new JArray { };

                // Maps the stored frequency to a freq label and a day list. "n/a" leaves the list
                // empty, and the value is later written as null.
                switch (frequency)
                {
                    case "EveryDay":
                        days = "everyday";
                        // JArray.Add spreads a string array, so each day name becomes its own
                        // element and the result is a flat list.
                        repeatDays.Add(new string[] { "sun", "mon", "tue", "wed", "thu", "fri", "sat" });
                        break;

                    case "Weekday":
                        days = "weekday";
                        repeatDays.Add(new string[] { "mon", "tue", "wed", "thu", "fri" });
                        break;

                    case "Weekend":
                        days = "weekend";
                        repeatDays.Add(new string[] { "sun", "sat" });
                        break;

                    case "n/a":
                        days = "n/a";
                        break;

                    default:
                        days = "custom";
                        // Any other value is read as a slash-separated day list, so "Mon/Wed"
                        // gives freq "custom" and days ["mon","wed"].
                        string[] repeatDays2 = frequency.Split('/');

                        foreach (String d in repeatDays2)
                        {
                            string day = d.ToLower();
                            repeatDays.Add(new string[] { day });
                        }
                        break;

                }

                // Fields stored as "n/a" become JSON null, and enabled becomes 1 or 0, matching
                // the fields that ScheduleSetToMonitor reads.
                var schedule = new JObject
                {
                    { "enabled", dailySchedule.ScheduleList[no-1].IsEnable? 1:0 },
                    { "sequence_number", no },
                    { "power_on", dailySchedule.ScheduleList[no - 1].PowerOn == "n/a" ? null : dailySchedule.ScheduleList[no-1].PowerOn},
                    { "power_off", dailySchedule.ScheduleList[no - 1].PowerOff == "n/a"?null:dailySchedule.ScheduleList[no-1].PowerOff},
                    { "input_source", dailySchedule.ScheduleList[no - 1].InputSource == "n/a"? null:dailySchedule.ScheduleList[no-1].InputSource},
                    { "freq", days != "n/a" ? days : null },
                    { "day", days !="n/a" ? repeatDays : null }
                };
                schedules.Add(schedule);
                no++;
            }
            return schedules;
        }
    }
}
