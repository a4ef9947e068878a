/*
 * Sets up cloud virtual serial port channels through the cloud device command RPC client.
 * AddSerialDeviceChannel opens a bidirectional stream and sends a CreatePort request. It then
 * reads state messages in the background and keeps the stream alive with a ping loop, returning
 * only once the platform confirms creation. It hands back a locked writer, a completion source for
 * the stream's end and a reader of link events. The response reader and the ping loop share a
 * last-response timestamp that drives a 20-second timeout, while the other methods are single
 * request/response calls that check, fetch or add port channels.
 */
using Common.Abstractions;
using Common.Exceptions;
using Common.Rpc.Grpc.Command;
using Common.Rpc.Grpc.Common;
using Common.Rpc.Grpc.Device;
using Common.Utils;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Core.Utils;
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using UICore.Rpc;

namespace UICore.VsPortIO
{
    public class RpcVsPortCloudManager
    {
        /// <summary>
        /// Serializes writes to one client request stream: every WriteAsync takes the shared
        /// SemaphoreSlim(1,1), so the CreatePort write, the ping loop and any other caller never
        /// have two writes pending on the gRPC stream at once.
        /// </summary>
        public class SingleChannelWriter
        {
            private SemaphoreSlim responeLocker;
            private IClientStreamWriter<AddSingleVsPortChannelRequest> requestStream;

            internal SingleChannelWriter(SemaphoreSlim responeLocker, IClientStreamWriter<AddSingleVsPortChannelRequest> requestStream)
            {
                this.responeLocker = responeLocker;
                this.requestStream = requestStream;
            }

            internal async Task WriteAsync(AddSingleVsPortChannelRequest item)
            {
                try
                {
                    // The lock is taken before the write and released in finally, so a write that
                    // throws still frees it for the next writer, and the exception goes on to the
                    // caller.
                    responeLocker.Wait();
                    await requestStream.WriteAsync(item);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    responeLocker.Release();
                }
            }

            /// <summary>
            /// Ends the request side of the call without taking the lock.
            /// </summary>
            internal Task CompleteAsync()
            {
                return requestStream.CompleteAsync();
            }
        }

        private const string LOG_GROUP = nameof(RpcVsPortCloudManager);
        private readonly RpcClientManager rpcClientManager;
        private readonly ISimpleLogger logger;

        public RpcVsPortCloudManager(RpcClientManager rpcClientManager, ISimpleLogger logger)
        {
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns once the platform reports CreatSuccess. serverRespone completes when the service
        /// stops or the ping loop ends, and the reader carries Link, LinkAndOpenPort, Change and
        /// PortChange events, and Error for an error State after the open.
        /// </summary>
        public async Task<(SingleChannelWriter requestWriter, TaskCompletionSource<int> serverRespone, ChannelReader<SingleChannelArgs> callback)> AddSerialDeviceChannel(
            string vsPortName, string sn, int serialPortIndex, Common.Rpc.Grpc.Device.RemoteType remoteType = default(Common.Rpc.Grpc.Device.RemoteType))
        {
            var call = rpcClientManager.GetCloudDeviceCommandClient().AddSingleVsPortChannelRequest();
            var serverRespone = new TaskCompletionSource<int>();
            var channelCreated = new TaskCompletionSource<int>();
            // Bounded to 100 events; it carries link-state events to the caller through
            // channel.Reader.
            var channel = System.Threading.Channels.Channel.CreateBounded<SingleChannelArgs>(100);
            SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
            var requestWriter = new SingleChannelWriter(semaphore, call.RequestStream);
            // Unix seconds of the last sign of life from the platform; starting it here makes the
            // 20-second timeout count from the start of the call until a first response arrives.
            long tick = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Reads responses in the background for the whole call, and every message refreshes
            // tick whatever its state.
            _ = call.ResponseStream.ForEachAsync(e =>
             {
                 try
                 {
                     logger.Verbose($"{nameof(AddSerialDeviceChannel)} respone {e.State}", LOG_GROUP);
                     logger.Verbose($"update time tick", LOG_GROUP);
                     tick = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                     if (e.State == (int)AddVsPortChannelState.Created)
                     {
                         // platform created channel
                         return Task.CompletedTask;
                     }
                     else if (e.State == (int)AddVsPortChannelState.Stop)
                     {
                         // platform stoping
                         logger.Verbose($"stop by service", LOG_GROUP);
                         // Stop completes serverRespone with the state value, which also ends the
                         // ping loop because the task leaves WaitingForActivation.
                         serverRespone.TrySetResult(e.State);
                     }
                     else if (e.State == (int)AddVsPortChannelState.CreatSuccess)
                     {
                         // platform created channel
                         logger.Verbose($"channel created", LOG_GROUP);
                         // Releases the await at the end of the method so the tuple can be
                         // returned.
                         channelCreated.TrySetResult(0);
                     }
                     else if (e.State == (int)AddVsPortChannelState.Link)
                     {
                         logger.Verbose($"link remote", LOG_GROUP);
                         tick = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                         channel.Writer.WaitToWriteAsync();
                         channel.Writer.WriteAsync(new SingleChannelArgs((int)AddVsPortChannelState.Link));
                     }
                     else if (e.State == (int)AddVsPortChannelState.LinkAndOpenPort)
                     {
                         logger.Verbose($"link remote", LOG_GROUP);
                         tick = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                         channel.Writer.WaitToWriteAsync();
                         channel.Writer.WriteAsync(new SingleChannelArgs((int)AddVsPortChannelState.LinkAndOpenPort));
                     }
                     else if (e.State == (int)AddVsPortChannelState.Unlink)
                     {
                         logger.Verbose($"unlink remote", LOG_GROUP);
                         // Unlink only refreshes tick and is not forwarded to the reader.
                         tick = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                     }
                     else if (e.State == (int)AddVsPortChannelState.Change)
                     {
                         logger.Verbose($"change remote", LOG_GROUP);
                         tick = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                         channel.Writer.WaitToWriteAsync();
                         channel.Writer.WriteAsync(new SingleChannelArgs((int)AddVsPortChannelState.Change));
                     }
                     else if (e.State == (int)AddVsPortChannelState.PortChange)
                     {
                         logger.Verbose($"change port", LOG_GROUP);
                         tick = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                         channel.Writer.WaitToWriteAsync();
                         channel.Writer.WriteAsync(new SingleChannelArgs((int)AddVsPortChannelState.PortChange));
                     }
                     else
                     {
                         logger.Verbose($"channel created", LOG_GROUP);
                         // Before CreatSuccess arrives, an unlisted state faults channelCreated
                         // with the state and error text, so the caller's await throws
                         // RpcInvokeExtensionException.
                         if (!channelCreated.TrySetException(new RpcInvokeExtensionException(e.State, e.Error)))
                         {
                             // An error after the open (a failed link) goes to the reader.
                             channel.Writer.WriteAsync(new SingleChannelArgs(SingleChannelRequest.Types.Type.Error));
                         }
                     }
                 }
                 catch (Exception ex)
                 {

                     // An exception while handling one message is logged and swallowed, so reading
                     // goes on with the next message.
                     logger.Error("", ex, LOG_GROUP);
                 }
                 return Task.CompletedTask;
             }).ContinueWith(t =>
             {
                 // When the response stream ends, channelCreated is faulted or cancelled. Both are
                 // Try calls, so after CreatSuccess they change nothing, while before it the
                 // awaiting caller gets the stream's exceptions or TaskCanceledException.
                 // serverRespone is not touched here.
                 if (t.IsFaulted)
                 {
                     logger.Error($"{nameof(AddSerialDeviceChannel)} respone failed!", t.Exception, LOG_GROUP);
                     channelCreated.TrySetException(t.Exception.InnerExceptions);
                 }
                 else
                 {
                     channelCreated.TrySetCanceled();
                 }
             });
            // The first request asks the platform to create the port and carries the serial
            // number, remote type and port name packed in an Any; remoteType defaults to the
            // enum's zero value. This write is awaited before the ping loop starts.
            await requestWriter.WriteAsync(new AddSingleVsPortChannelRequest()
            {
                Type = AddSingleVsPortChannelRequestType.CreatePort,
                Param = Google.Protobuf.WellKnownTypes.Any.Pack(new MqttClient2VsPortChannelRequest()
                {

                    Sn = sn,
                    RemoteType = remoteType,
                    PortName = vsPortName
                }),
                Index = serialPortIndex
            });
            // Keep-alive loop that runs until serverRespone completes; a TaskCompletionSource task
            // stays WaitingForActivation until it is set, so a Stop result or any other completion
            // ends the loop.
            _ = Task.Run(async () =>
               {
                   while (serverRespone.Task.Status == TaskStatus.WaitingForActivation || serverRespone.Task.Status == TaskStatus.Running)
                   {
                       logger.Verbose($"channel client loop", LOG_GROUP);
                       try
                       {

                           // Timeout example: with tick at 1000 and now at 1021, 21 > 20, so
                           // DeletePort is sent and the loop stops; at 1020 the difference is 20
                           // and a ping goes out instead.
                           if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - tick > 20)
                           {
                               logger.Verbose($"channel client timeout", LOG_GROUP);
                               await requestWriter.WriteAsync(new AddSingleVsPortChannelRequest()
                               {
                                   Type = AddSingleVsPortChannelRequestType.DeletePort,
                                   VsPortParams = Google.Protobuf.WellKnownTypes.Any.Pack(new Empty()),
                                   Param = Google.Protobuf.WellKnownTypes.Any.Pack(new Empty())
                               });
                               break;
                           }

                           logger.Verbose($"channel client ping", LOG_GROUP);
                           await requestWriter.WriteAsync(new AddSingleVsPortChannelRequest()
                           {
                               Type = AddSingleVsPortChannelRequestType.Ping,
                               VsPortParams = Google.Protobuf.WellKnownTypes.Any.Pack(new Empty()),
                               Param = Google.Protobuf.WellKnownTypes.Any.Pack(new Empty()),
                               Index = serialPortIndex
                           });
                           // Pings are spaced about one second apart.
                           await Task.Delay(1000);
                       }
                       catch (Exception e)
                       {
                           // A failed write, such as one on a closed stream, stops the loop
                           // instead of retrying.
                           logger.Error($"{nameof(AddSerialDeviceChannel)} request failed!", e, LOG_GROUP);
                           break;
                       }

                   }

                   // Cancels serverRespone when the loop ended by timeout or by a failed write;
                   // after a Stop result this Try call has no effect.
                   serverRespone.TrySetCanceled();

               });

            // Waits for CreatSuccess; an error state or the end of the response stream makes this
            // throw, and then no writer or reader is returned.
            await channelCreated.Task;

            return (requestWriter, serverRespone, channel.Reader);
        }

        /// <summary>
        /// Thin wrapper that asks the platform whether the port at this index has already been
        /// created.
        /// </summary>
        public async Task<bool> CheckSingelVsPortCreated(int index)
        {

            var result = await rpcClientManager.GetCloudDeviceCommandClient().CheckSingelVsPortCreatedAsync(index);
            return result;
        }

        /// <summary>
        /// Thin wrapper that fetches the port model stored at this index.
        /// </summary>
        public async Task<VsPortRpcModel> GetSingelVsPort(int index)
        {
            var model = await rpcClientManager.GetCloudDeviceCommandClient().GetSingelVsPortAsync(index);
            return model;
        }

        /// <summary>
        /// Adds a channel with a single request/response call instead of a stream, using one
        /// MqttClient socket parameter under key 0 with RemoteType.UnSerialDevice. The call's
        /// result goes through Ok() before it is awaited.
        /// </summary>
        public async Task AddUnSerialDeviceChannel(
            string vsPortName, string remark, string sn,
            int serialPortIndex)
        {
            var request = new VsPortChannelRequest()
            {
                VsPortName = vsPortName,
                Remark = remark,
                Index = serialPortIndex,
            };
            request.SocketParams.Add(0, new VsPortChannelParams()
            {
                Type = TerminalType.MqttClient,
                Param = Google.Protobuf.WellKnownTypes.Any.Pack(new MqttClient2VsPortChannelRequest()
                {

                    Sn = sn,
                    RemoteType = RemoteType.UnSerialDevice
                }),
            });
            await rpcClientManager.GetCloudDeviceCommandClient().AddVsPortChannelAsync(request).Ok();

        }


        /// <summary>
        /// Same request shape as AddUnSerialDeviceChannel but with RemoteType.Group and no Index,
        /// which therefore keeps the protobuf default of 0.
        /// </summary>
        public async Task AddGroupChannel(
            string vsPortName, string remark, string sn)
        {
            var request = new VsPortChannelRequest()
            {
                VsPortName = vsPortName,
                Remark = remark
            };
            request.SocketParams.Add(0, new VsPortChannelParams()
            {
                Type = TerminalType.MqttClient,
                Param = Google.Protobuf.WellKnownTypes.Any.Pack(new MqttClient2VsPortChannelRequest()
                {

                    Sn = sn,
                    RemoteType = RemoteType.Group
                }),
            });
            await rpcClientManager.GetCloudDeviceCommandClient().AddVsPortChannelAsync(request).Ok();

        }
    }
}
