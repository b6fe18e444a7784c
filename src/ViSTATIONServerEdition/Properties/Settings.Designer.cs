namespace ViSTATIONServerEdition.Properties
{
    /// <summary>
    /// User settings, read and saved by Preferences
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortAutomatic
        {
            get { return ((bool)(this["PortAutomatic"])); }
            set { this["PortAutomatic"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BuildingControlSystem
        {
            get { return ((string)(this["BuildingControlSystem"])); }
            set { this["BuildingControlSystem"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000-01-01")]
        public string SWUpdateLastCheck
        {
            get { return ((string)(this["SWUpdateLastCheck"])); }
            set { this["SWUpdateLastCheck"] = value; }
        }
    }
}
