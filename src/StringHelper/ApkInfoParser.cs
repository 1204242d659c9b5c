/*
 * Opens an APK as a zip archive and copies its binary manifest and resource table into memory. The
 * manifest is walked chunk by chunk: its string pool and resource-id map are collected, and then
 * the attributes of the manifest and application elements are copied into the public properties.
 * An attribute that is a reference is looked up in the resource table by ResolveString, which
 * follows further references. All multi-byte fields are read as little-endian. ParseManifest and
 * ResolveString depend on _resources, which CreateParser sets first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace mdaTool.StringHelper
{
    /// <summary>
    /// Reads an APK's name, package and version from its binary AndroidManifest.xml and resources.arsc.
    /// </summary>
    public class ApkInfoParser
    {
        // Chunk types of the Android binary resource format.
        private const int RES_STRING_POOL_TYPE = 0x0001;
        private const int RES_TABLE_TYPE = 0x0002;
        private const int RES_XML_TYPE = 0x0003;
        private const int RES_XML_START_ELEMENT_TYPE = 0x0102;
        private const int RES_XML_RESOURCE_MAP_TYPE = 0x0180;
        private const int RES_TABLE_PACKAGE_TYPE = 0x0200;
        private const int RES_TABLE_TYPE_TYPE = 0x0201;

        // Value types of Res_value.
        private const int TYPE_REFERENCE = 0x01;
        private const int TYPE_STRING = 0x03;
        private const int TYPE_INT_DEC = 0x10;
        private const int TYPE_INT_HEX = 0x11;

        // android:label, android:versionCode and android:versionName; the attribute names may be
        // stripped, the resource ids are not.
        private const uint ATTR_LABEL = 0x01010001;
        private const uint ATTR_VERSION_CODE = 0x0101021b;
        private const uint ATTR_VERSION_NAME = 0x0101021c;

        public string ApplicationName { get; private set; }
        public string PackageName { get; private set; }
        public string VersionName { get; private set; }
        public string VersionCode { get; private set; }

        /// <summary>
        /// Holds the bytes of resources.arsc, or null when the APK has none; in that case every
        /// reference resolves to null.
        /// </summary>
        private byte[] _resources;

        /// <summary>
        /// False when the file is no APK or lacks the package name, version code or version name.
        /// An application without a label is named after its package, as Android does.
        /// </summary>
        public bool CreateParser(string apkPath)
        {
            try
            {
                byte[] manifest;
                // The archive is closed once both entries have been copied, so all later parsing
                // works on byte arrays only.
                using (ZipArchive apk = ZipFile.OpenRead(apkPath))
                {
                    manifest = ReadEntry(apk, "AndroidManifest.xml");
                    _resources = ReadEntry(apk, "resources.arsc");
                }
                // A binary XML file starts with its chunk type, so a plain-text manifest or any
                // other file is rejected here.
                if (manifest == null || ReadUInt16(manifest, 0) != RES_XML_TYPE)
                {
                    return false;
                }
                ParseManifest(manifest);
                ApplicationName = string.IsNullOrEmpty(ApplicationName) ? PackageName : ApplicationName;
                // VersionCode must parse as an int: for example, "42" passes, while null (the
                // attribute was never read) fails.
                return !string.IsNullOrEmpty(PackageName) && int.TryParse(VersionCode, out _) && !string.IsNullOrEmpty(VersionName);
            }
            catch (Exception ex)
            {
                // Out-of-range offsets in a damaged file throw from array indexing or BitConverter
                // and end up here, so bad input yields false rather than an exception.
                Util.Log("ApkInfoParser " + apkPath + ": " + ex.Message);
                return false;
            }
        }

        private static byte[] ReadEntry(ZipArchive apk, string name)
        {
            ZipArchiveEntry entry = apk.GetEntry(name);
            if (entry == null)
            {
                return null;
            }
            using (Stream stream = entry.Open())
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private void ParseManifest(byte[] xml)
        {
            List<string> strings = null;
            uint[] resourceIds = new uint[0];
            // Each chunk starts with a type (2 bytes), a header size (2) and a total size (4).
            // Skipping the outer header's own size lands on the first inner chunk; for example, a
            // header size of 8 gives an offset of 8.
            int offset = ReadUInt16(xml, 2);
            while (offset + 8 <= xml.Length)
            {
                int type = ReadUInt16(xml, offset);
                int headerSize = ReadUInt16(xml, offset + 2);
                int size = (int)ReadUInt32(xml, offset + 4);
                if (type == RES_STRING_POOL_TYPE)
                {
                    strings = ReadStringPool(xml, offset);
                }
                else if (type == RES_XML_RESOURCE_MAP_TYPE)
                {
                    // The map holds 4-byte ids after the header, and entry i is the resource id of
                    // string i; for example, size 24 with header 8 gives 4 ids.
                    resourceIds = new uint[(size - headerSize) / 4];
                    for (int i = 0; i < resourceIds.Length; i++)
                    {
                        resourceIds[i] = ReadUInt32(xml, offset + headerSize + i * 4);
                    }
                }
                else if (type == RES_XML_START_ELEMENT_TYPE)
                {
                    // ParseElement works with whatever pool and map have been read up to this
                    // chunk. The element data starts after the chunk header.
                    ParseElement(xml, offset + headerSize, strings, resourceIds);
                }
                offset += size;
            }
        }

        /// <summary>
        /// Reads the attributes of the manifest and application elements; all others are skipped.
        /// </summary>
        private void ParseElement(byte[] xml, int ext, List<string> strings, uint[] resourceIds)
        {
            // The element's namespace index (4 bytes) comes first, and its name index comes next.
            string element = strings[(int)ReadUInt32(xml, ext + 4)];
            if (element != "manifest" && element != "application")
            {
                return;
            }
            int attributeStart = ReadUInt16(xml, ext + 8);
            int attributeSize = ReadUInt16(xml, ext + 10);
            int attributeCount = ReadUInt16(xml, ext + 12);
            for (int i = 0; i < attributeCount; i++)
            {
                // Offsets are relative to ext; for example, with attributeStart 20 and
                // attributeSize 20, attribute 2 begins at ext + 60.
                int attribute = ext + attributeStart + i * attributeSize;
                // Each attribute holds a namespace (4 bytes), a name (4), a raw value (4) and then
                // a typed value: size (2), a zero byte, the type (1) and the data (4). That puts
                // the type at +15 and the data at +16.
                int nameIndex = (int)ReadUInt32(xml, attribute + 4);
                // Strings past the end of the map have no resource id, so the match below falls
                // back to the attribute name.
                uint id = nameIndex < resourceIds.Length ? resourceIds[nameIndex] : 0;
                string name = strings[nameIndex];
                int dataType = xml[attribute + 15];
                uint data = ReadUInt32(xml, attribute + 16);
                string value;
                if (dataType == TYPE_STRING)
                {
                    value = strings[(int)data];
                }
                else if (dataType == TYPE_INT_DEC || dataType == TYPE_INT_HEX)
                {
                    // A hex value is also written out as signed decimal; for example, 0x0000002A
                    // becomes "42".
                    value = ((int)data).ToString();
                }
                else if (dataType == TYPE_REFERENCE)
                {
                    value = ResolveString(data, 0);
                }
                else
                {
                    // Values of any other type, such as booleans, are skipped.
                    continue;
                }

                // When an attribute occurs more than once, the later value overwrites the earlier
                // one.
                if (element == "manifest" && name == "package")
                {
                    PackageName = value;
                }
                else if (element == "manifest" && (id == ATTR_VERSION_CODE || name == "versionCode"))
                {
                    VersionCode = value;
                }
                else if (element == "manifest" && (id == ATTR_VERSION_NAME || name == "versionName"))
                {
                    VersionName = value;
                }
                else if (element == "application" && (id == ATTR_LABEL || name == "label"))
                {
                    ApplicationName = value;
                }
            }
        }

        /// <summary>
        /// Looks a resource id (0xPPTTEEEE) up in resources.arsc. The default configuration wins;
        /// without one, the first configuration that has the entry is taken.
        /// </summary>
        private string ResolveString(uint resourceId, int depth)
        {
            // The depth limit ends a chain of references after 8 hops by returning null.
            if (_resources == null || depth > 8 || ReadUInt16(_resources, 0) != RES_TABLE_TYPE)
            {
                return null;
            }
            // For example, id 0x7F0B0012 splits into package 0x7F, type 0x0B and entry 0x12.
            int packageId = (int)(resourceId >> 24);
            int typeId = (int)((resourceId >> 16) & 0xFF);
            int entryIndex = (int)(resourceId & 0xFFFF);
            List<string> values = null;
            string found = null;

            int offset = ReadUInt16(_resources, 2);
            while (offset + 8 <= _resources.Length)
            {
                int type = ReadUInt16(_resources, offset);
                int size = (int)ReadUInt32(_resources, offset + 4);
                // Only top-level pools are read here. The table's value strings are such a pool,
                // and the pools inside a package are passed over by the inner walk.
                if (type == RES_STRING_POOL_TYPE)
                {
                    values = ReadStringPool(_resources, offset);
                }
                else if (type == RES_TABLE_PACKAGE_TYPE && ReadUInt32(_resources, offset + 8) == packageId)
                {
                    // The child chunks begin right after the package header, and the walk stops at
                    // the end of the package.
                    int chunk = offset + ReadUInt16(_resources, offset + 2);
                    while (chunk < offset + size)
                    {
                        int chunkHeader = ReadUInt16(_resources, chunk + 2);
                        int chunkSize = (int)ReadUInt32(_resources, chunk + 4);
                        // A type chunk holds the type id at +8, a zero byte at +9, the entry count
                        // at +12 and the start of its entries at +16, followed by its
                        // configuration.
                        if (ReadUInt16(_resources, chunk) == RES_TABLE_TYPE_TYPE && _resources[chunk + 8] == typeId
                            && _resources[chunk + 9] == 0 && entryIndex < ReadUInt32(_resources, chunk + 12))
                        {
                            // The table of entry offsets follows the type header, and 0xFFFFFFFF
                            // marks an entry that this configuration lacks.
                            uint entryOffset = ReadUInt32(_resources, chunk + chunkHeader + entryIndex * 4);
                            int entry = chunk + (int)ReadUInt32(_resources, chunk + 16) + (int)entryOffset;
                            // A complex (map) entry holds no single value.
                            if (entryOffset != 0xFFFFFFFF && (ReadUInt16(_resources, entry + 2) & 0x0001) == 0)
                            {
                                // An entry has a size (2 bytes), flags (2) and a key (4), followed
                                // by its value. Adding the entry size gives the value, whose type
                                // is at +3 and data at +4.
                                int dataType = _resources[entry + ReadUInt16(_resources, entry) + 3];
                                uint data = ReadUInt32(_resources, entry + ReadUInt16(_resources, entry) + 4);
                                // A reference leads to another lookup one level deeper; any other
                                // value type gives null.
                                string value = dataType == TYPE_STRING ? values[(int)data]
                                    : dataType == TYPE_REFERENCE ? ResolveString(data, depth + 1) : null;
                                // The language of the configuration follows its size and imsi fields.
                                if (ReadUInt16(_resources, chunk + 28) == 0)
                                {
                                    // The first configuration with no language set returns at
                                    // once. For example, a French entry met earlier is only kept
                                    // in found.
                                    return value;
                                }
                                // Only the first language-specific match is kept, as a fallback
                                // for the case where no language-free configuration holds the
                                // entry.
                                found = found ?? value;
                            }
                        }
                        chunk += chunkSize;
                    }
                }
                offset += size;
            }
            // Null when the package, type or entry isn't found.
            return found;
        }

        private static List<string> ReadStringPool(byte[] data, int offset)
        {
            // The pool header holds the string count at +8, the flags at +16 and the start of the
            // string data at +20. The 4-byte offsets follow the header.
            int count = (int)ReadUInt32(data, offset + 8);
            bool utf8 = (ReadUInt32(data, offset + 16) & 0x100) != 0;
            int stringsStart = offset + (int)ReadUInt32(data, offset + 20);
            int offsets = offset + ReadUInt16(data, offset + 2);
            List<string> strings = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                // Each offset is relative to the start of the string data.
                int position = stringsStart + (int)ReadUInt32(data, offsets + i * 4);
                if (utf8)
                {
                    // UTF-16 length, then UTF-8 byte length, each one byte or two when the high
                    // bit is set.
                    position += (data[position] & 0x80) != 0 ? 2 : 1;
                    int length = data[position] & 0x7F;
                    if ((data[position] & 0x80) != 0)
                    {
                        // Example: bytes 0x85 0x10 give (0x05 << 8) | 0x10 = 1296 bytes.
                        length = (length << 8) | data[position + 1];
                        position++;
                    }
                    strings.Add(Encoding.UTF8.GetString(data, position + 1, length));
                }
                else
                {
                    // The length is in UTF-16 code units, and a set high bit means a second 16-bit
                    // word follows. Five characters read 10 bytes, starting after the length.
                    int length = ReadUInt16(data, position);
                    if ((length & 0x8000) != 0)
                    {
                        length = ((length & 0x7FFF) << 16) | ReadUInt16(data, position + 2);
                        position += 2;
                    }
                    strings.Add(Encoding.Unicode.GetString(data, position + 2, length * 2));
                }
            }
            return strings;
        }

        private static int ReadUInt16(byte[] data, int offset)
        {
            // Little-endian: the low byte comes first.
            return data[offset] | (data[offset + 1] << 8);
        }

        private static uint ReadUInt32(byte[] data, int offset)
        {
            // BitConverter follows the host's byte order. It throws when fewer than 4 bytes
            // remain, and CreateParser catches that.
            return BitConverter.ToUInt32(data, offset);
        }
    }
}
