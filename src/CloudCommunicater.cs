// Agent-mode link to the cloud: REST calls and the MQTT connection (shadow and custom topics).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace mdaTool
{
    public class CloudCommunicater
    {
        public Task GetLinkInfo()
        {
            throw new NotImplementedException("issue 7");
        }

        public Task GetMQTTInfo()
        {
            throw new NotImplementedException("issue 7");
        }

        public Task<bool> RegistDevices(List<MDATreeNode> nodes, string countryCode)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task<bool> StartMqttListen(Action<string, string> onMessage, IEnumerable<MDATreeNode> nodes, bool reconnect)
        {
            throw new NotImplementedException("issue 7");
        }

        public void SubscribeDevice(Action<string, string> onMessage, IEnumerable<MDATreeNode> nodes)
        {
            throw new NotImplementedException("issue 7");
        }

        public void UnSubscribeTopics()
        {
            throw new NotImplementedException("issue 7");
        }

        public void StopMQTTListen()
        {
            throw new NotImplementedException("issue 7");
        }

        public bool isMqttClosed()
        {
            throw new NotImplementedException("issue 7");
        }

        public bool isMqttConnected()
        {
            throw new NotImplementedException("issue 7");
        }

        public void MqttPublish(string topic, string payload = "")
        {
            throw new NotImplementedException("issue 7");
        }

        public void DeleteCertFiles()
        {
            throw new NotImplementedException("issue 7");
        }

        public void DeleteCZF()
        {
            throw new NotImplementedException("issue 7");
        }

        public Task<JObject> PinCodeAPI()
        {
            throw new NotImplementedException("issue 7");
        }

        public Task<JObject> GetDevicesAPI()
        {
            throw new NotImplementedException("issue 7");
        }

        public Task<JObject> CheckFirmware(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task<JObject> QueryForInstalledApp(string deviceUId)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task<JObject> QueryForFWUpdateList()
        {
            throw new NotImplementedException("issue 7");
        }

        public Task<JObject> QueryForControlConfigList()
        {
            throw new NotImplementedException("issue 7");
        }

        public Task<JObject> QueryForSchedulingSetList()
        {
            throw new NotImplementedException("issue 7");
        }

        public Task<JObject> QueryForWallpaperSet()
        {
            throw new NotImplementedException("issue 7");
        }

        public Task<JObject> UploadUrlAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task AgentInfoUpdateAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task InfoUpdateAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task ClientAPPVersionAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task AppUpdateAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task AppSyncAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task AppScheduleAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task AppProgressUpdateAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task FwProgressUpdateAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task ControlProgressUpdateAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task SchedulingProgressUpdateAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task WallpaperProgressUpdateAPI(JObject request)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
