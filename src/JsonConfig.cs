/*
 * Declares shared string constants, mostly snake_case names, that other code references instead of
 * repeating the literals; the class holds no state and has no methods.
 */
namespace mdaTool
{
  /// <summary>
  /// Every member is const, so its text is compiled into each place that uses it; the class is
  /// internal, so all such places are in this assembly and are rebuilt together when a value
  /// changes.
  /// </summary>
  internal class JsonConfig
  {
    public const string AGENT = "agent";
    public const string AGENT_MODE = "agent_mode";
    public const string NONE = "none";
    public const string MODE = "mode";
    public const string IP = "ip";
    public const string COMPANY_NAME = "company_name";
    public const string ADDED_BY = "added_by";
    public const string AGENT_NAME = "agent_name";
    public const string DEVICE_NAME = "device_name";
    public const string BUILD_TYPE = "build_type";
    public const string TOPIC = "topic";
    public const string LOCAL_ID = "local_id";
    public const string MESSAGE = "message";
    public const string LOCAL_AGENT_UNIQUE_ID = "local_agent_unique_id";
    public const string DEVICE_UNIQUE_ID = "device_unique_id";
    public const string COUNTRY_CODE = "country_code";
    public const string UNIQUE_ID = "unique_id";
    public const string VERSION = "version";
    public const string NAME = "name";
    /// <summary>
    /// WALL_PORGRESS_ID further down holds this same text, so code using either constant works with
    /// one and the same key.
    /// </summary>
    public const string WALLPAPER_PROGRESS_ID = "wallpaper_progress_id";
    public const string STATUS = "status";
    public const string DEVICE_APP = "device_app";
    public const string APPS = "apps";
    public const string MAC_ADDRESS = "mac_address";
    public const string CONTENT_TYPE = "content_type";
    
    public const string LOG_FILE = "log_file";
    public const string SCHEDULING_PROGRESS_ID = "scheduling_progress_id";
    public const string PROGRESS_UPDATE = "progress_update";
    public const string CONTROL_RESULT = "control_result";
    public const string DEVICE_TYPE = "device_type";
    public const string ARCHITECTURE = "architecture";
    public const string EDLA_FLAG = "edla_flag";
    public const string DEVICES = "devices";
    public const string MONITORS = "monitors";
    public const string PROJECTORS = "projectors";
    public const string MODEL = "model";
    public const string PANEL = "panel";
    public const string SCHEDULES = "schedules";
    public const string APP_NAME = "app_name";
    public const string PACKAGE_NAME = "package_name";
    public const string OTA_FILE_PATH = "ota_file_path";
    public const string DOWNLOAD_PATH = "download_path";
    public const string INSTALL = "install";
    public const string UNINSTALL = "uninstall";
    public const string FW_PROGRESS_ID = "fw_progress_id";
    public const string VERSION_CODE = "version_code";
    public const string VERSION_NAME = "version_name";
    public const string PERCENTAGE = "percentage";
    public const string CREATED_AT = "created_at";
    public const string CREATED_USER = "created_user";
    public const string OPERATION_TYPE = "operation_type";
    public const string APP_PROGRESS_ID = "app_progress_id";
    public const string PROGRESSES = "progresses";
    public const string TYPE = "type";
    public const string SERIAL = "serial";
    public const string CURRENT_DATETIME = "current_datetime";
    public const string SIZE = "size";
    public const string FW_VERSION = "fw_version";
    public const string SCHEDULE_HASH_ID = "schedule_hash_id";

    /// <summary>
    /// The constant name and its text differ: ENABLE yields "enabled", so the text is not simply
    /// the name in lower case.
    /// </summary>
    public const string ENABLE = "enabled";
    public const string POWER_ON = "power_on";
    public const string POWER_OFF = "power_off";
    public const string FREQ = "freq";
    public const string REPEAT_INTERVAL = "repeat_interval";
    public const string START_DATE = "start_date";
    public const string DAY = "day";
    /// <summary>
    /// Same value as WALLPAPER_PROGRESS_ID above; editing one does not carry over to the other, so
    /// after such an edit the two would name different keys.
    /// </summary>
    public const string WALL_PORGRESS_ID = "wallpaper_progress_id";
    public const string MD5 = "md5";

  }
}
