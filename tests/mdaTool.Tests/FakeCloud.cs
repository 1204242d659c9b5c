using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MQTTnet;
using MQTTnet.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace mdaTool.Tests
{
    /// <summary>
    /// The agent's cloud on 127.0.0.1: an HTTP listener answering reply(path, body) (default
    /// {"result_code":"200"}) and an MQTT broker that keeps what clients publish.
    /// </summary>
    public sealed class FakeCloud : IDisposable
    {
        private readonly HttpListener _http = new HttpListener();
        public readonly MqttServer Mqtt;
        public readonly string Url;
        public readonly int MqttPort = FreePort();
        public readonly List<(string Path, JObject Body)> Requests = new List<(string, JObject)>();
        public readonly List<(string Topic, string Payload)> Published = new List<(string, string)>();

        /// <summary>
        /// Binds port 0 to learn a free port, then releases it for the caller to bind.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public FakeCloud(Func<string, JObject, JObject> reply)
        {
            Url = "http://127.0.0.1:" + FreePort();
            _http.Prefixes.Add(Url + "/");
            _http.Start();
            // Serves requests one at a time while the listener is listening. The task is not
            // awaited.
            _ = Task.Run(async () =>
            {
                while (_http.IsListening)
                {
                    HttpListenerContext context = await _http.GetContextAsync();
                    string text = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                    // An empty body is recorded as an empty object, since parsing "" would throw.
                    JObject body = text == "" ? new JObject() : JObject.Parse(text);
                    lock (Requests) Requests.Add((context.Request.Url.AbsolutePath, body));
                    JObject answer = reply(context.Request.Url.AbsolutePath, body);
                    // A null answer from reply becomes a 404 with body {}. Any other answer is
                    // sent with 200.
                    context.Response.StatusCode = answer == null ? 404 : 200;
                    byte[] bytes = Encoding.UTF8.GetBytes((answer ?? new JObject()).ToString());
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
            });
            // The broker listens on loopback IPv4 only, with the IPv6 endpoint bound to
            // IPAddress.None.
            Mqtt = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointBoundIPV6Address(IPAddress.None)
                .WithDefaultEndpointPort(MqttPort).Build());
            Mqtt.InterceptingPublishAsync += e =>
            {
                lock (Published) Published.Add((e.ApplicationMessage.Topic, e.ApplicationMessage.ConvertPayloadToString()));
                return Task.CompletedTask;
            };
            // Wait blocks the constructor until the broker has started.
            Mqtt.StartAsync().Wait();
        }

        public Task Send(string topic, string payload)
        {
            // The message enters the broker with sender id "cloud", as if a client by that name
            // had published it.
            return Mqtt.InjectApplicationMessage(new InjectedMqttApplicationMessage(
                new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).Build()) { SenderClientId = "cloud" });
        }

        public static async Task Until(Func<bool> condition)
        {
            // Checks up to 100 times, 50 ms apart (about five seconds), before the final assert.
            for (int i = 0; i < 100 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        public void Dispose()
        {
            // Closing the listener ends the request loop, which runs only while listening.
            _http.Close();
            Mqtt.StopAsync().Wait();
            Mqtt.Dispose();
        }
    }
}
