/*
 * Tests ClientCommunicater against a fake client app on the local machine that speaks
 * newline-ended JSON on IPPort.TCP_CLIENT. FakeClient records every parsed request, so a test can
 * check what was sent as well as what came back. The tests cover command replies, messages the
 * client pushes to listeners, and file transfers in which the client connects back to a port named
 * in the request. Once a fake is disposed nothing listens, so the same calls then show their
 * failure values.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using mdaTool;
using Newtonsoft.Json.Linq;
using Xunit;

namespace mdaTool.Tests
{
    /// <summary>
    /// Tests in the DevicePorts collection run one after another in xUnit, so fakes bound to the
    /// same fixed ports never overlap.
    /// </summary>
    [Collection("DevicePorts")]
    public class ClientCommunicaterTests
    {
        // A fake client app on 127.0.0.1: answers each JSON line with answer(request).
        private static FakeDevice FakeClient(Func<JObject, JObject> answer, List<JObject> requests)
        {
            return new FakeDevice(IPPort.TCP_CLIENT, bytes =>
            {
                JObject request = JObject.Parse(Encoding.UTF8.GetString(bytes));
                // The handler may run on a thread other than the test's, so the shared list is
                // locked.
                lock (requests) requests.Add(request);
                // Each request gets one reply: compact single-line JSON closed by a newline.
                return Encoding.UTF8.GetBytes(answer(request).ToString(Newtonsoft.Json.Formatting.None) + "\n");
            });
        }

        [Fact]
        public async Task CommandsGoToTheClientAndReturnItsAnswer()
        {
            var requests = new List<JObject>();
            using (FakeClient(r => (string)r["command"] == "status_ready"
                ? new JObject { { "status", "BUSY" } }
                : new JObject { { "status", "OK" }, { "message", new JObject { { "panel", "WW" } } } }, requests))
            {
                // TranslateMsgToClient returns only the status field, and the payload travels
                // under the request's message key, as the next assertion shows.
                Assert.Equal("BUSY", await ClientCommunicater.TranslateMsgToClient("127.0.0.1", "status_ready", new JObject { { "a", 1 } }));
                Assert.Equal(1, (int)requests[0]["message"]["a"]);
                // TranslateMsgToClientResponse returns the whole reply text rather than just the
                // status.
                string list = await ClientCommunicater.TranslateMsgToClientResponse("127.0.0.1", "local_app_list", new JObject());
                Assert.Equal("WW", (string)JObject.Parse(list)["message"]["panel"]);
                string agent = await ClientCommunicater.NotifyClientToAgent("127.0.0.1", "agent", "Co", "me", "PJ1");
                Assert.Equal("WW", (string)JObject.Parse(agent)["message"]["panel"]);
                // The third request is the agent notice, which carries the mode inside its
                // message.
                Assert.Equal("agent", (string)requests[2]["message"]["mode"]);
            }
            // With the fake disposed the connection fails, and both calls give the empty string.
            Assert.Equal("", await ClientCommunicater.TranslateMsgToClient("127.0.0.1", "status_ready", new JObject()));
            Assert.Equal("", await ClientCommunicater.TranslateMsgToClientResponse("127.0.0.1", "local_app_list", new JObject()));
        }

        [Fact]
        public async Task PushedMessagesReachEveryOwnerUntilTheLastStops()
        {
            // Two owners share one listener on the same port. Stopping the second must not stop
            // the first, and the stopped owner's handler must not fire.
            var first = new ClientCommunicater();
            var second = new ClientCommunicater();
            var received = new TaskCompletionSource<(string, JObject)>();
            int secondCount = 0;
            first.OnClientMessageReceive += (command, message) => received.TrySetResult((command, message));
            second.OnClientMessageReceive += (command, message) => Interlocked.Increment(ref secondCount);
            first.StartListenClient();
            second.StartListenClient();
            second.StopListenClient();
            try
            {
                await Push("{\"command\":\"device/fw/progress/update\",\"mac_address\":\"aa\",\"message\":{\"status\":\"1\"}}\n");
                // The timeout keeps the test from hanging if the push never arrives.
                var (command, message) = await received.Task.WaitAsync(TimeSpan.FromSeconds(3));
                Assert.Equal("device/fw/progress/update", command);
                Assert.Equal("1", (string)message["message"]["status"]);
                Assert.Equal(0, secondCount);
            }
            finally
            {
                first.StopListenClient();
            }
            // After the last owner stops, the port is closed, so connecting throws.
            await Assert.ThrowsAnyAsync<SocketException>(() => Push("{}\n"));
        }

        /// <summary>
        /// Opens a connection, writes one line and closes it, as the client app does for each push.
        /// </summary>
        private static async Task Push(string line)
        {
            using (var tcp = new TcpClient())
            {
                await tcp.ConnectAsync("127.0.0.1", IPPort.TCP_CLIENT);
                await tcp.GetStream().WriteAsync(Encoding.UTF8.GetBytes(line));
            }
        }

        [Fact]
        public async Task FilesAreFetchedByTheClientAndSentByIt()
        {
            string path = Path.GetTempFileName();
            // The cast wraps each index into 0 to 255, so the 100000 bytes repeat a known pattern.
            byte[] content = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, content);
            byte[] fetched = null;
            Task fetch = null;
            var requests = new List<JObject>();
            // The client answers, then connects to the port of the message: it reads the file sent,
            // or writes the log asked for.
            using (FakeClient(r =>
            {
                // The client connects back on the port given in the request, so the test never
                // fixes that port.
                int port = (int)r["message"]["port"];
                fetch = Task.Run(async () =>
                {
                    using (var tcp = new TcpClient())
                    {
                        await tcp.ConnectAsync("127.0.0.1", port);
                        if ((string)r["command"] == "get_log")
                        {
                            await tcp.GetStream().WriteAsync(Encoding.ASCII.GetBytes("log"));
                            return;
                        }
                        var copy = new MemoryStream();
                        await tcp.GetStream().CopyToAsync(copy);
                        fetched = copy.ToArray();
                    }
                });
                return new JObject { { "status", "OK" } };
            }, requests))
            {
                var link = new ClientCommunicater();
                Assert.Equal("OK", await link.TranslateFileToClient("127.0.0.1", path, "local_json_file", new JObject { { "version", "3" } }));
                // The copy ends only when the sender closes its side. Awaiting fetch makes sure
                // fetched is set before it is compared.
                await fetch;
                Assert.Equal(content, fetched);
                // The size is sent as text, here "100000", and ip is this machine's own address.
                Assert.Equal("100000", (string)requests[0]["message"]["size"]);
                Assert.Equal(Util.LocalIP, (string)requests[0]["message"]["ip"]);
                // ReceiveFileFromClient writes what the client sends into path, replacing the
                // earlier content with "log".
                Assert.Equal("OK", await link.ReceiveFileFromClient("127.0.0.1", path, "get_log", new JObject()));
                await fetch;
                Assert.Equal("log", File.ReadAllText(path));
            }
            // No client answers, so the file send reports FAILED.
            Assert.Equal("FAILED", await new ClientCommunicater().TranslateFileToClient("127.0.0.1", path, "local_json_file", new JObject()));
            File.Delete(path);
        }
    }
}
