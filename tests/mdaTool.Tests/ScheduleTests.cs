/*
 * Registers a TESTRTC model whose On/Off Timer values map 1 to HDMI1 and 255 to Keep. Against a
 * FakeDevice on port 4660, it checks the schedule frames MdaCommand writes and reads over TCP. It
 * also checks how ParseRTCSchedule range-checks a reply and how input names map to values. A write
 * frame's fourth byte is 's' and a read frame's is 'g'; the fake stores a write and serves it back
 * as an 'r' reply.
 */
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace mdaTool.Tests
{
    /// <summary>
    /// The on-device (RTC) schedule of a public display: the slot frames MdaCommand builds and parses,
    /// against a fake display on 127.0.0.1:4660.
    /// </summary>
    [Collection("DevicePorts")]
    public class ScheduleTests
    {
        private const string Ip = "127.0.0.1";
        private const string Model = "TESTRTC";

        public ScheduleTests()
        {
            // MdaCommand.Instance is shared by all tests, so its model table is changed under a
            // lock.
            lock (MdaCommand.Instance)
            {
                MdaCommand.Instance.models ??= new Dictionary<string, MDA>();
                MdaCommand.Instance.models[Model] = JsonConvert.DeserializeObject<MDA>(
                    "{'response':{'devices':[{'model_name':'TESTRTC','functions':[{'function_name':'On/Off Timer','values':[{'value_discrete':[" +
                    "{'value':'1','value_discrete_name':'HDMI1'},{'value':'255','value_discrete_name':'Keep'}]}]}]}]}}");
            }
        }

        [Fact]
        public async Task SlotWrittenToTheDisplayReadsBackTheSame()
        {
            byte[] stored = null;
            using (var device = new FakeDevice(4660, request =>
            {
                // The written frame is kept with its fourth byte turned into 'r' and answered with
                // 401+. Any other request gets the stored frame back, which is null, so no answer,
                // before any write.
                if (request[3] == 's')
                {
                    stored = (byte[])request.Clone();
                    stored[3] = (byte)'r';
                    return Encoding.Latin1.GetBytes("401+\r");
                }
                return stored;
            }))
            {
                // Lowercase hdmi1 is sent as 1, so the input lookup ignores case.
                Assert.True(await MdaCommand.Instance.SetRTCSchedule(Model, 3, 0xBE, 8, 30, 0xFF, 0xFF, "hdmi1", Ip));
                byte[] reply = await MdaCommand.Instance.GetRTCSchedule(Model, 3, Ip);

                // Slot 3, day byte 0xBE, on at 8:30, off FF FF, input 1, then zero bytes and 0x0D.
                Assert.Equal(new byte[] { 0x3E, 0x30, 0x31, 0x73, 0xE0, 3, 0xBE, 8, 30, 0xFF, 0xFF, 1, 0, 0, 0x0D }, device.Requests[0]);
                Assert.Equal(new byte[] { 0x3E, 0x30, 0x31, 0x67, 0xE0, 3, 0, 0, 0, 0, 0, 0, 0, 0, 0x0D }, device.Requests[1]);
                // The unused off time is out of range, so the slot as a whole does not pass the check.
                Assert.False(MdaCommand.Instance.ParseRTCSchedule(reply, Model, out byte slot, out byte day,
                    out string onHour, out string onMinute, out string offHour, out string offMinute, out string input));
                Assert.Equal((3, 0xBE, "8", "30", "255", "255", "HDMI1"), (slot, day, onHour, onMinute, offHour, offMinute, input));
            }
        }

        [Fact]
        public void InputSourceOutsideTheTableIsNoChange()
        {
            Assert.Equal(255, MdaCommand.GetScheduleVideoSourceValueMapping("NoChange", Model));
            Assert.Equal("NoChange", MdaCommand.GetScheduleVideoSourceStringMapping(255, Model));
            Assert.Equal("NoChange", MdaCommand.GetScheduleVideoSourceStringMapping(7, Model));

            byte[] reply = { 0x3E, 0x30, 0x31, 0x72, 0xE0, 1, 0x7F, 24, 0, 22, 0, 1, 0, 0, 0x0D };
            // An on hour of 24 fails the check; 23 passes with the same off time of 22:00.
            Assert.False(MdaCommand.Instance.ParseRTCSchedule(reply, Model, out _, out _, out _, out _, out _, out _, out _));
            reply[7] = 23;
            Assert.True(MdaCommand.Instance.ParseRTCSchedule(reply, Model, out _, out _, out _, out _, out _, out _, out _));
        }

        [Fact]
        public async Task RefusedOrMissingDisplayFailsTheWrite()
        {
            // No device listens yet, so the write fails and the read returns an empty array.
            Assert.False(await MdaCommand.Instance.SetRTCSchedule(Model, 1, 0x7F, 8, 0, 20, 0, "HDMI1", Ip));
            Assert.Empty(await MdaCommand.Instance.GetRTCSchedule(Model, 1, Ip));
            using (new FakeDevice(4660, request => Encoding.Latin1.GetBytes("401-\r")))
            {
                Assert.False(await MdaCommand.Instance.SetRTCSchedule(Model, 1, 0x7F, 8, 0, 20, 0, "HDMI1", Ip));
            }
        }
    }
}
