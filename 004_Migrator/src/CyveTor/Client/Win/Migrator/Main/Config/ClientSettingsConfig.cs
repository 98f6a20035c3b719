namespace CyveTor.Client.Win.Migrator.Main.Config
{
    /// <summary>
    /// Names of the client settings written by the server-settings step.
    /// </summary>
    public static class ClientSettingsConfig
    {
        public const string DeviceNameClientSettingName = "DeviceName";

        public const string ClientSettingName = "ClientSettings";
    }
}
