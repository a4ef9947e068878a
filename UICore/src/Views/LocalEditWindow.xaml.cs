/*
 * Lets the user edit an existing virtual serial port channel and send the change to a LAN device
 * over gRPC. On load, the window copies the port's name, protocol, options, endpoints and remark
 * from the view model into its controls. The combo box lists free COM names, rebuilt each time it
 * opens. Confirm validates the inputs through Verify and builds an EditVsPortChannelRequest from
 * the chosen protocol's fields. It then sends the request inside a progress dialog and closes with
 * DialogResult true on success, or shows the error text in the window.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Common.Abstractions;
using Common.Exceptions;
using Common.Rpc.Grpc.Device;

using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;

using UICore.Rpc;
using UICore.Wpf;

using static Common.Exceptions.ThrowHelper;

namespace UICore.Views
{
	/// <summary>
	/// LocalEditWindow.xaml 的交互逻辑
	/// </summary>
	public partial class LocalEditWindow
	{
		private readonly RpcClientManager rpcClientManager;
		private readonly ISimpleLogger logger;

		/// <summary>
		/// Supplies the values shown on load, plus the PortName, Mac and AutoSpFlag that identify
		/// the channel being edited.
		/// </summary>
		private readonly ViewModels.VsPortViewModel vsPort;

		public LocalEditWindow(
			RpcClientManager rpcClientManager,
			ISimpleLogger logger,
			ViewModels.VsPortViewModel vsPort)
		{
			InitializeComponent();
			this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
			this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

			this.vsPort = vsPort ?? throw new ArgumentNullException(nameof(vsPort));

			// Clears the error area so it holds only messages from a failed confirm.
			txtError.Text = string.Empty;
		}

		private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
		{
			cmbSerial.ItemsSource = GetComs(vsPort.PortName);
			cmbSerial.SelectedItem = vsPort.PortName;
			txtSerial.Text = vsPort.PortName;
			// There is no default branch, so any other protocol leaves all three toggles
			// unchecked, and confirm then sends nothing.
			switch (vsPort.NetProtocol)
			{
				case Common.Rpc.Grpc.Device.TerminalType.TcpServer:
					tbTcpServer.IsChecked = true;
					break;
				case Common.Rpc.Grpc.Device.TerminalType.TcpClient:
					tbTcpClient.IsChecked = true;
					break;
				case Common.Rpc.Grpc.Device.TerminalType.UdpServer:
					tbUdp.IsChecked = true;
					break;
			}
			cbKeepAlive.IsChecked = vsPort.KeepAlive;
			cbSimBaudRate.IsChecked = vsPort.SimBaudRate;
			cbSyncBaudRate.IsChecked = vsPort.SyncBaudRate;
			tbRemoteEp.Text = vsPort.RemoteEP;
			tbRemotePort.Text = $"{vsPort.RemotePort}";
			tbLocalPort.Text = $"{vsPort.LocalPort}";
			tbRemark.Text = vsPort.Remark;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void btnConfirm_Click(object sender, RoutedEventArgs e)
		{
			// Reads every control through Application.Current.Invoke so the values come from the
			// UI thread even when this runs elsewhere.
			async Task CreateRootDialog()
			{
				var request = new EditVsPortChannelRequest()
				{
					VsPortName = vsPort.PortName,
					Mac = vsPort.Mac(),
					AutoCreatSPFlag = vsPort.AutoSpFlag(),
					NewVsPortName = Application.Current.Invoke(() => cmbSerial.Text),
					Remark = Application.Current.Invoke(() => !string.IsNullOrEmpty(tbRemark.Text) ? tbRemark.Text : (string)tbRemark.GetValue(MaterialDesignThemes.Wpf.HintAssist.HintProperty)),
				};
				if (Application.Current.Invoke(() => tbTcpServer.IsChecked) == true)
				{
					var para = new TcpServer2VsPortChannelRequest()
					{
						BindPort = int.Parse(Application.Current.Invoke(() => tbLocalPort.Text)),
						KeepAlive = KeepAliveType.UseGlobal,
					};
					// Key 0 holds the only socket entry, since exactly one protocol branch runs.
					request.SocketParams.Add(0, new VsPortChannelParams() { Type = Common.Rpc.Grpc.Device.TerminalType.TcpServer, Param = Any.Pack(para) });
				}
				else if (Application.Current.Invoke(() => tbTcpClient.IsChecked) == true)
				{
					var para = new TcpClient2VsPortChannelRequest()
					{
						RemoteHost = Application.Current.Invoke(() => tbRemoteEp.Text),
						RemotePort = int.Parse(Application.Current.Invoke(() => tbRemotePort.Text)),
						KeepAlive = KeepAliveType.UseGlobal,
					};
					request.SocketParams.Add(0, new VsPortChannelParams() { Type = Common.Rpc.Grpc.Device.TerminalType.TcpClient, Param = Any.Pack(para) });
				}
				else if (Application.Current.Invoke(() => tbUdp.IsChecked) == true)
				{
					var para = new UdpServer2VsPortChannelRequest()
					{
						BindPort = int.Parse(Application.Current.Invoke(() => tbLocalPort.Text)),
						RemoteHost = Application.Current.Invoke(() => tbRemoteEp.Text),
						RemotePort = int.Parse(Application.Current.Invoke(() => tbRemotePort.Text)),
					};
					request.SocketParams.Add(0, new VsPortChannelParams() { Type = Common.Rpc.Grpc.Device.TerminalType.UdpServer, Param = Any.Pack(para) });
				}
				else
				{
					// No protocol selected means no RPC is sent.
					return;
				}
				await rpcClientManager.GetLanDeviceCommandClient().EditVsPortChannelAsync(request).Ok();
			}
			Application.Current.ShowNotMainProgressDialogTask(CreateRootDialog, this, () =>
				{
					// Verify signals invalid input through the ThrowHelper checks or an exception,
					// so the true here is only reached when every check passes.
					Application.Current.Invoke(() => Verify());
					return Task.FromResult(true);
				},
				"CreateRootDialog", null, null, (ex, msg) => Application.Current.Invoke(() => txtError.Text = msg)).ContinueWith(t =>
				{
					if (t.Result)
					{
						// The continuation may run off the UI thread, so DialogResult and Close
						// are marshalled back to it.
						Application.Current.Invoke(() =>
						{
							DialogResult = true;
							Close();
						});
					}
				});
		}

		private void cmbSerial_DropDownOpened(object sender, EventArgs e)
		{
			// Rebuilt on every open so ports that appeared or vanished since load are reflected.
			cmbSerial.ItemsSource = GetComs(vsPort.PortName);
		}

		/// <summary>
		/// Returns COM1 to COM255 minus the names present on the system, but keeps currentCom even
		/// if present. Example: system ports COM1 and COM3 with currentCom COM3 gives COM2, COM3,
		/// COM4 and onward, leaving out COM1. currentCom must not be null because Equals is called
		/// on it.
		/// </summary>
		private static List<string> GetComs(string currentCom)
		{
			var coms = new List<string>();
			string[] myports = SerialPort.GetPortNames();
			for (int i = 1; i < 256; i++)
			{
				string data = $"COM{i}";
				if (!myports.Contains(data) || currentCom.Equals(data))
				{
					coms.Add(data);
				}
			}
			return coms;
		}

		/// <summary>
		/// 添加前校验
		/// </summary>
		private void Verify()
		{
			CheckNullOrEmpty(cmbSerial.Text, string.Format(Application.Current.FindResourceSafe<string>("Dict_String_Template_CanNot_Empty"), Application.Current.FindResourceSafe<string>("Local_Create_Port").Trim(':')));
			// Only the selected protocol's fields are checked: TCP server needs the local port,
			// TCP client needs the remote host and port, and UDP needs all three. Each port must
			// be an integer from 1 to 65535.
			if (tbTcpServer.IsChecked == true)
			{
				CheckInt32(tbLocalPort.Text, string.Format(Application.Current.FindResourceSafe<string>("Dict_String_Template_Out_Of_Range_Integer"), Application.Current.FindResourceSafe<string>("Local_Create_Local_Port").Trim(':'), "1-65535"), 1, 65535);
			}
			else if (tbTcpClient.IsChecked == true)
			{
				CheckNullOrEmpty(tbRemoteEp.Text, string.Format(Application.Current.FindResourceSafe<string>("Dict_String_Template_CanNot_Empty"), Application.Current.FindResourceSafe<string>("Local_Create_Remote_Ep")));
				CheckInt32(tbRemotePort.Text, string.Format(Application.Current.FindResourceSafe<string>("Dict_String_Template_Out_Of_Range_Integer"), Application.Current.FindResourceSafe<string>("Local_Create_Remote_Port").Trim(':'), "1-65535"), 1, 65535);
			}
			else if (tbUdp.IsChecked == true)
			{
				CheckNullOrEmpty(tbRemoteEp.Text, string.Format(Application.Current.FindResourceSafe<string>("Dict_String_Template_CanNot_Empty"), Application.Current.FindResourceSafe<string>("Local_Create_Remote_Ep")));
				CheckInt32(tbRemotePort.Text, string.Format(Application.Current.FindResourceSafe<string>("Dict_String_Template_Out_Of_Range_Integer"), Application.Current.FindResourceSafe<string>("Local_Create_Remote_Port").Trim(':'), "1-65535"), 1, 65535);
				CheckInt32(tbLocalPort.Text, string.Format(Application.Current.FindResourceSafe<string>("Dict_String_Template_Out_Of_Range_Integer"), Application.Current.FindResourceSafe<string>("Local_Create_Local_Port").Trim(':'), "1-65535"), 1, 65535);
			}
			else
			{
				throw new Exception(Application.Current.FindResourceSafe<string>("Local_Create_Not_Select_Protocol"));
			}
		}
	}
}
