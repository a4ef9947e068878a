/*
 * Helpers that turn an AsyncUnaryCall returning CommandResult into an awaitable task, treating
 * State 0 as success and any other State as a service-side error. Ok and UnWrap throw
 * RpcInvokeExtensionException carrying State and Error, and Error hands the result to a callback.
 * Payload also unpacks the typed Data, and UnWrapError routes each kind of failure to a callback.
 */
using Common.Exceptions;
using Common.Rpc.Grpc.Command;
using Google.Protobuf;
using Grpc.Core;
using System;
using System.Threading.Tasks;

namespace UICore.Rpc
{
    internal static class RpcInvokeExtension
    {
        /// <summary>
        /// On a transport fault the continuation rethrows the antecedent's AggregateException.
        /// Awaiting the returned task therefore throws that AggregateException with the
        /// RpcException inside it, not the RpcException itself.
        /// </summary>
        internal static Task Ok(this AsyncUnaryCall<CommandResult> invokeTask)
        {
            return invokeTask.ResponseAsync.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    throw t.Exception;
                }

                if (t.Result.State == 0)
                {
                    return;
                }

                throw new RpcInvokeExtensionException(t.Result.State, t.Result.Error);
            });
        }

        /// <summary>
        /// Unlike Ok, a nonzero State does not fault the task: the callback receives the whole
        /// CommandResult and the task then completes normally.
        /// </summary>
        internal static Task Error(this AsyncUnaryCall<CommandResult> invokeTask, Action<CommandResult> error)
        {
            return invokeTask.ResponseAsync.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    throw t.Exception;
                }

                if (t.Result.State == 0)
                {
                    return;
                }

                error(t.Result);
            });
        }

        /// <summary>
        /// On State 0 it returns the CommandResult itself so the caller can read its other fields;
        /// a nonzero State throws RpcInvokeExtensionException.
        /// </summary>
        internal static Task<CommandResult> UnWrap(this AsyncUnaryCall<CommandResult> invokeTask)
        {
            return invokeTask.ResponseAsync.ContinueWith(t =>
            {
                if (t.IsCompleted)
                {
                    if (t.Result.State == 0)
                    {
                        return t.Result;
                    }
                    else
                    {
                        throw new RpcInvokeExtensionException(t.Result.State, t.Result.Error);
                    }
                }
                else
                {
                    throw t.Exception;
                }
            });
        }

        /// <summary>
        /// The typed reply the service packed into Data (an empty T when it packed none); a
        /// nonzero State throws RpcInvokeExtensionException and a transport fault its RpcException.
        /// </summary>
        internal static async Task<T> Payload<T>(this AsyncUnaryCall<CommandResult> invokeTask) where T : IMessage, new()
        {
            // ConfigureAwait(false) keeps the unpacking off the captured synchronization context,
            // such as a UI thread.
            var result = await invokeTask.ResponseAsync.ConfigureAwait(false);
            if (result.State != 0)
            {
                throw new RpcInvokeExtensionException(result.State, result.Error);
            }

            // Unpack<T> checks the packed type name, so a Data holding a different message type
            // throws instead of returning a wrong T.
            return result.Data == null ? new T() : result.Data.Unpack<T>();
        }

        /// <summary>
        /// A transport failure, a cancellation or a nonzero State is passed to the callback,
        /// whose result becomes the task's result.
        /// </summary>
        internal static Task<CommandResult> UnWrapError(this AsyncUnaryCall<CommandResult> invokeTask, Func<Exception, CommandResult> error)
        {
            return invokeTask.ResponseAsync.ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    // A cancelled task has no Exception, so a TaskCanceledException naming that
                    // task is built and passed to the callback.
                    return error((Exception)t.Exception ?? new TaskCanceledException(t));
                }

                if (t.Result.State != 0)
                {
                    return error(new RpcInvokeExtensionException(t.Result.State, t.Result.Error));
                }

                return t.Result;
            });
        }
    }
}
