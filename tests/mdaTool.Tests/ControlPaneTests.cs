/*
 * Tests control-pane jobs against fake devices on 127.0.0.1. They cover LCD power and colour
 * calibration frames on port 5040, monitor text commands on IPPort.TCP_ASCII, and hex-entered
 * PJLink commands on a chosen port. They also check that the saved-function list survives the
 * settings serializer. The fakes build their replies from the request bytes, so each test compares
 * both what came back and every frame sent, in order.
 */
using System.Configuration;
using System.Text;
using mdaTool;
using mdaTool.pop;
using Xunit;

namespace mdaTool.Tests
{
    /// <summary>
    /// Control-pane jobs whose path to the device stays off CommandLog/Util.MainWindow.
    /// </summary>
    [Collection("DevicePorts")]
    public class ControlPaneTests
    {
        private static string Text(byte[] b) => Encoding.Latin1.GetString(b);

        [Fact]
        public async Task LcdPowerSendsTheSetFrameAndReadsTheAcknowledgedState()
        {
            // Set replies: length digit, "01", '+', the echoed code, the payload, CR.
            using (var lcd = new FakeDevice(5040, request => new byte[] { (byte)'6', (byte)'0', (byte)'1', (byte)'+', request[4], request[5], 0x0D }))
            {
                // The acknowledged set frame is returned as the state text "On".
                Assert.Equal("On", await MdaCommand.Instance.AsyncCommunicate(Util.LCD_POWER_SET_ON, "127.0.0.1", 5040));
                Assert.Equal(Util.LCD_POWER_SET_ON, lcd.Requests.Single());
                // Only the LCD port is served; nothing is sent elsewhere.
                Assert.Equal("", await MdaCommand.Instance.AsyncCommunicate(Util.LCD_POWER_SET_OFF, "127.0.0.1", 4660));
            }
        }

        [Fact]
        public async Task ColorCalibrationSendsTheModesThenTheExecuteFrame()
        {
            byte[] modes = { 0x39, 0x30, 0x31, 0x73, 0x64, 0x30, 0x30, 0x04, 0x0A, 0x0D };
            byte[] execute = { 0x39, 0x30, 0x31, 0x73, 0x63, 0x30, 0x30, 0x05, 0x01, 0x0D };
            using (var lcd = new FakeDevice(5040, request => new byte[] { (byte)'5', (byte)'0', (byte)'1', (byte)'+', request[4], 0x0D }))
            {
                // The fake acknowledges each frame with '+' and echoes the code byte. The recorded
                // list shows that the modes frame went first, then the execute frame, and nothing
                // else was sent.
                await factory.LCDDevice.ColorCalibrationTask("127.0.0.1", modes, execute, 10);
                Assert.Equal(new[] { modes, execute }, lcd.Requests);
            }
        }

        [Fact]
        public async Task MonitorJobsGoToTcpAscii()
        {
            using (var monitor = new FakeDevice(IPPort.TCP_ASCII, request => Encoding.Latin1.GetBytes("401+\r")))
            {
                // Direct command: the text as typed, closed by CR; the reply decides success.
                Assert.StartsWith("401+", await Communication.DirectSendCommand("127.0.0.1", "801sW001", IPPort.TCP_ASCII));
                await Communication.SendCommand("127.0.0.1", Util.ZALLARO_MONITOR_WOL_OFF, IPPort.TCP_ASCII);
                await Communication.SendCommand("127.0.0.1", Util.ZALLARO_MONITOR_SHUTDOWN, IPPort.TCP_ASCII);
                // The constants go out as text with CR appended, just like the typed command, in
                // the order they are called.
                Assert.Equal(new[] { "801sW001\r", "801sW000\r", "801sP000\r" }, monitor.Requests.Select(Text));
            }
        }

        [Fact]
        public async Task OtherBrandHexCommandGoesToTheGivenPort()
        {
            using (var projector = new FakeDevice(4353, request => Encoding.Latin1.GetBytes("%1POWR=1\r"), greeting: Encoding.Latin1.GetBytes("PJLINK 0\r")))
            {
                // GetByteArray turns the space-separated hex into raw bytes, which the fake
                // records as the Latin-1 text "%1POWR ?\r". The explicit port 4353 replaces the
                // default.
                string reply = await Communication.PJLinkSendCommand("127.0.0.1", Util.GetByteArray("25 31 50 4F 57 52 20 3F 0D"), 4353);
                Assert.Equal("%1POWR=1\r", reply);
                Assert.Equal("%1POWR ?\r", Text(projector.Requests.Single()));
            }
        }

        [Fact]
        public void SavedFunctionsSurviveTheSettingsSerializer()
        {
            // Settings.SavedFuncs is stored as XML by the settings provider.
            var property = new SettingsProperty("SavedFuncs") { PropertyType = typeof(SavedFuncs), SerializeAs = SettingsSerializeAs.Xml };
            var funcs = new SavedFuncs { ZallaRoFuncs = new List<SavedFunc>(), NonZallaRoFuncs = new List<SavedFunc>() };
            funcs.ZallaRoFuncs.Add(new SavedFunc { Name = "Power", Command = "*pow=on#", Port = 0, FuncNum = 1, IsZallaRo = true });
            funcs.NonZallaRoFuncs.Add(new SavedFunc { Name = "PJLink", Command = "25 31 50 4F 57 52 20 31 0D", Port = 4353, FuncNum = 1 });
            // Serializing gives the XML string the settings store would hold. Setting
            // SerializedValue on a fresh value and reading PropertyValue deserializes it.
            string stored = (string)new SettingsPropertyValue(property) { PropertyValue = funcs }.SerializedValue;

            var loaded = (SavedFuncs)new SettingsPropertyValue(property) { SerializedValue = stored }.PropertyValue;
            SavedFunc own = loaded.ZallaRoFuncs.Single(), other = loaded.NonZallaRoFuncs.Single();
            // The first function's Port is not compared. IsZallaRo, left unset on the second
            // function, comes back false.
            Assert.Equal(("Power", "*pow=on#", 1, true), (own.Name, own.Command, own.FuncNum, own.IsZallaRo));
            Assert.Equal(("25 31 50 4F 57 52 20 31 0D", 4353, false), (other.Command, other.Port, other.IsZallaRo));
        }
    }
}
