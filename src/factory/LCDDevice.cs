/*
 * Queries an LCD display over port 5040 and stores each reply on its tree node. The primary step
 * marks fields that do not apply to an LCD, then reads MAC, serial and power. The secondary step,
 * run after it, fills in display and network details only while power reads On. It clears them
 * when power is anything else. A static helper sends a two-step color calibration sequence.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using mdaTool.Services;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Threading;

namespace mdaTool.factory
{
    class LCDDevice : DMSDevice
    {
        public LCDDevice(MDATreeNode node) : base(node) { }

        /// <summary>
        /// Sends the color mode bytes, waits the given delay in milliseconds, then sends the
        /// execute bytes to the same address. An exception is logged and swallowed, so the caller
        /// never sees a failure; if the first send throws, the execute bytes are not sent.
        /// </summary>
        public static async Task ColorCalibrationTask(string ip, byte[] colorMode, byte[] execute, int delay)
        {
            try
            {
                Util.Log("[ColorCalibrationTask] Ready to send " + ip);
                await Communication.Send(ip, colorMode, 5040);
                Util.Log($"[ColorCalibrationTask] Send {BitConverter.ToString(colorMode)} to {ip}");
                await Task.Delay(delay);
                await Communication.Send(ip, execute, 5040);
                Util.Log($"[ColorCalibrationTask] Send {BitConverter.ToString(execute)} to {ip}");
            }
            catch (Exception ex)
            {
                Util.Log($"[ColorCalibrationTask] Exception: {ex}");
            }

        }

        /// <summary>
        /// Called at the start of the primary step, so every run resets these fields even if
        /// another device type set them before.
        /// </summary>
        public override void SetUnnecessaryValueByType()
        {
            //for LCD
            _node.inputSource = "N/A";

            // for LCD. Light Source Usage
            _node.lightUsage = "N/A";

            //for LCD. lamp mode
            _node.lampMode = "N/A";

            //for LCD. Blank
            _node.blank = "N/A";

            // show image
            _node.pictureMode = "N/A";

            // for projector
            _node.aspectRatio = "N/A";

            // for projector
            _node.wolStatus = "N/A";

            // for LCD
            _node.DeviceRuntime = "N/A";

            // for projector-light2
            _node.light2Usage = "N/A";

            // for projector primary
            _node.deviceStatus = "N/A";

            // for projector-keylock
            _node.keyLock = "";

            // for projector-remotelock
            _node.remoteLock = "";

            // for LCD
            _node.airIonizer = "N/A";
        }

        /// <summary>
        /// Runs when power is not On. It resets the fields that the secondary step fills, but it
        /// leaves the default gateway, uniformity, color mode and the two auto-calibration fields
        /// at their last values.
        /// </summary>
        public override void ClearTreeNode()
        {
            _node.osdLock = "N/A";
            _node.MacAddress = "";
            _node.subnetMask = "";
            _node.DeviceVersion = "";
            _node.serialNumber = "";
        
            _node.rgbRange = "";
            _node.chomaSubSample = "";
            _node.lastCalibrationStatus = "N/A";

            _node.usageTime = "";
            _node.dhcp = false;
            _node.primeDNS = "";
            _node.secDNS = "";
            _node.lightSensor = false;
            _node.sensorCompensation = false;
        }

        public override async Task ExexutePrimaryCommand(CancellationTokenSource tokenSource = null)
        {
            SetUnnecessaryValueByType();
            // Each query is awaited in turn, so requests to the display never overlap.
            _node.MacAddress = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_MAC_ADDRESS, _node.IPAddress, 5040);
            _node.serialNumber = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_SERIAL_NUM, _node.IPAddress, 5040);
            _node.displaySerialNumber = _node.serialNumber;

            //get power status
            var powerStatus = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_POWER_STATUS_GET, _node.IPAddress, 5040);
            // A null or empty reply keeps the previous power status, so one missed reply does not
            // turn a known state into blank.
            _node.powerStatus = string.IsNullOrEmpty(powerStatus) ? _node.powerStatus : powerStatus;
            Util.Log("[Daemon] Power Status: " + _node.powerStatus);

        }

        public override async Task ExexuteSecondaryCommand(bool _isSelectedDevice, bool _isForce, CancellationTokenSource _tokenSource = null)
        {
            // The match ignores case, so "on" or "ON" also counts. Any other value, including
            // null, leads to ClearTreeNode.
            if (string.Compare(_node.powerStatus, "On", true) == 0)
            {
                // Only non-smart subtypes, or nodes whose agent state is not exactly "Agent", are
                // polled here.
                if (Util.IsNonSmartDevice(_node.SubType) || _node.ClientAgentState != "Agent")
                {
                    DateTime time = DateTime.Now;
                    int min = time.Minute;

                    // Without force or selection, polling happens only in even minutes. For
                    // example, at minute 7 the step is skipped, and at minute 8 it runs.
                    if (_isForce | _isSelectedDevice || min % 2 == 0)
                    {
                        bool boolresult = false;

                        //get colorMode
                        _node.colorMode = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_COLOR_MODE_GET, _node.IPAddress, 5040);
                        Util.Log("[Daemon] ColorMode: " + _node.colorMode);

                        // usage Time
                        _node.usageTime = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_USAGE_TIME, _node.IPAddress, 5040);

                        //Scalar FW Version
                        _node.DeviceVersion = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_SCALAR_FW_VER, _node.IPAddress, 5040);

                        // dhcp
                        if (Boolean.TryParse(await MdaCommand.Instance.AsyncCommunicate(Util.LCD_IP_SETUP_MODE, _node.IPAddress, 5040), out boolresult))
                        {
                            _node.dhcp = boolresult;
                        }
                        _node.subnetMask = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_SUBNET_MASK, _node.IPAddress, 5040);
                        _node.defaultGateway = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_DEFAULT_GATEWAY, _node.IPAddress, 5040);
                        _node.primeDNS = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_PRIMARY_DNS, _node.IPAddress, 5040);
                        _node.secDNS = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_SECOND_DNS, _node.IPAddress, 5040);

                        // RGB Range
                        _node.rgbRange = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_RGB_RANGE_GET, _node.IPAddress, 5040);

                        // OSD Lock
                        _node.osdLock = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_OSD_LOCK_GET, _node.IPAddress, 5040);
                        Util.Log("[Daemon] OSD Lock: " + _node.osdLock);

                        //uniformity
                        _node.uniformity = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_UNIFORMITY_GET, _node.IPAddress, 5040);
                        Util.Log("[Daemon] Uniformity: " + _node.uniformity);

                        //chroma subsampling
                        _node.chomaSubSample = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_CHROMA_SUBSAMPLE_GET, _node.IPAddress, 5040);

                        //last calibration status
                        _node.lastCalibrationStatus = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_LAST_CALIBRT_STATUS, _node.IPAddress, 5040);
                        // A reply of "NONE", in any case, is shown as "N/A", the same text
                        // ClearTreeNode uses.
                        if(string.Compare(_node.lastCalibrationStatus, "NONE", true) == 0)
                        {
                            _node.lastCalibrationStatus = "N/A";
                        }

                        _node.autoCalibrtSel = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_AUTO_CALIBRT_MODE_SEL_GET, _node.IPAddress, 5040);
                        _node.autoCalibrtExec = await MdaCommand.Instance.AsyncCommunicate(Util.LCD_AUTO_CALIBRT_EXEC_SCHED_GET, _node.IPAddress, 5040);

                    }
                }
            }
            else
            {
                ClearTreeNode();
            }
        }
    }
}
