/*
 * Polls wireless presentation devices and routes control and schedule requests to them, writing
 * results to the MDATreeNode held by the base DMSDevice. ExexutePrimaryCommand clears fields these
 * devices lack, reads the MAC address while it is unknown, then reads power and subtype.
 * ExexuteSecondaryCommand uses that power status to either read wireless, presentation and
 * firmware state or reset the node through ClearTreeNode.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace mdaTool.factory
{
    /// <summary>
    /// Wireless presentation system polling. It uses the projector schedule path and port 5888
    /// on every read.
    /// </summary>
    class WPSDevice : DMSDevice
    {
        public WPSDevice(MDATreeNode node) : base(node)
        {

        }

        public override async Task SetSchedule(JObject item, MDATreeNode targetNode)
        {
            _lanCommunicater.ScheduleSetToProjector(item, targetNode);
        }

        /// <summary>
        /// Marks fields this class never reads, such as input, lamp, picture and network
        /// addressing, as "N/A", and sets the key and remote locks to empty strings.
        /// </summary>
        public override void SetUnnecessaryValueByType()
        {
            _node.inputSource = "N/A";
            _node.lightUsage = "N/A";
            _node.lampMode = "N/A";
            _node.blank = "N/A";
            _node.pictureMode = "N/A";
            _node.aspectRatio = "N/A";
            _node.muteMode = "N/A";
            _node.subnetMask = "N/A";
            _node.defaultGateway = "N/A";
            _node.wolStatus = "N/A";
            _node.DeviceRuntime = "N/A";
            _node.light2Usage = "N/A";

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
        /// Resets readings when power is not On. Most fields become empty strings, so airIonizer
        /// changes from the "N/A" set during the primary poll to empty. The wireless fields, serial
        /// number and firmware keep their last values.
        /// </summary>
        public override void ClearTreeNode()
        {
            _node.lightUsage = "N/A";
            _node.light2Usage = "N/A";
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
            _node.airIonizer = "";
        }


        public override async Task ExexutePrimaryCommand(CancellationTokenSource _tokenSource)
        {
            SetUnnecessaryValueByType();
            // The MAC address is fetched only while it is empty or "N/A", and MacRJ45 copies it.
            // Unlike projectors, there is no extra subtype query after the model lookup.
            if (_node.MacAddress == "" || _node.MacAddress == "N/A")
            {
                _node.MacAddress = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Mac Address", _node.MacAddress, _tokenSource, IPPort.UDP_WPS);
            }
            _node.MacRJ45 = _node.MacAddress;
            _node.powerStatus = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Power", _node.powerStatus, _tokenSource, IPPort.UDP_WPS);
            _node.SubType = Util.GetSubTypeFromJson(_node.modelName);
        }

        public override async Task ExexuteSecondaryCommand(bool _isSelectedDevice, bool _isForce, CancellationTokenSource _tokenSource)
        {
            if (string.Compare(_node.powerStatus, "On", true) == 0)
            {
                DateTime now = DateTime.Now;
                int min = now.Minute;
                // Uses the same every-other-minute limit as the other device kinds: forced or
                // selected devices are read at any minute, and others only at even minutes such as
                // 30.
                if (_isForce || _isSelectedDevice || (min % 2) == 0)
                {
                    // Each function read here passes an empty string as the current value instead
                    // of the node's existing value.
                    _node.presenting = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Presenting", "", _tokenSource, IPPort.UDP_WPS);
                    _node.sSID = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "SSID", "", _tokenSource, IPPort.UDP_WPS);
                    _node.wanConnectionStatus = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "WAN Connection Status", "", _tokenSource, IPPort.UDP_WPS);
                    _node.wanConnectionType = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "WAN Connection Type", "", _tokenSource, IPPort.UDP_WPS);
                    _node.twoDotFourGChannel = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "2.4GHz Channel", "", _tokenSource, IPPort.UDP_WPS);
                    _node.fiveGChannel = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "5GHz Channel", "", _tokenSource, IPPort.UDP_WPS);
                    _node.dfsMode = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "DFS Mode", "", _tokenSource, IPPort.UDP_WPS);
                    _node.mobileProjection = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Mobile Projection", "", _tokenSource, IPPort.UDP_WPS);
                    _node.appConnection = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "APP connecting", "", _tokenSource, IPPort.UDP_WPS);
                    _node.CB_networkStandby = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Network Standby After Idle", "", _tokenSource, IPPort.UDP_WPS);
                    _node.CB_HDCPMode = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "HDCP Mode", "", _tokenSource, IPPort.UDP_WPS);

                    _node.twoDotFourGHz = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "2.4GHz", "", _tokenSource, IPPort.UDP_WPS);
                    _node.startPairing = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Start Pairing", "", _tokenSource, IPPort.UDP_WPS);
                    _node.screenMessage = await MdaCommand.Instance.AyncReadByFunc(_node.modelName, _node.IPAddress, "Screen Message", "", _tokenSource, IPPort.UDP_WPS);

                    // Device status comes from a raw command read rather than a function name.
                    _node.deviceStatus = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_WPS_RXUPDATINGSTATUS, _node.IPAddress, "", null, IPPort.UDP_WPS);
                }
                // Serial number and firmware are read on every poll while power is On, outside the
                // even-minute limit, and the display serial always mirrors the serial read.
                _node.serialNumber = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_WPS_SERIALNUMBER_CMD, _node.IPAddress, "", null, IPPort.UDP_WPS);
                _node.displaySerialNumber = _node.serialNumber;
                _node.DeviceVersion = await MdaCommand.Instance.AyncReadByCommand(Util.ZALLARO_WPS_FIRMWARE_CMD, _node.IPAddress, "", null, IPPort.UDP_WPS);
            } // isPowerOn
            else
            {
                ClearTreeNode();
            }
        } // ExexuteSecondaryCommand
    }
}
