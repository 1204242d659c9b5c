using System.Reflection;
using System.Text;
using mdaTool;
using mdaTool.factory;
using Xunit;

namespace mdaTool.Tests
{
    /// <summary>
    /// MdaCommand's frames and reply parsers against fake devices on 127.0.0.1, and LCD polling.
    /// </summary>
    [Collection("DevicePorts")]
    public class DeviceLinkTests
    {
        private static byte[] Ascii(string s) => Encoding.Latin1.GetBytes(s);

        /// <summary>
        /// Parse keeps the value when the reply names the command's key and ends in '#', even after
        /// an echoed command or CRLF. Another key, a text without '=' or a missing '#' gives the
        /// empty string.
        /// </summary>
        [Theory]
        [InlineData("*pow=?#", "*POW=ON#", "ON")]
        [InlineData("*pow=?#", "*pow=?#*POW=ON#", "ON")]
        [InlineData("*pow=?#", "*pow=?#\r\n*POW=STANDBYMODE#\r\n", "STANDBYMODE")]
        [InlineData("*blank=on#", "*BLANK=ON#", "ON")]
        [InlineData("*pow=?#", "*VOL=5#", "")]
        [InlineData("*pow=?#", "*Block item#", "")]
        [InlineData("*pow=?#", "*POW=ON", "")]
        public void TextReplyParse(string command, string reply, string value)
        {
            // Parse is private, so it is reached by reflection on the shared instance.
            MethodInfo parse = typeof(MdaCommand).GetMethod("Parse", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(value, parse.Invoke(MdaCommand.Instance, new object[] { command, reply }));
        }

        [Fact]
        public async Task MonitorFramesAndReplies()
        {
            string value = "050";
            // Set frames, with 's' at byte 3, get the '+' acknowledgement. Reads get 'r', the
            // request's code byte and the current value, which the lambda takes from the captured
            // variable at each call.
            using (var device = new FakeDevice(4660, request => request[3] == 's' ? Ascii("401+\r") : Ascii("801r").Append(request[4]).Concat(Ascii(value + "\r")).ToArray()))
            {
                Assert.Equal("050", await MdaCommand.Instance.AsyncRead(Util.ZALLARO_MONITOR_MODELNAME, "127.0.0.1", 4660));
                value = "001";
                // The on/off reader maps "001" to On and "000" to Off, and any other value, such
                // as "002", to N/A.
                Assert.Equal("On", await MdaCommand.Instance.AsyncReadOnOff(Util.ZALLARO_MONITOR_WOL_STATUS, "127.0.0.1", 4660));
                value = "000";
                Assert.Equal("Off", await MdaCommand.Instance.AsyncReadOnOff(Util.ZALLARO_MONITOR_WOL_STATUS, "127.0.0.1", 4660));
                value = "002";
                Assert.Equal("N/A", await MdaCommand.Instance.AsyncReadOnOff(Util.ZALLARO_MONITOR_WOL_STATUS, "127.0.0.1", 4660));
                await MdaCommand.Instance.SetValueByCommand("1A", "42", "127.0.0.1");
                // The hex text "1A" is sent as the single byte 0x1A after the kind byte, followed
                // by the value and then CR.
                Assert.Equal(new byte[] { 0x38, 0x30, 0x31, 0x73, 0x1A, 0x30, 0x34, 0x32, 0x0D }, device.Requests.Last());
            }
        }

        // An LCD reply: <length-1 as digit> "01" kind code data CR.
        private static byte[] Lcd(char kind, byte code, params byte[] data)
        {
            // The digit is the frame length minus one: one data byte makes a 7-byte frame, so the
            // digit is '6'.
            return new[] { (byte)('5' + data.Length), (byte)'0', (byte)'1', (byte)kind, code }.Concat(data).Append((byte)0x0D).ToArray();
        }

        // A fake LCD monitor: model info selector n gives "TEXTn" (5 gives the number 01234), network
        // selector 6 the MAC, 0 the flag, others a mask; every other code the value 1.
        private static byte[] LcdAnswer(byte[] request)
        {
            // Byte 4 holds the code and byte 5 the selector, the same layout the request frames
            // use.
            byte code = request[4];
            byte[] data = code == 0x20 ? new[] { request[5] }.Concat(Ascii(request[5] == 5 ? "01234" : "TEXT" + request[5])).ToArray()
                : code == 0xE1 ? (request[5] == 6 ? new byte[] { 6, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0x01 } : new byte[] { request[5], 255, 255, 255, 0 })
                : new byte[] { 1 };
            // Set frames get a '+' acknowledgement and reads get an 'r' reply, mirroring the
            // request's kind byte.
            return Lcd(request[3] == 's' ? '+' : 'r', code, data);
        }

        [Fact]
        public async Task LcdPollingFillsTheNode()
        {
            using (new FakeDevice(5040, LcdAnswer))
            {
                Assert.Equal("TEXT1", await MdaCommand.Instance.AsyncCommunicate(Util.LCD_MODELNAME, "127.0.0.1", 5040));
                var node = new MDATreeNode { deviceType = "lcd", IPAddress = "127.0.0.1", nodeClass = "leaf" };
                await new DMSDeviceStore(node).ExecuteCommand(new CancellationTokenSource(), true, true);
                Assert.Equal("On", node.powerStatus);
                Assert.Equal("AA:BB:CC:DD:EE:01", node.MacAddress);
                Assert.Equal("TEXT2", node.serialNumber);
                Assert.Equal("TEXT3", node.DeviceVersion);
                Assert.Equal("TEXT4", node.lastCalibrationStatus);
                // The model info reply "01234" for selector 5 gives the usage time 1234.
                Assert.Equal("1234", node.usageTime);
                Assert.True(node.dhcp);
                Assert.Equal("255.255.255.0", node.subnetMask);
                // Power, OSD lock, colour mode and uniformity all read the value 1, so these texts
                // are what 1 maps to for each field.
                Assert.Equal("Rec.709", node.colorMode);
                Assert.Equal("On", node.osdLock);
                Assert.Equal("Uniformity First", node.uniformity);
            }
        }

        [Fact]
        public async Task LcdRepliesOfAnotherKindCodeOrWithoutCrAreRefused()
        {
            // Each of these must give the empty string: a '+' reply to a read, a reply for another
            // code byte, and a frame ending in 'x' instead of CR.
            foreach (byte[] reply in new[] { Lcd('+', 0xD6, 1), Lcd('r', 0xD7, 1), Lcd('r', 0xD6, 1).SkipLast(1).Append((byte)'x').ToArray() })
            {
                using (new FakeDevice(5040, request => reply))
                {
                    Assert.Equal("", await MdaCommand.Instance.AsyncCommunicate(Util.LCD_POWER_STATUS_GET, "127.0.0.1", 5040));
                }
            }
            // Nothing listens on 4660 here, so the request fails and also gives the empty string.
            Assert.Equal("", await MdaCommand.Instance.AsyncCommunicate(Util.LCD_POWER_STATUS_GET, "127.0.0.1", 4660));
        }

        [Fact]
        public void TablesAgreeWithTheirUsers()
        {
            MdaCommand.Instance.LoadLEDIndicator();
            // Every LED indicator's error message must be a key of ledErrorMapping.
            Assert.All(MdaCommand.Instance.ledIndicator.Values, led => Assert.True(MdaCommand.Instance.ledErrorMapping.ContainsKey(led.errorMessage), led.errorMessage));
            // The cloud's IR lock must name the function the monitor poller reads.
            MdaCommand.Instance.LoadCommandTable();
            // The lookup also returns an on/off flag through onOff, which this check ignores.
            Assert.Equal("IR Control", MdaCommand.Instance.getCommandOfTableByPayload("ir_remote_control", "monitor", out bool onOff));
        }
    }
}
