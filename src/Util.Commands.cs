using System.Linq;

namespace mdaTool
{
    public static partial class Util
    {
        // The code fixes only the frames and the LCD command codes; every other text, code byte and payload here is not confirmed against a device.

        #region Projector and WPS text commands (TCP 8000 / UDP 5888)
        // Reads end in "=?#": MdaCommand.Parse accepts a reply only if it holds the command up to
        // the '?' in upper case, e.g. "*modelname=?#" is answered by "*MODELNAME=<value>#". Sets have
        // no '?', so the reply must echo the whole command in upper case.
        public const string ZALLARO_PROJECTOR_MODELNAME_CMD = "*modelname=?#";
        public const string ZALLARO_PROJECTOR_BLANKSTATUS_CMD = "*blank=?#";
        public const string ZALLARO_PROJECTOR_BLANKON_CMD = "*blank=on#";
        public const string ZALLARO_PROJECTOR_BLANKOFF_CMD = "*blank=off#";
        public const string ZALLARO_PROJECTOR_SUBTYPE_CMD = "*subtype=?#";
        public const string ZALLARO_PROJECTOR_SERIALNUMBER_CMD = "*serialnumber=?#";
        public const string ZALLARO_PROJECTOR_SYSFWVER_CMD = "*sysfwver=?#";
        public const string ZALLARO_PROJECTOR_LIGHT2USAGE_CMD = "*light2usage=?#";
        public const string ZALLARO_PROJECTOR_FILTERUSAGE_CMD = "*filterusage=?#";
        public const string ZALLARO_PROJECTOR_DLPFWVER_CMD = "*dlpfwver=?#";
        public const string ZALLARO_PROJECTOR_MCUFWVER_CMD = "*mcufwver=?#";
        public const string ZALLARO_PROJECTOR_LANFWVER_CMD = "*lanfwver=?#";
        // The reply value is "P<2>T<2>L<2>" (e.g. "PSRTSRL00"), the LED code MainWindow.parseLED reads.
        public const string ZALLARO_PROJECTOR_LEDSTATUS_CMD = "*ledstatus=?#";

        public const string ZALLARO_WPS_FIRMWARE_CMD = "*firmware=?#";
        public const string ZALLARO_WPS_SERIALNUMBER_CMD = "*serialnumber=?#";
        public const string ZALLARO_WPS_RXUPDATINGSTATUS = "*rxupdatingstatus=?#";
        public const string ZALLARO_WPS_GETTXLIST_CMD = "*txlist=?#";
        public const string ZALLARO_WPS_OTAINFO_CMD = "*otainfo=?#";
        public const string ZALLARO_WPS_RXOTAUPDATE_CMD = "*rxotaupdate=on#";
        public const string ZALLARO_WPS_UPDATEALLTX_CMD = "*updatealltx=on#";
        public const string ZALLARO_WPS_RESTARTRX_CMD = "*restartrx=on#";

        /// <summary>
        /// Tx-info request for one Tx MAC. The MAC follows the '?', so the reply only has to echo
        /// "*TXINFO=".
        /// </summary>
        public static string BenQWPSTxInfoCmd(string mac)
        {
            return "*txinfo=?" + mac + "#";
        }
        #endregion

        #region Public display frames (TCP 4660)
        // '8' "01" 'g'|'s' <code> <3 ASCII digits> CR, as MdaCommand.GetCommand/SetCommand build them.
        // Get replies are '8' "01" 'r' <code> <value> CR; AsyncReadOnOff reads "001"/"000".
        private static byte[] MonitorFrame(char kind, char code, string param = "000")
        {
            return new byte[] { (byte)'8', (byte)'0', (byte)'1', (byte)kind, (byte)code, (byte)param[0], (byte)param[1], (byte)param[2], 0x0D };
        }

        public static readonly byte[] ZALLARO_MONITOR_MODELNAME = MonitorFrame('g', 'M');
        public static readonly byte[] ZALLARO_MONITOR_SERIALNUMBER = MonitorFrame('g', 'S');
        public static readonly byte[] ZALLARO_MONITOR_FIRMWARE = MonitorFrame('g', 'F');
        public static readonly byte[] ZALLARO_MONITOR_MACADDRESS = MonitorFrame('g', 'A');
        public static readonly byte[] ZALLARO_MONITOR_RJ45_MAC = MonitorFrame('g', 'R');
        public static readonly byte[] ZALLARO_MONITOR_SUBNETMASK = MonitorFrame('g', 'N');
        public static readonly byte[] ZALLARO_MONITOR_DEFAULTGATE = MonitorFrame('g', 'G');
        public static readonly byte[] ZALLARO_MONITOR_WOL_STATUS = MonitorFrame('g', 'W');
        public static readonly byte[] ZALLARO_MONITOR_WOL_ON = MonitorFrame('s', 'W', "001");
        public static readonly byte[] ZALLARO_MONITOR_WOL_OFF = MonitorFrame('s', 'W', "000");
        public static readonly byte[] ZALLARO_MONITOR_SHUTDOWN = MonitorFrame('s', 'P', "000");
        #endregion

        #region LCD monitor frames (TCP 5040)
        // <length-1 as ASCII digit> "01" 'g'|'s' <code> <payload> CR. The reply echoes the code and
        // MdaCommand.LCDParse compares its bytes from index 5, terminator included, with the *_val
        // arrays, so each *_val is the payload of the matching set command followed by CR.
        private static byte[] LcdFrame(char kind, byte code, params byte[] payload)
        {
            return new byte[] { (byte)('5' + payload.Length), (byte)'0', (byte)'1', (byte)kind, code }.Concat(payload).Concat(new byte[] { 0x0D }).ToArray();
        }

        private static byte[] LcdGet(byte code, params byte[] payload) { return LcdFrame('g', code, payload); }

        private static byte[] LcdSet(byte code, params byte[] payload) { return LcdFrame('s', code, payload); }

        private static byte[] LcdVal(params byte[] payload) { return payload.Concat(new byte[] { 0x0D }).ToArray(); }

        // 0x20 model info: the payload selects the field (1-4, 6 text; 5 five ASCII digits).
        public static readonly byte[] LCD_MODELNAME = LcdGet(0x20, 1);
        public static readonly byte[] LCD_SERIAL_NUM = LcdGet(0x20, 2);
        public static readonly byte[] LCD_SCALAR_FW_VER = LcdGet(0x20, 3);
        public static readonly byte[] LCD_LAST_CALIBRT_STATUS = LcdGet(0x20, 4);
        public static readonly byte[] LCD_USAGE_TIME = LcdGet(0x20, 5);

        // Identify: its code is none that LCDParse knows; the reply is ignored.
        public static readonly byte[] LCD_IDENTIFIED = LcdSet(0x49, 1);

        // 0xD6 power.
        public static readonly byte[] LCD_POWER_STATUS_GET = LcdGet(0xD6);
        public static readonly byte[] LCD_POWER_SET_ON = LcdSet(0xD6, 1), LCD_POWER_ON_val = LcdVal(1);
        public static readonly byte[] LCD_POWER_SET_OFF = LcdSet(0xD6, 0), LCD_POWER_OFF_val = LcdVal(0);

        // 0xDC colour mode. HLG and Paper Color Sync can only be read.
        public static readonly byte[] LCD_COLOR_MODE_GET = LcdGet(0xDC);
        public static readonly byte[] LCD_COLOR_MODE_SET_SRGB = LcdSet(0xDC, 0x00), LCD_COLOR_MODE_SRGB_val = LcdVal(0x00);
        public static readonly byte[] LCD_COLOR_MODE_SET_REC709 = LcdSet(0xDC, 0x01), LCD_COLOR_MODE_REC709_val = LcdVal(0x01);
        public static readonly byte[] LCD_COLOR_MODE_SET_MBOOK = LcdSet(0xDC, 0x02), LCD_COLOR_MODE_MBOOK_val = LcdVal(0x02);
        public static readonly byte[] LCD_COLOR_MODE_SET_CADCAM = LcdSet(0xDC, 0x03), LCD_COLOR_MODE_CADCAM_val = LcdVal(0x03);
        public static readonly byte[] LCD_COLOR_MODE_SET_USER = LcdSet(0xDC, 0x04), LCD_COLOR_MODE_USER_val = LcdVal(0x04);
        public static readonly byte[] LCD_COLOR_MODE_SET_ANIMATE = LcdSet(0xDC, 0x05), LCD_COLOR_MODE_ANIMATE_val = LcdVal(0x05);
        public static readonly byte[] LCD_COLOR_MODE_SET_DARKROOM = LcdSet(0xDC, 0x06), LCD_COLOR_MODE_DARKROOM_val = LcdVal(0x06);
        public static readonly byte[] LCD_COLOR_MODE_SET_DCI_P3 = LcdSet(0xDC, 0x07), LCD_COLOR_MODE_DCI_P3_val = LcdVal(0x07);
        public static readonly byte[] LCD_COLOR_MODE_SET_DISPLAY_P3 = LcdSet(0xDC, 0x08), LCD_COLOR_MODE_DISPLAY_P3_val = LcdVal(0x08);
        public static readonly byte[] LCD_COLOR_MODE_SET_HDR = LcdSet(0xDC, 0x09), LCD_COLOR_MODE_HDR_val = LcdVal(0x09);
        public static readonly byte[] LCD_COLOR_MODE_HLG_val = LcdVal(0x0A);
        public static readonly byte[] LCD_COLOR_MODE_SET_DICOM = LcdSet(0xDC, 0x0B), LCD_COLOR_MODE_DICOM_val = LcdVal(0x0B);
        public static readonly byte[] LCD_COLOR_MODE_SET_ADOBE_RGB = LcdSet(0xDC, 0x0C), LCD_COLOR_MODE_ADOBE_RGB_val = LcdVal(0x0C);
        public static readonly byte[] LCD_COLOR_MODE_SET_CALIBRTE_1 = LcdSet(0xDC, 0x0D), LCD_COLOR_MODE_CALIBRTE_1_val = LcdVal(0x0D);
        public static readonly byte[] LCD_COLOR_MODE_SET_CALIBRTE_2 = LcdSet(0xDC, 0x0E), LCD_COLOR_MODE_CALIBRTE_2_val = LcdVal(0x0E);
        public static readonly byte[] LCD_COLOR_MODE_SET_CALIBRTE_3 = LcdSet(0xDC, 0x0F), LCD_COLOR_MODE_CALIBRTE_3_val = LcdVal(0x0F);
        public static readonly byte[] LCD_COLOR_MODE_PR_COLR_SYN_val = LcdVal(0x10);

        // 0xFA brightness uniformity.
        public static readonly byte[] LCD_UNIFORMITY_GET = LcdGet(0xFA);
        public static readonly byte[] LCD_UNIFORMITY_SET_OFF = LcdSet(0xFA, 0), LCD_UNIFORMITY_OFF_val = LcdVal(0);
        public static readonly byte[] LCD_UNIFORMITY_SET_UNIFORMITY = LcdSet(0xFA, 1), LCD_UNIFORMITY_UNIFORMITY_val = LcdVal(1);
        public static readonly byte[] LCD_UNIFORMITY_SET_BRIGHTNESS = LcdSet(0xFA, 2), LCD_UNIFORMITY_BRIGHTNESS_val = LcdVal(2);

        // 0xEE RGB range.
        public static readonly byte[] LCD_RGB_RANGE_GET = LcdGet(0xEE);
        public static readonly byte[] LCD_RGB_RANGE_FULL_val = LcdVal(0), LCD_RGB_RANGE_LIMIT_val = LcdVal(1);

        // 0xB5 chroma subsampling; two values mean RGB 4:4:4.
        public static readonly byte[] LCD_CHROMA_SUBSAMPLE_GET = LcdGet(0xB5);
        public static readonly byte[] LCD_CHROMA_SUBSAMPLE_RGB444_val = LcdVal(0), LCD_CHROMA_SUBSAMPLE_YCbCr444_val = LcdVal(1),
            LCD_CHROMA_SUBSAMPLE_YCbCr422_val = LcdVal(2), LCD_CHROMA_SUBSAMPLE_YCbCr420_val = LcdVal(3), LCD_CHROMA_SUBSAMPLE_RGB444_val2 = LcdVal(4);

        // 0xCA OSD lock.
        public static readonly byte[] LCD_OSD_LOCK_GET = LcdGet(0xCA);
        public static readonly byte[] LCD_OSD_SET_LOCK = LcdSet(0xCA, 1), LCD_OSD_LOCK_val = LcdVal(1);
        public static readonly byte[] LCD_OSD_SET_UNLOCK = LcdSet(0xCA, 0), LCD_OSD_UNLOCK_val = LcdVal(0);

        // 0xE1 network: the payload is the selector that the reply echoes (0 on/off flag, 2 subnet
        // mask, 3 gateway, 4 and 5 DNS, 6 MAC).
        public static readonly byte[] LCD_IP_SETUP_MODE = LcdGet(0xE1, 0);
        public static readonly byte[] LCD_SUBNET_MASK = LcdGet(0xE1, 2);
        public static readonly byte[] LCD_DEFAULT_GATEWAY = LcdGet(0xE1, 3);
        public static readonly byte[] LCD_PRIMARY_DNS = LcdGet(0xE1, 4);
        public static readonly byte[] LCD_SECOND_DNS = LcdGet(0xE1, 5);
        public static readonly byte[] LCD_MAC_ADDRESS = LcdGet(0xE1, 6);

        // 0x64 / 0x63 auto calibration (pop/ColorCalibrationPop sets them); the replies are only logged.
        public static readonly byte[] LCD_AUTO_CALIBRT_MODE_SEL_GET = LcdGet(0x64);
        public static readonly byte[] LCD_AUTO_CALIBRT_EXEC_SCHED_GET = LcdGet(0x63);
        #endregion
    }
}
