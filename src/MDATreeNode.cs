/*
 * Holds the state of one device node in the tree. Most members are free-form strings that other
 * code fills in; two are validated MAC addresses, and three identifiers are derived from them. The
 * MAC setters accept only six colon-separated hex pairs that are not all zeros, and the getters
 * report "N/A" until a valid value is stored. UniqueId, Bdid and DeviceID use the serial number
 * for projectors that have one and otherwise fall back to the RJ45 MAC. They therefore depend on
 * deviceType, serialNumber and MacRJ45 being set first.
 */
using System;
using System.Text.RegularExpressions;

namespace mdaTool
{
    public class MDATreeNode
    {
        public string DeviceName { get; set; }
        /// <summary>
        /// Compared against "leaf" by OffLineConfig.UpdateOffLineSettings, which keeps stored
        /// settings only for leaf nodes.
        /// </summary>
        public string nodeClass { get; set; }
        public string brandName { get; set; }

        public string deviceType { get; set; }

        public string SubType { get; set; }
        public bool IsFWUpdating { get; set; } = false;

        public string modelName { get; set; }
        public string groupName { get; set; }
        public string IPAddress { get; set; }

        /// <summary>
        /// Starts empty, which fails the pattern, so MacAddress reads "N/A" until a valid value is
        /// assigned.
        /// </summary>
        private string macAddress = string.Empty;
        public string MacAddress
        {
            get
            {
                // The pattern requires exactly six two-digit hex pairs joined by colons, in either
                // letter case, e.g. "0a:1B:2c:3D:4e:5F". Hyphenated or bare 12-digit forms fail.
                if (Regex.IsMatch(macAddress, @"^([0-9a-fA-F]{2})(([:][0-9a-fA-F]{2}){5})$"))
                    return macAddress;
                else
                    return "N/A";
            }
            set
            {
                // A null value is matched as empty so Regex.IsMatch does not throw. A rejected
                // value leaves the previous address in place and is only logged, so the caller
                // gets no error.
                var patternMatched = Regex.IsMatch(value ?? string.Empty, @"^([0-9a-fA-F]{2})(([:][0-9a-fA-F]{2}){5})$");
                if (patternMatched && value != "00:00:00:00:00:00")
                {
                    macAddress = value;
                }
                else
                {
                    Util.Log("macAddress set failed : " + value);
                }
            }
        }

        /// <summary>
        /// Same rules as macAddress; this is the address the identifiers below fall back to.
        /// </summary>
        private string macRj45 = string.Empty;

        public string MacRJ45
        {
            get
            {
                if (Regex.IsMatch(macRj45, @"^([0-9a-fA-F]{2})(([:][0-9a-fA-F]{2}){5})$"))
                    return macRj45;
                else
                    return "N/A";
            }
            set
            {
                var patternMatched = Regex.IsMatch(value ?? string.Empty, @"^([0-9a-fA-F]{2})(([:][0-9a-fA-F]{2}){5})$");
                if (patternMatched && value != "00:00:00:00:00:00")
                {
                    macRj45 = value;
                }
                else
                {
                    Util.Log("macRj45 set failed : " + value);
                }
            }
        }


        public string displaySerialNumber { get; set; }
        public string serialNumber { get; set; }
        public string UniqueId {
            get
            {
                // Projectors with a usable serial get the serial; anything else gets the RJ45 MAC
                // without colons, e.g. "00:11:22:33:44:55" becomes "001122334455". With no valid
                // MAC the getter yields "N/A", which Replace leaves unchanged.
                return (deviceType == "projector") && !Util.noSerialNumber(serialNumber) ? serialNumber : MacRJ45.Replace(":", "");
            }
        }
        public string Bdid
        {
            get
            {
                // Same choice as UniqueId, except that the MAC keeps its colons.
                return (deviceType == "projector") && !Util.noSerialNumber(serialNumber) ? serialNumber : MacRJ45;
            }
        }
        public string description { get; set; }
        public string DeviceID
        { 
            // Base64 of the chosen serial or MAC bytes under Encoding.Default. When there is
            // neither a usable serial nor a valid MAC, it is the literal "N/A" rather than an
            // encoding of it.
            get { return (deviceType == "projector") && !Util.noSerialNumber(serialNumber) ? Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(serialNumber)) : MacRJ45 != "N/A" ? Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(MacRJ45)) : "N/A"; }
        }
        public string DeviceVersion { get; set; }
        public string DLPVersion { get; set; }
        public string LANVersion { get; set; }
        public string lastCalibrationStatus { get; set; } = "N/A";
        public string DeviceRuntime { get; set; }
        public string errorWarning { get; set; }
        public string powerStatus { get; set; }
        public string deviceStatus { get; set; }
        public string inputSource { get; set; }
        public string blank { get; set; }
        public string volume { get; set; }
        public string pictureMode { get; set; }
        public string lampMode { get; set; }
        public string aspectRatio { get; set; }
        public string thermalLevel { get; set; }
        public string lightUsage { get; set; }
        public string light2Usage { get; set; }
        public string highAltitude { get; set; }
        public string filterUsage { get; set; }
        public string exhaustTemp { get; set; }
        public string intakeTemp { get; set; }
        public string muteMode { get; set; }
        public string wolStatus { get; set; }
        public string keyLock { get; set; }
        public string remoteLock { get; set; }
        public string airIonizer { get; set; }
        public string presenting { get; set; }
        public string sSID { get; set; }
        public string wanConnectionStatus { get; set; }
        public string wanConnectionType { get; set; }
        public string twoDotFourGChannel { get; set; }
        public string fiveGChannel { get; set; }
        public string dfsMode { get; set; }
        public string mobileProjection { get; set; }
        public string appConnection { get; set; }
        public string CB_networkStandby { get; set; }
        public string CB_HDCPMode { get; set; }
        public string twoDotFourGHz { get; set; }
        public string startPairing { get; set; }
        public string screenMessage { get; set; }
        public string osdLock { get; set; }
        public string colorMode { get; set; }
        public string rgbRange { get; set; }
        public string uniformity { get; set; }
        public string chomaSubSample { get; set; }
        public string usageTime { get; set; }
        public bool dhcp { get; set; }
        public string primeDNS { get; set; }
        public string secDNS { get; set; }
        public bool lightSensor { get; set; }
        public bool sensorCompensation { get; set; }
        public string autoCalibrtSel { get; set; }
        public string autoCalibrtExec { get; set; }
        public int volumeMax { get; set; }
        public int volumeMin { get; set; }
        public string brightness { get; set; }
        public int brightnessMax { get; set; }
        public int brightnessMin { get; set; }
        public string network { get; set; }
        public string monitorOut { get; set; }
        public bool wakeOnLan { get; set; }
        public string CM_brightness { get; set; }
        public string CM_contrast { get; set; }
        public string CM_sharpnesss { get; set; }
        public string CM_colorTemp { get; set; }
        public string CM_hue { get; set; }
        public string CM_chroma { get; set; }
        public string Panel { get; set; } = "WW";

        // For Device Paring
        public string ClientAgentState { get; set; } = "Unset";
        public string ClientAppVersion { get; set; } = "0";
        public string[] Architecture { get; set; }
        public int Edla_flag { get; set; }
        public bool clientStatus { get; set; }


        //subnet
        public bool onOffTimer {get; set;}
        public string subnetMask { get; set; }
        public string defaultGateway { get; set; }
    }
}
