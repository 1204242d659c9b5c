/*
 * Builds one of two firmware updaters from a flag. The local updater gets the zip file path. The
 * over-the-air updater gets the three info dictionaries. Arguments that the chosen branch does not
 * take are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;

namespace mdaTool.factory
{
    class FirmwareUpdaterFactory
    {

        public FirmwareUpdater Create(bool isOTA, ObservableCollection<MainWindow.DeviceInformation> selectedDeviceList, Action<ProjectorObject> threadDoneHandler, System.Threading.CancellationTokenSource cts, string zipFilePath, Dictionary<String, JObject> dlpInfo, Dictionary<String, JObject> mcuInfo, Dictionary<String, JObject> lanInfo)
        {
            if (!isOTA)
            {
                return new LocalFirmwareUpdater(selectedDeviceList, threadDoneHandler, cts,zipFilePath);
            }
            else
            {
                return new OTAFirmwareUpdater(selectedDeviceList, threadDoneHandler, cts, dlpInfo, mcuInfo, lanInfo);
            }

        }
    }
}
