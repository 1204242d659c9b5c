/*
 * Checks Util's helpers: device-type names matched with exact case, serial numbers that count as
 * missing, hex byte strings, port numbers, the salted hash round trip, and logging after a failed
 * write.
 */
using System.IO;
using mdaTool;
using Xunit;

namespace mdaTool.Tests
{
    // Not run beside other tests: one case locks today's log file.
    [Collection("DevicePorts")]
    public class UtilTests
    {
        [Fact]
        public void DeviceTypePredicatesMatchRawTypesAndGridLabelsExactly()
        {
            Assert.True(Util.IsMonitor("Public Display"));
            Assert.True(Util.IsLCD("Monitor"));
            Assert.False(Util.IsMonitor("Monitor"));
            Assert.False(Util.IsLCD("Public Display"));
            Assert.True(Util.IsProjector("projector"));
            Assert.False(Util.IsProjector("Projector"));
            // Every predicate returns false for null rather than throwing.
            foreach (Func<string, bool> predicate in new Func<string, bool>[] { Util.IsProjector, Util.IsMonitor, Util.IsLCD, Util.IsWPS })
            {
                Assert.False(predicate(null));
            }
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("", true)]
        [InlineData("N/A", true)]
        [InlineData("embeded", true)]
        [InlineData("android", true)]
        [InlineData("PDX1234567", false)]
        public void NoSerialNumber(string sn, bool expected)
        {
            Assert.Equal(expected, Util.noSerialNumber(sn));
        }

        [Fact]
        public void HexAndPortChecks()
        {
            // Space-separated two-digit pairs pass; an odd-length run or non-hex letters fail.
            Assert.True(Util.IsHexFormat("25 31 50 4F 57 52 20 3F 0D"));
            Assert.False(Util.IsHexFormat("253"));
            Assert.False(Util.IsHexFormat("ZZ"));
            // Lowercase pairs are accepted, and each pair becomes one byte.
            Assert.Equal(new byte[] { 0x25, 0x31, 0x0D }, Util.GetByteArray("25 31 0d"));
            Assert.True(Util.IsValidPort("4352"));
            // Valid ports run from 1 to 65535; 0, 65536 and text are rejected.
            Assert.False(Util.IsValidPort("0"));
            Assert.False(Util.IsValidPort("65536"));
            Assert.False(Util.IsValidPort("port"));
        }

        [Fact]
        public void SaltedHashRoundTripsAndDecodeNeverThrows()
        {
            string encoded = Util.EncodeSaltedHash("s3cret", "salt");
            Assert.NotEqual("s3cret", encoded);
            Assert.Equal("s3cret", Util.DecodeSaltedHash(encoded, "salt"));
            // A different salt yields a different string rather than an error.
            Assert.NotEqual("s3cret", Util.DecodeSaltedHash(encoded, "other"));
            // Input that is not Base64, or empty input, decodes to an empty string.
            Assert.Equal("", Util.DecodeSaltedHash("not base64!", "salt"));
            Assert.Equal("", Util.DecodeSaltedHash("", "salt"));
        }

        [Fact]
        public void LoggingGoesOnAfterAWriteToALockedLogFailed()
        {
            Util.Log("before");
            // FileShare.None keeps the log writer out while this handle is open.
            using (File.Open(Util.DMSLocalLogFile, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.ThrowsAny<IOException>(() => Util.Log("locked"));
            }
            // Log must finish within 5 seconds once the file is free, showing the failed write
            // left nothing locked.
            Assert.True(Task.Run(() => Util.Log("after")).Wait(5000));
        }
    }
}
