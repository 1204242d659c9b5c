/*
 * Builds a minimal binary Android manifest and resource table inside a zip and checks what
 * ApkInfoParser reads from it. It must get the package name and version code and name, and resolve
 * the label reference through the table. Chunk, Pool and Element assemble the binary pieces. Serve
 * answers a single HTTP request on a free loopback port, feeding the JSON model update and the
 * version check.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using mdaTool;
using mdaTool.StringHelper;
using Xunit;

namespace mdaTool.Tests
{
    public class UpgradeWebTests
    {
        /// <summary>
        /// An Android resource chunk: type, header size, total size, the rest of the header, body.
        /// </summary>
        private static byte[] Chunk(int type, byte[] header, params byte[][] body)
        {
            // Header size is 8 plus the extra header bytes, and the total adds the body: Chunk(3,
            // empty) has header size 8.
            byte[] rest = body.SelectMany(b => b).ToArray();
            return BitConverter.GetBytes((ushort)type).Concat(BitConverter.GetBytes((ushort)(8 + header.Length)))
                .Concat(BitConverter.GetBytes(8 + header.Length + rest.Length)).Concat(header).Concat(rest).ToArray();
        }

        private static byte[] Ints(params int[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

        private static byte[] Pool(params string[] strings)
        {
            // Each string is its length in chars, then UTF-16 text with a terminating zero: "Demo
            // App" takes 2 + 18 = 20 bytes.
            byte[][] data = strings.Select(s => BitConverter.GetBytes((ushort)s.Length).Concat(Encoding.Unicode.GetBytes(s + "\0")).ToArray()).ToArray();
            // Each offset sums the lengths before it, so two 20-byte strings get offsets 0 and 20.
            int[] offsets = data.Select((d, i) => data.Take(i).Sum(x => x.Length)).ToArray();
            // The header holds the count, no styles, flags 0, a strings start of 28 + 4 per offset
            // (36 for two strings), and styles at 0.
            return Chunk(1, Ints(strings.Length, 0, 0, 28 + 4 * strings.Length, 0), Ints(offsets), data.SelectMany(d => d).ToArray());
        }

        /// <summary>
        /// A start element with (name index, value type, data) attributes; a string's data is its index.
        /// </summary>
        private static byte[] Element(int name, params (int name, byte type, int data)[] attributes)
        {
            // Namespace -1, the name index, attribute start 20 and size 20, the count, then zero
            // id, class and style indexes.
            byte[] ext = Ints(-1, name).Concat(new byte[] { 20, 0, 20, 0, (byte)attributes.Length, 0, 0, 0, 0, 0, 0, 0 }).ToArray();
            // Each 20-byte attribute holds namespace -1, the name, a raw string index for type 3
            // or else -1, then size 8, the type and the data.
            return Chunk(0x102, Ints(1, -1), ext, attributes.SelectMany(a => Ints(-1, a.name, a.type == 3 ? a.data : -1)
                .Concat(new byte[] { 8, 0, 0, a.type }).Concat(Ints(a.data))).ToArray());
        }

        [Fact]
        public void ApkInfoParserReadsPackageVersionsAndTheLabelThroughTheResourceTable()
        {
            // The resource map pairs the first three pool strings, in order, with attribute ids.
            // The manifest element carries versionCode 42, versionName as string 7 and package as
            // string 6, and the application label references 0x7f010001.
            byte[] manifest = Chunk(3, new byte[0],
                Pool("versionCode", "versionName", "label", "package", "manifest", "application", "com.example.demo", "1.2.3"),
                Chunk(0x180, new byte[0], Ints(0x0101021b, 0x0101021c, 0x01010001)),
                Element(4, (0, 0x10, 42), (1, 3, 7), (3, 3, 6)),
                Element(5, (2, 1, 0x7f010001)));
            // Package 0x7f, type 1: entry 1 is "Demo App" in the default configuration, "Demo-App"
            // in German, which comes first.
            byte[] Type(string language) => Chunk(0x201, new byte[] { 1, 0, 0, 0 }.Concat(Ints(2, 56, 28, 0)).Concat(Encoding.ASCII.GetBytes(language.PadRight(4, '\0')))
                .Concat(new byte[16]).ToArray(), Ints(-1, 0, 8, language == "" ? 0 : 1, 8 | 3 << 24, language == "" ? 0 : 1));
            // One package with a global pool of the two label strings; the package header is its
            // id 0x7f followed by 276 zero bytes.
            byte[] resources = Chunk(2, Ints(1), Pool("Demo App", "Demo-App"),
                Chunk(0x200, Ints(0x7f).Concat(new byte[256 + 20]).ToArray(), Type("de"), Type("")));

            string apk = Path.GetTempFileName();
            File.Delete(apk);
            using (ZipArchive archive = ZipFile.Open(apk, ZipArchiveMode.Create))
            {
                using (Stream s = archive.CreateEntry("AndroidManifest.xml").Open()) s.Write(manifest);
                using (Stream s = archive.CreateEntry("resources.arsc").Open()) s.Write(resources);
            }
            var parser = new ApkInfoParser();
            Assert.True(parser.CreateParser(apk));
            // The default-configuration value is picked although the German entry comes first.
            Assert.Equal(("com.example.demo", "42", "1.2.3", "Demo App"), (parser.PackageName, parser.VersionCode, parser.VersionName, parser.ApplicationName));

            File.WriteAllText(apk, "not a zip");
            // A file that is not a zip makes CreateParser return false.
            Assert.False(new ApkInfoParser().CreateParser(apk));
        }

        /// <summary>
        /// Serves one reply on 127.0.0.1 and returns its address.
        /// </summary>
        private static string Serve(byte[] reply)
        {
            // Port 0 lets the system choose, and the port is freed again so HttpListener can take
            // it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                HttpListenerContext context = await listener.GetContextAsync();
                await context.Response.OutputStream.WriteAsync(reply);
                context.Response.Close();
                // The listener stops after its one reply.
                listener.Stop();
            });
            return url;
        }

        [Fact]
        public async Task JsonFileUpdateWritesTheModelFilesOfTheSetIntoTheJsonFolders()
        {
            var zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                // The json+ entry must reach its model folder, and the ../ entry must not land in
                // the data folder root.
                foreach (string name in new[] { "json+/T6MODEL.json", "other/T6MODEL.json", "json/../T6MODEL.json" })
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open())) writer.Write(name);
                }
            }
            string target = Util.MdaFolderPath + "json+\\T6MODEL.json";
            File.Delete(target);
            ConfigSetting.Default["JsonUpdateUrl"] = Serve(zip.ToArray());
            var tokens = new List<CancellationTokenSource>();

            await WebServerService.JsonFileUpdate(tokens, true);

            Assert.Equal("json+/T6MODEL.json", File.ReadAllText(target));
            Assert.False(File.Exists(Util.MdaFolderPath + "T6MODEL.json"));
            // The update leaves no cancellation source behind in the list.
            Assert.Empty(tokens);
            File.Delete(target);
        }

        [Fact]
        public async Task VersionCheckOffersOnlyAHigherVersion()
        {
            ConfigSetting.Default["SoftwareVersionUrl"] = Serve(Encoding.UTF8.GetBytes("{\"version\":\"99.0.0.0\",\"download_path\":\"http://127.0.0.1/setup.exe\"}"));
            Assert.Equal("http://127.0.0.1/setup.exe", (await WebServerService.CheckVersion())["download_path"].ToString());
            ConfigSetting.Default["SoftwareVersionUrl"] = Serve(Encoding.UTF8.GetBytes("{\"version\":\"" + ConfigSetting.Version + "\"}"));
            // The same version as ConfigSetting.Version gives null.
            Assert.Null(await WebServerService.CheckVersion());
        }
    }
}
