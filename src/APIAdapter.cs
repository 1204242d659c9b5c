// Reads cloud MQTT topics and builds the shadow documents the agent publishes.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace mdaTool
{
    public class APIAdapter
    {
        public class TopicInfomation
        {
            public string DeviceUId { get; set; }
            public string DeviceType { get; set; }
            public string Operation { get; set; }
            public string Action { get; set; }
        }

        public APIAdapter()
        {
        }

        public APIAdapter(string topic, string payload, List<MDATreeNode> nodes)
        {
            throw new NotImplementedException("issue 7");
        }

        public TopicInfomation getTopicInformation()
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject ReportDeviceStatus(MDATreeNode node)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject SetStatusRequest(string item, string value)
        {
            throw new NotImplementedException("issue 7");
        }

        public JObject SetInstallationRequest(string key)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
