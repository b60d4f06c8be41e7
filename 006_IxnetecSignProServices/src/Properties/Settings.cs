using System.Configuration;

namespace Ixnetec.SignPro.Services.Properties
{
    /// <summary>
    /// Where the licensing and seat servers are. They point at this machine: the program's
    /// configuration (applicationSettings) or a test may point them elsewhere.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:5731/licensing/")]
        public string LicensingServerUrl => (string)this[nameof(LicensingServerUrl)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:5731/seats/")]
        public string SeatsServerUrl => (string)this[nameof(SeatsServerUrl)];
    }
}
