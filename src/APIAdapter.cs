using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace mdaTool
{
    /// <summary>
    /// Reads cloud MQTT topics and builds the shadow documents the agent publishes.
    /// </summary>
    public class APIAdapter
    {
        public class TopicInfomation
        {
            public string DeviceUId { get; set; }
            public string DeviceType { get; set; }
            public string Operation { get; set; }
            public string Action { get; set; }
        }

        private readonly string _topic;

        private readonly List<MDATreeNode> _nodes;

        public APIAdapter()
        {
        }

        public APIAdapter(string topic, string payload, List<MDATreeNode> nodes)
        {
            _topic = topic;
            _nodes = nodes;
        }

        /// <summary>
        /// "$aws/things/zallaro-{dms}-{uid}/shadow/{get|update}/{accepted}" gives the shadow's
        /// operation; "zallaro/{dms}/companyid{cid}/device/{uid}/{operation}/{action}" a command.
        /// </summary>
        public TopicInfomation getTopicInformation()
        {
            string[] parts = _topic.Split('/');
            var info = new TopicInfomation();
            if (parts[0] == "$aws")
            {
                info.DeviceUId = parts[2].Substring(("zallaro-" + ConfigSetting.Default.DmsAgentEnvSetting + "-").Length);
                info.Operation = parts[4];
                info.Action = parts.Length > 5 ? parts[5] : "";
            }
            else
            {
                info.DeviceUId = parts[parts.Length - 3];
                info.Operation = parts[parts.Length - 2];
                info.Action = parts[parts.Length - 1];
            }
            info.DeviceType = _nodes?.FirstOrDefault(node => node.UniqueId == info.DeviceUId)?.deviceType;
            return info;
        }

        /// <summary>
        /// The last values read from the device, under the cloud's item names (the payload names of
        /// MdaCommand's command tables); power and mute as "1"/"0".
        /// </summary>
        public JObject ReportDeviceStatus(MDATreeNode node)
        {
            bool isProjector = Util.IsProjector(node.deviceType);
            var reported = new JObject
            {
                { "power", node.powerStatus == "On" ? "1" : "0" },
                { "volume", node.volume },
                { "audio_mute", node.muteMode == "On" ? "1" : "0" },
                { isProjector ? "input_source_projector" : "input_source", node.inputSource },
                { "picture_mode", node.pictureMode },
                { "brightness", node.brightness },
                { "sys_fw_ver", node.DeviceVersion },
                { "ip_addr", node.IPAddress }
            };
            if (isProjector)
            {
                reported.Add("light_usage", node.lightUsage);
                reported.Add("light2_usage", node.light2Usage);
                reported.Add("filter_usage", node.filterUsage);
            }
            else
            {
                reported.Add("device_runtime", node.DeviceRuntime);
            }
            return new JObject { { "state", new JObject { { "reported", reported } } } };
        }

        /// <summary>
        /// Control payload for clients up to version 205000000, which read a desired shadow state.
        /// </summary>
        public JObject SetStatusRequest(string item, string value)
        {
            return new JObject { { "state", new JObject { { "desired", new JObject { { item, value } } } } } };
        }

        /// <summary>
        /// Ack of a desired flag: the flag is cleared in the shadow.
        /// </summary>
        public JObject SetInstallationRequest(string key)
        {
            return new JObject { { "state", new JObject { { "desired", new JObject { { key, null } } } } } };
        }
    }
}
