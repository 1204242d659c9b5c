/*
 * Gives typed access to the program's persisted user settings, on top of the string-keyed store of
 * ApplicationSettingsBase. Each getter casts the stored object back to its property type, and each
 * setter replaces that object. The settings provider fills each value from the user's saved copy,
 * or else from the DefaultSettingValue text converted to the property type.
 */
namespace mdaTool.Properties
{
    /// <summary>
    /// The user settings of the program, in the form the settings designer generates. Every value
    /// is user-scoped and written by Save(). The complex values start as null and are created by
    /// their first user; AccountPassword and License start empty, which means "not set".
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Created once, when the class is first used. Synchronized wraps the instance so that
        /// access to its values from several threads is serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Returns the same instance on every call, so a value set through Default in one place is
        /// seen everywhere else and is persisted by a single Save() call.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// If no saved user value exists, the provider takes the DefaultSettingValue text as the
        /// value; for a string property that text is used unchanged.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AccountPassword
        {
            get
            {
                // The indexer key must match the property name: ApplicationSettingsBase looks the
                // setting up by that name and throws SettingsPropertyNotFoundException for a name
                // it doesn't know.
                return ((string)(this["AccountPassword"]));
            }
            set
            {
                this["AccountPassword"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string License
        {
            get
            {
                return ((string)(this["License"]));
            }
            set
            {
                this["License"] = value;
            }
        }

        /// <summary>
        /// The default text False is converted to the bool false, so a new user profile reads
        /// UpdateRestart as false.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UpdateRestart
        {
            get
            {
                // The indexer returns object, and this cast unboxes it; anything other than a
                // stored bool would throw InvalidCastException here.
                return ((bool)(this["UpdateRestart"]));
            }
            set
            {
                this["UpdateRestart"] = value;
            }
        }

        /// <summary>
        /// Save() writes the assigned object in the provider's serialized form, so this type must
        /// be one the provider can serialize and read back.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::mdaTool.pop.ShowHideColumnSettings Columns
        {
            get
            {
                // This is a reference cast, so a stored null comes back as null rather than
                // throwing.
                return ((global::mdaTool.pop.ShowHideColumnSettings)(this["Columns"]));
            }
            set
            {
                this["Columns"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::mdaTool.DatagridSettings Datagrid
        {
            get
            {
                return ((global::mdaTool.DatagridSettings)(this["Datagrid"]));
            }
            set
            {
                this["Datagrid"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::mdaTool.pop.SavedFuncs SavedFuncs
        {
            get
            {
                return ((global::mdaTool.pop.SavedFuncs)(this["SavedFuncs"]));
            }
            set
            {
                this["SavedFuncs"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::mdaTool.actionbar.ScheduleSettings Schedule
        {
            get
            {
                return ((global::mdaTool.actionbar.ScheduleSettings)(this["Schedule"]));
            }
            set
            {
                this["Schedule"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::mdaTool.FWScheduleUpdate.FWScheduleSettings FWSchedule
        {
            get
            {
                return ((global::mdaTool.FWScheduleUpdate.FWScheduleSettings)(this["FWSchedule"]));
            }
            set
            {
                this["FWSchedule"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::mdaTool.OffLineConfig.OFFLineSettings OFFLineSetting
        {
            get
            {
                return ((global::mdaTool.OffLineConfig.OFFLineSettings)(this["OFFLineSetting"]));
            }
            set
            {
                this["OFFLineSetting"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::mdaTool.actionbar.APPInfoSetting APPInfoSetting
        {
            get
            {
                return ((global::mdaTool.actionbar.APPInfoSetting)(this["APPInfoSetting"]));
            }
            set
            {
                this["APPInfoSetting"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::mdaTool.actionbar.WpsTxDataGridWidthSetting WpsTxDataGridWidthSetting
        {
            get
            {
                return ((global::mdaTool.actionbar.WpsTxDataGridWidthSetting)(this["WpsTxDataGridWidthSetting"]));
            }
            set
            {
                this["WpsTxDataGridWidthSetting"] = value;
            }
        }
    }
}
