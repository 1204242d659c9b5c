using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using mdaTool.pop;

namespace mdaTool
{
    /// <summary>
    /// The program's configuration beside Properties.Settings: the agent environment and the
    /// languages on offer (application-scoped) and the chosen language (user-scoped, written by
    /// Save()).
    /// </summary>
    internal sealed partial class ConfigSetting : ApplicationSettingsBase
    {
        private static ConfigSetting defaultInstance = ((ConfigSetting)(ApplicationSettingsBase.Synchronized(new ConfigSetting())));

        public static ConfigSetting Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// The program's assembly version.
        /// </summary>
        public static string Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// The version service of About: it answers {"version", "download_path"} for the newest
        /// installer. The code names no address; the default is a placeholder.
        /// </summary>
        [ApplicationScopedSetting()]
        [DefaultSettingValue("https://ota-api.example/mdatool/version")]
        public string SoftwareVersionUrl
        {
            get
            {
                return ((string)(this["SoftwareVersionUrl"]));
            }
        }

        /// <summary>
        /// The model JSON set of Update Command Table: a zip of the json, json+ and json++ folders.
        /// The code names no address; the default is a placeholder.
        /// </summary>
        [ApplicationScopedSetting()]
        [DefaultSettingValue("https://ota-api.example/mdatool/mda_json.zip")]
        public string JsonUpdateUrl
        {
            get
            {
                return ((string)(this["JsonUpdateUrl"]));
            }
        }

        /// <summary>
        /// "dms" is the production environment; any other value selects staging. The value is
        /// also part of the MQTT topics.
        /// </summary>
        [ApplicationScopedSetting()]
        [DefaultSettingValue("dms")]
        public string DmsAgentEnvSetting
        {
            get
            {
                return ((string)(this["DmsAgentEnvSetting"]));
            }
        }

        /// <summary>
        /// The agent's cloud service: CloudCommunicater asks it for the REST address of the
        /// environment (DmsAgentEnvSetting); WebServerService asks it for the country code.
        /// </summary>
        [ApplicationScopedSetting()]
        [DefaultSettingValue("https://dms-agent.example")]
        public string DmsAgentServerSetting
        {
            get
            {
                return ((string)(this["DmsAgentServerSetting"]));
            }
        }

        /// <summary>
        /// The culture name of the chosen UI language; it matches one LangCultureName of
        /// SupportLanages.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("en")]
        public string CurrentLangue
        {
            get
            {
                return ((string)(this["CurrentLangue"]));
            }
            set
            {
                this["CurrentLangue"] = value;
            }
        }

        /// <summary>
        /// The languages offered by the language dialog. Each needs a string table for its
        /// culture; the neutral table is English.
        /// </summary>
        [ApplicationScopedSetting()]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfLanguages xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <Languages>\r\n    <DisplayName>English</DisplayName>\r\n    <LangCultureName>en</LangCultureName>\r\n  </Languages>\r\n</ArrayOfLanguages>")]
        public List<Languages> SupportLanages
        {
            get
            {
                return ((List<Languages>)(this["SupportLanages"]));
            }
        }

        /// <summary>
        /// The e-mail alert settings (EmailAlert); null until the user first saves them.
        /// </summary>
        [UserScopedSetting()]
        public EmailAlertSettings EmailAlert
        {
            get
            {
                return ((EmailAlertSettings)(this["EmailAlert"]));
            }
            set
            {
                this["EmailAlert"] = value;
            }
        }
    }
}
