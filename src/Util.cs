using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace mdaTool
{
    public static partial class Util
    {
        #region Paths and files
        /// <summary>
        /// Per-user data folder. It ends in a backslash because callers append file and folder
        /// names to it directly. MdaCommand.cs LoadJson reads the json folders from the same place.
        /// </summary>
        public static string MdaFolderPath
        {
            get
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ZallaRo\MDA\";
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string TreePath { get { return MdaFolderPath + "MDATree.xml"; } }

        public static string DevicesXmlPath { get { return MdaFolderPath + "devices.xml"; } }

        public static string StatusLogPath { get { return MdaFolderPath + "StatusLog.txt"; } }

        /// <summary>
        /// Today's file of the general log, named as LogSystem.writeLine names it.
        /// </summary>
        public static string DMSLocalLogFile
        {
            get { return MdaFolderPath + @"log\" + typeof(Util).Assembly.GetName().Name + DateTime.Now.ToString("-yyyy-MM-dd") + ".log"; }
        }

        /// <summary>
        /// Writes an empty tree: the root and its one "Uncategorized" group, with every attribute
        /// that BuildNodes reads.
        /// </summary>
        public static void CreateNewMDATreeFile()
        {
            XElement root = new XElement("root",
                new XAttribute("name", "All"), new XAttribute("class", "root"), new XAttribute("groupName", "All"),
                new XAttribute("brandName", "ZallaRo"), new XAttribute("ip", ""), new XAttribute("modelName", ""),
                new XAttribute("input", ""), new XAttribute("light", ""), new XAttribute("description", ""),
                new XElement("group",
                    new XAttribute("name", "Uncategorized"), new XAttribute("groupName", "Uncategorized"), new XAttribute("class", "group"),
                    new XAttribute("brandName", ""), new XAttribute("ip", ""), new XAttribute("modelName", ""), new XAttribute("mac", ""),
                    new XAttribute("input", ""), new XAttribute("light", ""), new XAttribute("description", "")));
            new XDocument(root).Save(TreePath);
        }
        #endregion

        #region Logging
        private static readonly object logLock = new object();
        private static bool logReady;

        public static void Log(string msg)
        {
            // LogSystem has no log folder until Init has run once.
            if (!logReady)
            {
                lock (logLock)
                {
                    if (!logReady)
                    {
                        LogSystem.Init();
                        logReady = true;
                    }
                }
            }
            LogSystem.writeLine(msg);
        }

        private static readonly object statusLogLock = new object();

        /// <summary>
        /// Appends a time-stamped line to the operation log shown in the "Status and Log" window.
        /// </summary>
        public static void WriteStatusLog(string msg)
        {
            lock (statusLogLock)
            {
                File.AppendAllText(StatusLogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + msg + Environment.NewLine);
            }
        }

        /// <summary>
        /// An empty reply or "Block Item" counts as a failure.
        /// </summary>
        public static void WriteStatusLog(string reply, string action, string target)
        {
            bool failed = string.IsNullOrEmpty(reply) || reply == "Block Item";
            WriteStatusLog(target + " " + action + ": " + (failed ? "fail" : "success"));
        }

        public static void StatusLogAndLog(string msg)
        {
            WriteStatusLog(msg);
            Log(msg);
        }
        #endregion

        #region Device types and subtypes
        // Raw device_type values of the model JSON files. The grid shows public displays as
        // "Public Display" and LCD monitors as "Monitor", and the predicates accept those labels too.
        public const string PROJECTOR_TYPE = "projector";
        public const string MONITOR_TYPE = "monitor";
        public const string LCD_TYPE = "lcd";
        public const string WPS_TYPE = "wps";

        // Subtypes. "Android" and "Windows" are fixed by the code; the other two follow the spelling
        // of the code's own log text ("Combo/Embeded monitor").
        private const string ANDROID_SUBTYPE = "Android";
        private const string WINDOWS_SUBTYPE = "Windows";
        private const string COMBO_SUBTYPE = "Combo";
        private const string EMBEDED_SUBTYPE = "Embeded";

        public static bool IsProjector(string type) { return type == PROJECTOR_TYPE; }

        public static bool IsMonitor(string type) { return type == MONITOR_TYPE || type == "Public Display"; }

        public static bool IsLCD(string type) { return type == LCD_TYPE || type == "Monitor"; }

        public static bool IsWPS(string type) { return type == WPS_TYPE; }

        public static bool IsAndroidSubType(string subType) { return subType == ANDROID_SUBTYPE; }

        public static bool IsWindowsSubType(string subType) { return subType == WINDOWS_SUBTYPE; }

        public static bool IsComboSubType(string subType) { return subType == COMBO_SUBTYPE; }

        public static bool IsEmbededSubType(string subType) { return subType == EMBEDED_SUBTYPE; }

        /// <summary>
        /// Devices that run the client app.
        /// </summary>
        public static bool IsSmartDevice(string subType) { return IsAndroidSubType(subType) || IsWindowsSubType(subType); }

        /// <summary>
        /// Combo and embedded devices have no client app; the agent reports their state itself.
        /// </summary>
        public static bool IsNonSmartDevice(string subType) { return IsComboSubType(subType) || IsEmbededSubType(subType); }

        /// <summary>
        /// Agent mode has code only for projectors (any brand) and public displays.
        /// </summary>
        public static bool IsIgnoredDevicesToAgentMode(MDATreeNode node)
        {
            return !(IsProjector(node.deviceType) || IsMonitor(node.deviceType));
        }

        public static bool noSerialNumber(string sn)
        {
            return sn == "N/A" || sn == String.Empty || sn is null || sn == "embeded" || sn == "android";
        }

        /// <summary>
        /// The model JSON's sub_type; "" for a model that is not loaded or has none.
        /// </summary>
        public static string GetSubTypeFromJson(string model)
        {
            return model != null && MdaCommand.Instance.models != null && MdaCommand.Instance.models.TryGetValue(model, out MDA mda) ? mda.response.devices[0].sub_type ?? "" : "";
        }

        public static string GetPresentModel(string model)
        {
            return model;
        }

        // Video-source name to the condition_id of the model JSON values. Not derivable from the
        // code; 11 is what the callers use when no source is selected.
        private static readonly Dictionary<string, int> conditionIds = new Dictionary<string, int>
        {
            { "Computer", 1 }, { "VGA", 1 }, { "Video", 2 }, { "S-Video", 3 }, { "Component", 4 }, { "DVI", 5 },
            { "DisplayPort", 6 }, { "USB-C", 7 }, { "HDMI", 11 }, { "HDMI 1", 11 }, { "HDMI 2", 12 }, { "HDMI 3", 13 }, { "HDMI 4", 14 }
        };

        public static int CondictionIDMapping(string source)
        {
            return source != null && conditionIds.TryGetValue(source, out int id) ? id : 11;
        }
        #endregion

        #region Shared windows
        public static MainWindow MainWindow { get; set; }
        public static AgentMode AgentMode { get; set; }
        public static actionbar.ActionBarSchedule ActionBarSchedule { get; set; }
        public static FWScheduleUpdate FWScheduleUpdate { get; set; }
        public static OffLineConfig OffLineConfig { get; set; }
        #endregion

        #region Flags and versions
        public static bool IsCN { get { return false; } }

        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        /// <summary>
        /// A packaged process has a package name, so asking for it with an empty buffer reports
        /// "insufficient buffer". Older Windows and other systems lack the call and give false.
        /// </summary>
        public static bool IsMSIX
        {
            get
            {
                try
                {
                    int length = 0;
                    return GetCurrentPackageFullName(ref length, null) == ERROR_INSUFFICIENT_BUFFER;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static string OTAVersion { get { return typeof(Util).Assembly.GetName().Version.ToString(); } }

        /// <summary>
        /// The highest Json_version of the loaded model files, or "" when none is loaded.
        /// </summary>
        public static string currentJsonVersion
        {
            get
            {
                Dictionary<string, MDA> models = MdaCommand.Instance.models;
                return models == null || models.Count == 0 ? "" : models.Values.Max(m => m.response.devices[0].Json_version).ToString();
            }
        }
        #endregion

        #region Network and formats
        /// <summary>
        /// The first IPv4 address of an active Ethernet or Wi-Fi adapter, or the loopback address
        /// when there is none.
        /// </summary>
        public static string LocalIP
        {
            get
            {
                foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (n.OperationalStatus != OperationalStatus.Up ||
                        (n.NetworkInterfaceType != NetworkInterfaceType.Ethernet && n.NetworkInterfaceType != NetworkInterfaceType.Wireless80211))
                    {
                        continue;
                    }
                    foreach (UnicastIPAddressInformation ip in n.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip.Address))
                        {
                            return ip.Address.ToString();
                        }
                    }
                }
                return IPAddress.Loopback.ToString();
            }
        }

        private static string macAddress;

        /// <summary>
        /// MAC of the first IP-enabled adapter as "AA:BB:CC:DD:EE:FF", read once so that the agent
        /// id built from it stays the same while the program runs.
        /// </summary>
        public static string MacAddress
        {
            get
            {
                if (string.IsNullOrEmpty(macAddress))
                {
                    macAddress = new HardInfo("Win32_NetworkAdapterConfiguration")
                        .GetWmiProperties("MACAddress", mo => (bool)mo["IPEnabled"])?.FirstOrDefault() ?? "";
                }
                return macAddress;
            }
        }

        public static string LocalAgentID(bool withPrefix = true)
        {
            string id = MacAddress.Replace(":", "");
            return withPrefix ? "agent_" + id : id;
        }

        public static bool IsValidPort(string text)
        {
            return int.TryParse(text, out int port) && port >= 1 && port <= 65535;
        }

        /// <summary>
        /// Pairs of hex digits; white space anywhere is ignored. The bytes are sent as typed, so a
        /// PJLink command must include its closing 0D.
        /// </summary>
        public static bool IsHexFormat(string text)
        {
            return text != null && Regex.IsMatch(Regex.Replace(text, @"\s", ""), "^([0-9A-Fa-f]{2})+$");
        }

        public static byte[] GetByteArray(string hex)
        {
            return Convert.FromHexString(Regex.Replace(hex, @"\s", ""));
        }

        /// <summary>
        /// Text of an LCD reply field; the packet terminator (CR or NUL) is removed.
        /// </summary>
        public static string Convert2ASCII(byte[] bytes)
        {
            return Encoding.ASCII.GetString(bytes).Replace("\r", "").Replace("\0", "").Trim();
        }
        #endregion

        #region Model JSON
        private static string JsonZipPath { get { return MdaFolderPath + "mda_json.zip"; } }

        /// <summary>
        /// Zips the model folders (json, json+, json++) into mda_json.zip for the client apps.
        /// </summary>
        public static void ExtractJSONZip()
        {
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                foreach (string folder in new[] { "json", "json+", "json++" })
                {
                    if (Directory.Exists(MdaFolderPath + folder))
                    {
                        zip.AddDirectory(MdaFolderPath + folder, folder);
                    }
                }
                zip.Save(JsonZipPath);
            }
        }

        public static void deleteJSONZip()
        {
            if (File.Exists(JsonZipPath))
            {
                File.Delete(JsonZipPath);
            }
        }

        // Models whose "JSON missing" prompt has been shown.
        private static readonly HashSet<string> jsonList = new HashSet<string>();

        public static bool isExistedInJSONLiest(string model)
        {
            lock (jsonList)
            {
                return jsonList.Contains(model);
            }
        }

        public static void addToJSONLiest(string model)
        {
            lock (jsonList)
            {
                jsonList.Add(model);
            }
        }

        public static void removeFromJSONLiest(string model)
        {
            lock (jsonList)
            {
                jsonList.Remove(model);
            }
        }
        #endregion

        #region Password encoding
        /// <summary>
        /// Reversible: AES-CBC keyed with the SHA-256 of the salt, a random IV in front of the
        /// cipher text, all as Base64.
        /// </summary>
        public static string EncodeSaltedHash(string plain, string salt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(salt));
                byte[] iv = RandomNumberGenerator.GetBytes(16);
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), iv);
                return Convert.ToBase64String(iv.Concat(cipher).ToArray());
            }
        }

        /// <summary>
        /// Returns "" for anything that EncodeSaltedHash with this salt did not produce.
        /// </summary>
        public static string DecodeSaltedHash(string encoded, string salt)
        {
            try
            {
                byte[] data = Convert.FromBase64String(encoded);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(salt));
                    return Encoding.UTF8.GetString(aes.DecryptCbc(data.Skip(16).ToArray(), data.Take(16).ToArray()));
                }
            }
            catch
            {
                return "";
            }
        }
        #endregion

        #region Lists
        // The LCD colour modes that can be set (GetCommandByColorMode) and that ParseLCD_ColorMode
        // returns untranslated.
        public static readonly List<string> LCDColorModeItems = new List<string>
        {
            "Adobe RGB", "sRGB", "DCI-P3", "Display P3", "Rec.709", "HDR", "M-book", "DICOM",
            "CAD/CAM", "Animation", "Darkroom", "User", "Calibration 1", "Calibration 2", "Calibration 3"
        };

        public static readonly List<string> LCDUniformityItems = new List<string> { "Uniformity First", "Brightness First", "Off" };

        // WPS receiver status (reply to ZALLARO_WPS_RXUPDATINGSTATUS) to a resource key.
        public static readonly Dictionary<string, string> ZALLARO_WPS_RXSTATUSDICTIONARY = new Dictionary<string, string>
        {
            { "0", "Normal" }, { "1", "Rx_Updating" }, { "2", "Tx_Updating" }, { "3", "FW_Downloading" }, { "4", "FW_Updating" }
        };
        #endregion
    }
}
