/*
 * Polls network-connected monitors and routes control and schedule requests to them, filling
 * fields of the MDATreeNode held by the base DMSDevice. ExexutePrimaryCommand runs first: it
 * blanks fields monitors lack, then reads identity values and the power state.
 * ExexuteSecondaryCommand uses that power state to either read picture, audio, network and color
 * values or reset the node through ClearTreeNode. The two subclasses differ only in ItemControl:
 * the non-smart one translates a command into a table command and value, and the smart one passes
 * the whole JSON request on.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;


namespace mdaTool.factory
{
    class MonitorDevice : DMSDevice
    {
        public MonitorDevice(MDATreeNode node) : base(node)
        {
        }

        /// <summary>
        /// Passes the schedule item and target node to the LAN communicator's monitor schedule
        /// path.
        /// </summary>
        public override async Task SetSchedule(JObject item, MDATreeNode targetNode)
        {
            _lanCommunicater.ScheduleSetToMonitor(item, targetNode);
        }

        /// <summary>
        /// Marks fields that only other device kinds report: most become "N/A", while lampMode,
        /// network and monitorOut become empty strings. It is called at the start of each primary
        /// poll, so these values are reset every time.
        /// </summary>
        public override void SetUnnecessaryValueByType()
        {
            _node.errorWarning = "N/A";
            _node.lampMode = "";
            _node.network = "";
            _node.monitorOut = "";
            _node.lightUsage = "N/A";
            _node.light2Usage = "N/A";
            _node.deviceStatus = "N/A";
            _node.usageTime = "N/A";
            _node.rgbRange = "N/A";
            _node.chomaSubSample = "N/A";
            _node.lastCalibrationStatus = "N/A";
            _node.colorMode = "N/A";
            _node.osdLock = "N/A";
        }

        /// <summary>
        /// Resets the node when the monitor is not reported On: power shows "Standby", blank shows
        /// "On", and the input, network and color temperature fields become "N/A". Other read
        /// values such as volume keep their last contents.
        /// </summary>
        public override void ClearTreeNode()
        {
            _node.powerStatus = "Standby";
            _node.inputSource = "N/A";
            _node.blank = "On";
            _node.subnetMask = "N/A";
            _node.defaultGateway = "N/A";
            _node.wolStatus = "N/A";
            _node.CM_colorTemp = "N/A";
        }

        /// <summary>
        /// Reads the values needed on every poll, in this order: subtype from the model name, both
        /// MAC addresses, the serial number (copied to the display serial), then power. The power
        /// status stored here decides what ExexuteSecondaryCommand does.
        /// </summary>
        public override async Task ExexutePrimaryCommand(System.Threading.CancellationTokenSource tokenSource = null)
        {
            SetUnnecessaryValueByType();
            _node.SubType = Util.GetSubTypeFromJson(_node.modelName);
            _node.MacAddress = await MdaCommand.Instance.AsyncReadMACAddress(Util.ZALLARO_MONITOR_MACADDRESS, _node.IPAddress, IPPort.TCP_ASCII);
            _node.MacRJ45 = await MdaCommand.Instance.AsyncReadMACAddress(Util.ZALLARO_MONITOR_RJ45_MAC, _node.IPAddress, IPPort.TCP_ASCII);
            _node.serialNumber = await MdaCommand.Instance.AsyncRead(Util.ZALLARO_MONITOR_SERIALNUMBER, _node.IPAddress, IPPort.TCP_ASCII);
            _node.displaySerialNumber = _node.serialNumber;

            // When the RJ45 MAC read gives no usable value ("N/A", empty or all zeros), the main
            // MAC address is shown in its place.
            if (_node.MacRJ45 == "N/A" || _node.MacRJ45 == "" || _node.MacRJ45 == "00:00:00:00:00:00")
            {
                _node.MacRJ45 = _node.MacAddress;
            }
            _node.powerStatus = await MdaCommand.Instance.GetOnOffByCommand(_node.modelName, "Power", _node.IPAddress, IPPort.TCP_ASCII);
        }

        /// <summary>
        /// Reads the detailed state only while power is On, compared without regard to case; any
        /// other power text, including null, sends the node through ClearTreeNode.
        /// </summary>
        public override async Task ExexuteSecondaryCommand(bool _isSelectedDevice, bool _isForce, System.Threading.CancellationTokenSource _tokenSource = null)
        {
            if (string.Compare(_node.powerStatus, "On", true) == 0)
            {
                DateTime now = DateTime.Now;
                int min = now.Minute;
                // Limits full reads to even minutes unless the poll is forced or the device is
                // selected. At minute 14 the reads run; at minute 15 they are skipped and the node
                // keeps its previous values.
                if (_isForce || _isSelectedDevice || (min % 2) == 0 )
                {
                    // Only non-smart subtypes, or devices whose client agent state is not "Agent",
                    // are read over LAN here; a smart device running the agent keeps the values it
                    // already has.
                    if (Util.IsNonSmartDevice(_node.SubType) || _node.ClientAgentState != "Agent")
                    {
                        // Blank is fixed to "Off" while the monitor is on, the reverse of the "On"
                        // that ClearTreeNode sets.
                        _node.blank = "Off";
                        _node.inputSource = await MdaCommand.Instance.GetdiscreteNameByCommand(_node.modelName, "Video Source", _node.IPAddress, IPPort.TCP_ASCII);
                        _node.volume = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Volume", _node.IPAddress, IPPort.TCP_ASCII);
                        _node.brightness = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Backlight", _node.IPAddress, IPPort.TCP_ASCII);
                        _node.muteMode = await MdaCommand.Instance.GetOnOffByCommand(_node.modelName, "Mute", _node.IPAddress, IPPort.TCP_ASCII);
                        // Aspect ratio and picture mode are read with the input source just
                        // fetched, so the video source read must stay before these two.
                        _node.aspectRatio = await MdaCommand.Instance.GetAspectRatioByCommand(_node.modelName, "Aspect Ratio", _node.IPAddress, _node.inputSource, IPPort.TCP_ASCII);
                        _node.pictureMode = await MdaCommand.Instance.GetPictureModeByCommand(_node.modelName, "Picture Mode", _node.IPAddress, _node.inputSource, IPPort.TCP_ASCII);
                        _node.DeviceRuntime = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Operation Time", _node.IPAddress, 10, IPPort.TCP_ASCII);
                        _node.DeviceVersion = await MdaCommand.Instance.AsyncRead(Util.ZALLARO_MONITOR_FIRMWARE, _node.IPAddress, IPPort.TCP_ASCII);
                        _node.subnetMask = await MdaCommand.Instance.AsyncReadNetworkSettings(Util.ZALLARO_MONITOR_SUBNETMASK, _node.IPAddress, IPPort.TCP_ASCII);
                        _node.defaultGateway = await MdaCommand.Instance.AsyncReadNetworkSettings(Util.ZALLARO_MONITOR_DEFAULTGATE, _node.IPAddress, IPPort.TCP_ASCII);
                        _node.wolStatus = await MdaCommand.Instance.AsyncReadOnOff(Util.ZALLARO_MONITOR_WOL_STATUS, _node.IPAddress, IPPort.TCP_ASCII);
                        // Lock and ionizer reads are sent only when the model lists the function;
                        // unsupported models get "N/A" with no network request.
                        _node.keyLock = (MdaCommand.Instance.IsSupportFunctionName(_node.modelName, "Button Control")) ?
                            await MdaCommand.Instance.GetEnableDisableByCommand(_node.modelName, "Button Control", _node.IPAddress, IPPort.TCP_ASCII) : "N/A";
                        _node.remoteLock = (MdaCommand.Instance.IsSupportFunctionName(_node.modelName, "IR Control")) ?
                            await MdaCommand.Instance.GetEnableDisableByCommand(_node.modelName, "IR Control", _node.IPAddress, IPPort.TCP_ASCII) : "N/A";
                        _node.airIonizer = (MdaCommand.Instance.IsSupportFunctionName(_node.modelName, "Air Ionizer")) ?
                            await MdaCommand.Instance.GetOnOffByCommand(_node.modelName, "Air Ionizer", _node.IPAddress, IPPort.TCP_ASCII) : "N/A";

                        // CM color management
                        _node.CM_brightness = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Brightness", _node.IPAddress, IPPort.TCP_ASCII);
                        _node.CM_contrast = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "contrast", _node.IPAddress, IPPort.TCP_ASCII);
                        _node.CM_sharpnesss = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Sharpness", _node.IPAddress, IPPort.TCP_ASCII);
                        _node.CM_colorTemp = await MdaCommand.Instance.GetdiscreteNameByCommand(_node.modelName, "Color Temp", _node.IPAddress, IPPort.TCP_ASCII);
                        _node.CM_hue = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "hue", _node.IPAddress, IPPort.TCP_ASCII);
                        _node.CM_chroma = await MdaCommand.Instance.GetValueByCommand(_node.modelName, "Chroma", _node.IPAddress, IPPort.TCP_ASCII);
                    }
                }
            }
            else
            {
                ClearTreeNode();
            }
        } // ExexuteSecondaryCommand
    } // closs monitor



    class NonSmartMonitorDevice : MonitorDevice
    {
        public NonSmartMonitorDevice(MDATreeNode node) : base(node)
        {
        }

        /// <summary>
        /// Translates a cloud command into the monitor's table command, adjusts some values, logs
        /// the request and sends it to the embedded monitor along with the model name.
        /// </summary>
        public override async Task<string> ItemControl(string command, string value, JObject jObj)
        {
            Util.Log("[Cloud]ItemControlToEmbeddedMonitor model : " + _node.modelName + " - cmd : " + command + " value : " + value);
            bool read;
            string cmd = MdaCommand.Instance.getCommandOfTableByPayload(command, _node.deviceType, out read);
            if (command == "power_shutdown")
            {
                value = "0";
            }

            // Key and IR lock values are inverted before sending: "0" becomes "1", and any other
            // value, such as "1", becomes "0".
            if (command == "key_control" || command == "ir_remote_control")
            {
                value = (value == "0") ? "1" : "0";
            }

            return await _lanCommunicater.ItemControlToEmbeddedMonitor(_node.modelName, cmd, value, _node.IPAddress);
        }
    }


    class SmartMonitorDevice : MonitorDevice
    {
        public SmartMonitorDevice(MDATreeNode node) : base(node)
        {
        }

        /// <summary>
        /// Smart monitors receive the whole JSON request unchanged through the smart device path.
        /// </summary>
        public override async Task<string> ItemControl(string command, string value, JObject jObj)
        {
            return await _lanCommunicater.ItemControlToSmartDevices(_node.IPAddress, jObj);
        }
    }
}
