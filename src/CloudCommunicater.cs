/*
 * Carries the agent's traffic with the cloud: JSON POSTs through one shared HttpClient, and one
 * MQTT client for the device shadows and the command topics. The call order is GetLinkInfo, then
 * GetMQTTInfo, then StartMqttListen, and then SubscribeDevice for the devices. GetLinkInfo sets
 * the REST base, and GetMQTTInfo stores the broker address and the certificate files that
 * StartMqttListen reads. Incoming messages are passed to one callback, and the "get" replies are
 * noted so that UnSubscribeTopics can drop them later. Most MQTT actions run in the background
 * through Run, so their failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using Newtonsoft.Json.Linq;

namespace mdaTool
{
    /// <summary>
    /// Agent-mode link to the cloud: REST calls and the MQTT connection (shadow and custom topics).
    /// The REST paths, the MQTT-info reply and the topic suffixes below are this program's own choice
    /// (the README lists them); the thing names and the custom command topics follow agentmode.xaml.cs.
    /// Every REST call is a JSON POST; a call that fails answers null (reports are not retried).
    /// GetLinkInfo asks the server of ConfigSetting.DmsAgentServerSetting for the REST address of
    /// the environment; until then that server is used, so a CheckFirmware needs no link first.
    /// </summary>
    public class CloudCommunicater
    {
        /// <summary>
        /// These paths are appended to ApiUrl, except this one, which always goes to
        /// DmsAgentServerSetting because it is the call that finds ApiUrl.
        /// </summary>
        private const string LinkInfoPath = "/agent/link-info";
        private const string MqttInfoPath = "/agent/mqtt-info";
        private const string RegistDevicesPath = "/agent/register";
        private const string PinCodePath = "/agent/pincode";
        private const string DevicesPath = "/agent/devices";
        private const string CheckFirmwarePath = "/firmware/check";
        private const string InstalledAppPath = "/agent/installation";
        private const string FWUpdateListPath = "/agent/fw-update";
        private const string ControlConfigListPath = "/agent/control-configs";
        private const string SchedulingSetListPath = "/agent/scheduling-set";
        private const string WallpaperSetPath = "/agent/wallpaper-set";
        private const string UploadUrlPath = "/agent/upload-url";
        private const string AgentInfoUpdatePath = "/agent/info";
        private const string InfoUpdatePath = "/device/info";
        private const string ClientAPPVersionPath = "/device/client-version";
        private const string AppUpdatePath = "/device/app/update";
        private const string AppSyncPath = "/device/app/sync";
        private const string AppSchedulePath = "/device/schedule/sync";
        private const string AppProgressUpdatePath = "/device/app/progress";
        private const string FwProgressUpdatePath = "/device/fw/progress";
        private const string ControlProgressUpdatePath = "/device/control/progress";
        private const string SchedulingProgressUpdatePath = "/device/scheduling/progress";
        private const string WallpaperProgressUpdatePath = "/device/wallpaper/progress";

        // Shadow replies the agent listens to; "get" ones are dropped once answered.
        private const string GetAccepted = "/shadow/get/accepted";

        // Client certificate files: the zip the cloud sends (CZF) and what is extracted from it.
        private const string CertFile = "certificate.pem.crt";
        private const string KeyFile = "private.pem.key";
        private static string CzfPath { get { return Util.MdaFolderPath + "cert.czf"; } }
        private static string CertFolder { get { return Util.MdaFolderPath + "cert\\"; } }

        /// <summary>
        /// One client is shared by every instance. A call longer than 30 s throws, and Post turns
        /// that into null.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// This is static, so the address found by one instance's GetLinkInfo serves every
        /// instance. It stays null until GetLinkInfo has run.
        /// </summary>
        private static string _apiUrl;

        /// <summary>
        /// This is the environment part of the thing names and custom topics. It is read once, when
        /// the object is created.
        /// </summary>
        private readonly string _dms = ConfigSetting.Default.DmsAgentEnvSetting;

        /// <summary>
        /// Holds the topics of "get/accepted" messages received so far. The MQTT receive thread
        /// adds to it and UnSubscribeTopics empties it, which is why both sides lock it.
        /// </summary>
        private readonly HashSet<string> _answeredGets = new HashSet<string>();

        private IMqttClient _mqttClient;

        private Action<string, string> _onMessage;

        /// <summary>
        /// Captured by StartMqttListen. Incoming messages are posted to it.
        /// </summary>
        private SynchronizationContext _context;

        /// <summary>
        /// Set only by the Disconnected handler and reset by StartMqttListen.
        /// </summary>
        private bool _isClosed;

        private string _mqttHost;

        private int _mqttPort;

        /// <summary>
        /// Falls back to the link server until GetLinkInfo has stored an address.
        /// </summary>
        private static string ApiUrl { get { return _apiUrl ?? ConfigSetting.Default.DmsAgentServerSetting; } }

        /// <summary>
        /// For example, dms "dev" and uid "A1" give "$aws/things/zallaro-dev-A1/shadow".
        /// </summary>
        private string ShadowTopic(string uniqueId)
        {
            return "$aws/things/zallaro-" + _dms + "-" + uniqueId + "/shadow";
        }

        /// <summary>
        /// Each "+" matches exactly one level: the company segment, the operation and the action.
        /// APIAdapter reads the last three levels as uid, operation and action.
        /// </summary>
        private IEnumerable<string> Topics(string uniqueId)
        {
            return new[] { ShadowTopic(uniqueId) + "/get/accepted", ShadowTopic(uniqueId) + "/update/accepted", "zallaro/" + _dms + "/+/device/" + uniqueId + "/+/+" };
        }

        /// <summary>
        /// Every agent call identifies this PC by its agent ID.
        /// </summary>
        private static JObject AgentBody()
        {
            return new JObject { { JsonConfig.LOCAL_AGENT_UNIQUE_ID, Util.LocalAgentID() } };
        }

        /// <summary>
        /// A non-2xx status, a timeout or a body that is not JSON all end in the catch. Callers
        /// then receive null rather than an exception.
        /// </summary>
        private static async Task<JObject> Post(string url, JObject body)
        {
            try
            {
                HttpResponseMessage response = await _http.PostAsync(url, new StringContent(body.ToString(), Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
                return JObject.Parse(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                Util.Log("[Cloud]" + url + " failed : " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs the action without the caller waiting for it. Any exception is logged and goes no
        /// further.
        /// </summary>
        private static async void Run(string what, Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception e)
            {
                Util.Log("[Cloud]" + what + " failed : " + e.Message);
            }
        }

        public async Task GetLinkInfo()
        {
            JObject info = await Post(ConfigSetting.Default.DmsAgentServerSetting + LinkInfoPath, new JObject { { "env", _dms } });
            // The reply must carry "api_url". From here on, every other REST call goes to that
            // address.
            _apiUrl = info["api_url"].ToString();
        }

        /// <summary>
        /// Reply {host, port, certificates?}: certificates is a base64 zip holding the client
        /// certificate and key; with it the broker is reached over TLS.
        /// </summary>
        public async Task GetMQTTInfo()
        {
            JObject info = await Post(ApiUrl + MqttInfoPath, AgentBody());
            _mqttHost = info["host"].ToString();
            _mqttPort = (int)info["port"];
            // The old certificates are removed first. A reply without certificates therefore
            // leaves none behind, and StartMqttListen connects without TLS.
            DeleteCertFiles();
            if (info["certificates"] != null)
            {
                File.WriteAllBytes(CzfPath, Convert.FromBase64String(info["certificates"].ToString()));
                // The third argument, true, overwrites files from an earlier extraction.
                ZipFile.ExtractToDirectory(CzfPath, CertFolder, true);
            }
        }

        public async Task<bool> RegistDevices(List<MDATreeNode> nodes, string countryCode)
        {
            JObject body = AgentBody();
            body[JsonConfig.NAME] = Environment.MachineName;
            body[JsonConfig.COUNTRY_CODE] = countryCode;
            // Devices that IsIgnoredDevicesToAgentMode rejects are left out of the registration.
            body[JsonConfig.DEVICES] = new JArray(nodes.Where(node => !Util.IsIgnoredDevicesToAgentMode(node)).Select(node => new JObject
            {
                { JsonConfig.UNIQUE_ID, node.UniqueId },
                { JsonConfig.NAME, node.DeviceName },
                { JsonConfig.DEVICE_TYPE, node.deviceType },
                { JsonConfig.MODEL, node.modelName },
                { JsonConfig.SERIAL, node.serialNumber },
                { JsonConfig.MAC_ADDRESS, node.MacRJ45 },
                { JsonConfig.IP, node.IPAddress }
            }));
            JObject reply = await Post(ApiUrl + RegistDevicesPath, body);
            // A failed call (null) or any code other than "200" gives false.
            return reply?["result_code"]?.ToString() == "200";
        }

        /// <summary>
        /// Connects and subscribes the agent's own topics (and the devices' when reconnecting).
        /// Messages reach onMessage on the caller's synchronization context (the UI thread).
        /// </summary>
        public async Task<bool> StartMqttListen(Action<string, string> onMessage, IEnumerable<MDATreeNode> nodes, bool reconnect)
        {
            _onMessage = onMessage;
            // Capture this while on the UI thread; if it is null, messages are handled on the MQTT
            // thread instead.
            _context = SynchronizationContext.Current;
            _isClosed = false;
            IMqttClient client = new MqttClientFactory().CreateMqttClient();
            // Every call builds a fresh client. _mqttClient always names the newest one, and the
            // other methods use that one.
            _mqttClient = client;
            client.ApplicationMessageReceivedAsync += e =>
            {
                string topic = e.ApplicationMessage.Topic;
                string payload = e.ApplicationMessage.ConvertPayloadToString();
                // The topic is recorded before the message is dispatched, so an UnSubscribeTopics
                // triggered by this message already sees it.
                if (topic.EndsWith(GetAccepted))
                {
                    lock (_answeredGets)
                    {
                        _answeredGets.Add(topic);
                    }
                }
                if (_context != null)
                {
                    // Post queues the handler to run later on the captured context, so this
                    // receive handler returns without waiting for the UI.
                    _context.Post(_ => _onMessage(topic, payload), null);
                }
                else
                {
                    _onMessage(topic, payload);
                }
                return Task.CompletedTask;
            };
            client.DisconnectedAsync += e =>
            {
                // ClientWasConnected ignores failed connection attempts. The comparison ignores
                // drops of a client that has since been replaced. The flag stays true until the
                // next StartMqttListen.
                _isClosed |= e.ClientWasConnected && client == _mqttClient;
                return Task.CompletedTask;
            };
            // The client ID is the agent ID. Because of the clean session, the broker keeps no
            // subscriptions across connections.
            MqttClientOptionsBuilder options = new MqttClientOptionsBuilder().WithTcpServer(_mqttHost, _mqttPort).WithClientId(Util.LocalAgentID()).WithCleanSession();
            // TLS is used only when GetMQTTInfo extracted a certificate.
            if (File.Exists(Path.Combine(CertFolder, CertFile)))
            {
                // Exported once more: Windows' TLS does not take a key loaded from PEM.
                X509Certificate2 pem = X509Certificate2.CreateFromPemFile(Path.Combine(CertFolder, CertFile), Path.Combine(CertFolder, KeyFile));
                X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
                options.WithTlsOptions(tls => tls.UseTls().WithClientCertificates(new[] { certificate }));
            }
            try
            {
                await client.ConnectAsync(options.Build());
                // Subscribes the agent's own shadow and command topics, plus the commands
                // addressed to "all" devices.
                IEnumerable<string> topics = Topics(Util.LocalAgentID()).Append("zallaro/" + _dms + "/+/device/all/+/+");
                // After a reconnect the clean session has dropped the device subscriptions, so
                // they are made again here. On a first connect, SubscribeDevice adds them instead.
                if (reconnect)
                {
                    topics = topics.Concat(nodes.SelectMany(node => Topics(node.UniqueId)));
                }
                // ToList evaluates the lazy chain once, before any await.
                foreach (string topic in topics.ToList())
                {
                    await client.SubscribeAsync(topic, MqttQualityOfServiceLevel.AtLeastOnce);
                }
                return true;
            }
            catch (Exception e)
            {
                // A failure to connect or to subscribe returns false. The new client stays in
                // _mqttClient, so isMqttConnected reports its actual state.
                Util.Log("[Cloud]StartMqttListen failed : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Subscribes each device's shadow replies and command topics, then asks for each shadow.
        /// </summary>
        public void SubscribeDevice(Action<string, string> onMessage, IEnumerable<MDATreeNode> nodes)
        {
            _onMessage = onMessage;
            // The client and the ids are captured now. The background work uses this client even
            // if StartMqttListen later replaces it.
            IMqttClient client = _mqttClient;
            List<string> ids = nodes.Select(node => node.UniqueId).ToList();
            Run("SubscribeDevice", async () =>
            {
                foreach (string topic in ids.SelectMany(Topics))
                {
                    await client.SubscribeAsync(topic, MqttQualityOfServiceLevel.AtLeastOnce);
                }
                // The gets are published only after every subscribe has finished, so each shadow's
                // reply arrives on a topic already subscribed. The publish uses an empty payload.
                foreach (string id in ids)
                {
                    MqttPublish(ShadowTopic(id) + "/get");
                }
            });
        }

        /// <summary>
        /// Drops the "get" reply subscriptions that have been answered.
        /// </summary>
        public void UnSubscribeTopics()
        {
            List<string> topics;
            lock (_answeredGets)
            {
                // The set is copied and cleared under the lock. Answers that arrive while the
                // unsubscribes run are kept for the next call.
                topics = _answeredGets.ToList();
                _answeredGets.Clear();
            }
            IMqttClient client = _mqttClient;
            Run("UnSubscribeTopics", async () =>
            {
                foreach (string topic in topics)
                {
                    await client.UnsubscribeAsync(topic);
                }
            });
        }

        public void StopMQTTListen()
        {
            IMqttClient client = _mqttClient;
            // The field is cleared at once, so isMqttConnected returns false before the background
            // disconnect ends. The client is disposed after it disconnects.
            _mqttClient = null;
            if (client != null)
            {
                Run("StopMQTTListen", async () =>
                {
                    using (client)
                    {
                        await client.DisconnectAsync();
                    }
                });
            }
        }

        /// <summary>
        /// True once the broker has dropped the connection made by the last StartMqttListen.
        /// </summary>
        public bool isMqttClosed()
        {
            // Polled by the caller to detect a dropped connection; only StartMqttListen sets it
            // back to false.
            return _isClosed;
        }

        public bool isMqttConnected()
        {
            return _mqttClient != null && _mqttClient.IsConnected;
        }

        /// <summary>
        /// An ack to a received shadow reply goes to that shadow's update topic.
        /// </summary>
        public void MqttPublish(string topic, string payload = "")
        {
            // For example, ".../shadow/get/accepted" becomes ".../shadow/update". Any other topic
            // is published unchanged.
            topic = Regex.Replace(topic, "/shadow/(get|update)/(accepted|delta)$", "/shadow/update");
            IMqttClient client = _mqttClient;
            Run("MqttPublish " + topic, () => client.PublishStringAsync(topic, payload, MqttQualityOfServiceLevel.AtLeastOnce));
        }

        public void DeleteCertFiles()
        {
            if (Directory.Exists(CertFolder))
            {
                Directory.Delete(CertFolder, true);
            }
        }

        public void DeleteCZF()
        {
            // File.Delete does not throw when the file is absent.
            File.Delete(CzfPath);
        }

        /// <summary>
        /// Each query below returns the parsed reply, or null when the call fails.
        /// </summary>
        public Task<JObject> PinCodeAPI()
        {
            return Post(ApiUrl + PinCodePath, AgentBody());
        }

        public Task<JObject> GetDevicesAPI()
        {
            return Post(ApiUrl + DevicesPath, AgentBody());
        }

        public Task<JObject> CheckFirmware(JObject request)
        {
            return Post(ApiUrl + CheckFirmwarePath, request);
        }

        public Task<JObject> QueryForInstalledApp(string deviceUId)
        {
            JObject body = AgentBody();
            body[JsonConfig.DEVICE_UNIQUE_ID] = deviceUId;
            return Post(ApiUrl + InstalledAppPath, body);
        }

        public Task<JObject> QueryForFWUpdateList()
        {
            return Post(ApiUrl + FWUpdateListPath, AgentBody());
        }

        public Task<JObject> QueryForControlConfigList()
        {
            return Post(ApiUrl + ControlConfigListPath, AgentBody());
        }

        public Task<JObject> QueryForSchedulingSetList()
        {
            return Post(ApiUrl + SchedulingSetListPath, AgentBody());
        }

        public Task<JObject> QueryForWallpaperSet()
        {
            return Post(ApiUrl + WallpaperSetPath, AgentBody());
        }

        public Task<JObject> UploadUrlAPI(JObject request)
        {
            return Post(ApiUrl + UploadUrlPath, request);
        }

        /// <summary>
        /// The update calls below return only the Task, so a caller can await completion but never
        /// sees the reply. A failure is only logged.
        /// </summary>
        public Task AgentInfoUpdateAPI(JObject request)
        {
            return Post(ApiUrl + AgentInfoUpdatePath, request);
        }

        public Task InfoUpdateAPI(JObject request)
        {
            return Post(ApiUrl + InfoUpdatePath, request);
        }

        public Task ClientAPPVersionAPI(JObject request)
        {
            return Post(ApiUrl + ClientAPPVersionPath, request);
        }

        public Task AppUpdateAPI(JObject request)
        {
            return Post(ApiUrl + AppUpdatePath, request);
        }

        public Task AppSyncAPI(JObject request)
        {
            return Post(ApiUrl + AppSyncPath, request);
        }

        public Task AppScheduleAPI(JObject request)
        {
            return Post(ApiUrl + AppSchedulePath, request);
        }

        public Task AppProgressUpdateAPI(JObject request)
        {
            return Post(ApiUrl + AppProgressUpdatePath, request);
        }

        public Task FwProgressUpdateAPI(JObject request)
        {
            return Post(ApiUrl + FwProgressUpdatePath, request);
        }

        public Task ControlProgressUpdateAPI(JObject request)
        {
            return Post(ApiUrl + ControlProgressUpdatePath, request);
        }

        public Task SchedulingProgressUpdateAPI(JObject request)
        {
            return Post(ApiUrl + SchedulingProgressUpdatePath, request);
        }

        public Task WallpaperProgressUpdateAPI(JObject request)
        {
            return Post(ApiUrl + WallpaperProgressUpdatePath, request);
        }
    }
}
