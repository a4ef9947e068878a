/*
 * Drives a diagnostic window that controls a background service, sends test RPC commands,
 * bulk-creates virtual serial port channels and runs broadcast device discovery. Button handlers
 * pass their work to one of the two CallAsync overloads, which show a busy overlay, run the work
 * on the thread pool and report failures through the logger and a message box. Service status
 * changes, RPC-client status changes and service events arrive from Prism's event aggregator on
 * background threads and are pushed to the status indicators through Application.Current.Invoke.
 * Every RPC call builds its token from one window-lifetime CancellationTokenSource, which is
 * cancelled when the window closes. Discovery results from all search phases are merged by device
 * Id into one list guarded by a lock.
 */
using Autofac;
using Common;
using Common.Abstractions;
using Common.Configurations;
using Common.Events;
using Common.Rpc.Grpc;
using Common.Rpc.Grpc.Command;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using Common.Utils;
using Google.Protobuf.WellKnownTypes;
using MahApps.Metro.Controls;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using UICore.Abstractions;
using UICore.AutoSP.Devices;
using UICore.AutoSP.Helper;
using UICore.Configurations;
using UICore.Events;
using UICore.Rpc;
using UICore.Utils;
using UICore.Views;
using UICore.Wpf;

namespace UICore
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : MetroWindow
    {
        /// <summary>
        /// Group tag attached to every error this window writes to the logger.
        /// </summary>
        private const string LOG_GROUP = @"TestWindow";

        private readonly ServiceManager serviceManager;
        private readonly RpcClientManager rpcClientManager;
        private readonly ISimpleLogger logger;
        private readonly IBroadcastManager broadcastManager;
        private readonly IUdpSocketDeviceManager udpSocketDeviceManager;
        private readonly ConfigHelper configHelper;
        /// <summary>
        /// Prism events resolved once in the constructor; the subscriptions made there route their
        /// messages to the handlers near the end of the class.
        /// </summary>
        private readonly ServiceStatusChangeEvent statusChangeEvent;
        private readonly ServiceEvent serviceEvent;
        /// <summary>
        /// Window-lifetime cancellation source. Every RPC call below builds its token from it, and
        /// Window_Closing cancels it. Inside the search handler a local variable named cts hides
        /// this field.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Keeps a second search click from starting while a search runs. It is set and cleared
        /// inside the background task of btnSerchDevice_Click.
        /// </summary>
        private bool isSearching;

        /// <summary>
        /// Devices found by every search phase, merged by Id. Nothing in this class clears it, so
        /// it keeps growing across searches. Touch it only while holding LocalDevicesLocker.
        /// </summary>
        List<DiscoveredDevice> SearchedDevices = new List<DiscoveredDevice>();

        /// <summary>
        /// Lock object for SearchedDevices. It is needed because AddSearchedDevice runs each merge
        /// on its own thread-pool task.
        /// </summary>
        private object LocalDevicesLocker = new object();

        /// <summary>
        /// Fallback search target strings, used when the "search" JSON config is missing or lacks
        /// the matching value. The M0 and M4 defaults are identical, so with no config the search
        /// handler takes its single combined path.
        /// </summary>
        private const string DEFAULT_M0_SEARCH = @"WWW.DEVICEHOST.EXAMPLE:48899";
        private const string DEFAULT_M4_SEARCH = @"WWW.DEVICEHOST.EXAMPLE:48899";
        private const string DEFAULT_WIFI_SEARCH = @"www.devicehost.example:48899";
        private const string DEFAULT_M0_NET_SEARCH = @"FF 01 01 02:1500";

        /// <summary>
        /// Takes its collaborators from the container and throws ArgumentNullException for any null
        /// one. eventAggregator is only read here, not stored, and it is checked before
        /// InitializeComponent; the other arguments are checked after the XAML has loaded. The
        /// status indicators are not set here; Window_Loaded sets them.
        /// </summary>
        public TestWindow(ServiceManager serviceManager,
                          RpcClientManager rpcClientManager,
                          ConfigHelper configHelper,
                          IEventAggregator eventAggregator,
                          IBroadcastManager broadcastManager,
                          IUdpSocketDeviceManager udpSocketDeviceManager,
                          ISimpleLogger logger)
        {
            if (eventAggregator == null)
                throw new ArgumentNullException(nameof(eventAggregator));   

            this.InitializeComponent();
            this.serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.broadcastManager = broadcastManager ?? throw new ArgumentNullException(nameof(broadcastManager));
            this.udpSocketDeviceManager = udpSocketDeviceManager ?? throw new ArgumentNullException(nameof(udpSocketDeviceManager));
            this.statusChangeEvent = eventAggregator.GetEvent<ServiceStatusChangeEvent>();
            this.serviceEvent = eventAggregator.GetEvent<ServiceEvent>();
            this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
            this.cts = new CancellationTokenSource();
            // Both status handlers subscribe to the same event, and their filters on StatusType
            // split service changes from RPC-client changes. All three subscriptions use
            // BackgroundThread delivery, so the handlers must hand UI work to the UI thread. They
            // pass keepSubscriberReferenceAlive false, so the event holds only weak references and
            // does not keep this window alive.
            this.statusChangeEvent.Subscribe(OnServiceStatusChanged, ThreadOption.BackgroundThread, false, e => e.StatusType == StatusType.Service);
            this.statusChangeEvent.Subscribe(OnRpcClientStatusChanged, ThreadOption.BackgroundThread, false, e => e.StatusType == StatusType.RpcClient);
            this.serviceEvent.Subscribe(OnServiceEvent, ThreadOption.BackgroundThread, false);

            this.isSearching = false;
        }

        /// <summary>
        /// Sets both indicators from a one-time read of the current state; later changes arrive
        /// only through OnServiceStatusChanged and OnRpcClientStatusChanged. Only Running paints
        /// the service indicator green. Every other listed status is OrangeRed, and an unlisted
        /// value falls to Black.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var serviceStatus = serviceManager.Status;
            var netStatus = rpcClientManager.Available;
            this.sbiService.Fill = serviceStatus switch
            {
                ServiceStatus.NotInstalled => new SolidColorBrush(Colors.OrangeRed),
                ServiceStatus.Stopped => new SolidColorBrush(Colors.OrangeRed),
                ServiceStatus.StartPending => new SolidColorBrush(Colors.OrangeRed),
                ServiceStatus.StopPending => new SolidColorBrush(Colors.OrangeRed),
                ServiceStatus.Running => new SolidColorBrush(Colors.LightGreen),
                ServiceStatus.ContinuePending => new SolidColorBrush(Colors.OrangeRed),
                ServiceStatus.PausePending => new SolidColorBrush(Colors.OrangeRed),
                ServiceStatus.Paused => new SolidColorBrush(Colors.OrangeRed),
                _ => new SolidColorBrush(Colors.Black),
            };
            this.sbiRpc.Fill = netStatus ? new SolidColorBrush(Colors.LightGreen) : new SolidColorBrush(Colors.OrangeRed);
        }

        /// <summary>
        /// Cancels the window-lifetime source that every RPC token in this class is built from. The
        /// search phases use their own 10-second sources, which are not tied to it.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            cts.Cancel();
        }

        /// <summary>
        /// Each service-control button runs its ServiceManager call through the Action overload of
        /// CallAsync. The call therefore runs off the UI thread while the busy overlay is shown,
        /// and a thrown exception is logged and shown in a message box.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(() =>
            {
                serviceManager.Start();
            });
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(() =>
            {
                serviceManager.Stop();
            });
        }

        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(() =>
            {
                serviceManager.Restart();
            });
        }

        private void btnUninstall_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(() =>
            {
                serviceManager.Uninstall();
            });
        }

        /// <summary>
        /// Sends two commands in order: "simple" with the default token, then "delay" with a token
        /// built with 15 seconds. Because the lambda is async, overload resolution picks
        /// CallAsync(Func&lt;Task&gt;), so a failure in either await reaches that method's catch.
        /// The second command is sent only after the first completes.
        /// </summary>
        private void btnInvoke_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(async () =>
            {
                await rpcClientManager.GetClient().InvokeAsync(new CommandRequest
                {
                    Name = "simple",
                }, cts.Token.CreateDelayToken()).UnWrap();
                await rpcClientManager.GetClient().InvokeAsync(new CommandRequest
                {
                    Name = "delay",
                }, cts.Token.CreateDelayToken(TimeSpan.FromSeconds(15))).Ok();
            });
        }

        /// <summary>
        /// Sends the "shutdown" command over the RPC client; any failure is reported by CallAsync.
        /// </summary>
        private void btnShutDown_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(async () =>
            {
                await rpcClientManager.GetClient().InvokeAsync(new CommandRequest
                {
                    Name = "shutdown",
                }, cts.Token.CreateDelayToken()).Ok();
            });
        }

        /// <summary>
        /// Creates virtual port COM400, bound to a TCP server on port 22222 with keep-alive.
        /// SocketParams is keyed by slot, and this request fills only slot 0. The TCP settings
        /// travel packed in a protobuf Any, and Type states which message Param holds.
        /// </summary>
        private void btnAddTcpServer_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(async () =>
            {
                var tcpServerParams = new TcpServer2VsPortChannelRequest()
                {
                    BindPort = 22222,
                    KeepAlive = KeepAliveType.Enable,
                };

                var request = new VsPortChannelRequest()
                {
                    VsPortName = "COM400",
                    Remark = "COM400-TCP SERVER"
                };
                request.SocketParams.Add(0, new VsPortChannelParams
                {
                    Type = TerminalType.TcpServer,
                    Param = Any.Pack(tcpServerParams),
                });

                await rpcClientManager.GetLanDeviceCommandClient().AddVsPortChannelAsync(request, cts.Token.CreateDelayToken()).Ok();
            });
        }

        /// <summary>
        /// Creates virtual port COM301, whose slot 0 is a TCP client dialing port 22223 on the
        /// local host.
        /// </summary>
        private void btnAddTcpClient_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(async () =>
            {
                var tcpClientParams = new TcpClient2VsPortChannelRequest()
                {
                    RemoteHost = "127.0.0.1",
                    RemotePort = 22223,
                };

                var request = new VsPortChannelRequest()
                {
                    VsPortName = "COM301",
                    Remark = "COM400-TCP CLIENT"
                };
                request.SocketParams.Add(0, new VsPortChannelParams
                {
                    Type = TerminalType.TcpClient,
                    Param = Any.Pack(tcpClientParams),
                });

                await rpcClientManager.GetLanDeviceCommandClient().AddVsPortChannelAsync(request, cts.Token.CreateDelayToken()).Ok();
            });
        }

        /// <summary>
        /// Creates TCP-server channels for COM700 to COM998 (Range(700, 299)), skipping names
        /// already returned by SerialPort.GetPortNames. The third lambda parameter i is the index
        /// within the filtered sequence, not the COM number, so BindPort is 20000 plus that index.
        /// For example, if COM700 already exists, COM701 gets index 0 and port 20000. At most two
        /// requests run at once, and each Wait blocks its worker until that RPC finishes.
        /// </summary>
        private void btnAdd255TcpServer_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(() =>
            {
                var ports = System.IO.Ports.SerialPort.GetPortNames();
                Parallel.ForEach(Enumerable.Range(700, 299).Select(i => $"COM{i}").Where(i => !ports.Contains(i)), new ParallelOptions { MaxDegreeOfParallelism = 2 }, (c, s, i) =>
                {
                    // Each item catches and logs its own failure. One rejected port therefore does
                    // not stop the loop and does not reach the CallAsync message box.
                    try
                    {
                        var tcpServerParams = new TcpServer2VsPortChannelRequest()
                        {
                            BindPort = 20000 + (int)i,
                            KeepAlive = KeepAliveType.Enable,
                        };

                        var request = new VsPortChannelRequest()
                        {
                            VsPortName = c,
                            Remark = c + "-TCP SERVER"
                        };
                        request.SocketParams.Add(0, new VsPortChannelParams
                        {
                            Type = TerminalType.TcpServer,
                            Param = Any.Pack(tcpServerParams),
                        });

                        rpcClientManager.GetLanDeviceCommandClient().AddVsPortChannelAsync(request, cts.Token.CreateDelayToken()).Ok().Wait();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("btnAdd255TcpServer_Click failed.", ex, LOG_GROUP);
                    }
                });
            });
        }

        /// <summary>
        /// Creates TCP-client channels for COM401 to COM699. All of them dial local port 22222, the
        /// port that btnAddTcpServer_Click binds for COM400. Existing port names are skipped as in
        /// the server loop.
        /// </summary>
        private void btnAdd255TcpClient_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(() =>
            {
                var ports = System.IO.Ports.SerialPort.GetPortNames();
                Parallel.ForEach(Enumerable.Range(401, 299).Select(i => $"COM{i}").Where(i => !ports.Contains(i)), new ParallelOptions { MaxDegreeOfParallelism = 2 }, (c, s, i) =>
                {
                    try
                    {
                        var tcpClientParams = new TcpClient2VsPortChannelRequest()
                        {
                            RemoteHost = "127.0.0.1",
                            RemotePort = 22222,
                        };

                        var request = new VsPortChannelRequest()
                        {
                            VsPortName = c,
                            Remark = c + "-TCP CLIENT"
                        };
                        request.SocketParams.Add(0, new VsPortChannelParams
                        {
                            Type = TerminalType.TcpClient,
                            Param = Any.Pack(tcpClientParams),
                        });

                        rpcClientManager.GetLanDeviceCommandClient().AddVsPortChannelAsync(request, cts.Token.CreateDelayToken()).Ok().Wait();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("btnAdd255TcpClient_Click failed.", ex, LOG_GROUP);
                    }
                });
            });
        }

        /// <summary>
        /// Creates UDP channels for COM1000 to COM1298, each sending to local port 1. BindPort
        /// starts at 20300 and follows the filtered index, so when no names are skipped the ports
        /// run from 20300 to 20598.
        /// </summary>
        private void btnAdd255UdpServer_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(() =>
            {
                var ports = System.IO.Ports.SerialPort.GetPortNames();
                Parallel.ForEach(Enumerable.Range(1000, 299).Select(i => $"COM{i}").Where(i => !ports.Contains(i)), new ParallelOptions { MaxDegreeOfParallelism = 2 }, (c, s, i) =>
                {
                    try
                    {
                        var udpServerParams = new UdpServer2VsPortChannelRequest()
                        {
                            BindPort = 20300 + (int)i,
                            RemoteHost = "127.0.0.1",
                            RemotePort = 1,
                        };

                        var request = new VsPortChannelRequest()
                        {
                            VsPortName = c,
                            Remark = c + "-UDP"
                        };
                        request.SocketParams.Add(0, new VsPortChannelParams
                        {
                            Type = TerminalType.UdpServer,
                            Param = Any.Pack(udpServerParams),
                        });

                        rpcClientManager.GetLanDeviceCommandClient().AddVsPortChannelAsync(request, cts.Token.CreateDelayToken()).Ok().Wait();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("btnAdd255UdpServer_Click failed.", ex, LOG_GROUP);
                    }
                });
            });
        }

        /// <summary>
        /// Fifty-name version for COM100 to COM149. Bind ports follow the filtered index from
        /// 20000, so they span at most 20000 to 20049.
        /// </summary>
        private void btnAdd50TcpServer_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(() =>
            {
                var ports = System.IO.Ports.SerialPort.GetPortNames();
                Parallel.ForEach(Enumerable.Range(100, 50).Select(i => $"COM{i}").Where(i => !ports.Contains(i)), new ParallelOptions { MaxDegreeOfParallelism = 2 }, (c, s, i) =>
                {
                    try
                    {
                        var tcpServerParams = new TcpServer2VsPortChannelRequest()
                        {
                            BindPort = 20000 + (int)i,
                            KeepAlive = KeepAliveType.Enable,
                        };

                        var request = new VsPortChannelRequest()
                        {
                            VsPortName = c,
                            Remark = c + "-TCP SERVER"
                        };
                        request.SocketParams.Add(0, new VsPortChannelParams
                        {
                            Type = TerminalType.TcpServer,
                            Param = Any.Pack(tcpServerParams),
                        });

                        rpcClientManager.GetLanDeviceCommandClient().AddVsPortChannelAsync(request, cts.Token.CreateDelayToken()).Ok().Wait();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("btnAdd255TcpServer_Click failed.", ex, LOG_GROUP);
                    }
                });
            });
        }

        /// <summary>
        /// Creates TCP clients for COM100 to COM149. All of them dial local port 20000, the first
        /// port the TCP-server loops bind.
        /// </summary>
        private void btnAdd50TcpClient_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(() =>
            {
                var ports = System.IO.Ports.SerialPort.GetPortNames();
                Parallel.ForEach(Enumerable.Range(100, 50).Select(i => $"COM{i}").Where(i => !ports.Contains(i)), new ParallelOptions { MaxDegreeOfParallelism = 2 }, (c, s, i) =>
                {
                    try
                    {
                        var tcpClientParams = new TcpClient2VsPortChannelRequest()
                        {
                            RemoteHost = "127.0.0.1",
                            RemotePort = 20000,
                        };

                        var request = new VsPortChannelRequest()
                        {
                            VsPortName = c,
                            Remark = c + "-TCP CLIENT"
                        };
                        request.SocketParams.Add(0, new VsPortChannelParams
                        {
                            Type = TerminalType.TcpClient,
                            Param = Any.Pack(tcpClientParams),
                        });

                        rpcClientManager.GetLanDeviceCommandClient().AddVsPortChannelAsync(request, cts.Token.CreateDelayToken()).Ok().Wait();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("btnAdd255TcpClient_Click failed.", ex, LOG_GROUP);
                    }
                });
            });
        }

        /// <summary>
        /// UDP version over COM100 to COM149. Unlike the larger UDP loop, its bind ports start at
        /// 20000, the same numbers the fifty-name TCP-server loop uses.
        /// </summary>
        private void btnAdd50UdpServer_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(() =>
            {
                var ports = System.IO.Ports.SerialPort.GetPortNames();
                Parallel.ForEach(Enumerable.Range(100, 50).Select(i => $"COM{i}").Where(i => !ports.Contains(i)), new ParallelOptions { MaxDegreeOfParallelism = 2 }, (c, s, i) =>
                {
                    try
                    {
                        var udpServerParams = new UdpServer2VsPortChannelRequest()
                        {
                            BindPort = 20000 + (int)i,
                            RemoteHost = "127.0.0.1",
                            RemotePort = 1,
                        };

                        var request = new VsPortChannelRequest()
                        {
                            VsPortName = c,
                            Remark = c + "-UDP"
                        };
                        request.SocketParams.Add(0, new VsPortChannelParams
                        {
                            Type = TerminalType.UdpServer,
                            Param = Any.Pack(udpServerParams),
                        });

                        rpcClientManager.GetLanDeviceCommandClient().AddVsPortChannelAsync(request, cts.Token.CreateDelayToken()).Ok().Wait();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("btnAdd255UdpServer_Click failed.", ex, LOG_GROUP);
                    }
                });
            });
        }

        /// <summary>
        /// Creates channels for COM100 to COM149 through GetCloudDeviceCommandClient instead of the
        /// LAN client, with an MQTT client in slot 0 and Index set to 0.
        /// </summary>
        private void btnAdd50Mqtt_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(() =>
            {
                var ports = System.IO.Ports.SerialPort.GetPortNames();
                Parallel.ForEach(Enumerable.Range(100, 50).Select(i => $"COM{i}").Where(i => !ports.Contains(i)), new ParallelOptions { MaxDegreeOfParallelism = 2 }, (c, s, i) =>
                {
                    try
                    {
                        // The serial number is a fixed digit prefix followed by the filtered index
                        // plus one, formatted as two digits: index 0 ends in "01" and index 9 in
                        // "10". The same string serves as Remark and as the MQTT Sn.
                        var sn = $"000369550000000000{i + 1:D2}";
                        var request = new VsPortChannelRequest()
                        {
                            VsPortName = c,
                            Remark = sn,
                            Index = 0,
                        };
                        request.SocketParams.Add(0, new VsPortChannelParams
                        {
                            Type = TerminalType.MqttClient,
                            Param = Any.Pack(new MqttClient2VsPortChannelRequest
                            {
                                Sn = sn,
                                RemoteType = RemoteType.UnSerialDevice,
                            }),
                        });

                        rpcClientManager.GetCloudDeviceCommandClient().AddVsPortChannelAsync(request, cts.Token.CreateDelayToken()).Ok().Wait();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("btnAdd255UdpServer_Click failed.", ex, LOG_GROUP);
                    }
                });
            });
        }

        /// <summary>
        /// Opens MainWindow with its view model through the OpenNewWindow helper; nothing here
        /// closes this window.
        /// </summary>
        private void btnOpenMain_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.OpenNewWindow<MainWindow, ViewModels.MainWindowViewModel>();
        }

        /// <summary>
        /// Runs discovery in three phases that all use one local port, awaiting each phase before
        /// starting the next. Each found device is passed to AddSearchedDevice.
        /// </summary>
        private void btnSerchDevice_Click(object sender, RoutedEventArgs e)
        {
            CallAsync(async () =>
            {
                // isSearching is read and set inside the background task, so a click during a
                // search returns at once. The flag is cleared only after the last phase.
                if (isSearching) { return; }

                isSearching = true;

                // This local source hides the field cts, so each phase times out after 10 seconds
                // whether or not the window closes. The Register callback is attached only to this
                // first source, so only phase one's cancellation is written to the debug output.
                var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                var ct = cts.Token;
                ct.Register(() =>
                {
                    System.Diagnostics.Debug.WriteLine("Discovery stopped. cause: cancellded");
                });

                // The local port is chosen once by GetFirstAvailablePort(5000) and reused by every
                // phase.
                var LocalPort = IPAndPortHelper.GetFirstAvailablePort(5000);
                // Phase one is the M0 network search, passed type code 1.
                await broadcastManager.StartSearch(cts.Token, AddSearchedDevice, 1, GetM0Netsearch(), LocalPort);

                // Phase two gets a new 10-second source. When the M0 and M4 targets differ, both
                // of its searches share this one source and its time limit.
                cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                // When the M0 and M4 targets match, as they do when both come from the defaults, a
                // single search with code 0 covers both. Otherwise the two run in turn with codes
                // 1 and 2. Each getter call reads the config again.
                if (GetM0search() == GetM4search())
                {
                    await broadcastManager.StartSearch(cts.Token, AddSearchedDevice, 0, GetM0search(), LocalPort);
                }
                else
                {
                    await broadcastManager.StartSearch(cts.Token, AddSearchedDevice, 1, GetM0search(), LocalPort);
                    await broadcastManager.StartSearch(cts.Token, AddSearchedDevice, 2, GetM4search(), LocalPort);
                }



                // Phase three is the WIFI search, with its own 10-second source and code 3.
                cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                await broadcastManager.StartSearch(cts.Token, AddSearchedDevice, 3, GetWIFIsearch(), LocalPort);

                isSearching = false;
            });
        }
        /// <summary>
        /// Each getter reads the "search" JSON config fresh and blocks on .Result. A null config or
        /// a null property falls back to the matching default constant. The getters are called only
        /// from the search's background task, so the wait does not hold the UI thread.
        /// </summary>
        private string GetM0Netsearch()
        {
            return configHelper.GetJsonFileConfigAsync<SearchConfig>("search").Result?.M0Netsearch ?? DEFAULT_M0_NET_SEARCH;
        }

        private string GetM4search()
        {
            return configHelper.GetJsonFileConfigAsync<SearchConfig>("search").Result?.M4search ?? DEFAULT_M4_SEARCH;
        }
        private string GetM0search()
        {
            return configHelper.GetJsonFileConfigAsync<SearchConfig>("search").Result?.M0search ?? DEFAULT_M0_SEARCH;
        }

        private string GetWIFIsearch()
        {
            return configHelper.GetJsonFileConfigAsync<SearchConfig>("search").Result?.WIFIsearch ?? DEFAULT_WIFI_SEARCH;
        }
        /// <summary>
        /// Merge callback for discovery. It updates or appends under LocalDevicesLocker on a
        /// thread-pool task, and the returned task completes once the merge is done. A device
        /// already listed by Id keeps its stored object and takes the new IP, Name and Ver.
        /// </summary>
        private Task AddSearchedDevice(DiscoveredDevice device)
        {
            return Task.Run(() =>
            {
                lock (LocalDevicesLocker)
                {
                    var oldDevice = SearchedDevices.Find(tx => tx.Id == device.Id);
                    if (oldDevice != null)
                    {
                        oldDevice.IP = device.IP;
                        oldDevice.Name = device.Name;
                        oldDevice.Ver = device.Ver;
                        // Once a stored device has DeviceFlag 1, later reports never change it;
                        // any other stored flag is overwritten. For example, stored 1 with
                        // reported 2 stays 1, while stored 2 with reported 3 becomes 3.
                        if (oldDevice.DeviceFlag != 1)
                        {
                            oldDevice.DeviceFlag = device.DeviceFlag;
                        }
                        return;
                    }

                    // A new Id is appended as the passed object itself, so later merges change
                    // that same instance.
                    SearchedDevices.Add(device);
                }
            });
        }

        private void btnM0CreateSP_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnM4CreateSP_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnWIFICreateSP_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens LoginWindow with its view model the same way btnOpenMain_Click opens MainWindow.
        /// </summary>
        private void btnOpenLogin_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.OpenNewWindow<LoginWindow, ViewModels.LoginViewModel>();
        }

        /// <summary>
        /// Arrives on a background thread because of its subscription, so the brush is set through
        /// Application.Current.Invoke. e.Status is cast to ServiceStatus and mapped with the same
        /// colours as Window_Loaded, green only for Running.
        /// </summary>
        private void OnServiceStatusChanged(ServiceStatusChangeEventArgs e)
        {
            Application.Current.Invoke(() =>
            {
                this.sbiService.Fill = (ServiceStatus)e.Status switch
                {
                    ServiceStatus.NotInstalled => new SolidColorBrush(Colors.OrangeRed),
                    ServiceStatus.Stopped => new SolidColorBrush(Colors.OrangeRed),
                    ServiceStatus.StartPending => new SolidColorBrush(Colors.OrangeRed),
                    ServiceStatus.StopPending => new SolidColorBrush(Colors.OrangeRed),
                    ServiceStatus.Running => new SolidColorBrush(Colors.LightGreen),
                    ServiceStatus.ContinuePending => new SolidColorBrush(Colors.OrangeRed),
                    ServiceStatus.PausePending => new SolidColorBrush(Colors.OrangeRed),
                    ServiceStatus.Paused => new SolidColorBrush(Colors.OrangeRed),
                    _ => new SolidColorBrush(Colors.Black),
                };
            });
        }

        /// <summary>
        /// Receives only RpcClient status changes. Status is converted to bool: true paints green,
        /// false paints OrangeRed.
        /// </summary>
        private void OnRpcClientStatusChanged(ServiceStatusChangeEventArgs e)
        {
            Application.Current.Invoke(() =>
            {
                this.sbiRpc.Fill = Convert.ToBoolean(e.Status) ? new SolidColorBrush(Colors.LightGreen) : new SolidColorBrush(Colors.OrangeRed);
            });
        }

        /// <summary>
        /// Only EventTypes.Test is handled; every other event type is ignored.
        /// </summary>
        private void OnServiceEvent(ServiceEventArgs e)
        {
            switch (e.EventType)
            {
                case EventTypes.Test:
                    // The payload is unpacked on the background thread before the UI call.
                    // Any.Unpack throws if OriginalData holds a different message type, and that
                    // exception leaves this handler.
                    TestOriginalData data = e.OriginalData.Unpack<TestOriginalData>();
                    Application.Current.Invoke(() =>
                    {
                        this.serviceEventStatus.Text = data.Count.ToString();
                    });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the busy overlay, runs the action on the thread pool and hides the overlay in
        /// finally, even after a failure. ConfigureAwait(true) resumes on the UI thread, which the
        /// MessageBox and the Visibility changes need. Callers do not await the returned task, so
        /// exceptions are logged and shown here instead. Overlapping calls all toggle the same
        /// overlay, so the first call to finish hides it while the others still run.
        /// </summary>
        private async Task CallAsync(Action action)
        {
            try
            {
                this.processingBorder.Visibility = Visibility.Visible;
                await Task.Run(action).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                logger.Error("CallAsync error", ex, LOG_GROUP);
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.processingBorder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// C# picks this overload for async lambdas. Awaiting the returned task means an exception
        /// thrown after the lambda's first await is still caught here. An async lambda bound to
        /// Action would be async void, and such an exception would not reach this catch.
        /// </summary>
        private async Task CallAsync(Func<Task> action)
        {
            try
            {
                this.processingBorder.Visibility = Visibility.Visible;
                await Task.Run(async () => await action()).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                logger.Error("CallAsync error", ex, LOG_GROUP);
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.processingBorder.Visibility = Visibility.Collapsed;
            }
        }
    }
}
