/*
 * Binds a loopback TCP or UDP listener on a fixed port, records every received request in Requests
 * and sends back whatever the reply function returns, skipping a null answer. The constructor
 * starts the background loops before it returns, so the port is bound as soon as the object
 * exists. Dispose cancels the shared token and closes the socket, which ends the pending receive
 * or accept. Tests that use it belong to the DevicePorts collection, so two devices never claim a
 * port together.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace mdaTool.Tests
{
    /// <summary>
    /// Tests that bind the devices' fixed ports on 127.0.0.1 share this collection, so they never run at once.
    /// </summary>
    [CollectionDefinition("DevicePorts", DisableParallelization = true)]
    public class DevicePortsCollection
    {
    }

    /// <summary>
    /// A fake device on 127.0.0.1: answers each request with reply(request), over TCP or UDP. A TCP
    /// device may greet first (PJLink) and may echo each request, a moment before its answer. Received
    /// requests are kept in Requests.
    /// </summary>
    public sealed class FakeDevice : IDisposable
    {
        /// <summary>
        /// Shared by every loop and connection task; Dispose cancels it to end pending receives,
        /// accepts and reads.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly TcpListener _tcp;
        private readonly UdpClient _udp;
        /// <summary>
        /// Filled from pool threads while the test reads it, so each Add takes a lock on the list
        /// itself.
        /// </summary>
        public readonly List<byte[]> Requests = new List<byte[]>();

        public FakeDevice(int port, Func<byte[], byte[]> reply, bool udp = false, byte[] greeting = null, bool echo = false)
        {
            if (udp)
            {
                _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
                _ = Task.Run(async () =>
                {
                    while (!_cts.IsCancellationRequested)
                    {
                        UdpReceiveResult received = await _udp.ReceiveAsync(_cts.Token);
                        lock (Requests) Requests.Add(received.Buffer);
                        byte[] answer = reply(received.Buffer);
                        if (answer != null)
                            await _udp.SendAsync(answer, answer.Length, received.RemoteEndPoint);
                    }
                });
                // The UDP device leaves _tcp null, which is why Dispose uses null-conditional
                // calls.
                return;
            }
            _tcp = new TcpListener(IPAddress.Loopback, port);
            // Address reuse lets the next test bind the same fixed port right after a previous
            // listener stopped.
            _tcp.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _tcp.Start();
            _ = Task.Run(async () =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    TcpClient client = await _tcp.AcceptTcpClientAsync(_cts.Token);
                    // Each accepted connection is served on its own task, so the accept loop keeps
                    // listening.
                    _ = Task.Run(async () =>
                    {
                        using (client)
                        {
                            NetworkStream stream = client.GetStream();
                            if (greeting != null)
                                await stream.WriteAsync(greeting);
                            byte[] buffer = new byte[4096];
                            int read;
                            // Each completed read counts as one request; the loop ends when the
                            // client closes and a read returns 0.
                            while ((read = await stream.ReadAsync(buffer, _cts.Token)) > 0)
                            {
                                byte[] request = buffer.Take(read).ToArray();
                                lock (Requests) Requests.Add(request);
                                if (echo)
                                {
                                    await stream.WriteAsync(request);
                                    // The pause puts 200 ms between the echoed request and the
                                    // answer.
                                    await Task.Delay(200);
                                }
                                byte[] answer = reply(request);
                                if (answer != null)
                                    await stream.WriteAsync(answer);
                            }
                        }
                    });
                }
            });
        }

        public void Dispose()
        {
            _cts.Cancel();
            _tcp?.Stop();
            _udp?.Dispose();
        }
    }
}
