// Builds the JSON bodies the agent sends to the cloud and to device clients.
using System;
using Newtonsoft.Json.Linq;
using mdaTool.actionbar;

namespace mdaTool
{
    public class JsonFactory
    {
        public JObject WallpaperToCloud(JObject message)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject MonitorScheduleToCloud()
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject ScheduleToCloud(JObject message)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject APPVersionToCloud(string uniqueId, JObject message)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject InfoUpdateToCloud(string uniqueId, string serialNumber, string updated, JObject message, string[] architecture, int edlaFlag)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject AgentInfoUpdateToCloud(string otaVersion, string countryCode)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject AppUpdateToCloud(JObject message)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject FmUpdateToCloud(JObject message)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject AppProgressUpdateToCloud(JObject message)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject Schedule()
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject ProjectorSchedule(ActionBarSchedule.Schedule schedule, JArray days, JArray devices)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject ControlProgressToCloud(string deviceUId, JArray results)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject set_wallpaper(JObject item)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject fw_progress(JObject item, int status)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject checkFirmware(string macAddress, MDATreeNode node)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject fm_update(JObject item, JObject checkFirmware, long size)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject appProgress(JObject info)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject JProgress(string appProgressId, int percentage, int operationType, int status)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject GetUploadUrl(JObject request, string zipPath, string size, string md5)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject SchedulingProgressToCloud(int deviceType, JArray results)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
