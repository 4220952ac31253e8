using System.Configuration;

namespace SimulatorManager.Properties
{
    /// <summary>The user's settings, kept between runs.</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>The code of the ship chosen last.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CurrentShip
        {
            get { return (string)this["CurrentShip"]; }
            set { this["CurrentShip"] = value; }
        }
    }
}
