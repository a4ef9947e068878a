namespace Common.Configurations
{
    /// <summary>
    /// Where the setting files are read from.
    /// </summary>
    public static class ConfigLoader
    {
        public static string ConfigDirectory => ConfigHelper.ConfigDirectory;
    }
}
