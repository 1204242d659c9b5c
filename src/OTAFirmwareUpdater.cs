/*
 * Decides, for each selected device, whether its DLP and LAN firmware can be updated from the OTA
 * server, and fetches the needed images. Versions reported by the device are normalized to a
 * "Vxx.xx.xx.xx" form, turned into integers by RawVersion and compared with the "version" field of
 * the JObjects in _dlpInfo and _lanInfo, keyed by device name. The Build*DeviceList methods sort
 * the selected devices into updatable, already latest and the rest. The last of these reads the
 * other two lists, so they must be filled first. BuildProjectorTable makes one row per device, and
 * GetUpdateFiles then downloads missing images into a per-device folder and records their paths on
 * that row.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace mdaTool
{
    class OTAFirmwareUpdater : FirmwareUpdater
    {
        private const string _errorFWVersion = "V00.00.00.00";

        public OTAFirmwareUpdater(
            ObservableCollection<MainWindow.DeviceInformation> selectedDeviceList,
            Action<ProjectorObject> threadDoneHandler,
            CancellationTokenSource cts,
            Dictionary<string, JObject> dlpInfo,
            Dictionary<string, JObject> mcuInfo,
            Dictionary<string, JObject> lanInfo) : base(selectedDeviceList, threadDoneHandler, cts, dlpInfo, mcuInfo, lanInfo)
        {
            Initialize();
        }

        /// <summary>
        /// Builds the OTA request headers: the current Unix time in seconds as a decimal string,
        /// the Base64 HMAC-SHA1 of that string's ASCII bytes, a fixed client number and the given
        /// MAC. The same time string is both signed and sent as Signature-Time; the MAC is not part
        /// of the signature.
        /// </summary>
        public static Dictionary<string,string> CreaterQOTAHeader(string macAddress)
        {
            int unixTime = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            string time = unixTime.ToString();
            var hmac = new HMACSHA1
            {
                Key = Encoding.ASCII.GetBytes("HMAC_KEY_PLACEHOLDER")
            };

            byte[] timeBytes = Encoding.ASCII.GetBytes(time);
            var byteArray = hmac.ComputeHash(timeBytes);
            string signature = Convert.ToBase64String(byteArray);
            hmac.Dispose();
            return new Dictionary<string, string>
            {
                { "Client-No", "12" },
                { "Signature-Time", time },
                { "Signature", signature },
                { "MAC", macAddress }
            };
        }

        public static string CreateApiPath(string model, string fwType)
        {
            string ota_panel = Util.IsCN ? "cn" : "ww";
            string ota_model_suffix = Util.IsCN ? "_CN" : string.Empty;

            return $"/otaimage?model={model}" + ota_model_suffix + $"_{fwType}&panel={ota_panel}&version=00.00.00.00";
        }


        /// <summary>
        /// Downloads a URL to a local file without throwing to the caller. Faults and cancellations
        /// become a false result through ContinueWith, and a bad URI or any other exception is
        /// logged. On a failed transfer any partial file at destinationPath is deleted, so callers
        /// test File.Exists to learn whether the download worked.
        /// </summary>
        public static async Task DownloadFromUrl(string downloadPath, string destinationPath)
        {
            using (WebClient webclient = new WebClient())
            {
                // Logs the outcome of the transfer; success for the caller is decided by the
                // awaited task below, not by this handler.
                webclient.DownloadFileCompleted += new AsyncCompletedEventHandler((sender, e) =>
                {
                    if (e.Error != null)
                    {
                        Util.Log($"[Cloud]DownloadFromUrl {downloadPath} download error: {e.Error}");
                    }
                    else if (e.Cancelled)
                    {
                        Util.Log($"[Cloud]DownloadFromUrl {downloadPath} download is canceled");
                    }
                    else
                    {
                        Util.Log($"[Cloud]DownloadFromUrl {downloadPath} download completed");

                        Util.Log($"[Cloud]DownloadFromUrl timer stop");

                        if (!File.Exists(destinationPath))
                        {
                            File.Copy(downloadPath, destinationPath);
                        }
                    }
                });

                try
                {
                    Uri uri = new Uri(downloadPath);
                    // ContinueWith observes the task's exception instead of rethrowing it at the
                    // await, so a failed download reaches the cleanup branch rather than the
                    // catch.
                    bool taskResult = await webclient.DownloadFileTaskAsync(uri, destinationPath).ContinueWith(task =>
                    {
                        if (task.IsFaulted || task.IsCanceled)
                        {
                            return false;
                        }
                        return true;
                    });

                    if (!taskResult)
                    {
                        Util.Log($"[Cloud]OTA Firmware Update download fail.");
                        if (File.Exists(destinationPath))
                        {
                            File.Delete(destinationPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Util.Log($"[Cloud]AppProgressFromMQTT download fail error message: " + ex.Message.ToString());
                }
            }
        }

        // 將 C.S.U 4.0 的韌體版本格式重整成 C.S.U.K
        private string VersionNormalizer(string version)
        {
            if (version is null)
                return string.Empty;

            // 去掉非數字
            int numStartIndex = 0;
            // Skips any leading non-digit prefix such as "V". If the string has no digit at all,
            // everything is dropped.
            while (numStartIndex < version.Length && !char.IsDigit(version[numStartIndex]))
            {
                numStartIndex++;
            }

            string currVersion = version.Substring(numStartIndex);
            // 個位數在前面補 0
            string formattedParts = string.Join(".", currVersion.Split('.').Select(s => s.PadLeft(2, '0')));

            // 依照 . 個數來分別補 .00 到 .00.00.00
            int dotCount = Math.Min(3, currVersion.Count(c => c == '.'));
            string dotSuffix = string.Concat(Enumerable.Repeat(".00", 3 - dotCount));

            return "V" + formattedParts + dotSuffix;
        }

        private bool IsAllVersionsQueried(MainWindow.DeviceInformation device)
        {
            // Both DLP and LAN versions must be present and must not normalize to the zero
            // version; no other firmware type is checked here.
            bool isQueried = !string.IsNullOrEmpty(device.DLPVersion) && VersionNormalizer(device.DLPVersion) != _errorFWVersion
                && !string.IsNullOrEmpty(device.LANVersion) && VersionNormalizer(device.LANVersion) != _errorFWVersion;

            return isQueried;
        }

        /// <summary>
        /// Only DLP and LAN are mapped. Any other type falls to default with empty strings, which
        /// makes both IsFirmwareUpdateNeeded and IsFirmwareUpToDate return false. The OTA version
        /// is returned as received, without normalizing, and device.Name is the lookup key.
        /// </summary>
        private void GetFirmwareInfo(MainWindow.DeviceInformation device, FWType fwType, out string deviceVersion, out string otaVersion, out bool hasInfo)
        {
            switch (fwType)
            {
                case FWType.DLP:
                    deviceVersion = VersionNormalizer(device.DLPVersion);
                    hasInfo = _dlpInfo?.ContainsKey(device.Name) ?? false;
                    // hasInfo guards the dictionary indexer, which would throw for an absent name.
                    // A JObject without "version" returns null there, so ToString would throw
                    // instead.
                    otaVersion = hasInfo ? _dlpInfo[device.Name]["version"].ToString() : string.Empty;
                    break;
                case FWType.LAN:
                    deviceVersion = VersionNormalizer(device.LANVersion);
                    hasInfo = _lanInfo?.ContainsKey(device.Name) ?? false;
                    otaVersion = hasInfo ? _lanInfo[device.Name]["version"].ToString() : string.Empty;
                    break;
                default:
                    deviceVersion = string.Empty;
                    hasInfo = false;
                    otaVersion = string.Empty;
                    break;
            }

            return;
        }

        private int RawVersion(string version)
        {
            string raw = version.Replace(".", "").Trim('V');
            return int.TryParse(raw, out int result) ? result : -1;
        }

        private bool IsFirmwareUpdateNeeded(MainWindow.DeviceInformation device, FWType fwType)
        {
            GetFirmwareInfo(device, fwType, out string deviceVersion, out string otaVersion, out bool hasInfo);

            // Missing data on either side means no update. A device version that does not parse
            // gives -1, so it counts as older than any OTA version that does parse.
            if (string.IsNullOrEmpty(deviceVersion) || string.IsNullOrEmpty(otaVersion))
                return false;

            // 畫面不會顯示的種類 (更新內容就與目前版本一樣)
            if (otaVersion == "NIW" || RawVersion(deviceVersion) >= RawVersion(otaVersion))
                return false;

            return true;
        }

        // true if 裝置版本是最新/最近查詢到的版本, false if 待更新或無法更新
        private bool IsFirmwareUpToDate(MainWindow.DeviceInformation device, FWType fwType)
        {
            GetFirmwareInfo(device, fwType, out string deviceVersion, out string otaVersion, out bool hasInfo);

            if (string.IsNullOrEmpty(deviceVersion) || string.IsNullOrEmpty(otaVersion))
                return false;

            // Mirrors IsFirmwareUpdateNeeded, except that missing data also yields false here. A
            // device lacking OTA info for a type is therefore neither updatable nor up to date.
            if (otaVersion == "NIW" || RawVersion(deviceVersion) >= RawVersion(otaVersion))
                return true;

            return false;
        }

        public override ObservableCollection<ProjectorsDictionary> BuildProjectorTable(ObservableCollection<MainWindow.DeviceInformation> devices)
        {
            ObservableCollection<ProjectorsDictionary> projectorTable = new ObservableCollection<ProjectorsDictionary>();
            int index = 0;
            foreach (var device in devices)
            {
                bool hasThisFirmwareType = false;
                string deviceTypeString = $"{CultureHelper.Translate("DataGridModel")} : {device.Model}, {CultureHelper.Translate("Device_")} : {device.Name}";
                // IPAddress.Parse throws FormatException for a malformed IP. Nothing here catches
                // it, so it aborts the whole table.
                ProjectorObject projectorObject = new ProjectorObject()
                {
                    Device = device,
                    Index = index,
                    DeviceName = device.Name,
                    ipAddress = IPAddress.Parse(device.IP),
                    Status = ProjectorStatus.UpdatePending,
                    LanICModel = MdaCommand.Instance.GetLanICModel(device),
                    FlashDeviceParameters = MdaCommand.Instance.GetFlashDeviceParameters(device)
                };

                // Rows are added in loop order, so projectorTable[index] is the row just created
                // for this device.
                projectorTable.Add(new ProjectorsDictionary(deviceTypeString));
                projectorTable[index].Model = device.Model;
                
                if (_dlpInfo != null && _dlpInfo.ContainsKey(device.Name))
                {
                    if (_dlpInfo[device.Name]["version"].ToString() != "NIW" || device.Power == "On")
                    {
                        hasThisFirmwareType = true;
                        projectorTable[index].ShowDLP = true;
                        projectorTable[index].VersionDLP = $"DLP {CultureHelper.Translate("Version_")} {(_dlpInfo[device.Name]["version"].ToString() == "NIW" ? VersionNormalizer(device.DLPVersion) : _dlpInfo[device.Name]["version"])}_{(Util.IsCN ? "CN" : "WW")}";
                    }
                }

                if (_mcuInfo != null && _mcuInfo.ContainsKey(device.Name))
                {
                    // MCU info is displayed here, but no update or up-to-date decision in this
                    // class looks at it.
                    if (_mcuInfo[device.Name]["version"].ToString() != "NIW" || device.Power == "On")
                    {
                        hasThisFirmwareType = true;
                        projectorTable[index].ShowMCU = true;
                        projectorTable[index].VersionMCU = $"MCU {CultureHelper.Translate("Version_")} {(_mcuInfo[device.Name]["version"].ToString() == "NIW" ? VersionNormalizer(device.MCUVersion) : _mcuInfo[device.Name]["version"])}_{(Util.IsCN ? "CN" : "WW")}";
                    }
                }

                if (_lanInfo != null && _lanInfo.ContainsKey(device.Name))
                {
                    if (_lanInfo[device.Name]["version"].ToString() != "NIW" || device.Power == "On")
                    {
                        hasThisFirmwareType = true;
                        projectorTable[index].ShowLAN = true;
                        projectorTable[index].VersionLAN = $"LAN {CultureHelper.Translate("Version_")} {(_lanInfo[device.Name]["version"].ToString() == "NIW" ? VersionNormalizer(device.LANVersion) : _lanInfo[device.Name]["version"])}_{(Util.IsCN ? "CN" : "WW")}";
                    }
                }

                // NotShowVersions is set when no firmware type qualified for display.
                projectorTable[index].NotShowVersions = !hasThisFirmwareType;
                projectorTable[index].Projectors.Add(projectorObject);

                index++;
            }

            return projectorTable;
        }

        public override async Task GetUpdateFiles(ProjectorsDictionary projectorsDictionary)
        {
            string key;
            string dlpFilePath;
            string lanFilePath;

            try
            {
                var downloadTask = new List<Task>();
                // BuildProjectorTable puts one projector in each row, so First takes that device.
                // An empty row throws, and the catch below logs it.
                var device = projectorsDictionary.Projectors.First();
                key = device.DeviceName;

                // The device name becomes a folder name, so "." and "..", empty names and names
                // with invalid file-name characters are rejected before any directory is made.
                if (!IsPlainFileName(key))
                {
                    throw new InvalidDataException($"Invalid device name for firmware folder: {key}");
                }

                string folderpath = Util.MdaFolderPath + key + @"\";

                if (!Directory.Exists(folderpath))
                {
                    Directory.CreateDirectory(folderpath);
                }

                projectorsDictionary.FolderPath = folderpath;

                bool isUpdateDLP = IsFirmwareUpdateNeeded(device.Device, FWType.DLP);
                bool isUpdateLAN = IsFirmwareUpdateNeeded(device.Device, FWType.LAN);

                string dlpFileName = $"{key}_DLP_{(isUpdateDLP ? _dlpInfo[key]["version"] : null)}.img";
                string lanFileName = $"{key}_LAN_{(isUpdateLAN ? _lanInfo[key]["version"] : null)}.dld";

                if (!IsPlainFileName(dlpFileName) || !IsPlainFileName(lanFileName))
                {
                    throw new InvalidDataException($"Invalid firmware file name: {dlpFileName}, {lanFileName}");
                }

                dlpFilePath = folderpath + dlpFileName;
                lanFilePath = folderpath + lanFileName;

                // An image already on disk is reused without downloading again or checking its
                // contents. After a download, FilePathDLP is set only if the file exists, and
                // DownloadFromUrl deletes the file when the transfer fails.
                if (!File.Exists(dlpFilePath) && isUpdateDLP)
                {
                    Util.Log($"[GetUpdateFiles] DLP ota_file_path: {_dlpInfo[key]["ota_file_path"]}");
                    // DLP and LAN downloads run concurrently, and each task writes only its own
                    // FilePath property.
                    downloadTask.Add(Task.Run(async () =>
                    {
                        await DownloadFromUrl(_dlpInfo[key]["ota_file_path"].ToString(), dlpFilePath);
                        if (File.Exists(dlpFilePath))
                        {
                            projectorsDictionary.FilePathDLP = dlpFilePath;
                        }
                    }));
                }
                else if (isUpdateDLP)
                {
                    // Downloaded before: the image on disk is sent.
                    projectorsDictionary.FilePathDLP = dlpFilePath;
                }

                if (!File.Exists(lanFilePath) && isUpdateLAN)
                {
                    Util.Log($"[GetUpdateFiles] LAN ota_file_path: {_lanInfo[key]["ota_file_path"]}");
                    downloadTask.Add(Task.Run(async () =>
                    {
                        await DownloadFromUrl(_lanInfo[key]["ota_file_path"].ToString(), lanFilePath);
                        if (File.Exists(lanFilePath))
                        {
                            projectorsDictionary.FilePathLAN = lanFilePath;
                        }
                    }));
                }
                else if (isUpdateLAN)
                {
                    // Downloaded before: the image on disk is sent.
                    projectorsDictionary.FilePathLAN = lanFilePath;
                }

                // DownloadFromUrl does not throw on a failed download, so a failed type shows up
                // only as an unset FilePath property, not as an exception here.
                await Task.WhenAll(downloadTask);

                Util.Log($"[GetUpdateFiles] Download from OTA is completed.");
                Util.Log($"[GetUpdateFiles] DLP filepath -> " + projectorsDictionary.FilePathDLP);
                Util.Log($"[GetUpdateFiles] LAN filepath -> " + projectorsDictionary.FilePathLAN);
            }
            catch(Exception e)
            {
                // Errors are logged and not rethrown, so callers must check FilePathDLP and
                // FilePathLAN themselves.
                Util.Log($"[GetUpdateFiles] Download from OTA failed: {e}");
            }
        }

        private static bool IsPlainFileName(string name)
        {
            // Path.GetInvalidFileNameChars includes the directory separators, so a name that
            // passes contains no path separators.
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public override ObservableCollection<MainWindow.DeviceInformation> BuildAvailableDeviceList()
        {
            // The ObservableCollection constructor enumerates the Where at once, so the list
            // reflects the info dictionaries as they are at call time.
            ObservableCollection < MainWindow.DeviceInformation > availableDevices = new ObservableCollection<MainWindow.DeviceInformation>(
                _selectedDeviceList.Where((MainWindow.DeviceInformation device) =>
                {
                    try
                    {
                        bool hasDLPInfo = _dlpInfo?.ContainsKey(device.Name) ?? false;
                        bool hasLANInfo = _lanInfo?.ContainsKey(device.Name) ?? false;

                        if (hasDLPInfo)
                        {
                            Util.Log($"[BuildAvailableDeviceList] DLP Result Code: {_dlpInfo[device.Name]["result_code"]}");
                            Util.Log($"[BuildAvailableDeviceList] DLP API result: {_dlpInfo[device.Name]["version"]}");
                        }
                        if (hasLANInfo)
                        {
                            Util.Log($"[BuildAvailableDeviceList] LAN Result Code: {_lanInfo[device.Name]["result_code"]}");
                            Util.Log($"[BuildAvailableDeviceList] LAN API result: {_lanInfo[device.Name]["version"]}");
                        }

                        Util.Log($"[BuildAvailableDeviceList] Device's DLP ver.: {VersionNormalizer(device.DLPVersion)}");
                        Util.Log($"[BuildAvailableDeviceList] Device's LAN ver.: {VersionNormalizer(device.LANVersion)}");

                        // A device is updatable only when it is on, both versions are read, and
                        // DLP or LAN is older than the server version. Any exception, such as a
                        // missing "version" field, excludes the device.
                        return device.Power == "On" && IsAllVersionsQueried(device)
                        && (IsFirmwareUpdateNeeded(device, FWType.DLP) || IsFirmwareUpdateNeeded(device, FWType.LAN));
                    }
                    catch (Exception e)
                    {
                        Util.Log($"[BuildAvailableDeviceList] Exception: {e}");
                        return false;
                    }
                }));
            return availableDevices;
        }

        public override ObservableCollection<MainWindow.DeviceInformation> BuildLatestDeviceList()
        {
            return new ObservableCollection<MainWindow.DeviceInformation>(
                _selectedDeviceList.Where((MainWindow.DeviceInformation device) =>
                {
                    try
                    {
                        // Both DLP and LAN must be up to date. A device with OTA info for only one
                        // type lands in neither this list nor the available one.
                        return device.Power == "On"
                        && IsAllVersionsQueried(device)
                        && IsFirmwareUpToDate(device, FWType.DLP) && IsFirmwareUpToDate(device, FWType.LAN);
                    }
                    catch (Exception ex)
                    {
                        Util.Log($"[BuildLatestDeviceList] Exception: {ex}");
                        return false;
                    }
                }));
        }

        public override ObservableCollection<MainWindow.DeviceInformation> BuildUnavailableDeviceList()
        {
            return new ObservableCollection<MainWindow.DeviceInformation>(
                _selectedDeviceList.Where((MainWindow.DeviceInformation device) =>
                {
                    // Collects devices in neither of the other two lists, e.g. a powered-off
                    // device. Those lists are read from fields, so they must already hold current
                    // results when this runs.
                    return !_availableDeviceList.Contains(device) && !_latestDeviceList.Contains(device);
                }));
        }
    }
}
