/*
 * Drives the agent's cloud link against a FakeCloud: each online test points the agent at a fresh
 * fake through Cloud, calls CloudCommunicater, then checks the requests and publishes the fake
 * recorded. Each of these tests calls GetLinkInfo first, because link-info's api_url is the base
 * the later REST calls use. The last two tests build APIAdapter and JsonFactory documents with no
 * cloud at all. Every id checked comes from the MAC fixed in the static constructor.
 */
using System.IO;
using System.Reflection;
using System.IO.Compression;
using mdaTool;
using MQTTnet.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace mdaTool.Tests
{
    /// <summary>
    /// The agent's cloud link (CloudCommunicater, APIAdapter, JsonFactory) against a FakeCloud. The
    /// tests of this class change ConfigSetting and so run one after another.
    /// </summary>
    public class AgentCloudTests
    {
        /// <summary>
        /// "agent_" plus the MAC set in the static constructor without colons: 00:11:22:33:44:55
        /// gives 001122334455.
        /// </summary>
        private const string Agent = "agent_001122334455";

        /// <summary>
        /// If the private field is renamed, GetField returns null and SetValue throws, failing the
        /// type initializer and so every test here.
        /// </summary>
        static AgentCloudTests()
        {
            // WMI is not on Linux: this machine's MAC, which the agent id is built from, is given.
            typeof(Util).GetField("macAddress", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "00:11:22:33:44:55");
        }

        /// <summary>
        /// The reply function gets the request path and JSON body and returns the reply; the caller
        /// disposes the fake.
        /// </summary>
        private static FakeCloud Cloud(Func<string, JObject, JObject> reply)
        {
            var cloud = new FakeCloud(reply);
            ConfigSetting.Default["DmsAgentServerSetting"] = cloud.Url;
            return cloud;
        }

        /// <summary>
        /// Its serial number is its unique id: registration sends PDX0001 and its shadow topic is
        /// named after it.
        /// </summary>
        private static readonly MDATreeNode Projector = new MDATreeNode { deviceType = "projector", serialNumber = "PDX0001", DeviceName = "P1", IPAddress = "127.0.0.1", powerStatus = "On", muteMode = "Off", inputSource = "HDMI1", lightUsage = "120" };

        /// <summary>
        /// With no serial number, its id is MacRJ45 without colons, AABBCCDDEE01.
        /// </summary>
        private static readonly MDATreeNode Monitor = new MDATreeNode { deviceType = "monitor", MacRJ45 = "AA:BB:CC:DD:EE:01", DeviceName = "M1" };

        [Fact]
        public async Task RestCallsGoToTheLinkedAddressAndAnswerTheParsedReply()
        {
            // Declared first so the reply lambda can read cloud.Url; the lambda only runs once a
            // request arrives, after the assignment.
            FakeCloud cloud = null;
            cloud = Cloud((path, body) => path switch
            {
                "/agent/link-info" => new JObject { { "api_url", cloud.Url + "/v1" } },
                "/v1/agent/pincode" => new JObject { { "pincode", "4711" } },
                "/v1/agent/devices" => new JObject { { "devices", new JArray("PDX0001") } },
                "/v1/agent/register" => new JObject { { "result_code", body["country_code"].ToString() == "DE" ? "200" : "400" } },
                "/country-code" => new JObject { { "country_code", "DE" } },
                "/v1/agent/fw-update" => null,
                _ => new JObject { { "result_code", "200" } }
            });
            using (cloud)
            {
                var communicater = new CloudCommunicater();
                await communicater.GetLinkInfo();
                Assert.Equal("4711", (await communicater.PinCodeAPI())["pincode"].ToString());
                Assert.Equal("PDX0001", (await communicater.GetDevicesAPI())["devices"][0].ToString());
                Assert.Null(await communicater.QueryForFWUpdateList());

                string country = await WebServerService.GetCountryCode();
                var wps = new MDATreeNode { deviceType = "wps", MacRJ45 = "AA:BB:CC:DD:EE:02" };
                // The register body checked below holds two ids for these three nodes, so the wps
                // node is not sent.
                Assert.True(await communicater.RegistDevices(new List<MDATreeNode> { Projector, Monitor, wps }, country));
                Assert.False(await communicater.RegistDevices(new List<MDATreeNode> { Projector }, "XX"));
                // First takes the three-node request; the refused call with XX comes later.
                JObject register = cloud.Requests.First(r => r.Path == "/v1/agent/register").Body;
                Assert.Equal(Agent, register["local_agent_unique_id"].ToString());
                Assert.Equal(new[] { "PDX0001", "AABBCCDDEE01" }, register["devices"].Select(d => d["unique_id"].ToString()));

                await communicater.FwProgressUpdateAPI(new JObject { { "status", 1 } });
                Assert.Equal(1, (int)cloud.Requests.Last().Body["status"]);
                Assert.Equal("/v1/device/fw/progress", cloud.Requests.Last().Path);
            }
        }

        [Fact]
        public async Task MqttInfoKeepsTheCertificateFilesUntilTheyAreDeleted()
        {
            var bytes = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed; disposing
            // writes the zip's central directory, without which ToArray would not give a complete
            // archive.
            using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
                zip.CreateEntry("certificate.pem.crt");
            FakeCloud cloud = null;
            // Every route answers the same object: link-info's api_url points back at the fake and
            // certificates carries the zip as base64.
            cloud = Cloud((path, body) => new JObject { { "api_url", cloud.Url }, { "host", "127.0.0.1" }, { "port", 1 }, { "certificates", Convert.ToBase64String(bytes.ToArray()) } });
            using (cloud)
            {
                var communicater = new CloudCommunicater();
                await communicater.GetLinkInfo();
                await communicater.GetMQTTInfo();
                Assert.True(File.Exists(Util.MdaFolderPath + "cert.czf"));
                Assert.True(File.Exists(Path.Combine(Util.MdaFolderPath + "cert\\", "certificate.pem.crt")));
                communicater.DeleteCertFiles();
                communicater.DeleteCZF();
                Assert.False(Directory.Exists(Util.MdaFolderPath + "cert\\"));
                Assert.False(File.Exists(Util.MdaFolderPath + "cert.czf"));
            }
        }

        [Fact]
        public async Task MqttListensPublishesAcksAndHandsCommandsToTheCallback()
        {
            var received = new List<(string Topic, string Payload)>();
            FakeCloud cloud = null;
            cloud = Cloud((path, body) => new JObject { { "api_url", cloud.Url }, { "host", "127.0.0.1" }, { "port", cloud.MqttPort } });
            using (cloud)
            {
                var communicater = new CloudCommunicater();
                await communicater.GetLinkInfo();
                await communicater.GetMQTTInfo();
                // The callback may run on another thread than the test, so adds to received are
                // locked.
                Assert.True(await communicater.StartMqttListen((topic, payload) => { lock (received) received.Add((topic, payload)); }, null, false));
                Assert.True(communicater.isMqttConnected());

                string agentGet = "$aws/things/zallaro-dms-" + Agent + "/shadow/get/accepted";
                await cloud.Send(agentGet, "{\"state\":{\"desired\":{\"fw_upgrade\":\"1\"}}}");
                await FakeCloud.Until(() => received.Count == 1);
                Assert.Equal(agentGet, received[0].Topic);
                // The assertion reads the last publish the fake recorded, so it holds only while
                // the shadow/update publish waited for below is the latest one.
                communicater.MqttPublish(agentGet, new APIAdapter().SetInstallationRequest("fw_upgrade").ToString());
                await FakeCloud.Until(() => cloud.Published.Any(p => p.Topic == "$aws/things/zallaro-dms-" + Agent + "/shadow/update"));
                Assert.Equal(JTokenType.Null, JObject.Parse(cloud.Published.Last().Payload)["state"]["desired"]["fw_upgrade"].Type);

                // Subscribing the projector shows up as a publish on the get topic named by its
                // serial number.
                communicater.SubscribeDevice((topic, payload) => { lock (received) received.Add((topic, payload)); }, new[] { Projector });
                await FakeCloud.Until(() => cloud.Published.Any(p => p.Topic == "$aws/things/zallaro-dms-PDX0001/shadow/get"));
                await cloud.Send("zallaro/dms/companyid7/device/PDX0001/direct-command/set", "{\"command\":\"*pow=?#\"}");
                await cloud.Send("zallaro/dms/companyid7/device/all/status/isDeleted", "{}");
                // Three callbacks mean both sends arrived; the test reads them as received[1] and
                // received[2] in sending order.
                await FakeCloud.Until(() => received.Count == 3);
                // The topic .../device/PDX0001/direct-command/set gives DeviceUId PDX0001,
                // Operation direct-command and Action set; DeviceType projector can only come from
                // the node with that serial in the list.
                APIAdapter.TopicInfomation info = new APIAdapter(received[1].Topic, received[1].Payload, new List<MDATreeNode> { Projector }).getTopicInformation();
                Assert.Equal(("PDX0001", "projector", "direct-command", "set"), (info.DeviceUId, info.DeviceType, info.Operation, info.Action));
                Assert.Equal("all", new APIAdapter(received[2].Topic, "", null).getTopicInformation().DeviceUId);

                // An answered "get" is dropped: a second reply no longer arrives.
                communicater.UnSubscribeTopics();
                // Gives the unsubscribe time to reach the broker before the next sends.
                await Task.Delay(300);
                await cloud.Send(agentGet, "{}");
                await cloud.Send("$aws/things/zallaro-dms-" + Agent + "/shadow/update/accepted", "{}");
                // The get reply is sent first, so if it were still delivered it would be
                // received[3]; finding update/accepted there shows it was dropped.
                await FakeCloud.Until(() => received.Count == 4);
                Assert.EndsWith("/shadow/update/accepted", received[3].Topic);

                Assert.False(communicater.isMqttClosed());
                // Stopping the broker is what makes the client report closed; StopMQTTListen then
                // leaves it disconnected.
                await cloud.Mqtt.StopAsync();
                await FakeCloud.Until(() => communicater.isMqttClosed());
                communicater.StopMQTTListen();
                Assert.False(communicater.isMqttConnected());
            }
        }

        [Fact]
        public void AdapterReadsShadowTopicsAndBuildsStatusDocuments()
        {
            APIAdapter.TopicInfomation info = new APIAdapter("$aws/things/zallaro-dms-" + Agent + "/shadow/update/accepted", "{}", new List<MDATreeNode> { Projector }).getTopicInformation();
            // The agent's own topic gives its id as DeviceUId and a null DeviceType.
            Assert.Equal((Agent, null, "update"), (info.DeviceUId, info.DeviceType, info.Operation));

            JObject reported = (JObject)new APIAdapter().ReportDeviceStatus(Projector)["state"]["reported"];
            // powerStatus On and muteMode Off become "1" and "0"; input source and light usage
            // pass through unchanged.
            Assert.Equal(("1", "0", "HDMI1", "120"), (reported["power"].ToString(), reported["audio_mute"].ToString(), reported["input_source_projector"].ToString(), reported["light_usage"].ToString()));
            Assert.Equal("1", new APIAdapter().SetStatusRequest("power", "1")["state"]["desired"]["power"].ToString());
        }

        [Fact]
        public void FactoryBodiesCarryTheIdsAndFieldsTheCloudReads()
        {
            var factory = new JsonFactory();
            var item = new JObject { { "unique_id", "PDX0001" }, { "version", "V1.2" }, { "fw_progress_id", "f1" }, { "type", "3" } };
            JObject progress = factory.fw_progress(item, 2);
            // Agent id comes from the MAC, device id from unique_id, status is the number passed
            // (2), and percentage starts at "0".
            Assert.Equal((Agent, "PDX0001", "f1", 2, "0"), (progress["local_agent_unique_id"].ToString(), progress["device_unique_id"].ToString(), progress["fw_progress_id"].ToString(), (int)progress["status"], progress["percentage"].ToString()));
            JObject update = factory.fm_update(item, new JObject { { "download_path", "/cache/" }, { "md5", "ab" } }, 42);
            // version becomes fw_version, download_path and md5 come from the second object, and
            // size is the number passed, 42.
            Assert.Equal(("3", "f1", "V1.2", "/cache/", "ab", "42"), (update["type"].ToString(), update["fw_progress_id"].ToString(), update["fw_version"].ToString(), update["download_path"].ToString(), update["md5"].ToString(), update["size"].ToString()));

            JObject info = factory.InfoUpdateToCloud("AABBCCDDEE01", "N/A", "2024-01-02 03:04:05", new JObject { { "sys_fw_ver", "V9" }, { "version", "205030100" } }, null, 1);
            Assert.Equal(("AABBCCDDEE01", "V9", "205030100", JTokenType.Null, 1), (info["device_unique_id"].ToString(), info["sys_fw_ver"].ToString(), info["version"].ToString(), info["architecture"].Type, (int)info["edla_flag"]));
            JObject appProgress = factory.AppProgressUpdateToCloud(new JObject { { "unique_id", "AABBCCDDEE01" }, { "progresses", new JArray(factory.JProgress("a1", 0, 1, 3)) } });
            // JProgress("a1", 0, 1, 3) gives app_progress_id a1 and status 3.
            Assert.Equal(("AABBCCDDEE01", "a1", 3), (appProgress["device_unique_id"].ToString(), appProgress["progresses"][0]["app_progress_id"].ToString(), (int)appProgress["progresses"][0]["status"]));
            // The device id is mac_address without colons: AA:BB:CC:DD:EE:01 gives AABBCCDDEE01.
            Assert.Equal("AABBCCDDEE01", factory.FmUpdateToCloud(new JObject { { "mac_address", "AA:BB:CC:DD:EE:01" } })["device_unique_id"].ToString());

            Assert.IsType<JArray>(factory.Schedule()["projectors"]);
            JObject scheduling = factory.SchedulingProgressToCloud(3, new JArray(new JObject { { "status", 1 } }));
            Assert.Equal((3, 1), ((int)scheduling["device_type"], (int)scheduling["progress_update"][0]["status"]));
            Assert.Equal("l1", factory.ControlProgressToCloud("PDX0001", new JArray("l1"))["control_result"][0].ToString());
        }
    }
}
