using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mdaTool
{
    /// <summary>
    /// Link to the client app on smart devices: commands, file hand-over and messages the clients push.
    /// Every exchange is one TCP connection on IPPort.TCP_CLIENT carrying one JSON object per line (UTF-8):
    ///  - this PC to a client: {"command", "message"}; the client answers {"status": "OK" or a reason, "message"?}.
    ///  - a client to this PC (while StartListenClient is in force): {"command", "mac_address", "message", ...},
    ///    raised as OnClientMessageReceive(command, the whole object).
    ///  - files: the command's message carries this PC's "ip" and a "port" (and "size" of a file sent); after
    ///    answering "OK" the client connects there and reads the file, or writes the file it sends, then closes.
    /// </summary>
    public class ClientCommunicater
    {
        private const int Timeout = 5000;
        private const int FileConnectTimeout = 30000;

        // One listener for every owner that started listening; it stops with the last one.
        private static readonly object listenLock = new object();
        private static int listenCount;
        private static TcpListener listener;
        private static event Action<string, JObject> ClientMessage;
        private bool _listening;

        public event Action<string, JObject> OnClientMessageReceive;

        public void StartListenClient()
        {
            lock (listenLock)
            {
                if (_listening)
                {
                    return;
                }
                _listening = true;
                ClientMessage += RaiseClientMessage;
                if (listenCount++ == 0)
                {
                    try
                    {
                        listener = new TcpListener(IPAddress.Any, IPPort.TCP_CLIENT);
                        listener.Start();
                        _ = AcceptClients(listener);
                    }
                    catch (Exception ex)
                    {
                        listener = null;
                        Util.Log("[ClientCommunicater] listen " + ex.Message);
                    }
                }
            }
        }

        public void StopListenClient()
        {
            lock (listenLock)
            {
                if (!_listening)
                {
                    return;
                }
                _listening = false;
                ClientMessage -= RaiseClientMessage;
                if (--listenCount == 0)
                {
                    listener?.Stop();
                    listener = null;
                }
            }
        }

        private void RaiseClientMessage(string command, JObject message)
        {
            OnClientMessageReceive?.Invoke(command, message);
        }

        private static async Task AcceptClients(TcpListener server)
        {
            try
            {
                while (true)
                {
                    _ = ReadClientMessage(await server.AcceptTcpClientAsync());
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private static async Task ReadClientMessage(TcpClient client)
        {
            try
            {
                using (client)
                using (var cts = new CancellationTokenSource(Timeout))
                using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                {
                    JObject message = JObject.Parse(await reader.ReadLineAsync(cts.Token));
                    ClientMessage?.Invoke(message["command"]?.ToString(), message);
                }
            }
            catch (Exception ex)
            {
                Util.Log("[ClientCommunicater] client message " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the file: the client fetches it from this PC. "OK" when the client took it, else "FAILED".
        /// </summary>
        public async Task<string> TranslateFileToClient(string ip, string filePath, string command, JObject payload)
        {
            return await HandOverFile(ip, filePath, true, command, payload) ? "OK" : "FAILED";
        }

        /// <summary>
        /// Asks the client for a file and saves it at savePath. "OK", or "" on failure.
        /// </summary>
        public async Task<string> ReceiveFileFromClient(string ip, string savePath, string command, JObject payload)
        {
            return await HandOverFile(ip, savePath, false, command, payload) ? "OK" : "";
        }

        private static async Task<bool> HandOverFile(string ip, string path, bool send, string command, JObject payload)
        {
            var server = new TcpListener(IPAddress.Any, 0);
            try
            {
                server.Start();
                payload[JsonConfig.IP] = Util.LocalIP;
                payload["port"] = ((IPEndPoint)server.LocalEndpoint).Port;
                if (send)
                {
                    payload[JsonConfig.SIZE] = new FileInfo(path).Length.ToString();
                }
                Task<TcpClient> accept = server.AcceptTcpClientAsync();
                string status = await TranslateMsgToClient(ip, command, payload);
                if (status != "OK")
                {
                    Util.Log($"[ClientCommunicater] {ip} {command} refused: {status}");
                    return false;
                }
                using (TcpClient client = await accept.WaitAsync(TimeSpan.FromMilliseconds(FileConnectTimeout)))
                using (FileStream file = send ? File.OpenRead(path) : File.Create(path))
                {
                    await (send ? file.CopyToAsync(client.GetStream()) : client.GetStream().CopyToAsync(file));
                }
                return true;
            }
            catch (Exception ex)
            {
                Util.Log($"[ClientCommunicater] {ip} {command} file {ex.Message}");
                return false;
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// The client's status ("OK" when it accepted the command), or "" when it cannot be reached.
        /// </summary>
        public static async Task<string> TranslateMsgToClient(string ip, string command, JObject payload)
        {
            return (await Request(ip, command, payload))?["status"]?.ToString() ?? "";
        }

        /// <summary>
        /// The client's whole answer as JSON text, or "" when it cannot be reached.
        /// </summary>
        public static async Task<string> TranslateMsgToClientResponse(string ip, string command, JObject payload)
        {
            return (await Request(ip, command, payload))?.ToString(Formatting.None) ?? "";
        }

        /// <summary>
        /// Tells the client that this PC is its agent ("agent") or no longer ("none"). The client's answer
        /// as JSON text when it carries a message (its panel and firmware version), else "".
        /// </summary>
        public static async Task<string> NotifyClientToAgent(string ip, string mode, string companyName, string addedBy, string deviceName)
        {
            JObject reply = await Request(ip, JsonConfig.AGENT_MODE, new JObject
            {
                { JsonConfig.MODE, mode },
                { JsonConfig.IP, Util.LocalIP },
                { JsonConfig.COMPANY_NAME, companyName },
                { JsonConfig.ADDED_BY, addedBy },
                { JsonConfig.DEVICE_NAME, deviceName }
            });
            return reply?[JsonConfig.MESSAGE] != null ? reply.ToString(Formatting.None) : "";
        }

        private static async Task<JObject> Request(string ip, string command, JObject payload)
        {
            try
            {
                using (var cts = new CancellationTokenSource(Timeout))
                using (var tcp = new TcpClient())
                {
                    await tcp.ConnectAsync(ip, IPPort.TCP_CLIENT, cts.Token);
                    NetworkStream stream = tcp.GetStream();
                    JObject request = new JObject { { "command", command }, { JsonConfig.MESSAGE, payload } };
                    await stream.WriteAsync(Encoding.UTF8.GetBytes(request.ToString(Formatting.None) + "\n"), cts.Token);
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return JObject.Parse(await reader.ReadLineAsync(cts.Token));
                    }
                }
            }
            catch (Exception ex)
            {
                Util.Log($"[ClientCommunicater] {ip} {command} {ex.Message}");
                return null;
            }
        }
    }
}
