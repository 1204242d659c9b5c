using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace mdaTool
{
    /// <summary>
    /// Socket transport to devices: one request, one reply (TCP, UDP for WPS, PJLink, Wake-on-LAN).
    /// </summary>
    public static class Communication
    {
        private const int Timeout = 3000;
        private const int PJLinkPort = 4352;
        // Replies are 8-bit text: one char per byte, so chars compare with the frame bytes.
        private static readonly Encoding Latin1 = Encoding.Latin1;

        public static async Task<string> SendCommand(string ip, byte[] command, int port = IPPort.TCP_ASCII)
        {
            return Latin1.GetString(await Send(ip, command, port));
        }

        public static async Task<string> SendCommand(string ip, string command, int port = IPPort.TCP_CR)
        {
            return Latin1.GetString(await Send(ip, Latin1.GetBytes(command), port));
        }

        /// <summary>
        /// The raw reply; an empty array when the device cannot be reached or does not answer in time.
        /// </summary>
        public static async Task<byte[]> Send(string ip, byte[] command, int port = IPPort.TCP_ASCII)
        {
            try
            {
                using (var cts = new CancellationTokenSource(Timeout))
                {
                    if (port == IPPort.UDP_WPS)
                    {
                        using (var udp = new UdpClient())
                        {
                            udp.Connect(ip, port);
                            await udp.SendAsync(command, command.Length);
                            return await ReadReply(async token => (await udp.ReceiveAsync(token)).Buffer, command, cts.Token);
                        }
                    }
                    using (var tcp = new TcpClient())
                    {
                        await tcp.ConnectAsync(ip, port, cts.Token);
                        NetworkStream stream = tcp.GetStream();
                        await stream.WriteAsync(command, cts.Token);
                        return await ReadReply(stream, command, cts.Token);
                    }
                }
            }
            catch (Exception ex)
            {
                Util.Log($"[Communication] {ip}:{port} {ex.Message}");
                return Array.Empty<byte>();
            }
        }

        /// <summary>
        /// Other-brand projectors: PJLink on TCP 4352, or the port the user gives a direct command.
        /// The device greets first ("PJLINK 0"), then answers the one request.
        /// </summary>
        public static async Task<string> PJLinkSendCommand(string ip, byte[] command, int port = PJLinkPort)
        {
            try
            {
                using (var cts = new CancellationTokenSource(Timeout))
                using (var tcp = new TcpClient())
                {
                    await tcp.ConnectAsync(ip, port, cts.Token);
                    NetworkStream stream = tcp.GetStream();
                    await ReadReply(stream, Array.Empty<byte>(), cts.Token);
                    await stream.WriteAsync(command, cts.Token);
                    return Latin1.GetString(await ReadReply(stream, command, cts.Token));
                }
            }
            catch (Exception ex)
            {
                Util.Log($"[Communication] PJLink {ip} {ex.Message}");
                return "";
            }
        }

        /// <summary>
        /// A command typed by the user: the text as typed, closed by the frame terminator CR.
        /// </summary>
        public static Task<string> DirectSendCommand(string ip, string command, int port)
        {
            return SendCommand(ip, command + "\r", port);
        }

        /// <summary>
        /// Magic packet (6 x FF, then the MAC 16 times) as a UDP broadcast to the device's subnet.
        /// </summary>
        public static async Task WakeOnLAN(string mac, string ip)
        {
            try
            {
                byte[] macBytes = Convert.FromHexString(mac.Replace(":", "").Replace("-", ""));
                byte[] packet = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(macBytes, 16).SelectMany(b => b)).ToArray();
                string broadcast = ip.Substring(0, ip.LastIndexOf('.')) + ".255";
                using (var udp = new UdpClient())
                {
                    udp.EnableBroadcast = true;
                    await udp.SendAsync(packet, packet.Length, new IPEndPoint(IPAddress.Parse(broadcast), 9));
                }
            }
            catch (Exception ex)
            {
                Util.Log($"[Communication] WakeOnLAN {mac} {ex.Message}");
            }
        }

        private static Task<byte[]> ReadReply(NetworkStream stream, byte[] request, CancellationToken token)
        {
            byte[] buffer = new byte[4096];
            return ReadReply(async t => buffer.Take(await stream.ReadAsync(buffer, t)).ToArray(), request, token);
        }

        /// <summary>
        /// Reads until the reply is whole: what follows a leading echo of the request ends with '#' (text)
        /// or CR, LF may follow. A reply cut short by the deadline or a closed link is returned as it came.
        /// </summary>
        private static async Task<byte[]> ReadReply(Func<CancellationToken, Task<byte[]>> receive, byte[] request, CancellationToken token)
        {
            var reply = new List<byte>();
            string echo = Latin1.GetString(request), rest;
            try
            {
                do
                {
                    byte[] chunk = await receive(token);
                    if (chunk.Length == 0)
                        break;
                    reply.AddRange(chunk);
                    rest = Latin1.GetString(reply.ToArray());
                    rest = (rest.StartsWith(echo, StringComparison.Ordinal) ? rest.Substring(echo.Length) : rest).TrimStart('\r', '\n').TrimEnd('\n');
                } while (!rest.EndsWith('#') && !rest.EndsWith('\r'));
            }
            catch (OperationCanceledException) when (reply.Count > 0)
            {
            }
            return reply.ToArray();
        }
    }
}
