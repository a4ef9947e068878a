/*
 * Switches the application between cloud and LAN mode. Each switch sets one global mode switch and
 * closes the other, can rewrite the "mode" cache file to the new mode's name, and can ask the
 * service to switch through a "switch_mode" RPC command. ChangeAppMode picks the method from a
 * mode string and passes changeCache and useRpc through unchanged.
 */
using Common.Abstractions;
using Common.Rpc.Grpc.Command;
using Common.Utils;
using Google.Protobuf.WellKnownTypes;
using System;
using UICore.Abstractions;
using UICore.Rpc;

namespace UICore.Utils
{
    // 模式管理
    // 终端模式 云端模式
    public class RpcModeManager : IRpcModeManager
    {
        private readonly CacheFilesHelper cacheFilesHelper;
        private readonly RpcClientManager rpcClientManager;

        public RpcModeManager(CacheFilesHelper cacheFilesHelper, RpcClientManager rpcClientManager)
        {
            this.cacheFilesHelper = cacheFilesHelper ?? throw new ArgumentNullException(nameof(cacheFilesHelper));
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
        }

        /// <summary>
        /// 修改模式
        /// </summary>
        /// <param name="mode">模式类型</param>
        /// <param name="changeCache">是否修改缓存</param>
        /// <param name="useRpc">是否使用服务切换</param>
        public void ChangeAppMode(string mode, bool changeCache, bool useRpc)
        {
            // Matching is exact and case-sensitive, so "Cloud" or "LAN" fall to the else branch.
            if (mode == "cloud")
            {
                ChangeToCloudMode(changeCache, useRpc);
            }
            else if (mode == "lan")
            {
                ChangeToLanMode(changeCache, useRpc);
            }
            else
            {
                // For an unknown mode the cached mode file is cleared first and then the exception
                // is thrown, so no global switch is changed.
                cacheFilesHelper.ClearFile("mode");
                throw new Exception("unknown mode");
            }
        }

        public void ChangeToCloudMode(bool changeCache, bool useRpc)
        {
            GlobalHelper.Default.SetSwitch("CLOUD_APP_MODE");
            GlobalHelper.Default.CloseSwitch("LAN_APP_MODE");

            if (changeCache)
            {
                // Clearing before appending leaves the file holding only the new name rather than
                // adding it after an older one.
                cacheFilesHelper.ClearFile("mode");
                cacheFilesHelper.AppendToFile("mode", "cloud");
            }

            if (useRpc)
            {
                // The returned task is discarded, so the method returns without waiting for the
                // service and a failed call is not reported to the caller.
                _ = rpcClientManager.GetClient().InvokeAsync(new CommandRequest
                {
                    Name = "switch_mode",
                    Args = Any.Pack(new SwitchModeArgs
                    {
                        Mode = "cloud"
                    })
                });
            }
        }

        public void ChangeToLanMode(bool changeCache, bool useRpc)
        {
            GlobalHelper.Default.SetSwitch("LAN_APP_MODE");
            GlobalHelper.Default.CloseSwitch("CLOUD_APP_MODE");

            if (changeCache)
            {
                cacheFilesHelper.ClearFile("mode");
                cacheFilesHelper.AppendToFile("mode", "lan");
            }

            if (useRpc)
            {
                _ = rpcClientManager.GetClient().InvokeAsync(new CommandRequest()
                {
                    Name = "switch_mode",
                    Args = Any.Pack(new SwitchModeArgs
                    {
                        Mode = "lan"
                    })
                });
            }
        }

        public void ChangeTestMode(bool changeCache, bool useRpc)
        {
        }
    }
}
