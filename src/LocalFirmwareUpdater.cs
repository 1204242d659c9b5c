/*
 * Updates projectors from a single local firmware zip file. It passes null for all three firmware
 * info maps and keeps only powered-on devices as available. It groups those devices by model into
 * projector tables. When Execute asks, it extracts each model's files from the zip into a
 * per-model folder and records the LAN, MCU and DLP paths on that model's group.
 */
using Microsoft.Win32;
using mdaTool;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool
{
    class LocalFirmwareUpdater : FirmwareUpdater
    {
        private readonly string _zipFilePath = string.Empty;
        /// <summary>
        /// Sets the zip path before calling Initialize, so the path is in place before the base
        /// builds the lists and tables.
        /// </summary>
        public LocalFirmwareUpdater(ObservableCollection<MainWindow.DeviceInformation> selectedDeviceList, Action<ProjectorObject> threadDoneHandler, CancellationTokenSource cts, string zipFilePath)
            : base(selectedDeviceList, threadDoneHandler, cts, null, null, null)
        {
            _zipFilePath = zipFilePath;
            Initialize();
        }

        /// <summary>
        /// Groups devices by a translated model label, keeping a map from each label to its group's
        /// position in the table. The first device of each model creates the group and fills its
        /// version fields; later devices of that model are only added to it. Index counts across
        /// all devices, so models X, Y, X give projectors 0, 1 and 2, with 0 and 2 in the X group.
        /// An IP string that IPAddress.Parse cannot read throws out of this method.
        /// </summary>
        public override ObservableCollection<ProjectorsDictionary> BuildProjectorTable(ObservableCollection<MainWindow.DeviceInformation> devices)
        {
            var projectorTable = new ObservableCollection<ProjectorsDictionary>();
            Dictionary<string, int> projectorsDictionaryMap = new Dictionary<string, int>(); // <projector ipmc model name, index in _projectors>
            int index = 0;
            foreach (var device in devices)
            {
                bool hasFWInfo = false;
                string projectorIpmcModelName = CultureHelper.Translate("DataGridModel") + " : " + device.Model;
                ProjectorObject projector = new ProjectorObject
                {
                    Index = index++,
                    DeviceName = device.Name,
                    ipAddress = System.Net.IPAddress.Parse(device.IP),
                    Status = 0,
                    LanICModel = MdaCommand.Instance.GetLanICModel(device),
                    FlashDeviceParameters = MdaCommand.Instance.GetFlashDeviceParameters(device)
                };

                if (!projectorsDictionaryMap.ContainsKey(projectorIpmcModelName))
                {
                    projectorsDictionaryMap.Add(projectorIpmcModelName, projectorsDictionaryMap.Count);
                    projectorTable.Add(new ProjectorsDictionary(projectorIpmcModelName));
                    projectorTable[projectorsDictionaryMap[projectorIpmcModelName]].Model = device.Model;
                                        
                    // Version details come from the info maps keyed by model. Because this class
                    // passes null for all three maps, hasFWInfo stays false and NotShowVersions is
                    // set for every group.
                    if (_dlpInfo != null && _dlpInfo.ContainsKey(device.Model))
                    {
                        hasFWInfo = true;
                        projectorTable[projectorsDictionaryMap[projectorIpmcModelName]].ShowDLP = true;
                        projectorTable[projectorsDictionaryMap[projectorIpmcModelName]].VersionDLP = string.Format("DLP {0} {1}_{2}", CultureHelper.Translate("Version_"), _dlpInfo[device.Model]["version"], Util.IsCN ? "CN" : "WW");
                    }
                    if (_mcuInfo != null && _mcuInfo.ContainsKey(device.Model))
                    {
                        hasFWInfo = true;
                        projectorTable[projectorsDictionaryMap[projectorIpmcModelName]].ShowMCU = true;
                        projectorTable[projectorsDictionaryMap[projectorIpmcModelName]].VersionMCU = string.Format("MCU {0} {1}_{2}", CultureHelper.Translate("Version_"), _mcuInfo[device.Model]["version"], Util.IsCN ? "CN" : "WW");
                    }                    
                    if (_lanInfo != null && _lanInfo.ContainsKey(device.Model))
                    {
                        hasFWInfo = true;
                        projectorTable[projectorsDictionaryMap[projectorIpmcModelName]].ShowLAN = true;
                        projectorTable[projectorsDictionaryMap[projectorIpmcModelName]].VersionLAN = string.Format("LAN {0} {1}_{2}", CultureHelper.Translate("Version_"), _lanInfo[device.Model]["version"], Util.IsCN ? "CN" : "WW");
                    }
                    projectorTable[projectorsDictionaryMap[projectorIpmcModelName]].NotShowVersions = !hasFWInfo;
                }
                projectorTable[projectorsDictionaryMap[projectorIpmcModelName]].Projectors.Add(projector);
            }
            return projectorTable;
        }

        /// <summary>
        /// Each model group calls this, possibly at the same time, so the zip is opened read-only
        /// with FileShare.Read. Errors are logged and not rethrown. A failed extraction therefore
        /// leaves the group's paths unset, and Execute then sees empty paths.
        /// </summary>
        public override async Task GetUpdateFiles(ProjectorsDictionary projectorsDictionary)
        {
            try
            {
                using (FileStream fs = new FileStream(_zipFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    string model = projectorsDictionary.Model;
                    string unzipFolder = Util.MdaFolderPath + model + @"\";
                    if (!Directory.Exists(unzipFolder))
                    {
                        Directory.CreateDirectory(unzipFolder);
                    }
                    #region Download files
                    // FolderPath is set before any entry is read, so it points to the model folder
                    // even if extraction fails.
                    projectorsDictionary.FolderPath = unzipFolder;
                    using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Read))
                    {
                        #region Unzip firmware files
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // Only entries whose name contains an underscore are extracted; all
                            // others are ignored.
                            if (entry.FullName.Contains('_'))
                            {
                                try
                                {
                                    string fileSaveTarget = unzipFolder + entry.FullName;
                                    // An entry whose full target path does not begin with the
                                    // model folder is logged and skipped, so extraction stays
                                    // inside that folder.
                                    if (!Path.GetFullPath(fileSaveTarget).StartsWith(Path.GetFullPath(unzipFolder), StringComparison.OrdinalIgnoreCase))
                                    {
                                        Util.Log(string.Format("[Inner] Skipped zip entry outside target folder: {0}", entry.FullName));
                                        continue;
                                    }
                                    entry.ExtractToFile(fileSaveTarget, true);
                                    // The second underscore-separated part of the name picks the
                                    // slot, so an entry named a_LAN_b goes to FilePathLAN. A file
                                    // with any other second part is extracted but not recorded. A
                                    // later entry of the same kind replaces the earlier path.
                                    switch (entry.FullName.Split('_')[1])
                                    {
                                        case "LAN":
                                            projectorsDictionary.FilePathLAN = fileSaveTarget;
                                            break;
                                        case "MCU":
                                            projectorsDictionary.FilePathMCU = fileSaveTarget;
                                            break;
                                        case "DLP":
                                            projectorsDictionary.FilePathDLP = fileSaveTarget;
                                            break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failing entry is logged, and the loop moves on to the next
                                    // entry.
                                    Util.Log(string.Format("[Inner] ZipExtract Exception: {0}", e));
                                }
                            }
                        }
                        #endregion
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                Util.Log(string.Format("[Outer] ZipExtract Exception: {0}", e));
                Util.WriteStatusLog("Failed to open/unzip " + _zipFilePath + ".");
            }
        }

        #region BuildXXXDeviceList
        public override ObservableCollection<MainWindow.DeviceInformation> BuildAvailableDeviceList()
        {
            // Only devices whose power state is on can be updated.
            return new ObservableCollection<MainWindow.DeviceInformation>(_selectedDeviceList.Where(device => device.Power == "On"));
        }

        /// <summary>
        /// Local updates have no latest list; this empty result gives an empty latest table.
        /// </summary>
        public override ObservableCollection<MainWindow.DeviceInformation> BuildLatestDeviceList()
        {
            return new ObservableCollection<MainWindow.DeviceInformation>();
        }

        /// <summary>
        /// Must run after the available list is built, as Initialize does. It returns every
        /// selected device that is not in that list.
        /// </summary>
        public override ObservableCollection<MainWindow.DeviceInformation> BuildUnavailableDeviceList()
        {
            // Devices whose power state is not on cannot be updated.
            return new ObservableCollection<MainWindow.DeviceInformation>(_selectedDeviceList.Where(device => !_availableDeviceList.Contains(device)));
        }
        #endregion

    }
}
