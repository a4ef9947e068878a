namespace UICore
{
    /// <summary>
    /// Switches the client between LAN and cloud mode, optionally keeping the choice in the mode
    /// cache and telling the service through the "switch_mode" command.
    /// </summary>
    public interface IRpcModeManager
    {
        void ChangeAppMode(string mode, bool changeCache, bool useRpc = false);

        // The names are the ones the callers pass by name; they mean changeCache and useRpc.
        void ChangeToCloudMode(bool force_util_success, bool show_error_message);

        void ChangeToLanMode(bool changeCache, bool useRpc);

        void ChangeTestMode(bool changeCache, bool useRpc);
    }
}
