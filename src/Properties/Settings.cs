namespace TeltaLix.Properties
{
    /// <summary>
    /// User settings of the add-in; SettingsVersion records the version they were last upgraded to.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string SettingsVersion
        {
            get => (string)this[nameof(SettingsVersion)];
            set => this[nameof(SettingsVersion)] = value;
        }
    }
}
