/*
 * Exercises the main window's file jobs with no window open. It checks the tree file that
 * CreateNewMDATreeFile writes and round-trips it through a password-protected archive made by
 * WebServerService.Compression and opened by Decompression. It also covers zipping a folder and an
 * archive entry that points outside the target folder. Each test works in its own temporary
 * directory, which Dispose deletes.
 */
using System.IO;
using System.Xml.Linq;
using Ionic.Zip;
using Ionic.Zlib;
using mdaTool.pop;
using Xunit;

namespace mdaTool.Tests
{
    /// <summary>
    /// The main window's file jobs below the windows: the empty tree file, Backup/Restore (.df) and
    /// Export/Import (.edf) through WebServerService.Compression/Decompression.
    /// </summary>
    public sealed class MainWindowFilesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own directory.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("mda-files").FullName;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void NewTreeFileCountsAsEmptyAndComesBackFromBackupOnlyWithItsPassword()
        {
            // The real tree file is saved first and put back in finally, because the test
            // overwrites it.
            string before = File.Exists(Util.TreePath) ? File.ReadAllText(Util.TreePath) : null;
            try
            {
                Util.CreateNewMDATreeFile();
                XDocument tree = XDocument.Load(Util.TreePath);
                // MainWindow's start shows the empty-repository panel for exactly two elements.
                Assert.Equal(2, tree.Descendants().Count());
                // The group element must carry each of these attributes.
                foreach (string attribute in new[] { "name", "class", "groupName", "brandName", "modelName", "input", "ip", "light", "mac", "description" })
                {
                    Assert.NotNull(tree.Root.Element("group").Attribute(attribute));
                }
                // Backup zips the tree file, Restore extracts it into the data folder by its name.
                string treeFile = Path.Combine(_dir, "MDATree.xml");
                File.Copy(Util.TreePath, treeFile);
                string df = Path.Combine(_dir, "devices.df");
                // The same password is needed again to restore.
                Assert.True(WebServerService.Compression(treeFile, df, "<backup-archive-password>", CompressionLevel.Default));
                string restored = Directory.CreateDirectory(Path.Combine(_dir, "restored")).FullName;
                // A wrong password throws rather than returning false.
                Assert.Throws<BadPasswordException>(() => WebServerService.Decompression(df, restored, "other", ""));
                Assert.True(WebServerService.Decompression(df, restored, "<backup-archive-password>", ""));
                Assert.Equal(File.ReadAllText(treeFile), File.ReadAllText(Path.Combine(restored, "MDATree.xml")));
            }
            finally
            {
                // No tree file existed before, so the one the test created is removed.
                if (before == null)
                {
                    File.Delete(Util.TreePath);
                }
                else
                {
                    File.WriteAllText(Util.TreePath, before);
                }
            }
        }

        [Fact]
        public void ExportedDevicesImportWithTheExportPasswordAndNoEntryLeavesTheFolder()
        {
            string xml = Path.Combine(_dir, "devices.xml");
            new XDocument(new XElement("root", new XElement("node", new XAttribute("name", "P1"), new XAttribute("ip", "127.0.0.1")))).Save(xml);
            string edf = Path.Combine(_dir, "devices.edf");
            // Export and import share ExportDevice.ArchivePassword.
            Assert.True(WebServerService.Compression(xml, edf, ExportDevice.ArchivePassword, CompressionLevel.Default));
            string import = Directory.CreateDirectory(Path.Combine(_dir, "import")).FullName;
            Assert.True(WebServerService.Decompression(edf, import, ExportDevice.ArchivePassword, ""));
            Assert.Equal(File.ReadAllText(xml), File.ReadAllText(Path.Combine(import, "devices.xml")));

            // A folder (the agent's log upload) is zipped with its files at the archive root.
            string folderZip = Path.Combine(_dir, "log.zip");
            // With no password and no compression, the folder's single file ends up as a root
            // entry.
            Assert.True(WebServerService.Compression(import, folderZip, "", CompressionLevel.None));
            using (ZipFile zip = ZipFile.Read(folderZip))
            {
                Assert.Equal(new[] { "devices.xml" }, zip.EntryFileNames.ToArray());
            }

            string evil = Path.Combine(_dir, "evil.edf");
            using (ZipFile zip = new ZipFile())
            {
                // An entry named with ../ would be written one folder above the import folder.
                zip.AddEntry("../outside.xml", "<root/>");
                zip.Save(evil);
            }
            // Decompression throws InvalidDataException instead, and no file appears outside.
            Assert.Throws<InvalidDataException>(() => WebServerService.Decompression(evil, import, "", ""));
            Assert.False(File.Exists(Path.Combine(_dir, "outside.xml")));
        }
    }
}
