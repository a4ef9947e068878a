/*
 * Turns a device command into the CommandResult the client reads, so every unary command rpc
 * shares one shape for success and for errors. A reply message is packed into Data, while a thrown
 * exception is logged and mapped to a State code plus its message.
 */
using Common;
using Common.Abstractions;
using Common.Exceptions;
using Common.Rpc.Grpc.Command;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ServiceCore.Rpc
{
    /// <summary>
    /// Runs a device command and answers it as the client reads it: State 0 with the typed reply
    /// packed in Data, or the State of the error.
    /// </summary>
    internal static class RpcResult
    {
        public static async Task<CommandResult> Run(ISimpleLogger logger, Func<Task<IMessage>> command)
        {
            try
            {
                var reply = await command();
                // A command with no reply leaves Data unset, since Any.Pack cannot pack null.
                return new CommandResult { State = GlobalConstant.RPC_COMMAND_OK, Data = reply == null ? null : Any.Pack(reply) };
            }
            catch (Exception ex)
            {
                logger.Warning(ex.Message, nameof(CommandHub), ex);
                return new CommandResult { State = StateOf(ex), Error = ex.Message };
            }
        }

        /// <summary>
        /// Adapts a command without a reply by returning null, so its result carries State OK and
        /// no Data.
        /// </summary>
        public static Task<CommandResult> Run(ISimpleLogger logger, Func<Task> command) => Run(logger, async () =>
        {
            await command();
            return null;
        });

        /// <summary>
        /// Arms are tested in order and also match subclasses. For example, a TaskCanceledException
        /// is an OperationCanceledException and becomes RPC_COMMAND_FAILS_DEVICE_TIMEOUT, while
        /// anything unlisted, such as InvalidOperationException, gets RPC_COMMAND_FAILS.
        /// </summary>
        internal static int StateOf(Exception ex) => ex switch
        {
            VirtualPortExistException => GlobalConstant.RPC_COMMAND_FAILS_PORT_EXIST,
            KeyNotFoundException => GlobalConstant.RPC_COMMAND_FAILS_DEVICE_NOTFOUND,
            DeviceCommunicationException => GlobalConstant.RPC_COMMAND_FAILS_DEVICE_COMM,
            TimeoutException or OperationCanceledException => GlobalConstant.RPC_COMMAND_FAILS_DEVICE_TIMEOUT,
            NotSupportedException => GlobalConstant.RPC_ERRORCODE_NOT_SUPPORTED,
            _ => GlobalConstant.RPC_COMMAND_FAILS
        };
    }
}
