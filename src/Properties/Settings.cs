namespace LayerView.Properties
{
    /// <summary>
    ///   The user-scoped application settings (as Settings.Designer.cs would declare them).
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ClientWidth
        {
            get { return ((int)(this["ClientWidth"])); }
            set { this["ClientWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ClientHeight
        {
            get { return ((int)(this["ClientHeight"])); }
            set { this["ClientHeight"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PromiscuousMode
        {
            get { return ((bool)(this["PromiscuousMode"])); }
            set { this["PromiscuousMode"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool NameLookups
        {
            get { return ((bool)(this["NameLookups"])); }
            set { this["NameLookups"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LowLevelHostNameFormat
        {
            get { return ((int)(this["LowLevelHostNameFormat"])); }
            set { this["LowLevelHostNameFormat"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ConversationsHostNameFormat
        {
            get { return ((int)(this["ConversationsHostNameFormat"])); }
            set { this["ConversationsHostNameFormat"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentFilters
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["RecentFilters"])); }
            set { this["RecentFilters"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection Filters
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["Filters"])); }
            set { this["Filters"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection ColourRules
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ColourRules"])); }
            set { this["ColourRules"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection IgnoreUpdateVersions
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["IgnoreUpdateVersions"])); }
            set { this["IgnoreUpdateVersions"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection DontShowMessages
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["DontShowMessages"])); }
            set { this["DontShowMessages"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Protected
        {
            get { return ((string)(this["Protected"])); }
            set { this["Protected"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Messagehostnamelookup
        {
            get { return ((string)(this["Messagehostnamelookup"])); }
            set { this["Messagehostnamelookup"] = value; }
        }
    }
}
