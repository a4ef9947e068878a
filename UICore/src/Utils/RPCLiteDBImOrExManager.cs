/*
 * Asks the RPC service to back up or restore the sp data for a file. Both operations send the same
 * command name, "FileRestore_Backup", and the Mode text chooses which one runs. Backup blocks its
 * caller until the call ends, while restore is returned as an awaitable task. Failures reported
 * through the Error callback are rethrown as exceptions, and restore gives the port-exists state
 * its own localized message.
 */
using Common.Abstractions;
using Common.Exceptions;
using Common.Rpc.Grpc.Command;
using Google.Protobuf.WellKnownTypes;
using System;
using System.Threading.Tasks;
using UICore.Abstractions;
using UICore.Rpc;
using UICore.Wpf;

namespace UICore.Utils
{
    // 备份还原
    public class RPCLiteDBImOrExManager : ILiteDBImOrExManager
    {
        private readonly RpcClientManager rpcClientManager;

        public RPCLiteDBImOrExManager(RpcClientManager rpcClientManager)
        {
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
        }

        /// <summary>
        /// 备份sp到文件中
        /// </summary>
        public void BackupSpInfo(string fileName)
        {
            // The call runs on a worker thread and is waited for here, so a failed backup
            // reaches the caller as an exception.
            Task.Run(() => rpcClientManager.GetClient().InvokeAsync(new CommandRequest()
            {
                Name = "FileRestore_Backup",
                Args = Any.Pack(new SwitchModeArgs
                {
                    Mode = $"backup,{fileName}"
                })
            }).Error(r =>
            {
                throw new RpcInvokeExtensionException(r.State, r.Error);
            })).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 恢复sp
        /// </summary>
        public async Task RestoreSpInfo(string fileName)
        {
            var call = rpcClientManager.GetClient().InvokeAsync(new CommandRequest()
            {
                Name = "FileRestore_Backup",
                Args = Any.Pack(new SwitchModeArgs
                {
                    Mode = $"restore,{fileName}"
                })
            });
            await call.Error(r =>
            {
                // Only this state gets a localized text, with r.Error formatted into the
                // MSG_Restore_Port_Exist resource. Any other state keeps its state and error in
                // RpcInvokeExtensionException.
                if(r.State == Common.GlobalConstant.RPC_COMMAND_FAILS_RESTORE_PORT_EXIST)
                {
                    throw new Exception(string.Format(System.Windows.Application.Current.FindResourceSafe<string>("MSG_Restore_Port_Exist"), r.Error));
                }
                else
                {
                    throw new RpcInvokeExtensionException(r.State, r.Error);
                }
            });
        }
    }
}
