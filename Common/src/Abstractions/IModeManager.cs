namespace Common.Abstractions
{
    /// <summary>
    /// The program's mode, LAN or cloud.
    /// </summary>
    public interface IModeManager
    {
        void ChangeAppMode(string mode, bool changeCache);
        bool CheckLanMode();
        bool CheckCloudMode();
    }
}
