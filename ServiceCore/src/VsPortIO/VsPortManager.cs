/*
 * Manages the LAN ports on the shared base class, supplying only the network end of each channel.
 * CreateNetHandler picks a TCP client, TCP server or UDP handler from the stored port type, and
 * every one of them shares the same SAEAManager. ToModel builds the stored VsPortModel from a
 * client request.
 */
using Autofac.Features.AttributeFilters;
using Common.Abstractions;
using Common.Rpc.Grpc.Device;
using Prism.Events;
using ServiceCore.Abstractions;
using ServiceCore.DataStoreage;
using ServiceCore.Socket.SocketAsyncEventArgsManager;
using ServiceCore.VsPortIO.Handlers;
using System;
using System.Linq;

namespace ServiceCore.VsPortIO
{
    /// <summary>
    /// The LAN ports, kept in locals.db, each bridged to a TCP client, TCP server or UDP end.
    /// </summary>
    public class VsPortManager : BaseVsPortManager
    {
        /// <summary>
        /// Passed to every TCP and UDP handler this manager creates.
        /// </summary>
        private readonly SAEAManager saeaManager;

        internal VsPortManager(ISimpleLogger logger, [KeyFilter("local")] IDBStoreage store, GlobalSettingManager globalSettingManager, SAEAManager saeaManager, HandlerContextPool hcPool, IoChannelStatusManager ioChannelStatusManager, BytesCounterManager bytesCounterManager, IEventAggregator eventAggregator, IDispatcher dispatcher)
            : base(logger, store, globalSettingManager, hcPool, ioChannelStatusManager, bytesCounterManager, eventAggregator, dispatcher)
        {
            this.saeaManager = saeaManager ?? throw new ArgumentNullException(nameof(saeaManager));
        }

        private protected override IHandler CreateNetHandler(VsPortModel model, ChannelParams globalParams)
        {
            // TcpClient also receives the event aggregator, and both TCP ends receive the global
            // channel parameters. Any other type, MqttClient included, throws
            // NotSupportedException.
            return model.Type switch
            {
                TerminalType.TcpClient => new TcpClientHandler(model.Params, globalParams, logger, saeaManager, hcPool, ioChannelStatusManager, eventAggregator),
                TerminalType.TcpServer => new TcpServerHandler(model.Params, globalParams, logger, saeaManager, hcPool, ioChannelStatusManager),
                TerminalType.UdpServer => new UdpServerHandler(model.Params, logger, saeaManager, hcPool, ioChannelStatusManager),
                _ => throw new NotSupportedException(model.Type.ToString())
            };
        }

        /// <summary>
        /// The stored form of a port that the client asks for: its first network end decides the
        /// handler.
        /// </summary>
        internal static VsPortModel ToModel(string portName, string remark, string mac, string autoCreatSPFlag, int index, VsPortParams vsPortParams, Google.Protobuf.Collections.MapField<int, VsPortChannelParams> socketParams)
        {
            // The entry with the lowest key is taken, so keys 2 and 0 give entry 0. An empty map
            // makes First throw InvalidOperationException.
            var socket = socketParams.OrderBy(kv => kv.Key).First().Value;
            // With no vsPortParams, SimBaudRate and SyncBaudRate stay null. Params is unpacked as
            // the request type that matches socket.Type, and Unpack throws if the packed message
            // is of another type.
            return new VsPortModel
            {
                PortName = portName,
                Remark = remark,
                Mac = mac,
                AutoCreatSPFlag = autoCreatSPFlag,
                Index = index,
                SimBaudRate = vsPortParams?.SimBaudRate,
                SyncBaudRate = vsPortParams?.SyncBaudRate,
                Type = socket.Type,
                Params = socket.Type switch
                {
                    TerminalType.TcpServer => ChannelParamsModel.FromRpc(socket.Param.Unpack<TcpServer2VsPortChannelRequest>()),
                    TerminalType.TcpClient => ChannelParamsModel.FromRpc(socket.Param.Unpack<TcpClient2VsPortChannelRequest>()),
                    TerminalType.UdpServer => ChannelParamsModel.FromRpc(socket.Param.Unpack<UdpServer2VsPortChannelRequest>()),
                    TerminalType.MqttClient => ChannelParamsModel.FromRpc(socket.Param.Unpack<MqttClient2VsPortChannelRequest>()),
                    _ => throw new NotSupportedException(socket.Type.ToString())
                }
            };
        }
    }
}
