/*
 * Keeps track of whether the application runs in LAN or cloud mode, using process-wide switches in
 * GlobalHelper.Default, and can record the choice in the "mode" cache file. Switching to one mode
 * turns the other switch off, so through these methods at most one of LAN_APP_MODE and
 * CLOUD_APP_MODE is set. The Check methods only read the switches.
 */
using Common.Abstractions;
using System;
using Common.Utils;

namespace ServiceCore.Utils
{
    public class ModeManager : IModeManager
    {
        private readonly CacheFilesHelper cacheFilesHelper;
        public ModeManager(CacheFilesHelper cacheFilesHelper)
        {
            this.cacheFilesHelper = cacheFilesHelper ?? throw new ArgumentNullException(nameof(cacheFilesHelper));
        }

        /// <summary>
        /// Only the exact, case-sensitive strings "cloud" and "lan" are accepted. Any other value
        /// clears the cached mode file and then throws.
        /// </summary>
        public void ChangeAppMode(string mode, bool changeCache)
        {
            if (mode == "cloud")
            {
                ChangeToCloudMode(changeCache);
            }
            else if (mode == "lan")
            {
                ChangeToLanMode(changeCache);
            }
            else
            {
                cacheFilesHelper.ClearFile("mode");
                throw new Exception("unknown mode");
            }
        }

        public void ChangeToCloudMode(bool changeCache)
        {
            GlobalHelper.Default.SetSwitch("CLOUD_APP_MODE");
            GlobalHelper.Default.CloseSwitch("LAN_APP_MODE");
            // The cache file is cleared before appending, so afterwards it holds only the one mode
            // word.
            if (changeCache)
            {
                cacheFilesHelper.ClearFile("mode");
                cacheFilesHelper.AppendToFile("mode", "cloud");
            }
        }
        public void ChangeToLanMode(bool changeCache)
        {
            GlobalHelper.Default.SetSwitch("LAN_APP_MODE");
            GlobalHelper.Default.CloseSwitch("CLOUD_APP_MODE");
            if (changeCache)
            {
                cacheFilesHelper.ClearFile("mode");
                cacheFilesHelper.AppendToFile("mode", "lan");
            }
        }
        public void ChangeTestMode(bool changeCache)
        {
        }

        public bool CheckLanMode()
        {
            return GlobalHelper.Default.CheckSwitch("LAN_APP_MODE");
        }

        public bool CheckCloudMode()
        {
            return GlobalHelper.Default.CheckSwitch("CLOUD_APP_MODE");
        }
        public bool CheckTestMode()
        {
            return GlobalHelper.Default.CheckSwitch("TEST_APP_MODE");
        }
    }
}
