using System;
using System.IO;
using Newtonsoft.Json.Linq;
using mdaTool.actionbar;

namespace mdaTool
{
    /// <summary>
    /// Builds the JSON bodies the agent sends to the cloud and to device clients.
    /// Reports to the cloud carry the agent's id and the device's id; a report of a client message
    /// forwards every field of the message.
    /// </summary>
    public class JsonFactory
    {
        private static JObject AgentObject()
        {
            return new JObject { { JsonConfig.LOCAL_AGENT_UNIQUE_ID, Util.LocalAgentID() } };
        }

        private static JObject ToCloud(JObject message, string deviceUId)
        {
            JObject body = (JObject)message.DeepClone();
            body[JsonConfig.LOCAL_AGENT_UNIQUE_ID] = Util.LocalAgentID();
            body[JsonConfig.DEVICE_UNIQUE_ID] = deviceUId.Replace(":", "");
            return body;
        }

        public JObject WallpaperToCloud(JObject message)
        {
            return ToCloud(message, message[JsonConfig.MAC_ADDRESS].ToString());
        }

        public JObject MonitorScheduleToCloud()
        {
            JObject body = AgentObject();
            body.Add(JsonConfig.MONITORS, new JArray());
            return body;
        }

        public JObject ScheduleToCloud(JObject message)
        {
            return new JObject
            {
                { JsonConfig.DEVICE_UNIQUE_ID, message[JsonConfig.MAC_ADDRESS].ToString().Replace(":", "") },
                { JsonConfig.SCHEDULES, message[JsonConfig.SCHEDULES] }
            };
        }

        public JObject APPVersionToCloud(string uniqueId, JObject message)
        {
            return ToCloud(message, uniqueId);
        }

        public JObject InfoUpdateToCloud(string uniqueId, string serialNumber, string updated, JObject message, string[] architecture, int edlaFlag)
        {
            JObject body = ToCloud(message, uniqueId);
            body[JsonConfig.SERIAL] = serialNumber;
            body[JsonConfig.CURRENT_DATETIME] = updated;
            body[JsonConfig.ARCHITECTURE] = architecture == null ? null : new JArray(architecture);
            body[JsonConfig.EDLA_FLAG] = edlaFlag;
            return body;
        }

        public JObject AgentInfoUpdateToCloud(string otaVersion, string countryCode)
        {
            JObject body = AgentObject();
            body.Add(JsonConfig.NAME, Environment.MachineName);
            body.Add(JsonConfig.VERSION, otaVersion);
            body.Add(JsonConfig.COUNTRY_CODE, countryCode);
            return body;
        }

        public JObject AppUpdateToCloud(JObject message)
        {
            return ToCloud(message, message[JsonConfig.MAC_ADDRESS].ToString());
        }

        public JObject FmUpdateToCloud(JObject message)
        {
            return ToCloud(message, message[JsonConfig.MAC_ADDRESS].ToString());
        }

        /// <summary>
        /// The message is {unique_id, progresses:[JProgress…]}, from a client or from the agent.
        /// </summary>
        public JObject AppProgressUpdateToCloud(JObject message)
        {
            return ToCloud(message, message[JsonConfig.UNIQUE_ID].ToString());
        }

        public JObject Schedule()
        {
            JObject body = MonitorScheduleToCloud();
            body.Add(JsonConfig.PROJECTORS, new JArray());
            return body;
        }

        /// <summary>
        /// The form LANCommunicater.ScheduleSetToProjector reads back.
        /// </summary>
        public JObject ProjectorSchedule(ActionBarSchedule.Schedule schedule, JArray days, JArray devices)
        {
            pop.ScheduleInfo info = schedule.Info;
            return new JObject
            {
                { JsonConfig.SCHEDULE_HASH_ID, schedule.ScheduleHashId },
                { JsonConfig.DEVICES, devices },
                { JsonConfig.ENABLE, schedule.IsChecked ? 1 : 0 },
                { JsonConfig.POWER_ON, info.IsPowerOnChecked ? info.PowerOnTime.ToString("HH:mm") : null },
                { JsonConfig.POWER_OFF, info.IsPowerOffChecked ? info.PowerOffTime.ToString("HH:mm") : null },
                { JsonConfig.FREQ, info.Frequency?.ToLower() },
                { JsonConfig.DAY, days },
                { JsonConfig.REPEAT_INTERVAL, info.WeekNum },
                { JsonConfig.START_DATE, info.StartDate.ToString("yyyy-MM-dd") }
            };
        }

        public JObject ControlProgressToCloud(string deviceUId, JArray results)
        {
            JObject body = AgentObject();
            body.Add(JsonConfig.DEVICE_UNIQUE_ID, deviceUId);
            body.Add(JsonConfig.CONTROL_RESULT, results);
            return body;
        }

        /// <summary>
        /// Client payload of "set_wallpaper": the cloud's wallpaper item and this PC's address.
        /// </summary>
        public JObject set_wallpaper(JObject item)
        {
            JObject payload = (JObject)item.DeepClone();
            payload[JsonConfig.IP] = Util.LocalIP;
            return payload;
        }

        public JObject fw_progress(JObject item, int status)
        {
            JObject body = AgentObject();
            body.Add(JsonConfig.DEVICE_UNIQUE_ID, item[JsonConfig.UNIQUE_ID]);
            body.Add(JsonConfig.FW_PROGRESS_ID, item[JsonConfig.FW_PROGRESS_ID]);
            body.Add(JsonConfig.VERSION, item[JsonConfig.VERSION]);
            body.Add(JsonConfig.STATUS, status);
            body.Add(JsonConfig.PERCENTAGE, "0");
            return body;
        }

        public JObject checkFirmware(string macAddress, MDATreeNode node)
        {
            return new JObject
            {
                { JsonConfig.MAC_ADDRESS, macAddress },
                { JsonConfig.MODEL, node.modelName },
                { JsonConfig.PANEL, node.Panel },
                { JsonConfig.VERSION, node.DeviceVersion }
            };
        }

        /// <summary>
        /// Client payload of "fm_update", like the local update's (FWSchedule) plus the cloud's ids.
        /// </summary>
        public JObject fm_update(JObject item, JObject checkFirmware, long size)
        {
            return new JObject
            {
                { JsonConfig.TYPE, item[JsonConfig.TYPE] },
                { JsonConfig.FW_PROGRESS_ID, item[JsonConfig.FW_PROGRESS_ID] },
                { JsonConfig.FW_VERSION, item[JsonConfig.VERSION] },
                { JsonConfig.DOWNLOAD_PATH, checkFirmware[JsonConfig.DOWNLOAD_PATH] },
                { JsonConfig.MD5, checkFirmware[JsonConfig.MD5] },
                { JsonConfig.IP, Util.LocalIP },
                { JsonConfig.SIZE, size.ToString() }
            };
        }

        public JObject appProgress(JObject info)
        {
            return new JObject
            {
                { JsonConfig.APP_PROGRESS_ID, info[JsonConfig.APP_PROGRESS_ID] },
                { JsonConfig.APP_NAME, info[JsonConfig.APP_NAME] },
                { JsonConfig.VERSION_CODE, info[JsonConfig.VERSION_CODE] },
                { JsonConfig.OPERATION_TYPE, info[JsonConfig.OPERATION_TYPE] },
                { JsonConfig.PERCENTAGE, 0 }
            };
        }

        public JObject JProgress(string appProgressId, int percentage, int operationType, int status)
        {
            return new JObject
            {
                { JsonConfig.APP_PROGRESS_ID, appProgressId },
                { JsonConfig.PERCENTAGE, percentage },
                { JsonConfig.OPERATION_TYPE, operationType },
                { JsonConfig.STATUS, status }
            };
        }

        public JObject GetUploadUrl(JObject request, string zipPath, string size, string md5)
        {
            request[JsonConfig.LOCAL_AGENT_UNIQUE_ID] = Util.LocalAgentID();
            request[JsonConfig.LOG_FILE] = Path.GetFileName(zipPath);
            request[JsonConfig.SIZE] = size;
            request[JsonConfig.MD5] = md5;
            request[JsonConfig.CONTENT_TYPE] = "application/zip";
            return request;
        }

        public JObject SchedulingProgressToCloud(int deviceType, JArray results)
        {
            JObject body = AgentObject();
            body.Add(JsonConfig.DEVICE_TYPE, deviceType);
            body.Add(JsonConfig.PROGRESS_UPDATE, results);
            return body;
        }
    }
}
