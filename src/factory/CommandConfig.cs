/*
 * Holds string constants that serve as readable labels for device settings, status items and
 * actions, such as power, volume, lamp hours, network and Wi-Fi fields. The class has no state or
 * behavior. It only gives the rest of the program one shared spelling for each label.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using mdaTool.Services;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace mdaTool.factory
{
    /// <summary>
    /// Every member is a const, so each value is fixed at compile time and copied into the code
    /// that uses it; no instance is ever needed to read one.
    /// </summary>
    class CommandConfig
    {
        public const string MACADDRESS = "Mac Address";
        public const string POWER = "Power";
        public const string VIDEO_SOURCE = "Video Source";
        public const string BLANK = "Blank";
        public const string VOLUME = "Volume";
        public const string MUTE = "Mute";
        public const string PICTURE_MODE = "Picture Mode";
        public const string ASPECT_RATIO = "Aspect Ratio";
        public const string BRIGHTNESS = "Brightness";
        public const string AIR_IONIZER = "Air Ionizer";
        public const string WAKE_ON_LAN = "Wake On LAN";
        public const string LAMP_MODE = "Lamp Mode";
        public const string LAMP_HOUR = "Lamp Hour";
        public const string NETWORK_STANDBY = "Network standby";
        public const string MONITOR_OUT = "Monitor Out";
        public const string BACKLIGHT = "Backlight";
        public const string OPERATION_TIME = "Operation Time";
        /// <summary>
        /// This value and the one for hue are lowercase, unlike the rest, so any exact,
        /// case-sensitive match against them must use the casing shown.
        /// </summary>
        public const string CONTRAST = "contrast";
        public const string SHARPNESS = "Sharpness";
        public const string COLOR_TEMP = "Color Temp";
        public const string HUE = "hue";
        public const string CHROMA = "Chroma";
        public const string KEYLOCK = "Button Control";
        public const string REMOTELOCK = "IR Control";
        /// <summary>
        /// Holds the same text as AIR_IONIZER, so either constant matches the same label.
        /// </summary>
        public const string AIRIONIZER = "Air Ionizer";
        public const string HDCP_MODE = "HDCP Mode";
        public const string DFS_MODE = "DFS Mode";
        public const string WAN_CONNECTION_STATUS = "WAN Connection Status";
        public const string SSID = "SSID";
        public const string TWODOTFOURGCHANNEL = "2.4GHz Channel";
        public const string FIVEGHZCHANNEL = "5GHz Channel";
        public const string SCREENMESAGE = "Screen Message";
        public const string PRESENTING = "Presenting";
        public const string WANCONNECTIONTYPE = "WAN Connection Type";
        public const string TWODOTFOURGHZ = "2.4GHz";
        public const string START_PAIRING = "Start Pairing";
        public const string MOBILE_PROJECTION = "Mobile Projection";
        public const string NETWORK_STANDBY_AFTER_IDLE = "Network Standby After Idle";

        public const string APP_CONNECTING = "APP connecting";

    }
}
