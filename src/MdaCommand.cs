/*
 * The singleton loads per-model device descriptions from JSON folders under the user's local
 * application data, plus fixed tables that map command keys and LED codes to labels and error
 * types, and then turns UI requests into device traffic. Most methods look up a function by name
 * in models[modelName].response.devices[0] and take its command code, parameter or discrete
 * values. From these they build either a fixed binary frame with the command code at index 4 or a
 * text request of the form "*command=param#", and send it through Communication. Replies come back
 * through MonitorParse, Parse, PJLinkParse or LCDParse before CommandLog records them. LoadJson,
 * LoadCommandTable and LoadLEDIndicator must run before the lookups that read their dictionaries,
 * which stay null until then, and a model absent from models raises KeyNotFoundException, which
 * most lookups catch and route to LackJsonFile.
 */
namespace mdaTool {
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Collections;
    using mdaTool.pop;
    using System.Text.RegularExpressions;
    using System.Net.Sockets;
    using System.Windows.Media.Animation;

    public class MdaCommand {

        /// <summary>
        /// Created once when the type is first used; the private constructor keeps it the only
        /// instance, and the static schedule mapping methods reach models through it.
        /// </summary>
        private static readonly MdaCommand _instance = new MdaCommand();

        public static MdaCommand Instance {
            get { return _instance; }
        }

        private MdaCommand() {}


        /// <summary>
        /// Model name to parsed description, filled by LoadJson; the key comes from
        /// devices[0].model_name inside each file, not from the file name, so two files naming the
        /// same model collide.
        /// </summary>
        public Dictionary<string, MDA> models { get; set; }
        /// <summary>
        /// Payload key to a pair of display label and flag; getCommandOfTableByPayload hands the
        /// flag back as onOffItem. Keys whose label is empty still resolve and yield an empty label
        /// rather than "N/A".
        /// </summary>
        public Dictionary<string, KeyValuePair<string, bool>> ProjectorCommandTable { get; set; }
        /// <summary>
        /// Same shape as the projector table but for monitors; several keys differ from their
        /// projector counterparts (aspect_ratio, input_source), and "power" and "power_shutdown"
        /// share the label "power".
        /// </summary>
        public Dictionary<string, KeyValuePair<string, bool>> DisplayCommandTable { get; set; }


        /// <summary>
        /// Rebuilds both tables from scratch on every call, so any changes made to the old
        /// dictionaries are discarded. Dictionary.Add throws on a repeated key, so each key may
        /// appear only once per table.
        /// </summary>
        public void LoadCommandTable()
        {
            ProjectorCommandTable = new Dictionary<string, KeyValuePair<string, bool>>();
            ProjectorCommandTable.Add("power", new KeyValuePair<string, bool>("Power", true));
            ProjectorCommandTable.Add("volume", new KeyValuePair<string, bool>("Volume", false));
            ProjectorCommandTable.Add("audio_mute", new KeyValuePair<string, bool>("Mute", true));
            ProjectorCommandTable.Add("aspect_ratio_projector", new KeyValuePair<string, bool>("Aspect Ratio", false));
            ProjectorCommandTable.Add("picture_mode", new KeyValuePair<string, bool>("Picture Mode", false));
            ProjectorCommandTable.Add("input_source_projector", new KeyValuePair<string, bool>("Video Source", false));
            ProjectorCommandTable.Add("light_mode", new KeyValuePair<string, bool>("Lamp Mode", false));
            ProjectorCommandTable.Add("blank", new KeyValuePair<string, bool>("Blank", true));
            ProjectorCommandTable.Add("standby_setting_network", new KeyValuePair<string, bool>("Network standby", true));
            ProjectorCommandTable.Add("standby_setting_monitor_out", new KeyValuePair<string, bool>("Monitor Out", true));
            ProjectorCommandTable.Add("brightness", new KeyValuePair<string, bool>("Brightness", false));
            ProjectorCommandTable.Add("ip_addr", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("sys_fw_ver", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("net_cfg_type", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("cpu_util", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("mem_util", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("stor_util", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("netw_util", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("subnet_mask", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("default_gateway", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("total_memory_size", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("usage_memory_size", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("total_storage", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("remaining_storage", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("light_usage", new KeyValuePair<string, bool>("Lamp Hour", false));
            ProjectorCommandTable.Add("light2_usage", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("filter_usage", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("high_altitude", new KeyValuePair<string, bool>("", false));
            ProjectorCommandTable.Add("local_datetime", new KeyValuePair<string, bool>("", false));

            DisplayCommandTable = new Dictionary<string, KeyValuePair<string, bool>>();

            DisplayCommandTable.Add("power", new KeyValuePair<string, bool>("power", true));
            DisplayCommandTable.Add("volume", new KeyValuePair<string, bool>("Volume", false));
            DisplayCommandTable.Add("audio_mute", new KeyValuePair<string, bool>("Mute", true));
            DisplayCommandTable.Add("aspect_ratio", new KeyValuePair<string, bool>("Aspect Ratio", false));
            DisplayCommandTable.Add("picture_mode", new KeyValuePair<string, bool>("Picture Mode", false));
            DisplayCommandTable.Add("input_source", new KeyValuePair<string, bool>("Video Source", false));
            DisplayCommandTable.Add("backlight", new KeyValuePair<string, bool>("Backlight", true));
            DisplayCommandTable.Add("power_shutdown", new KeyValuePair<string, bool>("power", true));
            DisplayCommandTable.Add("key_control", new KeyValuePair<string, bool>("Button Control", true));
            DisplayCommandTable.Add("ir_remote_control", new KeyValuePair<string, bool>("IR Control", true));
            DisplayCommandTable.Add("contrast", new KeyValuePair<string, bool>("Contrast", false));
            DisplayCommandTable.Add("brightness", new KeyValuePair<string, bool>("Brightness", false));
            DisplayCommandTable.Add("sharpness", new KeyValuePair<string, bool>("Sharpness", false));
            DisplayCommandTable.Add("chroma", new KeyValuePair<string, bool>("Chroma", false));
            DisplayCommandTable.Add("color_temperature", new KeyValuePair<string, bool>("Color Temp", false));
            DisplayCommandTable.Add("hue", new KeyValuePair<string, bool>("Hue", false));
            DisplayCommandTable.Add("wol", new KeyValuePair<string, bool>("Wake On LAN", true));
            DisplayCommandTable.Add("ip_addr", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("sys_fw_ver", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("device_runtime", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("net_cfg_type", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("cpu_util", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("mem_util", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("stor_util", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("netw_util", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("subnet_mask", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("default_gateway", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("total_memory_size", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("usage_memory_size", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("total_storage", new KeyValuePair<string, bool>("", false));
            DisplayCommandTable.Add("remaining_storage", new KeyValuePair<string, bool>("", false));
        }

        /// <summary>
        /// Picks the table by device type, testing Util.IsProjector before Util.IsMonitor, so a
        /// type both accept reads the projector table. Example: cmd "blank" with a projector type
        /// returns "Blank" and onOffItem true; the same cmd with a monitor type is absent from the
        /// display table and returns "N/A" with false. A type neither helper accepts also gives
        /// "N/A". Both tables must already exist from LoadCommandTable.
        /// </summary>
        public string getCommandOfTableByPayload(string cmd, string type, out bool onOffItem)
        {
            if (Util.IsProjector(type)) {
                if (ProjectorCommandTable.ContainsKey(cmd)) {
                    onOffItem = ProjectorCommandTable[cmd].Value;
                    return ProjectorCommandTable[cmd].Key;
                }
                else {
                    onOffItem = false;
                    return "N/A";
                }
            }
            else if (Util.IsMonitor(type)) {
                if (DisplayCommandTable.ContainsKey(cmd)) {
                    onOffItem = DisplayCommandTable[cmd].Value;
                    return DisplayCommandTable[cmd].Key;
                }
                else {
                    onOffItem = false;
                    return "N/A";
                }
            }
            else
            {
                onOffItem = false;
                return "N/A";
            }
        }


        /// <summary>
        /// One LED status entry: the readable message plus the error category that ledErrorMapping
        /// also records for that message.
        /// </summary>
        public class LED {
            public string errorType;
            public string errorMessage;

            public LED(string message, string type) {
                errorMessage = message;
                errorType = type;
            }

        }

        /// <summary>
        /// Six-character LED code to its status entry, filled by LoadLEDIndicator; codes are looked
        /// up exactly as stored, case-sensitively.
        /// </summary>
        public Dictionary<string, LED> ledIndicator { get; set; }
        /// <summary>
        /// Message to error category. It repeats each message and type from ledIndicator and adds
        /// "N/A", "Normal" and "None", so a message text can be turned back into its category
        /// without knowing its code.
        /// </summary>
        public Dictionary<string, string> ledErrorMapping { get; set; }

        /// <summary>
        /// Fills models from up to three folders in fixed order: json, then json+, then json++. The
        /// second and third are read only when the first exists. In json and json+ the first file
        /// seen for a model name is kept and later ones are logged and skipped; in json++ a
        /// repeated name replaces the stored entry, so json++ overrides both earlier folders.
        /// </summary>
        public void LoadJson()
        {
            string folderKind = "";
            string tempName = "";
            string[] fileInfos;
            try
            {
                // The folder path is built by plain string concatenation with backslash separators
                // under LocalApplicationData.
                string tempDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ZallaRo\MDA\";
                string jsondir1 = tempDir + @"json\";
                string jsondir2 = tempDir + @"json+\";
                string jsondir3 = tempDir + @"json++\";
                // A fresh dictionary on every call, so reloading drops models whose files were
                // removed. An exception after this point leaves the dictionary holding only the
                // files read before the failing one.
                models = new Dictionary<string, MDA>();
                if (Directory.Exists(jsondir1))
                {
                    folderKind = "json";
                    fileInfos = Directory.GetFiles(jsondir1);
                    foreach (string path in fileInfos)
                    {
                        // The comparison is exact and case-sensitive, so a copy of either resource
                        // file with different casing would be parsed as MDA.
                        if(Path.GetFileName(path) != "Baudrates.json" &&
                         Path.GetFileName(path) != "language_resource.json")
                        {
                            // tempName records the file being read so the catch block can name it
                            // in the log.
                            tempName = Path.GetFileName(path);
                            using (StreamReader sr = new StreamReader(path))
                            {
                                // The file must yield response.devices with at least one entry;
                                // otherwise the next line throws and the outer catch ends the
                                // whole load.
                                MDA mda = JsonConvert.DeserializeObject<MDA>(sr.ReadToEnd());
                                string modelName = mda.response.devices[0].model_name;
                                // First file wins within this folder; Directory.GetFiles does not
                                // promise an order, so which duplicate is kept is not fixed.
                                if (models.ContainsKey(modelName))
                                {
                                    Util.Log(modelName + "/" + Path.GetFileName(path) + " is existed in json folder!");
                                    continue;
                                }
                                models.Add(modelName, mda);
                            }
                        }
                    }

                    // Nested inside the json check, so json+ and json++ are ignored when json is
                    // missing.
                    if (Directory.Exists(jsondir2))
                    {
                        folderKind = "json+";
                        fileInfos = Directory.GetFiles(jsondir2);
                        foreach (string path in fileInfos)
                        {
                            if(Path.GetFileName(path) != "Baudrates.json" &&
                             Path.GetFileName(path) != "language_resource.json")
                            {
                                tempName = Path.GetFileName(path);
                                using (StreamReader sr = new StreamReader(path))
                                {
                                    MDA mda = JsonConvert.DeserializeObject<MDA>(sr.ReadToEnd());
                                    string modelName = mda.response.devices[0].model_name;
                                    // json+ only adds models not yet known; it never overrides one
                                    // loaded from json.
                                    if (models.ContainsKey(modelName))
                                    {
                                        Util.Log(modelName + "/" + Path.GetFileName(path) + " is existed in json folder!");
                                        continue;
                                    }
                                    Util.Log("Append Json file: " + Path.GetFileName(path) + " model: " + modelName);
                                    models.Add(modelName, mda);
                                }
                            }
                        }
                    }

                    if (Directory.Exists(jsondir3))
                    {
                        folderKind = "json++";
                        fileInfos = Directory.GetFiles(jsondir3);
                        foreach (string path in fileInfos)
                        {
                            if(Path.GetFileName(path) != "Baudrates.json" &&
                             Path.GetFileName(path) != "language_resource.json")
                            {
                                tempName = Path.GetFileName(path);
                                using (StreamReader sr = new StreamReader(path))
                                {
                                    MDA mda = JsonConvert.DeserializeObject<MDA>(sr.ReadToEnd());
                                    string modelName = mda.response.devices[0].model_name;
                                    // json++ is the only folder whose files override: an entry
                                    // from json or json+ with the same model name is replaced in
                                    // place.
                                    if (models.ContainsKey(modelName))
                                    {
                                        Util.Log(modelName + "/" + Path.GetFileName(path) + " replace this model!");
                                        models[modelName] = mda;
                                        continue;
                                    }
                                    Util.Log("Append Json file: " + Path.GetFileName(path) + " model: " + modelName);
                                    models.Add(modelName, mda);
                                }
                            }
                        }
                    }

                }
                else
                {
                    // Only a missing json folder shows this dialog; a missing json+ or json++ is
                    // skipped silently.
                    Dialog dialog = new Dialog("Warning", "The folder of json files doesn't exist!");
                    dialog.ShowDialog();
                }

            }
            catch (Exception e)
            {
                // One failing file ends the whole load; folderKind and tempName name the folder
                // and file that were being read.
                Util.Log(folderKind + " folder load Json file: " + tempName + " fail");
                Util.Log(e.Message);
            }
        }

        /// <summary>
        /// Builds both LED tables from scratch; Add throws on a repeated key, so each code and each
        /// message appears once.
        /// </summary>
        public void LoadLEDIndicator()
        {
            ledIndicator = new Dictionary<string, LED>();
            ledIndicator.Add("000000", new LED("Normal", "Normal"));
            ledIndicator.Add("SG00SR", new LED("Colorwhell start fail", "systemerror"));
            ledIndicator.Add("BR0000", new LED("Data abort, scaler shutdown abnormally", "systemerror"));
            ledIndicator.Add("SG0000", new LED("Filter life change", "systemerror"));
            ledIndicator.Add("SR00SR", new LED("Scaler reset fail", "systemerror"));
            ledIndicator.Add("SG00SO", new LED("Lamp / lightsource life exhausted", "lamperror"));
            ledIndicator.Add("00SGSR", new LED("Lamp door is not closed", "lamperror"));
            ledIndicator.Add("0000SR", new LED("Lamp 1 / lightsource error", "lamperror"));
            ledIndicator.Add("0000BO", new LED("Lamp 1 / lightsource is not lit up", "lamperror"));
            ledIndicator.Add("SRSR00", new LED("Fan 1 error", "fanerror"));
            ledIndicator.Add("SRBR00", new LED("Fan 2 error", "fanerror"));
            ledIndicator.Add("SRSG00", new LED("Fan 3 error", "fanerror"));
            ledIndicator.Add("SRBG00", new LED("Fan 4 error", "fanerror"));
            ledIndicator.Add("BRSR00", new LED("Fan 5 error", "fanerror"));
            ledIndicator.Add("BRBR00", new LED("Fan 6 error", "fanerror"));
            ledIndicator.Add("BRSG00", new LED("Fan 7 error", "fanerror"));
            ledIndicator.Add("BRBG00", new LED("Fan 8 error", "fanerror"));
            ledIndicator.Add("SGSR00", new LED("Temperature 1 error", "temperror"));
            ledIndicator.Add("SGBR00", new LED("Thermal Sensor 1 open error", "temperror"));
            ledIndicator.Add("SGSG00", new LED("Thermal Sensor 1 short error", "temperror"));
            ledIndicator.Add("SGBG00", new LED("Thermal IC #1 I2C Connection error", "temperror"));
            ledIndicator.Add("BG0000", new LED("Temperature 2 error", "temperror"));
            ledIndicator.Add("BGBR00", new LED("Thermal Sensor 2 open error", "temperror"));
            ledIndicator.Add("BGSG00", new LED("Thermal Sensor 2 short error", "temperror"));
            ledIndicator.Add("BGBGBR", new LED("Thermal IC #2 I2C Connection error", "temperror"));

            // Every message used in ledIndicator must also be a key here with the same category,
            // or a message-to-category lookup made after decoding a code would miss.
            ledErrorMapping = new Dictionary<string, string>();
            ledErrorMapping.Add("N/A", "N/A");
            ledErrorMapping.Add("Normal", "Normal");
            ledErrorMapping.Add("None", "None");
            ledErrorMapping.Add("Colorwhell start fail", "systemerror");
            ledErrorMapping.Add("Data abort, scaler shutdown abnormally", "systemerror");
            ledErrorMapping.Add("Filter life change", "systemerror");
            ledErrorMapping.Add("Scaler reset fail", "systemerror");
            ledErrorMapping.Add("Lamp / lightsource life exhausted", "lamperror");
            ledErrorMapping.Add("Lamp door is not closed", "lamperror");
            ledErrorMapping.Add("Lamp 1 / lightsource error", "lamperror");
            ledErrorMapping.Add("Lamp 1 / lightsource is not lit up", "lamperror");
            ledErrorMapping.Add("Fan 1 error", "fanerror");
            ledErrorMapping.Add("Fan 2 error", "fanerror");
            ledErrorMapping.Add("Fan 3 error", "fanerror");
            ledErrorMapping.Add("Fan 4 error", "fanerror");
            ledErrorMapping.Add("Fan 5 error", "fanerror");
            ledErrorMapping.Add("Fan 6 error", "fanerror");
            ledErrorMapping.Add("Fan 7 error", "fanerror");
            ledErrorMapping.Add("Fan 8 error", "fanerror");
            ledErrorMapping.Add("Temperature 1 error", "temperror");
            ledErrorMapping.Add("Thermal Sensor 1 open error", "temperror");
            ledErrorMapping.Add("Thermal Sensor 1 short error", "temperror");
            ledErrorMapping.Add("Thermal IC #1 I2C Connection error", "temperror");
            ledErrorMapping.Add("Temperature 2 error", "temperror");
            ledErrorMapping.Add("Thermal Sensor 2 open error", "temperror");
            ledErrorMapping.Add("Thermal Sensor 2 short error", "temperror");
            ledErrorMapping.Add("Thermal IC #2 I2C Connection error", "temperror");
        }

        /// <summary>
        /// Prompts for a model's missing JSON. The name is added to Util's list before the dialog
        /// opens, and the dialog is skipped whenever Util.isExistedInJSONLiest already reports the
        /// name. Util.GetPresentModel(modelName) supplies what the dialog receives.
        /// </summary>
        private void LackJsonFile(string modelName) {
            if (Util.isExistedInJSONLiest(modelName) == false) {
                Util.addToJSONLiest(modelName);
                JSONDialog pop = new JSONDialog(Util.GetPresentModel(modelName));
                pop.ShowDialog();
            }
        }

        #region PJLinkCommadns
        /// <summary>
        /// Fixed PJLink request frames sent as they are; the power-off, power-on and power-status
        /// frames differ only in their eighth byte, and all five end with the same byte.
        /// </summary>
        private static byte[] PJLINK_POWEROFF = { (byte)0x25, (byte)0x31, (byte)0x50, (byte)0x4F, (byte)0x57, (byte)0x52, (byte)0x20, (byte)0x30, (byte)0x0D };
        private static byte[] PJLINK_POWERON = { (byte)0x25, (byte)0x31, (byte)0x50, (byte)0x4F, (byte)0x57, (byte)0x52, (byte)0x20, (byte)0x31, (byte)0x0D };
        private static byte[] PJLINK_POWERSTATUS = { (byte)0x25, (byte)0x31, (byte)0x50, (byte)0x4F, (byte)0x57, (byte)0x52, (byte)0x20, (byte)0x3F, (byte)0x0D }; // 0x3F = ?
        private static byte[] PJLINK_BRANDNAME = { (byte)0x25, (byte)0x31, (byte)0x49, (byte)0x4E, (byte)0x46, (byte)0x31, (byte)0x20, (byte)0x3F, (byte)0x0D }; //0x49 = I 
        private static byte[] PJLINK_MODELNAME = { (byte)0x25, (byte)0x31, (byte)0x49, (byte)0x4E, (byte)0x46, (byte)0x32, (byte)0x20, (byte)0x3F, (byte)0x0D };
        #endregion

        #region PJLINK COMMAND ARIA
        /// <summary>
        /// Turns a textual command into bytes with Util.GetByteArray and sends it, by default to
        /// 4352, the standard PJLink port. An empty parse result, for instance from a reply without
        /// '=', is returned as "Connect Error", while CommandLog still records the raw empty
        /// string.
        /// </summary>
        public async Task<string> PJLinkRead(string command, string ip, int port = 4352) {
            byte[] write_buffer = Util.GetByteArray(command);
            string ret = PJLinkParse(await Communication.PJLinkSendCommand(ip, write_buffer, port));
            CommandLog(ip, command, ret);
            return IsConnectError(ret) ? "Connect Error" : ret;
        }

        /// <summary>
        /// Only a parsed "1" counts as On; any other reply, an empty one included, reports
        /// "Standby", so a failed link cannot be told apart from standby here.
        /// </summary>
        public async Task<string> PJLinkReadPowerStatus(string ip) {
            string status = "Standby";
            string getPower = PJLinkParse(await Communication.PJLinkSendCommand(ip, PJLINK_POWERSTATUS));

            CommandLog(ip, "PJLink Read Power", getPower);
            if (getPower == "1") {
                status = "On";
            }
            return status;
        }

        /// <summary>
        /// Returns the text after '=' in the reply, or "" when there is none; unlike PJLinkRead, no
        /// "Connect Error" mapping is applied.
        /// </summary>
        public async Task<string> PJLinkReadModelName(string ip) {
            string result = PJLinkParse(await Communication.PJLinkSendCommand(ip, PJLINK_MODELNAME));
            CommandLog(ip, "PJLink Read Model Name", result);
            return result;
        }

        /// <summary>
        /// Same flow as PJLinkReadModelName, using the brand-name frame.
        /// </summary>
        public async Task<string> PJLinkReadBrandName(string ip) {
            string result = PJLinkParse(await Communication.PJLinkSendCommand(ip, PJLINK_BRANDNAME));
            CommandLog(ip, "PJLink Read Brand Name", result);
            return result;
        }


        /// <summary>
        /// The parsed result is passed back as it is; an "ERR..." reply is logged as fail by
        /// CommandLog but still returned to the caller.
        /// </summary>
        public async Task<string> PJLinkSetPowerOn(string ip) {
            string result = PJLinkParse(await Communication.PJLinkSendCommand(ip, PJLINK_POWERON));
            CommandLog(ip, "PJLink Set Power On", result);
            return result;
        }

        public async Task<string> PJLinkSetPowerOff(string ip) {
            string result = PJLinkParse(await Communication.PJLinkSendCommand(ip, PJLINK_POWEROFF));
            CommandLog(ip, "PJLink Set Power Off", result);
            return result;
        }
        #endregion  

        private static int LengthOfBlockItem = 10;

        /// <summary>
        /// Builds and sends a 9-byte set frame for the function named funcName in the model's JSON.
        /// The command code comes from any operation named operation_name, "set" or "turn". The
        /// parameter comes either from the caller's numeric value or from a discrete entry matched
        /// by discreteName or by value. When no parameter is found nothing is sent and the empty
        /// response is returned. Only KeyNotFoundException is caught, so an unreadable command code
        /// or one above 255 throws to the caller.
        /// </summary>
        public async Task<string> SetCommand(string modelName, string funcName, string discreteName, string ip, string operation_name = "" , string value = "", int port = IPPort.TCP_ASCII) {
            string setCommand = "";
            string writeParam = "";

            string response = "";
            // The set template; index 4 receives the command code and indices 5 to 7 the
            // parameter, while the other bytes stay fixed. The 9-byte get template used below
            // differs from it only at index 3.
            byte[] Command2 = new byte[9] { 0x38, 0x30, 0x31, 0x73, 0x00, 0x30, 0x30, 0x30, 0x0D };
            // One to three digits: "7" and "100" match, while "1000", "-1" and "On" do not and so
            // go to the discrete lookup below.
            Regex intValue = new Regex(@"^\d{1,3}$");
            try {
                // Function names match ignoring case. Every matching function is visited, so if
                // the JSON lists a name twice the later entry's values overwrite the earlier.
                foreach (Functions f in models[modelName].response.devices[0].functions) {
                    if (String.Compare(f.function_name, funcName, true) == 0) {
                        foreach (Operations o in f.operations) {
                            // "set" and "turn" operations are accepted whatever operation_name the
                            // caller passed, and each later match overwrites setCommand. Example:
                            // with operations listed as "get", "set", "on" and operation_name
                            // "on", setCommand ends as the command of "on" because it comes last.
                            if (o.operation_name == operation_name || o.operation_name == "set" || o.operation_name == "turn")
                            {
                                setCommand = o.command;
                                // A numeric value with no discrete name is itself the parameter
                                // for "set" or "turn", so value "45" sends "45". For any other
                                // matched operation its fixed param from the JSON is used, and
                                // value only decides that this path is taken.
                                if (discreteName == "" && intValue.IsMatch(value)) {
                                    if (o.operation_name == "set" || o.operation_name == "turn") {
                                        writeParam = value;
                                    } else {
                                        writeParam = o.param;
                                    }
                                }
                            }
                        }
                        // Reached when a discrete name was given or the value is not a plain 1–3
                        // digit number. Both discreteName and value are compared with each entry's
                        // name ignoring case, the last match wins, and entries with a null value
                        // are passed over.
                        if (discreteName != "" || intValue.IsMatch(value) == false) {
                            // A function with no discrete list ends the search over all functions,
                            // leaving writeParam as the operation loop set it.
                            if (f.values[0].value_discrete == null) {
                                break;
                            }
                            foreach (Discrete d in f.values[0].value_discrete) {
                                if (d != null) {
                                    if (String.Compare(d.value_discrete_name, discreteName, true) == 0 || String.Compare(d.value_discrete_name, value, true) == 0) {
                                        if (d.value != null) {
                                            writeParam = d.value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // An empty writeParam means neither path produced a parameter, and in that case no
                // frame is sent.
                if (writeParam != "") {
                    // The JSON command is hexadecimal text; "1A" becomes 26 and is placed as one
                    // byte.
                    byte tempByte = Convert.ToByte(Convert.ToInt32(setCommand, 16));
                    Command2[4] = tempByte;
                    int tempI = 1;
                    // Right-aligns the parameter so its last character lands at index 7. Example:
                    // "45" has length 2, so '4' goes to index 7-(2-1)=6 and '5' to index 7, and
                    // index 5 keeps its template byte. A three-character parameter fills indices 5
                    // to 7.
                    foreach (char temp in writeParam) {
                        Command2[7 - (writeParam.Length - tempI)] = (byte)temp;
                        tempI = tempI + 1;
                    }
                    response = await Communication.SendCommand(ip, Command2, port);
                    // The log shows the plain value when the reply starts with "401+" and the
                    // value prefixed with '-' otherwise; Math.Min keeps Substring in range for
                    // replies shorter than four characters. The whole reply is returned for the
                    // caller to judge.
                    CommandLog(ip, "[SET]" + funcName, String.Compare("401+", response.Substring(0, Math.Min(4, response.Length))) == 0 ? value : "-" + value);
                    return response;
                } else {
                    string deviceName = await Util.MainWindow.GetDeviceName(ip);
                    Util.Log($"{deviceName} cmd[{funcName}] param is empty");
                    return response;
                }
            } catch (KeyNotFoundException) {
                Util.Log("Lack Json File " + modelName);
                LackJsonFile(modelName);
                return response;
            }
        }

        /// <summary>
        /// Same frame layout as SetCommand, but the caller gives the hexadecimal command code and
        /// the parameter directly, with no JSON lookup. The parameter needs at most three
        /// characters to stay inside indices 5 to 7. The reply is neither returned nor logged.
        /// </summary>
        public async Task SetValueByCommand(string command, string param, string ip, int port = IPPort.TCP_ASCII) {
            byte[] Command2 = new byte[9] { 0x38, 0x30, 0x31, 0x73, 0x00, 0x30, 0x30, 0x30, 0x0D };
            byte tempByte = Convert.ToByte(Convert.ToInt32(command, 16));
            Command2[4] = tempByte;
            int tempI = 1;
            foreach (char temp in param) {
                Command2[7 - (param.Length - tempI)] = (byte)temp;
                tempI = tempI + 1;
            }
            await Communication.SendCommand(ip, Command2, port);
        }

        /// <summary>
        /// Sends the 9-byte get frame for the "get" operation of the named function and returns the
        /// reply after MonitorParse. Returns "-1" when no function has that name, and "" when the
        /// model is missing. A matching function without a "get" operation leaves the command text
        /// empty, and the hexadecimal conversion then throws to the caller.
        /// </summary>
        public async Task<string> GetCommand(string modelName, string funcName, string ip, int port = IPPort.TCP_ASCII) {
            string getCommand = "";
            bool inFunction = false;
            byte[] Command1 = new byte[9] { 0x38, 0x30, 0x31, 0x67, 0x00, 0x30, 0x30, 0x30, 0x0D };
            try {
                // Only the inner loop breaks, so a later function with the same name overrides
                // getCommand.
                foreach (Functions f in models[modelName].response.devices[0].functions) {
                    if (String.Compare(f.function_name, funcName, true) == 0) {
                        inFunction = true;
                        foreach (Operations h in f.operations) {
                            if (h.operation_name == "get")
                            {
                                getCommand = h.command;
                                break;
                            }
                        }
                    }
                }
                // "-1" is kept apart from the "" returned by the catch, so callers can tell an
                // unknown function from a missing model.
                if (!inFunction) {
                    return "-1";
                }
                byte tempByte = Convert.ToByte(Convert.ToInt32(getCommand, 16));
                Command1[4] = tempByte;
                string response = await Communication.SendCommand(ip, Command1, port);
                // MonitorParse runs twice on the same reply, once for the log and once for the
                // result, and both give the same text.
                CommandLog(ip, "[GET]" + funcName, MonitorParse(response));
                return MonitorParse(response);
            } catch (KeyNotFoundException) {
                Util.Log("Lack Json File " + modelName);
                LackJsonFile(modelName);
                return "";
            }
        }

        /// <summary>
        /// Same lookup as GetCommand, but sends the 11-byte get template and writes no log line;
        /// the GetValueByCommand overload that takes len does the logging.
        /// </summary>
        public async Task<string> GetCommandWithLength(string modelName, string funcName, string ip, int len = 10, int port = IPPort.TCP_ASCII) {
            string getCommand = "";
            bool inFunction = false;
            // The 11-byte template has a different first byte from the 9-byte one, and
            // MonitorParse strips five leading characters from replies that start with either
            // byte. Index 4 is overwritten with the command code below.
            byte[] Command1 = new byte[11] { 0x3A, 0x30, 0x31, 0x67, 0x76, 0x30, 0x30, 0x30, 0x30, 0x30, 0x0D };
            try {
                foreach (Functions f in models[modelName].response.devices[0].functions) {
                    if (String.Compare(f.function_name, funcName, true) == 0) {
                        inFunction = true;
                        foreach (Operations h in f.operations) {
                            if (h.operation_name == "get")
                            {
                                getCommand = h.command;
                                break;
                            }
                        }
                    }
                }
                if (!inFunction) {
                    return "-1";
                }
                byte tempByte = Convert.ToByte(Convert.ToInt32(getCommand, 16));
                Command1[4] = tempByte;
                string response = await Communication.SendCommand(ip,Command1, port);
                return MonitorParse(response);
            } catch (KeyNotFoundException) {
                Util.Log("Lack Json File " + modelName);
                LackJsonFile(modelName);
                return "";
            }
        }

        /// <summary>
        /// Raw form of GetCommand: the caller passes the hexadecimal command code, so no model or
        /// JSON is involved, and an unreadable code throws to the caller.
        /// </summary>
        public async Task<string> GetValueByCommand(string command, string ip, int port = IPPort.TCP_ASCII) {
            byte[] command1 = new byte[9] { 0x38, 0x30, 0x31, 0x67, 0x00, 0x30, 0x30, 0x30, 0x0D };
            byte tempByte = Convert.ToByte(Convert.ToInt32(command, 16));
            command1[4] = tempByte;
            string response = await Communication.SendCommand(ip,command1, port);
            CommandLog(ip, "GetValue", MonitorParse(response));
            return MonitorParse(response);
        }


        /// <summary>
        /// Reads through GetCommand and treats "001" and "003" as On; every other result, including
        /// "000", "-1" and "", becomes Off. The log call and the return compute the same mapping.
        /// </summary>
        public async Task<string> GetOnOffByCommand(string modelName, string funcName, string ip, int port = IPPort.TCP_ASCII) {
            string item = await GetCommand(modelName, funcName, ip, port);
            CommandLog(ip, funcName, item == "001" || item == "003" ? "On" : "Off");
            return item == "001" || item == "003" ? "On" : "Off"; 
        }
        /// <summary>
        /// The inverse reading: "001" and "003" report Off and every other result reports On, so an
        /// empty or failed read shows as On.
        /// </summary>
        public async Task<string> GetEnableDisableByCommand(string modelName, string funcName, string ip, int port = IPPort.TCP_ASCII) {
            string item = await GetCommand(modelName, funcName, ip, port);
            CommandLog(ip, funcName, item == "001" || item == "003" ? "Off" : "On");
            return item == "001" || item == "003" ? "Off" : "On";
        }

        /// <summary>
        /// Parses the reply as an integer to drop leading zeros, so "045" becomes "45". A read that
        /// returns "" fails to parse and gives "N/A", while the "-1" for an unknown function parses
        /// and comes back as "-1". Any exception thrown by GetCommand itself is also caught here
        /// and reported as "N/A".
        /// </summary>
        public async Task<string> GetValueByCommand(string modelName, string funcName, string ip, int port = IPPort.TCP_ASCII) {
            try {
                int item = int.Parse(await GetCommand(modelName, funcName, ip, port));
                CommandLog(ip, funcName, item.ToString());
                return item.ToString();
            } catch {
                Util.Log("Can't get " + funcName + " value");
                return "N/A";
            }
        }

        /// <summary>
        /// Same as the overload above, but reads through the 11-byte frame of GetCommandWithLength;
        /// this is where that read gets logged.
        /// </summary>
        public async Task<string> GetValueByCommand(string modelName, string funcName, string ip, int len,  int port = IPPort.TCP_ASCII) {
            try {
                int item = int.Parse(await GetCommandWithLength(modelName, funcName, ip, len, port));
                CommandLog(ip, funcName, item.ToString());
                return item.ToString();
            } catch {
                Util.Log("Can't get " + funcName + " value");
                return "N/A";
            }
        }

        /// <summary>
        /// Maps the numeric reply back to its discrete name by comparing both sides as integers, so
        /// "002" from the device matches an entry valued "2". Only values[0] of the first function
        /// with that name is searched, the first numeric match wins, and no match leaves the result
        /// empty. The log records whatever name was found, empty included.
        /// </summary>
        public async Task<string> GetdiscreteNameByCommand(string modelName, string funcName, string ip, int port = IPPort.TCP_ASCII) {
            string value = await GetCommand(modelName, funcName, ip, port);
            string discreteName = "";
            try {
                foreach (Functions f in models[modelName].response.devices[0].functions) {
                    if (String.Compare(f.function_name, funcName, true) == 0) {
                        if (f.values[0].value_discrete == null) {
                            break;
                        }
                        foreach (Discrete d in f.values[0].value_discrete) {
                            if (d != null) {
                                if (d.value != null) {
                                    // Convert.ToInt32 throws FormatException on non-numeric text
                                    // on either side, and the catch below handles it; an entry
                                    // with a non-numeric value therefore ends the search at that
                                    // entry.
                                    if (Convert.ToInt32(value) == Convert.ToInt32(d.value)) {
                                        discreteName = d.value_discrete_name;
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            } catch (KeyNotFoundException) {
                Util.Log("Lack Json File " + modelName);
                LackJsonFile(modelName);
            } catch (FormatException) {
                // A failed read gives "", which is no number, so no name matches.
                Util.Log("Can't get " + funcName + " value");
            }

            CommandLog(ip, funcName, discreteName);
            return discreteName;
        }



        /// <summary>
        /// Reads the raw value and looks it up in the values entry whose condition_id equals the
        /// number Util.CondictionIDMapping gives for source, so the same raw value can name
        /// different ratios for different inputs. After int.Parse the comparison is textual, so a
        /// reply "003" becomes "3" and matches only an entry valued exactly "3". The last matching
        /// entry wins, and no match gives "N/A".
        /// </summary>
        public async Task<string> GetAspectRatioByCommand(string modelName, string funcName, string ip, string source, int port = IPPort.TCP_ASCII) {

            string aspectRatio = "N/A";
            string value = await GetCommand(modelName, funcName, ip, port);
            // An empty or null read returns "N/A" without touching the JSON. A non-empty reply
            // that is not an integer makes int.Parse throw to the caller, since only
            // KeyNotFoundException is caught below.
            if (value != null && value != "") {
                int value1 = int.Parse(value);
                int condition_id = Util.CondictionIDMapping(source);
                try {
                    foreach (Functions f in models[modelName].response.devices[0].functions) {
                        if (String.Compare(f.function_name, funcName, true) == 0) {
                            foreach (Values v in f.values) {
                                // condition_id is compared as exact text, so a source mapped to 2
                                // matches "2" but not "02".
                                if (String.Compare(v.condition_id, condition_id.ToString()) == 0) {
                                    foreach (Discrete d in v.value_discrete) {
                                        if (d != null) {
                                            if (String.Compare(d.value, value1.ToString(), true) == 0) {
                                                if (d.value != null) {
                                                    aspectRatio = d.value_discrete_name;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    }
                } catch (KeyNotFoundException) {
                    Util.Log("Lack Json File " + modelName);
                    LackJsonFile(modelName);
                }
            }
            return aspectRatio;
        }


        /// <summary>
        /// Like GetAspectRatioByCommand, except that a values entry with condition_id "0" applies
        /// to every source. Entries are read in order: source-specific entries before the "0" entry
        /// are checked, but reaching the "0" entry ends the scan. Example: entries "1", "0", "2"
        /// with source mapped to 2 skip "1", use "0" and never read "2".
        /// </summary>
        public async Task<string> GetPictureModeByCommand(string modelName, string funcName, string ip, string source, int port = IPPort.TCP_ASCII) {

            string item = await GetCommand(modelName, funcName, ip, port);
            // A failed read or a missing JSON gives "", which is "N/A". GetCommand returns "-1" for
            // an unknown function; "-1" parses, but then matches nothing.
            if (!int.TryParse(item, out int value)) {
                return "N/A";
            }
            int condition_id = Util.CondictionIDMapping(source);
            string pictureMode = "N/A";
            try {
                foreach (Functions f in models[modelName].response.devices[0].functions) {
                    if (String.Compare(f.function_name, funcName, true) == 0) {
                        foreach (Values v in f.values) {
                            // Within the entries read, the last matching discrete wins, so a match
                            // in the "0" entry overrides one found earlier in a source-specific
                            // entry.
                            if (v.condition_id == "0") {
                                foreach (Discrete d in v.value_discrete) {
                                    if (d != null) {
                                        if (String.Compare(d.value, value.ToString(), true) == 0) {
                                            if (d.value != null) {
                                                pictureMode = d.value_discrete_name;
                                            }
                                        }
                                    }
                                }
                                break;
                            } else if (String.Compare(v.condition_id, condition_id.ToString()) == 0) {
                                foreach (Discrete d in v.value_discrete) {
                                    if (d != null) {
                                        if (String.Compare(d.value, value.ToString(), true) == 0) {
                                            if (d.value != null) {
                                                pictureMode = d.value_discrete_name;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                }


            } catch (KeyNotFoundException) {
                Util.Log("Lack Json File " + modelName);
                LackJsonFile(modelName);
            }
            return pictureMode;
        }

        /// <summary>
        /// The value from GetCommand has already been through MonitorParse.
        /// </summary>
        public async Task<string> GetRTCCommand(string modelName, string RTCCommand, string ip) {
            string jsonCommand = await GetCommand(modelName, RTCCommand, ip);
            return jsonCommand;
        }

        /// <summary>
        /// Goes through SetCommand with operation "set" and no discrete name, so a value of one to
        /// three digits is sent as the parameter and anything else is looked up as a discrete name.
        /// The reply is discarded.
        /// </summary>
        public async Task SetRTCCommand(string modelName, string RTCCommand, string value, string ip) {
            var res = await SetCommand(modelName, RTCCommand, "", ip, "set", value);
        }

        /// <summary>
        /// Builds the 15-byte schedule get frame with the timer slot at index 5 and returns the raw
        /// reply bytes unparsed for ParseRTCSchedule. The get and set schedule templates differ
        /// only at index 3.
        /// </summary>
        public async Task<byte[]> GetRTCSchedule(string modelName, byte timerSetting, string ip) {
            byte[] Command = new byte[15] { 0x3E, 0x30, 0x31, 0x67, 0xE0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x0D };
            Command[5] = timerSetting;
            byte[] response = await Communication.Send(ip, Command, IPPort.TCP_ASCII);
            return response;
        }

        //For RTC Schedule
        public bool ParseRTCSchedule(byte[] RTCScheduleString, string modelName, out byte timerSetting, out byte daySetting, out string OnHour, out string OnMinute, out string OffHour, out string OffMinute, out string input) {
            // Reads fixed offsets of the raw reply: timer 5, days 6, on hour 7, on minute 8, off
            // hour 9, off minute 10, input 11. All out values are set before the range check, so
            // callers receive them even when false is returned. A reply shorter than 12 bytes
            // throws IndexOutOfRangeException, and an unknown model throws from the input mapping.
            bool ret = true;
            timerSetting = RTCScheduleString[5];
            daySetting = RTCScheduleString[6];
            OnHour = RTCScheduleString[7].ToString();
            OnMinute = RTCScheduleString[8].ToString();
            OffHour = RTCScheduleString[9].ToString();
            OffMinute = RTCScheduleString[10].ToString();
            input = GetScheduleVideoSourceStringMapping(RTCScheduleString[11], modelName);
            // Hours must lie in 0 to 23 and minutes in 0 to 59; an on hour of 24 or an off minute
            // of 60 returns false.
            if ((int.Parse(OnHour) < 0) || (int.Parse(OnMinute) < 0) || (int.Parse(OffHour) < 0) || (int.Parse(OffMinute) < 0) ||
                (int.Parse(OnHour) > 23) || (int.Parse(OnMinute) > 59) || (int.Parse(OffHour) > 23) || (int.Parse(OffMinute) > 59)) {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Writes into the 15-byte set frame the same layout that ParseRTCSchedule reads, and
        /// reports success only when the reply is longer than four characters and starts with
        /// "401+". A reply of exactly four characters therefore counts as failure here, whereas
        /// SetCommand's log check would accept it.
        /// </summary>
        public async Task<bool> SetRTCSchedule(string modelName, byte timerSetting, byte daySetting, byte OnHour, byte OnMinute, byte OffHour, byte OffMinute, string input, string ip) {

            byte[] Command = new byte[15] { 0x3E, 0x30, 0x31, 0x73, 0xE0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x0D };
            Command[5] = timerSetting;
            Command[6] = daySetting;
            Command[7] = OnHour;
            Command[8] = OnMinute;
            Command[9] = OffHour;
            Command[10] = OffMinute;
            // An input name missing from the "On/Off Timer" list is sent as 255, which
            // GetScheduleVideoSourceStringMapping reads back as "NoChange".
            Command[11] = GetScheduleVideoSourceValueMapping(input, modelName);
            string response = await Communication.SendCommand(ip, Command);
            bool success = response.Length > 4 ? String.Compare("401+", response.Substring(0, 4)) == 0 : false;
            Util.Log(string.Format("SetRTCSchedule success: {0}", success));
            return success;
        }

        /// <summary>
        /// Looks the source name up, ignoring case, in values[0] of every function named exactly
        /// "On/Off Timer" and returns the last match, or 255 when none matches. It reads
        /// Instance.models, so an unknown model throws KeyNotFoundException to the caller.
        /// </summary>
        public static byte GetScheduleVideoSourceValueMapping(string source, string modelName) {
            byte value = 255;
            foreach (Functions f in Instance.models[modelName].response.devices[0].functions) {
                if (f.function_name.ToString() == "On/Off Timer") {
                    foreach (Discrete d in f.values[0].value_discrete) {
                        if (String.Compare(d.value_discrete_name, source, true) == 0) {
                            // The discrete value must be decimal text; int.Parse throws on
                            // anything else.
                            value = (byte)int.Parse(d.value);
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Reverse of the value mapping: the last discrete whose value parses to the given byte
        /// supplies the name. 255 always yields "NoChange" even if an entry carries that value, and
        /// a byte with no entry also gives "NoChange".
        /// </summary>
        public static string GetScheduleVideoSourceStringMapping(byte value, string modelName) {
            string source = "NoChange";
            foreach (Functions f in Instance.models[modelName].response.devices[0].functions) {
                if (f.function_name.ToString() == "On/Off Timer") {
                    foreach (Discrete d in f.values[0].value_discrete) {
                        if ((byte)int.Parse(d.value) == value) {
                            source = (value == 255) ? "NoChange" : d.value_discrete_name;
                        }
                    }
                }
            }
            return source;
        }

        /// <summary>
        /// Sends a caller-built frame and returns the text after MonitorParse, with no JSON lookup
        /// and no log line.
        /// </summary>
        public async Task<string> AsyncRead(byte[] command, string ip, int port) {
            var response = await Communication.SendCommand(ip, command, port);
            return MonitorParse(response);
        }

        /// <summary>
        /// Only port 5040 is accepted; any other port logs and returns "" without sending. The raw
        /// reply goes to LCDParse with a five-byte header, and any exception along the way,
        /// including those thrown inside the LCD parsers, becomes "".
        /// </summary>
        public async Task<string> AsyncCommunicate(byte[] command, string ip, int port) {
            try {
                if (!port.Equals(5040)) {
                    Util.Log("[ERROR] This is currently for LCD's command only");
                    return string.Empty;
                }

                byte[] response = await Communication.Send(ip, command, port);
                /* Divide for Getter/Setter */
                byte[] head = command.Skip(4).Take(1).ToArray();
                return LCDParse(response, command, 5);

            } catch {
                return string.Empty;
            }
        }
        /// <summary>
        /// Stricter than GetOnOffByCommand: only "001" is On and only "000" is Off, and anything
        /// else, "003" included, gives "N/A".
        /// </summary>
        public async Task<string> AsyncReadOnOff(byte[] command, string ip, int port) {
            string response = await Communication.SendCommand(ip, command, port);
            string value = MonitorParse(response);
            return value == "001" ? "On" : (value == "000" ? "Off" : "N/A");
        }

        /// <summary>
        /// Takes the six bytes from index 6 of the raw reply and formats them as colon-separated
        /// uppercase hex, so 00-1A-2B-3C-4D-5E becomes "00:1A:2B:3C:4D:5E". A reply shorter than 12
        /// bytes throws.
        /// </summary>
        public async Task<string> AsyncReadMACAddress(byte[] command, string ip, int port = IPPort.TCP_ASCII) {
            string mac = "";
            byte[] response = await Communication.Send(ip, command, IPPort.TCP_ASCII);
            byte[] mac_bytes = new byte[6];
            for (int i = 0; i < mac_bytes.Length; i++) {
                mac_bytes[i] = response[i + 6];
            }
            mac = BitConverter.ToString(mac_bytes).Replace("-", ":");
            CommandLog(ip, "MACAddress", mac);
            return mac;
        }

        public async Task<string> AsyncReadNetworkSettings(byte[] command, string ip, int port = IPPort.TCP_ASCII) {
            string ip4addr = "";
            byte[] response = await Communication.Send(ip, command, IPPort.TCP_ASCII);
            byte[] ipConvert = new byte[4];
            for (int i = 0; i < ipConvert.Length; i++) {
                ipConvert[i] = response[i + 6];
            }

            ip4addr = new IPAddress(
                BitConverter.GetBytes(IPAddress.NetworkToHostOrder(
                BitConverter.ToInt32(ipConvert.Reverse().ToArray(), 0))).ToArray()
                ).ToString();
            CommandLog(ip, "MACAddress", ip4addr);
            return ip4addr;
        }

        /// <summary>
        /// True when any function of the model has this name, compared ignoring case; by default
        /// the name checked is "Wake On LAN". A missing model, or models not yet loaded, is caught
        /// and reported as false.
        /// </summary>
        public bool IsSupportFunctionName(string modelName, string functionName = "Wake On LAN") {
            string funcName = functionName;
            bool ret = false;
            try {
                foreach (Functions f in models[modelName].response.devices[0].functions) {
                    if (String.Compare(f.function_name, funcName, true) == 0) {
                        ret = true;
                        break;
                    }
                }
            } catch (Exception) {
                Util.Log("Lack " + functionName + " info!");
            }
            return ret;
        }


        /// <summary>
        /// Returns the first function named exactly "FW Upgrade" in the device's model. It returns
        /// null when Brand differs from the one brand this method accepts, when the model was not
        /// loaded, or when no such function exists. The name match here is case-sensitive, unlike
        /// the String.Compare lookups that ignore case.
        /// </summary>
        public Functions GetFWUpgradeFunctions(MainWindow.DeviceInformation device) {
            if (device.Brand != "ZallaRo" || !models.ContainsKey(device.Model)) {
                return null;
            }

            try {
                foreach (Functions f in models[device.Model].response.devices[0].functions) {
                    if (f.function_name.ToString() != "FW Upgrade")
                        continue;
                    return f;
                }
            } catch (Exception e) {
                Util.Log($"GetFWUpgradeFunctions Exception: {e}");
            }
            return null;
        }

        public bool IsSupportFWUpdateFunction(MainWindow.DeviceInformation device) {
            return GetFWUpgradeFunctions(device) != null ? true : false;
        }

        /// <summary>
        /// Maps the firmware part to its flag: "DLP" reads TI_FW_Upgrade, "MCU" reads
        /// MCU_FW_Upgrade and "LAN" reads LAN_FW_Upgrade. Only the exact string "Y" counts as
        /// supported; any other type, a null function or a caught exception gives false.
        /// </summary>
        public bool IsSupportFWUpdateByType(MainWindow.DeviceInformation device, string type) {
            try {
                Functions fw_upgrade = GetFWUpgradeFunctions(device);

                switch (type) {
                    case "DLP":
                        return fw_upgrade == null ? false : fw_upgrade.TI_FW_Upgrade == "Y" ? true : false;
                    case "MCU":
                        return fw_upgrade == null ? false : fw_upgrade.MCU_FW_Upgrade == "Y" ? true : false;
                    case "LAN":
                        return fw_upgrade == null ? false : fw_upgrade.LAN_FW_Upgrade == "Y" ? true : false;
                    default:
                        break;

                }
            } catch (Exception e) {
                Util.Log($"[IsSupportFWUpdateByType] Exception: {e}");
            }
            return false;
        }

        /// <summary>
        /// "" when the device has no firmware-upgrade function; otherwise the JSON field as loaded,
        /// which is null if the file lacks it.
        /// </summary>
        public string GetLanICModel(MainWindow.DeviceInformation device) {
            Functions fw_upgrade = GetFWUpgradeFunctions(device);
            return fw_upgrade != null ? fw_upgrade.LAN_IC_Model : string.Empty;
        }

        public string GetFlashDeviceParameters(MainWindow.DeviceInformation device) {
            Functions fw_upgrade = GetFWUpgradeFunctions(device);
            return fw_upgrade != null ? fw_upgrade.FlashDeviceParameters : string.Empty;
        }

        /// <summary>
        /// For on/off items discreteName carries a flag value: "1" selects the "On" entry and
        /// anything else selects "Off" before delegating.
        /// </summary>
        public string getCommandByModelName(string modelName, string funcName, string discreteName, bool onOrOff) {
            if (onOrOff) {
                return getCommandByModelName(modelName, funcName, discreteName == "1" ? "On" : "Off");
            } else {
                return getCommandByModelName(modelName, funcName, discreteName);
            }
        }

        /// <summary>
        /// Builds the text request "*command=param#" without sending it. The command comes from the
        /// second operation of the first function whose name matches exactly, and the parameter
        /// from the last discrete entry named discreteName. Example: command "pow" with entry "On"
        /// valued "on" gives "*pow=on#". An unknown function yields "*=#", a function without a
        /// discrete list "*pow=#", and a missing model "N/A".
        /// </summary>
        public string getCommandByModelName(string modelName, string funcName, string discreteName) {
            string RS232Command = "";
            string command = "";
            string param = "";
            try {
                foreach (Functions f in models[modelName].response.devices[0].functions) {
                    if (f.function_name == funcName) {
                        // operations[1] requires at least two operations; a function with fewer
                        // throws ArgumentOutOfRangeException, which the catch below does not
                        // handle.
                        command = f.operations[1].command;
                        if (f.values[0].value_discrete == null) {
                            break;
                        }
                        foreach (Discrete v in f.values[0].value_discrete) {
                            if (v != null) {
                                if (v.value_discrete_name == discreteName) {
                                    if (v.value != null) {
                                        param = v.value;
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
                return "*" + command + "=" + param + "#";
            } catch (KeyNotFoundException) {
                Util.Log("Lack Json File " + modelName);
                LackJsonFile(modelName);
                return "N/A";
            }

        }

        /// <summary>
        /// Builds the request exactly as getCommandByModelName does, sends it on IPPort.TCP_CR by
        /// default and logs the parsed reply. Nothing is returned, so the outcome shows only in the
        /// log.
        /// </summary>
        public async Task AyncSend(string modelName, string funcName, string discreteName, string ip, int port = IPPort.TCP_CR) {
            string response = funcName;
            string RS232Command = "";
            string command = "";
            string param = "";
            try {
                foreach (Functions f in models[modelName].response.devices[0].functions) {
                    if (f.function_name == funcName) {
                        command = f.operations[1].command;
                        if (f.values[0].value_discrete == null) {
                            break;
                        }
                        foreach (Discrete v in f.values[0].value_discrete) {
                            if (v != null) {
                                if (v.value_discrete_name == discreteName) {
                                    if (v.value != null) {
                                        param = v.value;
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
                RS232Command = "*" + command + "=" + param + "#";
                response = await Communication.SendCommand(ip, RS232Command, port);
                CommandLog(ip, RS232Command, Parse(RS232Command, response));
            } catch (KeyNotFoundException) {
                Util.Log("Lack Json File " + modelName);
                LackJsonFile(modelName);
            }
        }

        /// <summary>
        /// Takes command and param from the operation named operationName rather than from discrete
        /// values; with duplicates the last one listed wins. An unknown function or operation sends
        /// "*=#".
        /// </summary>
        public async Task AyncSendOperation(string modelName, string funcName, string operationName, string ip, int port = IPPort.TCP_CR) {
            string response = funcName;
            string RS232Command = "";
            string command = "";
            string param = "";
            try {
                foreach (Functions f in models[modelName].response.devices[0].functions) {
                    if (f.function_name == funcName) {
                        foreach (Operations op in f.operations) {
                            if (op.operation_name == operationName) {
                                command = op.command;
                                param = op.param;
                            }
                        }
                        break;
                    }
                }
                RS232Command = "*" + command + "=" + param + "#";
                response = await Communication.SendCommand(ip, RS232Command, port);
                CommandLog(ip, RS232Command, Parse(RS232Command, response));
            } catch (KeyNotFoundException) {
                Util.Log("Lack Json File " + modelName);
                LackJsonFile(modelName);
            }
        }

        /// <summary>
        /// Reads a function's current value as text: the first operation supplies command and
        /// param, and values[0] supplies the discrete list used to name the reply. A cancelled
        /// token throws before anything is sent; cancellation after this check has no effect. A
        /// missing model returns "" after LackJsonFile, while an unknown function still sends
        /// "*=#".
        /// </summary>
        public async Task<string> AyncReadByFunc(string model, string ip, string func, string origin = "", System.Threading.CancellationTokenSource tokenSource = null, int port = IPPort.TCP_CR) {
            if(tokenSource != null) {
                tokenSource.Token.ThrowIfCancellationRequested();
            }
            string command = "";
            string param = "";

            List<Discrete> discreteList = new List<Discrete>();
            try {
                foreach (Functions f in models[model].response.devices[0].functions) {
                    if (f.function_name == func) {
                        command = f.operations[0].command;
                        param = f.operations[0].param;
                        discreteList = f.values[0].value_discrete;
                        break;
                    }
                }
            } catch (KeyNotFoundException) {
                Util.Log("Lack Json File " + model);
                LackJsonFile(model);
                return "";
            }


            string RS232Command = "*" + command + "=" + param + "#";
            string response = await Communication.SendCommand(ip, RS232Command, port);
            string CommandParse = Parse(RS232Command, response);
            CommandLog(ip, RS232Command, CommandParse);

            // An empty parse means no usable reply, so the caller's previous value origin is kept;
            // a device error text becomes "" instead.
            if (IsConnectError(CommandParse))
            {
                CommandParse = origin;
            }
            else if(IsReturnError(CommandParse))
            {
                CommandParse = "";
            }

            if(func == "Power") // set power status to standby instead of OFF if projector's power status is off.
            {
                if (CommandParse == "OFF")
                    return "Standby";
            }

            // Raw values are turned into discrete names ignoring case, first match wins. origin
            // passes through this mapping too, so an origin equal to a raw value is also
            // translated, and an unmatched value is returned raw.
            if (discreteList != null) {
                foreach (Discrete d in discreteList) {
                    if(string.Compare(d.value, CommandParse, true) == 0) {
                        return d.value_discrete_name; //because 'Blank' can't get correct discreteName. So change to this.
                    }
                }
            }

            return CommandParse;
        }

        /// <summary>
        /// Sends the command up to retry times and returns the first parsed reply that is neither
        /// empty nor a device error. Each failure waits interval milliseconds, the last one
        /// included, so retry 3 with interval 500 costs up to three sends and 1500 ms of waiting
        /// before origin is returned. With retry 0 or less nothing is sent and origin comes back at
        /// once. Cancellation is checked before every attempt.
        /// </summary>
        public async Task<string> AsyncReadByCommandWithRetry(int retry, int interval, string command, string ip, string origin = "", System.Threading.CancellationTokenSource tokenSource = null, int port = IPPort.TCP_CR)
        {
            for (int i=0; i<retry; i++)
            {
                if (tokenSource != null) {
                    tokenSource.Token.ThrowIfCancellationRequested();
                }

                string response = await Communication.SendCommand(ip, command, port);
                string parsed = Parse(command, response);
                CommandLog(ip, command, parsed);
                Util.Log(string.Format("[AsyncReadByCommandWithRetry] Send command [{0}] to {1} - Retry {2} times with interval {3}ms", command, ip, i, interval));
                if (!IsConnectError(parsed) && !IsReturnError(parsed))
                {
                    return parsed;
                }
                else
                {
                    await Task.Delay(interval);
                }
            }

            return origin;

        }

        /// <summary>
        /// Single-attempt form of the retry read: an empty parse returns origin, a device error
        /// text returns "", and cancellation is checked only before sending.
        /// </summary>
        public async Task<string> AyncReadByCommand(string command, string ip, string origin = "", System.Threading.CancellationTokenSource tokenSource = null, int port = IPPort.TCP_CR) {

            if (tokenSource != null) {
                tokenSource.Token.ThrowIfCancellationRequested();
            }

            string response = await Communication.SendCommand(ip, command, port);
            string remoteCommand = Parse(command, response);
            CommandLog(ip, command, remoteCommand);

            if (IsConnectError(remoteCommand))
            {
                return origin;
            }
            else if (IsReturnError(remoteCommand))
            {
                return "";
            }

            return remoteCommand;
        }

        /// <summary>
        /// Device error texts pass through unchanged; only an empty parse is turned into "Connect
        /// Error". Parse runs twice on the same reply, once for the log and once for the result.
        /// </summary>
        public async Task<string> AyncReadByDirectCommand(string command, string ip, System.Threading.CancellationTokenSource tokenSource = null, int port = IPPort.TCP_CR) {
            if (tokenSource != null) {
                tokenSource.Token.ThrowIfCancellationRequested();
            }

            string response = await Communication.SendCommand(ip, command, port);
            CommandLog(ip, command, Parse(command, response));
            string ret = Parse(command, response);
            return IsConnectError(ret) ? "Connect Error" : ret; ;
        }

        /// <summary>
        /// Extracts the value from a text reply and accepts it only if the reply contains the
        /// request up to its '?', uppercased. Example: command "*pow=?#" and reply "*POW=ON#":
        /// after the first '=' comes "ON#", '#' is last, so param is "ON", and since "*POW="
        /// appears in the reply, "ON" is returned. Every failure returns "", which callers read as
        /// a connection error.
        /// </summary>
        private string Parse(string command, string result) {
            try {
                result = result.Trim();
                Util.Log("[Parse] command: " + command + ", reply: " + result);

                // A reply with no '=' at all carries no value.
                int equalm_first = result.IndexOf("=");
                if (equalm_first == -1) {
                    return string.Empty;
                }

                string param;
                // When the reply echoes the request before the answer, the text after the first
                // '=' still holds a second '=', and skipping past it lands on the answer: "*pow=?#
                // *POW=ON#" leaves "ON#".
                string temp = result.Substring(equalm_first + 1);
                int equalm = temp.IndexOf("=");

                temp = (equalm == -1) ? temp : temp.Substring(equalm + 1);
                // A third '=' or a missing '#' makes the reply ambiguous, so it is rejected.
                if (temp.Contains("=") || temp.IndexOf("#") == -1) {
                    return string.Empty;
                }

                int pound = temp.IndexOf("#");
                if (pound == -1) {
                    return string.Empty;
                }

                // When '#' is not the last character, the value is taken from after it instead,
                // skipping '#' and the one character that follows, up to the next '#'. Example:
                // "ON#\nBlock item#" gives "Block item", which IsReturnError then treats as a
                // device error.
                if (pound == temp.Length - 1) {
                    param = temp.Substring(0, pound).Trim();
                } else {
                    temp = temp.Substring(pound + 2);
                    int pound2 = temp.IndexOf("#");
                    param = pound2 == -1 ? temp : temp.Substring(0, pound2).Trim();
                }

                // Only the part before '?' has to appear in the reply. The uppercase copy means a
                // reply that echoes the request only in lowercase is rejected.
                int question = command.IndexOf("?");
                string command_temp = (question == -1) ? command : command.Substring(0, question);
                return result.Contains(command_temp.ToUpper()) ? param : string.Empty;

            } catch (Exception e) {
                Util.Log(string.Format("[Parse] Exception: {0}", e));
                return string.Empty;
            }
        }


        /// <summary>
        /// Returns everything after the first '=' with NULs, then CRs, then whitespace trimmed from
        /// both ends, or "" when there is no '='. Example: "XX=1\r\0" loses the NUL, then the CR,
        /// and gives "1". The order matters: in "1\0\r" the NUL sits before the CR, survives all
        /// three trims and stays in the result.
        /// </summary>
        private string PJLinkParse(string input) {
            string result = "";
            string temp;
            int equal_first = 0;
            int equal;

            equal_first = input.IndexOf("=");
            if (equal_first != -1) {
                temp = input.Substring(equal_first + 1).Trim(new char[] { '\0' }).Trim(new char[] { '\r' });
                equal = temp.Length;
                if (equal != -1) {
                    result = temp.Substring(0, equal).Trim();
                } else {
                    result = temp;
                }
            }
            return result;
        }

        /// <summary>
        /// Strips the fixed header from a binary-protocol reply and trims whitespace. It drops five
        /// characters when the first character equals the first byte of the 9-byte or 11-byte
        /// request templates, six otherwise. Example: a nine-character reply keeps characters 5 to
        /// 8, and if the last one is a line end the trim leaves three characters such as "001". A
        /// null or too-short reply returns "".
        /// </summary>
        private string MonitorParse(string input) {
            try {
                if ((input[0] == 0x38) || (input[0] == 0x3a)) {
                    return input.Substring(5).Trim();
                } else {
                    return input.Substring(6).Trim();
                }
            } catch {
                return "";
            }
        }

        /// <summary>
        /// Any result starting with "ERR" counts as failed; the match is case-sensitive.
        /// </summary>
        private bool IsPJLinkError(string str) {
            return !str.StartsWith("ERR") ? false : true;
        }

        /// <summary>
        /// An empty string is this class's connection-failure signal; Parse, PJLinkParse and
        /// MonitorParse all return "" when they cannot read a reply.
        /// </summary>
        private bool IsConnectError(string str) {
            return (str == "") ? true : false;
        }

        /// <summary>
        /// "Block item" is matched ignoring case, while "Unsupported item" and "Illegal format"
        /// must match exactly.
        /// </summary>
        private bool IsReturnError(string str) {
            if (String.Compare(str, "Block item", true) == 0 ||
               String.Compare(str, "Unsupported item") == 0 ||
               String.Compare(str, "Illegal format") == 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// async void, so callers continue without waiting, and each line is written only once
        /// GetDeviceName completes; lines from overlapping commands may therefore appear out of
        /// order. Empty results and results starting with "ERR" are logged as fail, anything else
        /// as success.
        /// </summary>
        private async void CommandLog(string ip, string command, string result) {
            string judge = IsPJLinkError(result) || IsConnectError(result) ? "fail" : "success";
            string deviceName = await Util.MainWindow.GetDeviceName(ip);
            Util.Log($"{deviceName} cmd[{command}] result[{result}], {judge}");
        }

        #region MBUU COMMAND PARSE

        /// <summary>
        /// Names the request by its code byte at index 4, for the log only; an array shorter than
        /// five bytes gives "Undefined".
        /// </summary>
        private string GetLCDCommandType(byte[] command) {
            try {
                switch (command[4]) {

                    case (byte)0x20:
                        return "ModelInfo";
                    case (byte)0xD6:
                        return "Power";
                    case (byte)0xDC:
                        return "ColorMode";
                    case (byte)0xFA:
                        return "Uniformity";
                    case (byte)0xEE:
                        return "RGBRange";
                    case (byte)0xB5:
                        return "ChromaSubsampling";
                    case (byte)0xCA:
                        return "OSDLock";
                    case (byte)0xE1:
                        return "Network";


                    /* Additional functions which are as ByteData parsing */
                    case (byte)0x63:                       
                        return "AutoCalibrationExec";
                    case (byte)0x64:                       
                        return "AutoCalibrationSelect";
                    default:
                        return "UnknownType";
                }
            } catch {
                return "Undefined";
            }
        }

        /// <summary>
        /// Validates the reply header against the request, then dispatches on the code byte to the
        /// matching parser. headerLength is 5 here, so the code byte is HeaderByte[4], which the
        /// header check has already proved equal to the request's byte 4. ResultByte is everything
        /// after those five bytes, final CR or NUL included, so the Util patterns in the parsers
        /// are compared with that whole tail. The two auto-calibration codes only log their bits
        /// and return "".
        /// </summary>
        private string LCDParse(byte[] byteValue, byte[] oriCommand, int headerLength) {
            string CommandType = GetLCDCommandType(oriCommand);
            Util.Log("[LCDParse] Command: " + CommandType);
            string commandResult = string.Empty;

            byte[] HeaderByte = ParseLCD_HeaderByte(byteValue, oriCommand, headerLength);
            if (HeaderByte == null) {
                Util.Log("[ERROR] ParseLCD HeaderByte fail.");
                return string.Empty;
            }

            byte cmdCode = HeaderByte[headerLength - 1];
            byte[] ResultByte = HeaderByte.Skip(5).ToArray();

            switch (cmdCode) {
                case 0x20:
                    Util.Log("[LCDParse] ModelInfo - Command/Result: " + BitConverter.ToString(oriCommand) + "/" + BitConverter.ToString(byteValue));
                    commandResult = ParseLCD_ModelInfo(ResultByte);
                    break;

                case 0xD6:
                    Util.Log("[LCDParse] Power - Command/Result: " + BitConverter.ToString(oriCommand) + "/" + BitConverter.ToString(byteValue));
                    commandResult = ParseLCD_PowerStatus(ResultByte);
                    break;

                case 0xDC:
                    Util.Log("[LCDParse] ColorMode - Command/Result: " + BitConverter.ToString(oriCommand) + "/" + BitConverter.ToString(byteValue));
                    commandResult = ParseLCD_ColorMode(ResultByte);
                    break;

                case 0xFA:
                    Util.Log("[LCDParse] Uniformity - Command/Result: " + BitConverter.ToString(oriCommand) + "/" + BitConverter.ToString(byteValue));
                    commandResult = ParseLCD_Uniformity(ResultByte);
                    break;

                case 0xEE:
                    Util.Log("[LCDParse] RGBRange - Command/Result: " + BitConverter.ToString(oriCommand) + "/" + BitConverter.ToString(byteValue));
                    commandResult = ParseLCD_RGBRange(ResultByte);
                    break;

                case 0xB5:
                    Util.Log("[LCDParse] ChromaSubsampling - Command/Result: " + BitConverter.ToString(oriCommand) + "/" + BitConverter.ToString(byteValue));
                    commandResult = ParseLCD_ChromaSubsampling(ResultByte);
                    break;

                case 0xCA:
                    Util.Log("[LCDParse] OSDLock - Command/Result: " + BitConverter.ToString(oriCommand) + "/" + BitConverter.ToString(byteValue));
                    commandResult = ParseLCD_OSDLock(ResultByte);
                    break;

                case 0xE1:
                    Util.Log("[LCDParse] Network - Command/Result: " + BitConverter.ToString(oriCommand) + "/" + BitConverter.ToString(byteValue));
                    commandResult = ParseLCD_Network(ResultByte);
                    break;

                /* Additional functions which are as ByteData parsing */
                case 0x63:
                    Util.Log("[LCDParse] AutoCalibrationExec - Command/Result: " + BitConverter.ToString(oriCommand) + "/" + BitConverter.ToString(byteValue));
                    ParseLCD_ByteData(ResultByte, 0x63);
                    break;

                case 0x64:
                    Util.Log("[LCDParse] AutoCalibrationSelect - Command/Result: " + BitConverter.ToString(oriCommand) + "/" + BitConverter.ToString(byteValue));
                    ParseLCD_ByteData(ResultByte, 0x64);
                    break;

                default:
                    Util.Log("[LCDParse] Unknown - Command/Result: " + BitConverter.ToString(oriCommand) + "/" + BitConverter.ToString(byteValue));
                    commandResult = string.Empty;
                    break;
            }
            return commandResult;
        }

        /// <summary>
        /// The reply's first byte is an ASCII digit counting the bytes before the terminator: '8'
        /// gives 8, so nine bytes are taken and the ninth must be CR or NUL. For a set request ('s'
        /// at index 3) the reply must carry '+' there, and for a get request ('g') it must carry
        /// 'r'. Byte 4 must echo the request's code byte, and any mismatch or exception returns
        /// null.
        /// </summary>
        private byte[] ParseLCD_HeaderByte(byte[] byteValue, byte[] oriCommand, int header) {

            if (byteValue == null) {
                Util.Log("[ParseLCD_HeaderByte] byteValue is null!");
                return null;
            }

            try {
                // A first byte below '0' gives a negative count; Take then returns nothing and
                // Last() throws into the catch below.
                int length = byteValue[0] - (byte)'0';
                byte[] HeaderByte = byteValue.Take(length + 1).ToArray();
                if (HeaderByte.Last() != '\r' && HeaderByte.Last() != '\0') {
                    Util.Log("[ParseLCD_HeaderByte] Invalid CR byte");
                    return null;
                }

                if ((oriCommand[3] == 's' && HeaderByte[3] == '-') ||
                    (oriCommand[3] == 's' && HeaderByte[3] != '+') ||
                    (oriCommand[3] == 'g' && HeaderByte[3] != 'r')) {
                    Util.Log("[ParseLCD_HeaderByte] Invalid command, Packet length wrong or value is out of expected range.");
                    return null;
                }

                if (HeaderByte[4] != oriCommand[4]) {
                    Util.Log($"[ParseLCD_HeaderByte] cmdType {HeaderByte[4]}/{oriCommand[4]} not match.");
                    return null;
                }

                return HeaderByte;
            } catch (Exception e) {
                Util.Log("[ParseLCD_HeaderByte] byteValue: " + BitConverter.ToString(byteValue) + " / Exception: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The first byte selects the field. Selectors 1 to 4 and 6 return the remaining bytes as
        /// ASCII text. Selector 5 reads five ASCII digits as a number, so '0','1','2','3','4' give
        /// 0·10000 + 1·1000 + 2·100 + 3·10 + 4 = "1234". Any other selector returns "", and fewer
        /// than five digits after selector 5 throws up to AsyncCommunicate, which returns "".
        /// </summary>
        private string ParseLCD_ModelInfo(byte[] byteValue) {
            string result = string.Empty;
            byte arg1 = byteValue[0];
            switch (arg1) {
                case 1:
                case 2:
                case 3:
                case 4:
                case 6:
                    result = Util.Convert2ASCII(byteValue.Skip(1).ToArray());
                    break;
                case 5:
                    byte[] bytes = byteValue.Skip(1).Take(5).ToArray();
                    double value = 0;
                    for (int i = 0; i <= 4; i++) {
                        double cardinality = Math.Pow(10, 4 - i);
                        value += (bytes[i] - '0') * cardinality;
                    }
                    result = value.ToString();
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Defaults to "Off" for a reply matching neither pattern, so an unreadable power reply is
        /// not shown as "Standby".
        /// </summary>
        private string ParseLCD_PowerStatus(byte[] byteValue) {
            string result = "Off";

            if (byteValue.SequenceEqual(Util.LCD_POWER_ON_val)) {
                result = "On";
            } else if (byteValue.SequenceEqual(Util.LCD_POWER_OFF_val)) {
                result = "Standby";
            }
            return result;
        }

        /// <summary>
        /// Exact byte-sequence match against three patterns; anything else logs and returns "".
        /// </summary>
        private string ParseLCD_Uniformity(byte[] byteValue) { // BrightnessUniformity 
            string result = string.Empty;

            if (byteValue.SequenceEqual(Util.LCD_UNIFORMITY_OFF_val)) {
                result = "Off";
            } else if (byteValue.SequenceEqual(Util.LCD_UNIFORMITY_UNIFORMITY_val)) {
                result = "Uniformity First";
            } else if (byteValue.SequenceEqual(Util.LCD_UNIFORMITY_BRIGHTNESS_val)) {
                result = "Brightness First";
            } else {
                Util.Log("[ParseLCD_Uniformity] Fail.");
            }

            return result;
        }

        /// <summary>
        /// Same matching scheme; both labels come from CultureHelper.Translate, so they follow the
        /// UI language.
        /// </summary>
        private string ParseLCD_RGBRange(byte[] byteValue) {
            string result = string.Empty;
            if (byteValue.SequenceEqual(Util.LCD_RGB_RANGE_FULL_val)) {
                result = CultureHelper.Translate("RGB_Range_Full");
            } else if (byteValue.SequenceEqual(Util.LCD_RGB_RANGE_LIMIT_val)) {
                result = CultureHelper.Translate("RGB_Range_Limit");
            } else {
                Util.Log("[ERROR] ParseLCD_RGBRange fail.");
            }

            return result;
        }

        /// <summary>
        /// Two distinct byte patterns both report the RGB 4:4:4 label; every label here is
        /// translated through CultureHelper.
        /// </summary>
        private string ParseLCD_ChromaSubsampling(byte[] byteValue) {
            string result = string.Empty;
            if (byteValue.SequenceEqual(Util.LCD_CHROMA_SUBSAMPLE_RGB444_val)) {
                result = CultureHelper.Translate("Chroma_SubSample_RGB444");
            } else if (byteValue.SequenceEqual(Util.LCD_CHROMA_SUBSAMPLE_RGB444_val2)) {
                result = CultureHelper.Translate("Chroma_SubSample_RGB444");
            } else if (byteValue.SequenceEqual(Util.LCD_CHROMA_SUBSAMPLE_YCbCr444_val)) {
                result = CultureHelper.Translate("Chroma_SubSample_YCbCr444");
            } else if (byteValue.SequenceEqual(Util.LCD_CHROMA_SUBSAMPLE_YCbCr422_val)) {
                result = CultureHelper.Translate("Chroma_SubSample_YCbCr422");
            } else if (byteValue.SequenceEqual(Util.LCD_CHROMA_SUBSAMPLE_YCbCr420_val)) {
                result = CultureHelper.Translate("Chroma_SubSample_YCbCr420");
            } else {
                Util.Log("[ERROR] ParseLCD_ChromaSubsampling fail.");
            }

            return result;
        }

        /// <summary>
        /// Unlike the other LCD parsers, an unmatched reply returns "" without a log line.
        /// </summary>
        private string ParseLCD_OSDLock(byte[] byteValue) {
            string result = string.Empty;
            if (byteValue.SequenceEqual(Util.LCD_OSD_LOCK_val)) {
                result = "On";
            } else if (byteValue.SequenceEqual(Util.LCD_OSD_UNLOCK_val)) {
                result = "Off";
            } else {
                result = string.Empty;
            }
            return result;

        }
        private string ParseLCD_Network(byte[] byteValue) {
            // wol, ip, mac
            string result = string.Empty;
            switch (byteValue[0]) {
                case 0:
                    bool IsWol = byteValue[1].Equals(0x00) ? false : true;
                    result = IsWol.ToString();
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    // IP
                    // Subnet
                    // Gateway
                    // DNS1
                    // DNS2
                    result = new IPAddress(byteValue.Skip(1).Take(4).ToArray()).ToString();
                    break;
                case 6:
                    // Mac
                    result = BitConverter.ToString(byteValue.Skip(1).Take(6).ToArray()).Replace("-", ":");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Compares the whole tail against each Util pattern in turn and returns the first matching
        /// label; HLG and Paper Color Sync are translated, and the rest are fixed English text. No
        /// match logs and returns "".
        /// </summary>
        private string ParseLCD_ColorMode(byte[] byteValue) {
            string result = string.Empty;
            try {
                if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_SRGB_val)) {
                    // sRGB
                    result = "sRGB";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_REC709_val)) {
                    // Rec.709
                    result = "Rec.709";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_MBOOK_val)) {
                    // M-book
                    result = "M-book";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_CADCAM_val)) {
                    // CAD/CAM
                    result = "CAD/CAM";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_USER_val)) {
                    // USER
                    result = "User";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_ANIMATE_val)) {
                    // Animate
                    result = "Animation";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_DARKROOM_val)) {
                    // DarkRoom
                    result = "Darkroom";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_DCI_P3_val)) {
                    // DCI-P3
                    result = "DCI-P3";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_DISPLAY_P3_val)) {
                    // Display P3
                    result = "Display P3";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_HDR_val)) {
                    // HDR
                    result = "HDR";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_HLG_val)) {
                    // HLG
                    result = CultureHelper.Translate("CM_HLG");
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_DICOM_val)) {
                    // DICOM
                    result = "DICOM";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_ADOBE_RGB_val)) {
                    // Adobe RGB
                    result = "Adobe RGB";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_CALIBRTE_1_val)) {
                    //Calibration 1
                    result = "Calibration 1";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_CALIBRTE_2_val)) {
                    // Calibration 2
                    result = "Calibration 2";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_CALIBRTE_3_val)) {
                    // Calibration 3
                    result = "Calibration 3";
                } else if (byteValue.SequenceEqual(Util.LCD_COLOR_MODE_PR_COLR_SYN_val)) {
                    // Paper Color Sync
                    result = CultureHelper.Translate("CM_PaperColorSync");
                } else {
                    Util.Log("[ERROR] Fail ParseLCD_ColorMode.");
                }
            } catch (Exception) {
                Util.Log("[ERROR] Fail ParseLCD_ColorMode.");
            }

            return result;
        }

        /* Parsing bytes for commands */
        private bool ParseLCD_ByteData(byte[] byteValue, byte cmdCode) {

            // Splits the first two bytes and the next two into bit arrays and only logs them; any
            // non-null input returns true, and LCDParse does not use the result.
            if (byteValue == null) {
                Util.Log("[ParseLCD_ByteData] byteValue is null");
                return false;
            }

            byte[] headByte = byteValue.Take(2).ToArray();
            byte[] lowByte = byteValue.Skip(2).Take(2).ToArray();

            /* parsing byte data commands (Ex. 4 byte commands as [SH][SL]) */
            /* Auto Calibration Execute */
            BitArray bitsSH = new BitArray(headByte);
            BitArray bitsSL = new BitArray(lowByte);
            Util.Log($"ParseLCD_ByteData, bitsSH: {bitsSH}");
            Util.Log($"ParseLCD_ByteData, bitsSL: {bitsSL}");

            return true;
        }

        #endregion
    }

    /// <summary>
    /// Root object of each model's JSON file; LoadJson keys it by response.devices[0].model_name.
    /// </summary>
    public class MDA {
        public string message { get; set; }
        public Response response { get; set; }
        public int statuscode { get; set; }
    }
    public class Response {
        public string end_point_created_at { get; set; }
        /// <summary>
        /// Every lookup in MdaCommand reads devices[0] only.
        /// </summary>
        public List<Devices> devices { get; set; }
        public string model_id { get; set; }
        public DateTime request_datetime { get; set; }
        public string request_id { get; set; }
        public string api_version { get; set; }
    }
    public class Devices {
        public string device_description { get; set; }
        public int Json_version { get; set; }
        public string model_name { get; set; }
        public string device_type { get; set; }
        public string sub_type { get; set; }
        public string OTAdownloadPath { get; set; }
        /// <summary>
        /// Searched by function_name, in some methods ignoring case and in others with exact
        /// matching.
        /// </summary>
        public List<Functions> functions { get; set; }
    }
    public class Functions {
        /// <summary>
        /// Order matters: getCommandByModelName and AyncSend take the command from index 1,
        /// AyncReadByFunc takes command and param from index 0, and the other methods search by
        /// operation_name.
        /// </summary>
        public List<Operations> operations { get; set; }
        /// <summary>
        /// values[0] serves as the default discrete table; the aspect-ratio and picture-mode
        /// lookups instead pick entries by condition_id.
        /// </summary>
        public List<Values> values { get; set; }
        public string function_name { get; set; }
        public string function_description { get; set; }
        /// <summary>
        /// Firmware flags read by IsSupportFWUpdateByType, where only "Y" means supported.
        /// </summary>
        public string MCU_FW_Upgrade { get; set; }
        public string TI_FW_Upgrade { get; set; }
        public string MCU_FW_Download { get; set; }
        public string TI_FW_Download { get; set; }
        public string LAN_FW_Upgrade { get; set; }
        /// <summary>
        /// Filled from the JSON key named in the attribute rather than from the property name.
        /// </summary>
        [JsonProperty("LAN_IC_Model_Brioso)")]
        public string LAN_IC_Model { get; set; }
        public string FlashDeviceParameters { get; set; }
        public string LAN_FW_Download { get; set; }
    }
    public class Operations {
        public string authority { get; set; }
        /// <summary>
        /// Hexadecimal code text for the binary frames, converted with base 16, or literal text
        /// placed between '*' and '=' in the text requests.
        /// </summary>
        public string command { get; set; }
        public string destination_node { get; set; }
        public string operation_description { get; set; }
        public string operation_name { get; set; }
        public string param { get; set; }
        public string source_node { get; set; }
    }
    public class Values {
        public string condition_description { get; set; }
        /// <summary>
        /// Compared as text with the number from Util.CondictionIDMapping; in
        /// GetPictureModeByCommand an entry with "0" applies to every source.
        /// </summary>
        public string condition_id { get; set; }
        public string value_description { get; set; }
        public List<Discrete> value_discrete { get; set; }
        public ValueConstant value_constant { get; set; }
    }
    public class Discrete {
        /// <summary>
        /// Stored as text; some callers compare it as text ignoring case and others convert it to
        /// an integer, so "02" and "2" are equal only in the integer comparisons.
        /// </summary>
        public string value { get; set; }
        public string value_discrete_description { get; set; }
        public string value_discrete_name { get; set; }
    }
    public class ValueConstant {
        public string unit { get; set; }
    }
}
