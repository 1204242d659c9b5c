/*
 * Tests Communication's send methods against FakeDevice on 127.0.0.1. They cover text commands
 * over TCP and UDP, raw byte replies and the PJLink greeting. They also cover the empty values
 * given when no device answers or when it stays silent. Each test checks the reply returned and,
 * where it matters, the exact bytes the fake received.
 */
using System.Text;
using mdaTool;
using Xunit;

namespace mdaTool.Tests
{
    [Collection("DevicePorts")]
    public class CommunicationTests
    {
        /// <summary>
        /// Latin-1 maps each character up to U+00FF to one byte, so test strings and device bytes
        /// convert both ways unchanged.
        /// </summary>
        private static byte[] Text(string s) => Encoding.Latin1.GetBytes(s);

        [Fact]
        public async Task TextCommandOverTcpReturnsTheReply()
        {
            using (var device = new FakeDevice(8000, request => Text("*POW=ON#")))
            {
                Assert.Equal("*POW=ON#", await Communication.SendCommand("127.0.0.1", "*pow=?#", IPPort.TCP_CR));
                Assert.Equal("*pow=?#", Encoding.Latin1.GetString(device.Requests.Single()));
            }
        }

        [Fact]
        public async Task EchoThenAnswerInTwoWritesGivesTheValue()
        {
            using (new FakeDevice(8000, request => Text("\r\n*POW=STANDBYMODE#\r\n"), echo: true))
            {
                // The echo and the answer arrive in two writes. SendCommand returns both joined,
                // leaving a parser to pick out the value.
                Assert.Equal("*pow=?#\r\n*POW=STANDBYMODE#\r\n", await Communication.SendCommand("127.0.0.1", "*pow=?#", IPPort.TCP_CR));
            }
        }

        [Fact]
        public async Task WpsPortGoesOverUdp()
        {
            using (new FakeDevice(IPPort.UDP_WPS, request => Text("*MODELNAME=RX1#"), udp: true))
            {
                Assert.Equal("*MODELNAME=RX1#", await Communication.SendCommand("127.0.0.1", "*modelname=?#", IPPort.UDP_WPS));
            }
        }

        [Fact]
        public async Task BinaryReplyKeepsEveryByte()
        {
            byte[] reply = { 0x38, 0x30, 0x31, 0x72, 0xF0, 0x30, 0x30, 0x31, 0x0D };
            using (new FakeDevice(4660, request => reply))
            {
                Assert.Equal(reply, await Communication.Send("127.0.0.1", new byte[] { 0x38 }, 4660));
                Assert.Equal("801r\u00F0001\r", await Communication.SendCommand("127.0.0.1", new byte[] { 0x38 }));
            }
        }

        [Fact]
        public async Task RefusedOrSilentDeviceGivesTheEmptyValue()
        {
            Assert.Equal("", await Communication.SendCommand("127.0.0.1", "*pow=?#", IPPort.TCP_CR));
            // Send gives an empty array, not null, when nothing answers.
            Assert.Empty(await Communication.Send("127.0.0.1", new byte[] { 0x38 }, 5040));
            // A handler that returns null makes the fake send nothing back.
            using (new FakeDevice(8000, request => null))
            {
                Assert.Equal("", await Communication.SendCommand("127.0.0.1", "*pow=?#", IPPort.TCP_CR));
            }
        }

        [Fact]
        public async Task PJLinkReadsTheGreetingThenAnswersTheRequest()
        {
            using (var device = new FakeDevice(4352, request => Text("%1POWR=1\r"), greeting: Text("PJLINK 0\r")))
            {
                Assert.Equal("%1POWR=1\r", await Communication.PJLinkSendCommand("127.0.0.1", Text("%1POWR ?\r")));
                // Only the request is recorded. The greeting is sent on connect and read by
                // PJLinkSendCommand before it writes.
                Assert.Equal("%1POWR ?\r", Encoding.Latin1.GetString(device.Requests.Single()));
            }
        }
    }
}
