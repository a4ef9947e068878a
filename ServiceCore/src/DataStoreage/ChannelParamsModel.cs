/*
 * Holds the parameters of one port channel and converts them to and from the device service's gRPC
 * messages. Each FromRpc overload copies only the fields its request carries, and the rest stay at
 * their defaults. ToRpc copies back only the fields that suit the terminal type it is given. The
 * model does not record its own terminal type, so ToRpc relies on the caller to supply it.
 */
using Common.Rpc.Grpc.Device;
using System;

namespace ServiceCore.DataStoreage
{
	public class ChannelParamsModel
	{
		public int BindPort { get; set; }

		/// <summary>
		/// keep_alive参数
		/// </summary>
		public KeepAliveType KeepAlive { get; set; }

		/// <summary>
		/// 服务器端地址
		/// </summary>
		public string RemoteHost { get; set; }

		/// <summary>
		/// 服务器端端口
		/// </summary>
		public int RemotePort { get; set; }

		public string DeviceId { get; set; }

		public RemoteType RemoteType { get; set; }

		/// <summary>
		/// Returns null for UpdClient and for any unlisted type rather than throwing. Example: with
		/// BindPort 8000 and RemoteHost set, TcpServer gives LocalPort 8000 plus KeepAlive, and
		/// RemoteHost is not copied.
		/// </summary>
		public HandlerParamsModel ToRpc(TerminalType type)
		{
			return type switch
			{
				TerminalType.TcpServer => new HandlerParamsModel()
				{
					Type = TerminalType.TcpServer,
					LocalPort = BindPort,
					KeepAlive = this.KeepAlive
				},
				TerminalType.TcpClient => new HandlerParamsModel()
				{
					Type = TerminalType.TcpClient,
					RemoteHost = this.RemoteHost,
					RemotePort = this.RemotePort,
					KeepAlive = this.KeepAlive
				},
				TerminalType.UdpServer => new HandlerParamsModel()
				{
					Type = TerminalType.UdpServer,
					LocalPort = BindPort,
					RemoteHost = this.RemoteHost,
					RemotePort = this.RemotePort
				},
				TerminalType.UpdClient => null,
				TerminalType.MqttClient => new HandlerParamsModel()
				{
					Type = TerminalType.MqttClient,
					DeviceId = this.DeviceId,
					RemoteType = this.RemoteType
				},
				_ => null,
			};
		}

		/// <summary>
		/// Remote host, port and MQTT fields stay null or zero.
		/// </summary>
		public static ChannelParamsModel FromRpc(TcpServer2VsPortChannelRequest rpc)
		{
			return new ChannelParamsModel()
			{
				BindPort = rpc.BindPort,
				KeepAlive = rpc.KeepAlive
			};
		}

		public static ChannelParamsModel FromRpc(TcpClient2VsPortChannelRequest rpc)
		{
			return new ChannelParamsModel()
			{
				RemoteHost = rpc.RemoteHost,
				RemotePort = rpc.RemotePort,
				KeepAlive = rpc.KeepAlive
			};
		}

		/// <summary>
		/// This request sets both local and remote ends but no keep-alive, so KeepAlive keeps its
		/// default.
		/// </summary>
		public static ChannelParamsModel FromRpc(UdpServer2VsPortChannelRequest rpc)
		{
			return new ChannelParamsModel()
			{
				RemoteHost = rpc.RemoteHost,
				RemotePort = rpc.RemotePort,
				BindPort = rpc.BindPort
			};
		}

		public static ChannelParamsModel FromRpc(MqttClient2VsPortChannelRequest rpc)
		{
			// Sn becomes DeviceId. Each RPC RemoteType is matched to the model's value of the same
			// name, and any other value throws NotSupportedException carrying that value's text.
			return new ChannelParamsModel()
			{
				DeviceId = rpc.Sn,
				RemoteType = rpc.RemoteType switch
				{
					Common.Rpc.Grpc.Device.RemoteType.SerialDevice => RemoteType.SerialDevice,
					Common.Rpc.Grpc.Device.RemoteType.UnSerialDevice => RemoteType.UnSerialDevice,
					Common.Rpc.Grpc.Device.RemoteType.Group => RemoteType.Group,
					Common.Rpc.Grpc.Device.RemoteType.TcpSerialDevice => RemoteType.TcpSerialDevice,
					_ => throw new NotSupportedException(rpc.RemoteType.ToString()),
				},
			};
		}
	}
}
