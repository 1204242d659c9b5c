/*
 * Runs the projector firmware transfer code against a loopback receiver on port 8080 and checks
 * the frames it sent. Also covers unpacking a local zip, OTA version normalizing and an OTA
 * download cut short. FrameReceiver reads each frame's length from its header, records the frame
 * and writes back what the reply function picks from the command byte. There is one reply per
 * frame, so the client's request and answer stay in step. Updater classes whose constructors need
 * a window are made with GetUninitializedObject, and their private members are reached by
 * reflection.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using mdaTool;
using Xunit;
using WorkType = mdaTool.FirmwareUpdater.ENUM_CJOB4TRANFER_WORK_TYPE;

namespace mdaTool.Tests
{
    /// <summary>
    /// A projector's firmware receiver on 127.0.0.1:8080: reads whole frames (2- or 4-byte length
    /// after 4B AC) and answers each with reply(frame) in one write.
    /// </summary>
    internal sealed class FrameReceiver : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 8080);
        public readonly List<byte[]> Frames = new List<byte[]>();

        public FrameReceiver(int lengthBytes, Func<byte[], byte[]> reply)
        {
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Task.Run(() =>
            {
                using TcpClient client = _listener.AcceptTcpClient();
                NetworkStream stream = client.GetStream();
                // The head is 4B AC plus the length field: 4 bytes for lengthBytes 2, and 6 for
                // lengthBytes 4.
                byte[] head = new byte[2 + lengthBytes];
                while (Read(stream, head))
                {
                    // The length bytes are read big-endian, and the body after the length field is
                    // that long: 00 05 gives 5, so an Ack frame is 4 + 5 = 9 bytes.
                    byte[] rest = new byte[head.Skip(2).Aggregate(0, (length, b) => length << 8 | b)];
                    Read(stream, rest);
                    byte[] frame = head.Concat(rest).ToArray();
                    lock (Frames) Frames.Add(frame);
                    stream.Write(reply(frame));
                }
            });
        }

        /// <summary>
        /// Fills the whole buffer across as many reads as needed; false means the stream ended
        /// first, which ends the receive loop.
        /// </summary>
        private static bool Read(NetworkStream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            }
            return true;
        }

        /// <summary>
        /// The length field 00 05 covers the five bytes after it; status defaults to 0, and the
        /// refused-packet test passes 1.
        /// </summary>
        public static byte[] Ack(byte command, byte status = 0) => new byte[] { 0x4B, 0xAC, 0x00, 0x05, 0x00, command, status, 0x00, 0xC8 };

        public void Dispose() => _listener.Stop();
    }

    [Collection("DevicePorts")]
    public class FirmwareUpdateTests
    {
        /// <summary>
        /// The loopback address makes the transfer code connect to FrameReceiver;
        /// FlashDeviceParameters T6 matches the _T6 table that Transfer writes.
        /// </summary>
        private static ProjectorObject Projector(int index) => new ProjectorObject { Index = index, ipAddress = IPAddress.Loopback, DeviceName = "PJ", FlashDeviceParameters = "T6" };

        private static string Image(int length)
        {
            string path = Path.GetTempFileName();
            // Each byte is i * 7 truncated to a byte, so the content is not uniform and misplaced
            // data shows up in comparisons.
            File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray());
            return path;
        }

        /// <summary>
        /// FTClientCode against a receiver that reports ATOP record 1234 and flash id ABCD; the
        /// table beside the program gives offset 4096 for that pair. dataStatus answers each packet.
        /// </summary>
        private static (ProjectorObject, List<byte[]>, byte[]) Transfer(byte dataStatus)
        {
            // The table sits in an external folder beside the program's assembly, and the path is
            // joined with backslashes.
            string table = Path.GetDirectoryName(typeof(Util).Assembly.Location) + "\\external\\FlashDeviceParameters_T6.txt";
            Directory.CreateDirectory(Path.GetDirectoryName(table));
            // Two rows share record 0x1234 and differ in flash id: 0x1111 gives 512 and 0xABCD
            // gives 4096. Expecting 4096 shows the row was chosen by the id the receiver reports.
            File.WriteAllText(table, "a,0x1111,c,d,0x1234,512,\nb,0xABCD,c,d,0x1234,4096,\n");
            // 61431 is one byte more than a 61430-byte packet, so the image goes out in two data
            // frames.
            string image = Image(61431);
            ProjectorObject projector = Projector(1);
            // Command 0xE0 gets the record 12 34 and the id AB CD, 0xF1 data frames get
            // dataStatus, and every other command gets a status-0 Ack.
            using (var receiver = new FrameReceiver(2, frame => frame[5] == 0xE0 ? new byte[] { 0x4B, 0xAC, 0x00, 0x07, 0x00, 0xE0, 0x12, 0x34, 0xAB, 0xCD, 0xC8 }
                : FrameReceiver.Ack(frame[5], frame[5] == 0xF1 ? dataStatus : (byte)0)))
            {
                FirmwareUpdateUtil.FTClientCode.SendFile(image, projector, 128, CancellationToken.None);
                return (projector, receiver.Frames, File.ReadAllBytes(image));
            }
        }

        [Fact]
        public void FTClientCodeSendsTheWholeImageInPacketsOf61430()
        {
            var (projector, frames, image) = Transfer(0);
            Assert.Equal((int)WorkType.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER_COMPLETE, projector.Status);
            Assert.Equal(new byte[] { 0x0A, 0xE0, 0xE1, 0xE2, 0xF1, 0xF1, 0x0D }, frames.Select(f => f[5]));
            // Set flash: bootloader size 128, the table's offset 4096, the device's record and id.
            Assert.Equal(new byte[] { 0x00, 0x80, 0x10, 0x00, 0x12, 0x34, 0xAB, 0xCD }, frames[2].Skip(6).Take(8));
            // 00 00 EF F7 is 61431, the image length.
            Assert.Equal(new byte[] { 0x00, 0x00, 0xEF, 0xF7 }, frames[3].Skip(6).Take(4));
            // Each data frame has 9 header bytes and one trailing byte; joined, the bodies must
            // give the image back byte for byte.
            Assert.Equal(image, frames.Where(f => f[5] == 0xF1).SelectMany(f => f.Skip(9).SkipLast(1)));
            // The first data frame carries a full 61430-byte packet plus those 10 framing bytes.
            Assert.Equal(61430 + 10, frames[4].Length);
            Assert.Equal("100%", projector.ProgressPercentValue);
        }

        [Fact]
        public void FTClientCodeResendsARefusedPacketTwiceThenFails()
        {
            var (projector, frames, _) = Transfer(1);
            Assert.Equal((int)WorkType.ENUM_CJOB4TRANFER_WORK_TYPE_ERROR_TRANSFER, projector.Status);
            // The first send plus two resends, each refused, make three data frames.
            Assert.Equal(3, frames.Count(f => f[5] == 0xF1));
            // After the failure the closing 0x0D command is never sent.
            Assert.DoesNotContain(frames, f => f[5] == 0x0D);
        }

        [Fact]
        public void FTClientCode958SendsTheImageAndPollsUntilProgrammed()
        {
            string image = Image(3000);
            ProjectorObject projector = Projector(2);
            // These frames have a 4-byte length field, so the command sits at index 7; 0xF3 gets
            // its own reply frame and every other command an Ack.
            using (var receiver = new FrameReceiver(4, frame => frame[7] == 0xF3 ? new byte[] { 0x4B, 0xAC, 0x00, 0x05, 0x00, 0xF3, 0x0B, 0x65, 0xC8 } : FrameReceiver.Ack(frame[7])))
            {
                FirmwareUpdateUtil.FTClientCode958.SendFile(image, projector, 128, (int)FirmwareUpdater.FWType.DLP, CancellationToken.None);
                Assert.Equal((int)WorkType.ENUM_CJOB4TRANFER_WORK_TYPE_TRANSFER_COMPLETE, projector.Status);
                Assert.Equal(new byte[] { 0x0A, 0xE2, 0xF1, 0xF3, 0x0D }, receiver.Frames.Select(f => f[7]));
                Assert.Equal(0x01, receiver.Frames[0][8]);
                // The 3000-byte image fits in one data frame, whose body starts after 11 header
                // bytes.
                Assert.Equal(File.ReadAllBytes(image), receiver.Frames[2].Skip(11).SkipLast(1));
                Assert.Equal(200, projector.ProgressValue);
            }
        }

        [Fact]
        public async Task LocalZipUnpacksLanMcuDlpEntriesIntoTheModelFolderOnly()
        {
            string zip = Path.GetTempFileName();
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Update))
            {
                // The model folder ends in "\", which is no separator on Linux: the escaping entry starts with "/".
                foreach (string name in new[] { "X_LAN_1.dld", "X_DLP_1.img", "readme.txt", "/../../evil_MCU_1.bin" })
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write(name);
                }
            }
            // The updater's constructor needs the main window's tree; unpacking does not.
            var updater = (LocalFirmwareUpdater)RuntimeHelpers.GetUninitializedObject(typeof(LocalFirmwareUpdater));
            // The private zip path is set by reflection because the constructor was skipped.
            typeof(LocalFirmwareUpdater).GetField("_zipFilePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(updater, zip);
            var table = new ProjectorsDictionary("k") { Model = "TESTLOCAL" };
            await updater.GetUpdateFiles(table);
            Assert.Equal(Util.MdaFolderPath + "TESTLOCAL\\", table.FolderPath);
            Assert.Equal(table.FolderPath + "X_LAN_1.dld", table.FilePathLAN);
            Assert.Equal("X_DLP_1.img", File.ReadAllText(table.FilePathDLP));
            // The entry whose path leads out of the model folder is not unpacked, so no MCU file
            // is set.
            Assert.Equal("", table.FilePathMCU);
            // readme.txt matches none of the LAN, MCU or DLP names and is not unpacked.
            Assert.False(File.Exists(table.FolderPath + "readme.txt"));
            File.Delete(table.FilePathLAN);
            File.Delete(table.FilePathDLP);
        }

        [Fact]
        public void OtaVersionsAreNormalizedSoTheyCompareAsNumbers()
        {
            object updater = RuntimeHelpers.GetUninitializedObject(typeof(OTAFirmwareUpdater));
            // Invokes a private instance method by name, with one argument, on the uninitialized
            // updater.
            Func<string, object, object> call = (name, arg) => typeof(OTAFirmwareUpdater).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(updater, new[] { arg });
            Assert.Equal("V01.02.03.00", call("VersionNormalizer", "v1.2.3"));
            Assert.Equal("V01.02.03.04", call("VersionNormalizer", "DLP 1.2.3.4"));
            Assert.Equal("", call("VersionNormalizer", null));
            Assert.True((int)call("RawVersion", call("VersionNormalizer", "1.10")) > (int)call("RawVersion", call("VersionNormalizer", "1.9.9")));
            Assert.Equal(-1, call("RawVersion", "NIW"));
        }

        [Fact]
        public async Task OtaDownloadCutShortLeavesNoImageBehind()
        {
            // Port 0 lets the system pick a free port.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            int port = ((IPEndPoint)server.LocalEndpoint).Port;
            _ = Task.Run(async () =>
            {
                using TcpClient client = await server.AcceptTcpClientAsync();
                await client.GetStream().ReadAsync(new byte[4096]);
                // The reply announces 100000 bytes but sends 10 and closes, cutting the download
                // short.
                await client.GetStream().WriteAsync(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100000\r\n\r\n0123456789"));
            });
            // The port in the name keeps this image path apart from other runs.
            string image = Path.Combine(Path.GetTempPath(), $"PJ_DLP_{port}.img");
            await OTAFirmwareUpdater.DownloadFromUrl($"http://127.0.0.1:{port}/PJ_DLP.img", image);
            server.Stop();
            Assert.False(File.Exists(image));
        }
    }
}
