/*
 * Code-behind for a dialog that builds a VsPortChannelRequest from the form and sends it through
 * the LAN device command client. On confirm, a progress dialog runs Verify on the UI thread and
 * then the request-building delegate, which reads every control through App.Current.Invoke. The
 * checked TCP server, TCP client or UDP option decides which parameter message is packed into the
 * request. Error messages from the dialog go into txtError, and a true task result closes the
 * window with DialogResult true.
 */
using Common.Abstractions;
using Common.Rpc.Grpc.Device;
using Google.Protobuf.WellKnownTypes;
using UICore.Rpc;
using UICore.Wpf;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace UICore.Views
{
    /// <summary>
    /// LocalCreateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LocalCreateWindow : MahApps.Metro.Controls.MetroWindow
    {
        private readonly RpcClientManager rpcClientManager;
        private readonly ISimpleLogger logger;

        public LocalCreateWindow(RpcClientManager rpcClientManager, ISimpleLogger logger)
        {
            InitializeComponent();
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Starts with no error shown; the exception handler in btnConfirm_Click writes
            // messages here later.
            this.txtError.Text = string.Empty;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            App.Current.ShowNotMainProgressDialogTask(
                async () =>
                {
                    // An empty remark falls back to the HintAssist hint text of the remark box.
                    var vsportChannelRequst = new VsPortChannelRequest()
                    {
                        VsPortName = App.Current.Invoke(() => this.cmbSerial.Text),
                        Remark = App.Current.Invoke(() => string.IsNullOrEmpty(this.tbRemark.Text) ? (string)this.tbRemark.GetValue(MaterialDesignThemes.Wpf.HintAssist.HintProperty) : this.tbRemark.Text)
                    };

                    // The options are checked in this order, so the TCP server branch wins if
                    // several were checked; with none checked nothing is sent.
                    if (App.Current.Invoke(() => this.tbTcpServer.IsChecked) == true)
                    {
                        // int.Parse throws on non-numeric text; Verify checks the port text
                        // against 1 and 65535 before this runs.
                        var tcpChannelParam = new TcpServer2VsPortChannelRequest()
                        {
                            BindPort = int.Parse(App.Current.Invoke(() => this.tbLocalPort.Text)),
                            KeepAlive = KeepAliveType.Enable
                        };
                        // Key 0 holds the single socket parameter, and Any.Pack wraps the typed
                        // message so the receiver can unpack it by type.
                        vsportChannelRequst.SocketParams.Add(0, new VsPortChannelParams() { Type = TerminalType.TcpServer, Param = Any.Pack(tcpChannelParam) });
                    }
                    else if (App.Current.Invoke(() => this.tbTcpClient.IsChecked) == true)
                    {
                        var tcpChannelParam = new TcpClient2VsPortChannelRequest()
                        {
                            RemoteHost = App.Current.Invoke(() => this.tbRemoteEp.Text),
                            RemotePort = int.Parse(App.Current.Invoke(() => this.tbRemotePort.Text)),
                            KeepAlive = KeepAliveType.Enable
                        };
                        vsportChannelRequst.SocketParams.Add(0, new VsPortChannelParams() { Type = TerminalType.TcpClient, Param = Any.Pack(tcpChannelParam) });
                    }
                    else if (App.Current.Invoke(() => this.tbUdp.IsChecked) == true)
                    {
                        // UDP needs both a local bind port and a remote endpoint, and unlike the
                        // TCP branches it sets no KeepAlive.
                        var udpServer2VsPortChannelRequest = new UdpServer2VsPortChannelRequest()
                        {
                            BindPort = int.Parse(App.Current.Invoke(() => this.tbLocalPort.Text)),
                            RemoteHost = App.Current.Invoke(() => this.tbRemoteEp.Text),
                            RemotePort = int.Parse(App.Current.Invoke(() => this.tbRemotePort.Text)),
                        };
                        vsportChannelRequst.SocketParams.Add(0, new VsPortChannelParams() { Type = TerminalType.UdpServer, Param = Any.Pack(udpServer2VsPortChannelRequest) });
                    }
                    else
                    {
                        // Reached only if no option is checked, which Verify already rejects by
                        // throwing.
                        return;
                    }

                    await this.rpcClientManager.GetLanDeviceCommandClient().AddVsPortChannelAsync(vsportChannelRequst).Ok();
                },
                this,
                verification: () =>
                {
                    // Verify reports bad input by throwing, so this delegate returns true whenever
                    // it returns normally.
                    App.Current.Invoke(() => this.Verify());

                    return Task.FromResult(true);
                },
                title: "CreateRootDialog",
                cancellationToken: null,
                exceptionhandling: (ex, msg) =>
                {
                    // Failures are shown in txtError, and the window stays open unless the task
                    // result is true.
                    App.Current.Invoke(() => this.txtError.Text = msg);
                }
            ).ContinueWith(t =>
            {
                // The continuation runs after the task completes, so reading Result does not
                // block; DialogResult and Close are marshalled to the UI thread.
                if (t.Result)
                {
                    App.Current.Invoke(() =>
                    {
                        this.DialogResult = true;
                        this.Close();
                    });
                }
            });
        }

        private void cmbSerial_DropDownOpened(object sender, EventArgs e)
        {
            // Reloads the list each time the drop-down opens; the typed text is not passed to
            // GetComs here.
            this.cmbSerial.ItemsSource = Common.Utils.SerialPortExtensions.GetComs();
        }

        /// <summary>
        /// Reads the controls directly, so it must run on the UI thread. It throws on the first
        /// failed check, with a message built from localized resource templates.
        /// </summary>
        private void Verify()
        {
            // Trim(':') drops the colon from the label resource before it is placed into the
            // template.
            Common.Exceptions.ThrowHelper.CheckNullOrEmpty(this.cmbSerial.Text, string.Format(App.Current.FindResourceSafe<string>("Dict_String_Template_CanNot_Empty"), App.Current.FindResourceSafe<string>("Local_Create_Port").Trim(':')));

            if (this.tbTcpServer.IsChecked == true)
            {
                Common.Exceptions.ThrowHelper.CheckInt32(this.tbLocalPort.Text, string.Format(App.Current.FindResourceSafe<string>("Dict_String_Template_Out_Of_Range_Integer"), App.Current.FindResourceSafe<string>("Local_Create_Local_Port").Trim(':'), "1-65535"), 1, 65535);
            }
            else if (this.tbTcpClient.IsChecked == true)
            {
                Common.Exceptions.ThrowHelper.CheckNullOrEmpty(this.tbRemoteEp.Text, string.Format(App.Current.FindResourceSafe<string>("Dict_String_Template_CanNot_Empty"), App.Current.FindResourceSafe<string>("Local_Create_Remote_Ep")));
                Common.Exceptions.ThrowHelper.CheckInt32(this.tbRemotePort.Text, string.Format(App.Current.FindResourceSafe<string>("Dict_String_Template_Out_Of_Range_Integer"), App.Current.FindResourceSafe<string>("Local_Create_Remote_Port").Trim(':'), "1-65535"), 1, 65535);
            }
            else if (this.tbUdp.IsChecked == true)
            {
                // UDP checks the remote host, the remote port, then the local port, the same
                // fields the request builder parses.
                Common.Exceptions.ThrowHelper.CheckNullOrEmpty(this.tbRemoteEp.Text, string.Format(App.Current.FindResourceSafe<string>("Dict_String_Template_CanNot_Empty"), App.Current.FindResourceSafe<string>("Local_Create_Remote_Ep")));
                Common.Exceptions.ThrowHelper.CheckInt32(this.tbRemotePort.Text, string.Format(App.Current.FindResourceSafe<string>("Dict_String_Template_Out_Of_Range_Integer"), App.Current.FindResourceSafe<string>("Local_Create_Remote_Port").Trim(':'), "1-65535"), 1, 65535);
                Common.Exceptions.ThrowHelper.CheckInt32(this.tbLocalPort.Text, string.Format(App.Current.FindResourceSafe<string>("Dict_String_Template_Out_Of_Range_Integer"), App.Current.FindResourceSafe<string>("Local_Create_Local_Port").Trim(':'), "1-65535"), 1, 65535);
            }
            else
            {
                // Having no protocol checked is treated as a validation error.
                throw new Exception(App.Current.FindResourceSafe<string>("Local_Create_Not_Select_Protocol"));
            }
        }
    }
}
