/*
 * Dispatches an RPC command request by its exact name. shutdown stops the container host and
 * raises a console Ctrl+C event. reload lang reloads the config JSON file. switch_mode changes the
 * app mode and stops LanrabexTownCrier.Self. FileRestore_Backup restores or backs up serial port
 * data from a folder. Any other name is logged and answered as not supported.
 */
using Common;
using Common.Abstractions;
using Common.Configurations;
using Common.Exceptions;
using Common.NativeClasses;
using Common.Rpc.Command;
using Common.Rpc.Grpc.Command;
using Grpc.Core;
using System;
using System.Threading.Tasks;
using static Common.NativeClasses.Kernel32Helper;

namespace ServiceCore.Rpc
{
  /// <summary>
  /// 实际的CommandCenter
  /// </summary>
  internal class InvokeCommandExecutor
  {
    private const string LOG_GROUP = nameof(Rpc.CommandHub);
    private readonly ISimpleLogger logger;
    private readonly ConfigHelper configHelper;
    private readonly IModeManager modeManager;
    private readonly ILiteDBImOrExManager liteDBImOrExManager;

    public InvokeCommandExecutor(
      ISimpleLogger logger,
      ConfigHelper configHelper,
      IModeManager modeManager,
      ILiteDBImOrExManager liteDBImOrExManager)
    {
      this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
      this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
      this.modeManager = modeManager ?? throw new ArgumentNullException(nameof(modeManager));
      this.liteDBImOrExManager = liteDBImOrExManager  ?? throw new ArgumentNullException(nameof(liteDBImOrExManager));
    }

    public async Task<CommandResult> Execute(CommandRequest request, ServerCallContext context)
    {
      if ("shutdown".Equals(request.Name))
      {
        // The container host is fully stopped before the console control event is sent.
        await GlobalHelper.Default.AutofacContainerHost.StopAsync();
        //通知APP-CORE进程关闭
        var flag = Kernel32Helper.GenerateConsoleCtrlEvent(CtrlTypes.CTRL_C_EVENT, 0);
        // GenerateConsoleCtrlEvent returns true on success, and process group 0 targets every
        // process sharing this console; negating the flag makes State 0 when the signal was sent
        // and 1 when it failed.
        return new CommandResult
        {
          State = Convert.ToInt32(!flag)
        };
      }
      else if ("reload lang".Equals(request.Name))
      {
        // Despite the command name, this reloads the JSON file named config.
        await this.configHelper.ReloadJsonFile("config");
        return new()
        {
          State = GlobalConstant.RPC_COMMAND_OK
        };
      }
      //处理商用/开发者模式的切换
      else if (nameof(CommandName.switch_mode).Equals(request.Name))
      {
        //https://developers.google.com/protocol-buffers/docs/csharptutorial
        var args1 = request.Args.Unpack<SwitchModeArgs>();
        this.modeManager.ChangeAppMode(args1.Mode, true);
        LanrabexTownCrier.Self.Stop();

        return new()
        {
          State = GlobalConstant.RPC_COMMAND_OK
        };
      }
      else if ("FileRestore_Backup".Equals(request.Name))
      {
        // The Mode string of SwitchModeArgs is used here to carry "operation,folder"; e.g.
        // "restore,D:\cfg" yields opType restore and configPath D:\cfg. A value with no comma
        // makes the [1] index throw.
        var args1 = request.Args.Unpack<SwitchModeArgs>().Mode;//备份|恢复,文件夹路径
        var opType = args1.Split(',')[0];
        var configPath = args1.Split(',')[1];
        // Only the exact text restore triggers a restore; any other operation falls through to a
        // backup.
        if (opType.Equals("restore"))
        {
          try
          {
            await this.liteDBImOrExManager.RestoreSpInfo(configPath);
          }
          catch (SerialPortExistException ex)
          {
            // When the restore finds serial ports that already exist, it returns a distinct
            // failure state with those ports in Error. Other exceptions propagate to the caller.
            return new CommandResult
            {
              State = GlobalConstant.RPC_COMMAND_FAILS_RESTORE_PORT_EXIST,
              Error = ex.Ports
            };
          }
        }
        else
        {
          // Backup is outside any try/catch, so its exceptions reach the caller.
          this.liteDBImOrExManager.BackupSpInfo(configPath);
        }
        return new()
        {
          State = GlobalConstant.RPC_COMMAND_OK
        };
      }
      logger.Debug("", "DefaultDebug");
      // Names that match no branch end up here and receive the not-supported state.
      return new CommandResult
      {
        State = GlobalConstant.RPC_COMMAND_NOT_SUPPORTED,
      };
    }
  }
}
