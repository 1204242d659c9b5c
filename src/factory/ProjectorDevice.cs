/*
 * Polls projectors and routes control and schedule requests to them, storing results on the
 * MDATreeNode held by the base DMSDevice. ExexutePrimaryCommand runs first: it clears fields
 * projectors lack, reads the MAC address while it is unknown, then reads power and subtype.
 * ExexuteSecondaryCommand uses that power status to either read the full projector state or reset
 * the node through ClearTreeNode. Reads go through MdaCommand, either by function name for the
 * model or by a raw command string. The non-smart subclass builds a model-specific command code
 * for control, while the smart subclass forwards the whole JSON request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace mdaTool.factory
{
    /// <summary>
    /// Projector polling uses function-name reads on port 8000; each read is also
    /// given the node's current value.
    /// </summary>
    class ProjectorDevice : DMSDevice
    {
        public ProjectorDevice(MDATreeNode node) : base(node)
        {
        }

        public override async Task SetSchedule(JObject item, MDATreeNode targetNode)
        {
            _lanCommunicater.ScheduleSetToProjector(item, targetNode);
        }

        /// <summary>
        /// Fills fields that projectors do not report: network addressing, runtime and the
        /// calibration and color fields become "N/A", and the key and remote locks become empty
        /// strings.
        /// </summary>
        public override void SetUnnecessaryValueByType()
        {
            _node.subnetMask = "N/A";
            _node.defaultGateway = "N/A";
            _node.DeviceRuntime = "N/A";

            _node.keyLock = "";
            _node.remoteLock = "";
            _node.airIonizer = "N/A";
            _node.usageTime = "N/A";
            _node.rgbRange = "N/A";
            _node.chomaSubSample = "N/A";
            _node.lastCalibrationStatus = "N/A";
            _node.colorMode = "N/A";
            _node.osdLock = "N/A";
        }

        /// <summary>
        /// Resets projector readings when power is not On: usage fields become "N/A" and the rest
        /// become empty strings. Power, input source, MAC and serial fields keep their last read
        /// values.
        /// </summary>
        public override void ClearTreeNode()
        {
            _node.lightUsage = "N/A";
            _node.light2Usage = "N/A";
            _node.filterUsage = "N/A";
            _node.DeviceVersion = "";
            _node.blank = "";
            _node.volume = "";
            _node.brightness = "";
            _node.muteMode = "";
            _node.lampMode = "";
            _node.pictureMode = "";
            _node.aspectRatio = "";
            _node.highAltitude = "";
            _node.network = "";
            _node.monitorOut = "";
            _node.keyLock = "";
            _node.remoteLock = "";
        }

        public override async Task ExexutePrimaryCommand(CancellationTokenSource _tokenSource)
        {
            SetUnnecessaryValueByType();
            // The MAC address is read only while it is unknown (empty or "N/A"), so after one good
            // read later polls skip this request; MacRJ45 always mirrors it.
            if (_node.MacAddress == "" || _node.MacAddress == "N/A")
            {
                _node.MacAddress = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Mac Address", _node.MacAddress, _tokenSource, IPPort.TCP_CR);
            }
            _node.MacRJ45 = _node.MacAddress;
            _node.powerStatus = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Power", _node.powerStatus, _tokenSource, IPPort.TCP_CR);
            _node.SubType = Util.GetSubTypeFromJson(_node.modelName);
            // Combo subtypes ask the device for its actual platform. Only a reply of exactly
            // "ANDROID" changes the subtype to "Android"; any other reply keeps the subtype from
            // the model data.
            if (Util.IsComboSubType(_node.SubType))
            {
                if (await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_SUBTYPE_CMD, _node.IPAddress, "", null, IPPort.TCP_CR) == "ANDROID")
                {
                    _node.SubType = "Android";
                }
            }
        }

        /// <summary>
        /// Reads the full projector state while power is On, and otherwise clears it. The main
        /// group runs at even minutes unless the poll is forced or the device is selected, for
        /// example at minute 22 but not at 23. The brightness, altitude and monitor-out group
        /// instead runs on every poll of a selected device.
        /// </summary>
        public override async Task ExexuteSecondaryCommand(bool _isSelectedDevice, bool _isForce, CancellationTokenSource _tokenSource)
        {
            if (string.Compare(_node.powerStatus, "On", true) == 0)
            {
                DateTime now = DateTime.Now;
                int min = now.Minute;
                if (_isForce || _isSelectedDevice || (min % 2) == 0)
                {
                    _node.inputSource = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Video Source", _node.inputSource, _tokenSource, IPPort.TCP_CR);
                    _node.lightUsage = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Lamp Hour", _node.lightUsage, _tokenSource, IPPort.TCP_CR);
                    _node.lampMode = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Lamp Mode", _node.lampMode, _tokenSource, IPPort.TCP_CR);
                    _node.volume = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Volume", _node.volume, _tokenSource, IPPort.TCP_CR);
                    _node.muteMode = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Mute", _node.muteMode, _tokenSource, IPPort.TCP_CR);
                    _node.pictureMode = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Picture Mode", _node.pictureMode, _tokenSource, IPPort.TCP_CR);
                    _node.blank = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Blank", _node.blank, _tokenSource, IPPort.TCP_CR);
                    _node.aspectRatio = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Aspect Ratio", _node.aspectRatio, _tokenSource, IPPort.TCP_CR);
                    _node.network = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Network standby", _node.network, _tokenSource, IPPort.TCP_CR);
                    // Wake on LAN status is queried only when the node has wakeOnLan set;
                    // otherwise it shows "N/A".
                    _node.wolStatus = _node.wakeOnLan ? await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Wake On LAN", _node.wolStatus, _tokenSource, IPPort.TCP_CR) : "N/A";
                    _node.DeviceVersion = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_SYSFWVER_CMD, _node.IPAddress, "", null, IPPort.TCP_CR);

                    // An empty second-light reply is shown as "N/A"; for the filter reading, both
                    // null and empty replies become "N/A".
                    var light2Usage = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_LIGHT2USAGE_CMD, _node.IPAddress, "", null, IPPort.TCP_CR);
                    _node.light2Usage = (light2Usage == "") ? "N/A" : light2Usage;
                    var filterUsage = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_FILTERUSAGE_CMD, _node.IPAddress, "", null, IPPort.TCP_CR);
                    _node.filterUsage = String.IsNullOrEmpty(filterUsage) ? "N/A" : filterUsage;

                    _node.displaySerialNumber = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_SERIALNUMBER_CMD, _node.IPAddress, "", null, IPPort.TCP_CR);
                    // The serial number depends on the subtype: embedded projectors show an empty
                    // serial, Windows ones accept a reply only if it is longer than 12 characters,
                    // and others accept any non-empty reply. A rejected or empty reply keeps the
                    // previous serial number.
                    if (Util.IsEmbededSubType(_node.SubType))
                    {
                        _node.serialNumber = "";
                    }
                    else if (Util.IsWindowsSubType(_node.SubType))
                    {
                        string windowsSn = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_SERIALNUMBER_CMD, _node.IPAddress, "", null, IPPort.TCP_CR);
                        // A 12-character reply is logged and ignored, while a 13-character one is
                        // stored.
                        if (windowsSn.Length > 12)
                        {
                            _node.serialNumber = windowsSn;
                        }
                        else
                        {
                            Util.Log("windows prj get serial fail");
                        }
                    }
                    else
                    {
                        string serialNum = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_PROJECTOR_SERIALNUMBER_CMD, _node.IPAddress, "", null, IPPort.TCP_CR);
                        _node.serialNumber = string.IsNullOrEmpty(serialNum) ? _node.serialNumber : serialNum;
                    }
                }

                if (_isSelectedDevice)
                {
                    _node.brightness = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Brightness", _node.brightness, _tokenSource, IPPort.TCP_CR);
                    // High altitude uses a fixed command string rather than a function name, and
                    // the node's current value is passed along as in the function reads.
                    _node.highAltitude = await MdaCommand.Instance.AyncReadByCommand("*highaltitude=?#", _node.IPAddress, _node.highAltitude, _tokenSource, IPPort.TCP_CR);
                    _node.monitorOut = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Monitor Out", _node.monitorOut, _tokenSource, IPPort.TCP_CR);
                }
            } // isPowerOn
            else
            {
                ClearTreeNode();
            }
        } // ExexuteSecondaryCommand
    } // closs ProjectorDevice


    class NonSmartProjectorDevice : ProjectorDevice
    {
        public NonSmartProjectorDevice(MDATreeNode node) : base(node)
        {
        }

        /// <summary>
        /// Maps the cloud command to a table command and a read flag, combines them with the value
        /// into a model-specific code, and sends that code to the embedded projector.
        /// </summary>
        public override async Task<string> ItemControl(string command, string value, JObject jObj)
        {
            bool read;
            string cmd = MdaCommand.Instance.getCommandOfTableByPayload(command, _node.deviceType, out read);
            string code = MdaCommand.Instance.getCommandByModelName(_node.modelName, cmd, value, read);
            return await _lanCommunicater.ItemControlToEmbeddedProjector(_node.IPAddress, code);
        }
    }


    class SmartProjectorDevice : ProjectorDevice
    {
        public SmartProjectorDevice(MDATreeNode node) : base(node)
        {
        }

        /// <summary>
        /// Smart projectors receive the JSON request unchanged through the smart device path.
        /// </summary>
        public override async Task<string> ItemControl(string command, string value, JObject jObj)
        {
            return await _lanCommunicater.ItemControlToSmartDevices(_node.IPAddress, jObj);
        }
    }
}
