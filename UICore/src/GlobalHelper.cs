/*
 * A process-wide helper reached through a lazily created singleton. It owns the Autofac container
 * host, registers the services, windows and view models, builds the container, and then loads the
 * JSON configuration files in a fixed order. The config loading inside BuildContainer resolves
 * from the container, so it comes only after Build. It also reports the assembly's informational
 * version and keeps a lock-guarded table of named boolean switches. Callers from any thread use
 * these switches as test-and-set flags, for example to let only one logout run at a time.
 */
using Autofac;
using Autofac.Core;
using Common.Abstractions;
using Common.AutoUpdate;
using Common.AutoUpdate.Configurations;
using Common.Configurations;
using Common.DependencyInjection;
using MahApps.Metro.Theming;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using UICore.Configurations;
using UICore.DependencyInjection;
using UICore.Events;
using UICore.Utils;
using UICore.ViewModels;
using UICore.Views;
using UICore.Wpf;
using UICore.Wpf.Controls.Dialogs;

namespace UICore
{
    using static UICore.ViewModels.LocalCreateViewModel;

    /// <summary>
    /// 全局辅助类
    /// </summary>
    public class GlobalHelper
    {
        #region singlton

        /// <summary>
        /// In its default mode, Lazy&lt;T&gt; creates the instance once even under concurrent first
        /// access, so every caller of Default shares one GlobalHelper and one container host.
        /// </summary>
        private static Lazy<GlobalHelper> lazy = new Lazy<GlobalHelper>(() =>
        {
            return new GlobalHelper();
        });

        private GlobalHelper()
        {
            // The host is created here, but nothing is registered until BuildContainer runs.
            AutofacContainerHost = new AutofacContainerHost();
        }

        public static GlobalHelper Default
        {
            get
            {
                return lazy.Value;
            }
        }

        #endregion

        /// <summary>
        /// AutofacContainerHost
        /// </summary>
        public AutofacContainerHost AutofacContainerHost { get; }

        #region BuildContainer

        /// <summary>
        /// 构建容器
        /// </summary>
        public void BuildContainer()
        {
            this.AutofacContainerHost.Logger.Information("AutofacContainerHost begin register");

            #region 注册 服务
            // Service groups register first, then the window and view model types below. Every
            // registration, including RegisterLocationManagement further down, comes before Build.
            this.AutofacContainerHost.RegisterDefault();
            this.AutofacContainerHost.RegisterSerilogWrapperConfiger();
            // 用户管理
            this.AutofacContainerHost.RegisterUserManagement();
            // 设备管理
            this.AutofacContainerHost.RegisterDeviceManagement();
            // 虚拟串口服务
            this.AutofacContainerHost.RegisterVsPortCloudManagement();
            // ps
            this.AutofacContainerHost.RegisterPubSubEvent();
            // ServiceManager
            this.AutofacContainerHost.RegisterServiceManager();
            // grpc
            this.AutofacContainerHost.RegisterGrpc();
            // 广播
            this.AutofacContainerHost.RegisterBroadcast();
            // UdpSocketManager
            this.AutofacContainerHost.RegisterUdpSocketManager();
            // AutoSP
            this.AutofacContainerHost.RegisterAutoSPManager();
            #endregion 

            // Types added with plain RegisterType get Autofac's default lifetime, a new instance
            // per resolve, so each opened window gets fresh window and view model objects. Only
            // the managers marked SingleInstance are shared.
            this.AutofacContainerHost.Register(containerBuilder =>
            {
                // for mainwindow
                containerBuilder.RegisterType<MainWindow>();
                containerBuilder.RegisterType<LocalCreateWindow>();
                containerBuilder.RegisterType<LocalEditWindow>();
                containerBuilder.RegisterType<LocalInfoWindow>();
                containerBuilder.RegisterType<CloudMainWindow>();
                containerBuilder.RegisterType<LoginWindow>();
                containerBuilder.RegisterType<CloudCreateWindow>();
                containerBuilder.RegisterType<CloudAddDeviceWindow>();
                containerBuilder.RegisterType<CloudAddGroupWindow>();
                containerBuilder.RegisterType<TransGroupInfoWindow>();
                containerBuilder.RegisterType<CloudSerialDeviceTransparentWindow>();
                containerBuilder.RegisterType<CloudSerialDeviceTransparentNewWindow>();
                containerBuilder.RegisterType<CloudInfoWindow>();
                containerBuilder.RegisterType<CloudSerialSelectWindow>();
                containerBuilder.RegisterType<SwitchModeWindow>();
                containerBuilder.RegisterType<SettingWindow>();
                containerBuilder.RegisterType<SettingByLoginWindow>();
                containerBuilder.RegisterType<VersionWindow>();
                containerBuilder.RegisterType<TestWindow>();

                //添加启动页面
                containerBuilder.RegisterType<StartingWindow>();

                containerBuilder.RegisterType<LocalCreateWindow>();
                containerBuilder.RegisterType<AutoSPCreateWindow>();
                //导入导出
                containerBuilder.RegisterType<SPImportExportWindow>();
                //动态分包时间设置
                containerBuilder.RegisterType<SerialPackTimeSettingWindow>();
                //搜索监控窗口
                containerBuilder.RegisterType<DataMonitoringWindow>();

                // viewmodel
                containerBuilder.RegisterType<MainWindowViewModel>();
                containerBuilder.RegisterType<LocalCreateViewModel>();
                containerBuilder.RegisterType<LocalEditViewModel>();
                containerBuilder.RegisterType<LocalInfoViewModel>();
                containerBuilder.RegisterType<CloudMainWindowViewModel>();
                containerBuilder.RegisterType<LoginViewModel>();
                containerBuilder.RegisterType<CloudCreateViewModel>();
                containerBuilder.RegisterType<CloudAddDeviceViewModel>();
                containerBuilder.RegisterType<CloudAddGroupViewModel>();
                containerBuilder.RegisterType<TransGroupInfoViewModel>();
                containerBuilder.RegisterType<CloudSerialDeviceTransparentViewModel>();
                containerBuilder.RegisterType<CloudSerialDeviceTransparentNewViewModel>();
                containerBuilder.RegisterType<CloudInfoViewModel>();
                containerBuilder.RegisterType<CloudSerialSelectViewModel>();
                containerBuilder.RegisterType<EmptyViewModel>();
                containerBuilder.RegisterType<SettingWindowViewModel>();
                containerBuilder.RegisterType<StartingViewForWindowModel>();
                containerBuilder.RegisterType<SettingByLoginWindowViewModel>();
                containerBuilder.RegisterType<VersionWindowViewModel>();
                //添加启动页面vm
                containerBuilder.RegisterType<StartingViewModel>();
                //搜索监控窗口vm
                containerBuilder.RegisterType<DataMonitoringWindowViewModel>();
                //自动分包
                containerBuilder.RegisterType<AutoCreateViewModel>();
                containerBuilder.RegisterType<SPImOrExViewModel>();

                // 进度弹窗
                containerBuilder.RegisterType<ProgressDialog>();

                // rpc升级
                containerBuilder.RegisterType<RpcUpdateManager>().SingleInstance();
                // 升级管理
                containerBuilder.RegisterType<UpdateManager>().SingleInstance();
                // 升级api
                containerBuilder.RegisterType<UpdateServiceAPI>();

                // rpc自动登陆
                containerBuilder.RegisterType<RpcAutoLoginManager>().SingleInstance();
                // RpcModeManager is exposed only as IRpcModeManager, the type CloudMainWindow asks
                // for, and is shared as one instance.
                containerBuilder.RegisterType<RpcModeManager>().As<IRpcModeManager>().SingleInstance();

                //liteDB导入导出
                containerBuilder.RegisterType<RPCLiteDBImOrExManager>().As<ILiteDBImOrExManager>().SingleInstance();
            });

            this.AutofacContainerHost.RegisterLocationManagement();
            // Build ends registration; the Resolve calls that follow need the built container.
            this.AutofacContainerHost.Build();

            // 初始化配置
            this.AutofacContainerHost.Resolve<ConfigHelper>()
                .AddJsonFileConfig<InternalConfig>("config", "config.json");
            // Each call adds one JSON file under a key. config.json is the only file added without
            // the trailing true argument that the other files pass.
            this.AutofacContainerHost.Resolve<ConfigHelper>()
                .AddJsonFileConfig<CustomConfig>("custom", "custom.json", true);
            this.AutofacContainerHost.Resolve<ConfigHelper>()
                .AddJsonFileConfig<LoginConfig>("login", "login.json", true);
            // Path.Combine yields a relative path that climbs one folder, for example
            // ..\vcomservice\Config\rpcport.json on Windows. The rpcport, update and proxy files
            // therefore come from a vcomservice folder one level up, not from the same folder as
            // the other files.
            this.AutofacContainerHost.Resolve<ConfigHelper>()
                .AddJsonFileConfig<RpcPortConfig>("rpcport", Path.Combine("..", "vcomservice", "Config", "rpcport.json"), true);
            this.AutofacContainerHost.Resolve<ConfigHelper>()
                .AddJsonFileConfig<Common.AutoUpdate.Configurations.UpdateConfig>("update", Path.Combine("..", "vcomservice", "Config", "update.json"), true);
            this.AutofacContainerHost.Resolve<ConfigHelper>()
                .AddJsonFileConfig<ProxyConfig>("proxy", Path.Combine("..", "vcomservice", "Config", "proxy.json"), true);
            // 加载升级模块，提前加载是为了修改rpc配置后，rpcManager初始化时使用的是最新的rpc配置
            this.AutofacContainerHost.Resolve<UpdateManager>();

            // The remaining files load after UpdateManager is resolved. Only the rpcport, update
            // and proxy configs need to be present before it.
            this.AutofacContainerHost.Resolve<ConfigHelper>()
                .AddJsonFileConfig<SearchConfig>("search", "search.json", true);

            this.AutofacContainerHost.Resolve<ConfigHelper>()
                .AddJsonFileConfig<M0ParamsConfig>("m0params", "m0params.json", true);

            this.AutofacContainerHost.Resolve<ConfigHelper>()
                .AddJsonFileConfig<M4ParamsConfig>("m4params", "m4params.json", true);

            this.AutofacContainerHost.Resolve<ConfigHelper>()
                .AddJsonFileConfig<UICore.Configurations.WIFIParamsConfig>("wifiparams", "wifiparams.json", true);

            this.AutofacContainerHost.Logger.Information("AutofacContainerHost load app logger");
        }

        #endregion

        /// <summary>
        /// 获取版本
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentVersion()
        {
            // Reads AssemblyInformationalVersionAttribute from the UICore assembly.
            // GetCustomAttribute returns null when the attribute is absent, and then this member
            // access throws, so the method depends on that attribute being present.
            return typeof(GlobalHelper).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
        }

        #region Switches
        /// <summary>
        /// 用于菜单项闪烁
        /// </summary>
        public static List<bool> lisSerialSelect = new List<bool>();

        /// <summary>
        /// One lock guards every read and write of switches, so the check and update in
        /// SetSwitchCore and CloseSwitchCore happen as a single step across threads.
        /// </summary>
        private object switchesLock = new object();

        /// <summary>
        /// 开关集合
        /// </summary>
        private IDictionary<string, bool> switches = new Dictionary<string, bool>();

        /// <summary>
        /// 检验开关
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        public bool CheckSwitch(params string[] names)
        {
            // The Debug log line is written after the locked check returns, outside the lock.
            var res = this.CheckSwitchCore(names);
            this.AutofacContainerHost.Logger.Debug($"CheckSwitch {String.Join(",", names)} {res}");
            return res;
        }

        /// <summary>
        /// 设置开关
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool SetSwitch(string name)
        {
            var res = this.SetSwitchCore(name);
            this.AutofacContainerHost.Logger.Debug($"SetSwitch {name} {res}");
            return res;
        }

        /// <summary>
        /// 关闭开关
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CloseSwitch(string name)
        {
            var res = this.CloseSwitchCore(name);
            this.AutofacContainerHost.Logger.Debug($"CloseSwitch {name} {res}");
            return res;
        }

        #region Switch_Core

        /// <summary>
        /// 检验开关
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        private bool CheckSwitchCore(params string[] names)
        {
            lock (this.switchesLock)
            {
                // The result starts false, so an empty names array returns false.
                bool res = false;
                // A name counts as on only if it is present and true, and || stops the lookups
                // after the first switch found on. For example, with Logout_Flag on,
                // CheckSwitch("A", "Logout_Flag") returns true.
                foreach (var name in names) res = res || this.switches.TryGetValue(name, out var v) && v;
                return res;
            }
        }

        /// <summary>
        /// 设置开关
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool SetSwitchCore(string name)
        {
            lock (this.switchesLock)
            {
                // An absent or false switch is turned on and reports true; a switch that is
                // already on reports false and stays on. For example, SetSwitch("X") on a new name
                // returns true, a second SetSwitch("X") returns false, and after CloseSwitch("X")
                // it returns true again.
                if (this.switches.TryGetValue(name, out var v))
                {
                    if (v)
                    {
                        return false;
                    }
                    else
                    {
                        this.switches[name] = true;
                        return true;
                    }
                }
                else
                {
                    // The first use of a name adds it already on, so switch names need no prior
                    // registration.
                    this.switches.Add(name, true);
                    return true;
                }
            }

        }

        /// <summary>
        /// 关闭开关
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool CloseSwitchCore(string name)
        {
            lock (this.switchesLock)
            {
                // Reports true when a present switch goes from on to off, and false when it was
                // already off. A name that was never set also returns true and is not added to the
                // dictionary.
                if (this.switches.TryGetValue(name, out var v))
                {
                    if (v)
                    {
                        this.switches[name] = false;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }

        }

        #endregion

        #endregion
    }
}
