/*
 * Drives the service's lifecycle over the global Autofac container host. The constructor registers
 * every module and builds the container, Init adds config files and resolves the components, Start
 * launches them, and Stop shuts the host down once. Calls must come in that order, since Start and
 * its failure path use fields that only InitComponents sets. Which port managers start depends on
 * the mode read from a cache file during Init: LAN mode starts only the virtual-port manager, and
 * cloud mode starts it and the cloud manager.
 */
using Autofac;
using Autofac.Core;
using Common.Abstractions;
using Common.Configurations;
using Common.DependencyInjection;
using Common.DevicesIO.Configurations;
using Common.DevicesIO.DependencyInjection;
using Common.Rpc.Grpc.Status;
using Common.Utils;
using ServiceCore.Configurations;
using ServiceCore.DependencyInjection;
using ServiceCore.Rpc;
using ServiceCore.Socket.SocketAsyncEventArgsManager;
using ServiceCore.Utils;
using ServiceCore.VsPortIO;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceCore
{
    public class LanrabexTownCrier
    {
        /// <summary>
        /// Set by the first constructor and never cleared here, so a second construction in the
        /// same process throws, even after Stop.
        /// </summary>
        private static LanrabexTownCrier self;
        private GlobalSettingManager globalSettingManager;
        private CommandHub commandHub;
        private VsPortManager vsPortManager;
        private VsPortCloudManager vsPortCloudManager;

        private IModeManager modeManager;

        /// <summary>
        /// Stays 0 until the first Stop; Interlocked.Exchange sets it to 1, so only one Stop call
        /// does the shutdown.
        /// </summary>
        private int closeFlag;

        private AutoLoginManager autoLoginManager;

        public LanrabexTownCrier()
        {
            if (self != null)
            {
                throw new Exception("Already create a LanrabexTownCrier");
            }

            self = this;

            this.BuildContainer();
        }

        internal static LanrabexTownCrier Self => self;


        /// <summary>
        /// Runs after the constructor has built the container and before Start. The rpc, urls, mqtt
        /// and (optional) proxy configs are added before any component is resolved. Failure is logged and returned
        /// as false.
        /// </summary>
        public bool Init()
        {
            ConfigHelper configHelper = GlobalHelper.Default.AutofacContainerHost.Resolve<ConfigHelper>();
            configHelper.AddJsonFileConfig<RpcPortConfig>("rpcport", "rpcport.json");
            configHelper.AddJsonFileConfig<UrlsConfig>("urls", "urls.json");
            configHelper.AddJsonFileConfig<MqttConfig>("mqtt", "mqtt.json");
            configHelper.AddJsonFileConfig<ProxyConfig>("proxy", "proxy.json", true);
            try
            {
                this.InitComponents();
                return true;
            }
            catch (Exception ex)
            {
                GlobalHelper.Default.AutofacContainerHost.Logger.Fatal(ex, "Init components failed!");
                return false;
            }
        }

        public async Task<bool> Start(string[] args)
        {
            try
            {
                await this.StartComponent();
                return true;
            }
            catch (Exception ex)
            {
                GlobalHelper.Default.AutofacContainerHost.Logger.Fatal(ex, "Start commandHub failed!");
                // When the start failure carries one of the two password-error messages, auto
                // login is switched off before returning false; other failures are only logged.
                if (ex.Message == "密码错误" | ex.Message == "Password is error")
                {
                    await this.autoLoginManager.ChangeAutoLogin(false);
                }
                return false;
            }
        }

        public async Task<bool> Stop()
        {
            // Later or concurrent calls find the flag already at 1 and return true at once without
            // stopping anything again.
            if(Interlocked.Exchange(ref this.closeFlag, 1) != 0)
            {
                return true;
            }
            try
            {
                // The host is stopped before the dispatcher is disposed; an exception from either
                // is logged, and Stop still reports true.
                await GlobalHelper.Default.AutofacContainerHost.StopAsync();
                GlobalHelper.Default.Dispatcher.Dispose();
            }
            catch (Exception ex)
            {
                GlobalHelper.Default.AutofacContainerHost.Logger.Fatal(ex, "Stop commandHub failed!");
            }
            return true;
        }

        private void BuildContainer()
        {
            GlobalHelper.Default.AutofacContainerHost.Logger.Information("BuildContainer");
            //默认的注册
            GlobalHelper.Default.AutofacContainerHost.RegisterDefault();
            //环境变量的配置
            GlobalHelper.Default.AutofacContainerHost.RegisterEnvConfig<InternalOption>(c => new InternalOption());
            GlobalHelper.Default.AutofacContainerHost.RegisterSerilogWrapperConfiger();
            GlobalHelper.Default.AutofacContainerHost.RegisterServiceDefault();
            GlobalHelper.Default.AutofacContainerHost.RegisterPubSubEvent();
            GlobalHelper.Default.AutofacContainerHost.RegisterGrpc();
            GlobalHelper.Default.AutofacContainerHost.RegisterDBStoreage();
            // Both pools are sized at 100000; the second count becomes the MaximumRetained of
            // HandlerContextPool's object pools.
            GlobalHelper.Default.AutofacContainerHost.RegisterVsportIO(c => new SAEAManagerOption() { DefaultSAEACount = 100000 }, c => new HandlerContextPoolOption() { DefaultContextCount = 100000 }); 
            GlobalHelper.Default.AutofacContainerHost.RegisterTransaction();
            GlobalHelper.Default.AutofacContainerHost.RegisterUserManagement();
            GlobalHelper.Default.AutofacContainerHost.RegisterDeviceManagement();
            GlobalHelper.Default.AutofacContainerHost.RegisterMQTTManagement((c, o) => { o.AppNameForAppTag = "LANRABEX_SERVICE"; });
            GlobalHelper.Default.AutofacContainerHost.RegisterLiteDBImOrExManager();
            GlobalHelper.Default.AutofacContainerHost.Register(containerBuilder =>
            {
                containerBuilder.RegisterType<UpdateManager>().SingleInstance();
                containerBuilder.RegisterType<Common.AutoUpdate.UpdateServiceAPI>();
                containerBuilder.RegisterType<AutoLoginManager>().SingleInstance();

                containerBuilder.RegisterType<ModeManager>().As<IModeManager>().SingleInstance();
            });
            // All registrations go in before Build; the ConfigHelper and MqttManagerOption
            // resolves below depend on the built container.
            GlobalHelper.Default.AutofacContainerHost.Build();
            //添加应用的配置文件配置
            var helper = GlobalHelper.Default.AutofacContainerHost.Resolve<ConfigHelper>();
            // The app config is a relative path two levels up, in a Config folder; false is passed
            // as the third argument here, unlike the proxy config in Init.
            helper.AddJsonFileConfig<InternalConfig>("config", Path.Combine("..", "..", "Config", "config.json"), false);
            var mqttConfig = GlobalHelper.Default.AutofacContainerHost.Resolve<MqttManagerOption>();
            mqttConfig.Generate();

            GlobalHelper.Default.AutofacContainerHost.Logger.Information("AutofacContainerHost load app logger");
        }

        private void InitComponents()
        {
            // Only the first line of the mode file is used; an empty file logs Fatal and throws,
            // which Init turns into a false result.
            var modes = GlobalHelper.Default.AutofacContainerHost.Resolve<CacheFilesHelper>().ReadAllFileLine("mode");
            if (!modes.Any())
            {
                GlobalHelper.Default.AutofacContainerHost.Logger.Fatal("not selected mode");
                throw new Exception("not selected mode");
            }

            // The mode is applied before the other components are resolved.
            this.modeManager = GlobalHelper.Default.AutofacContainerHost.Resolve<IModeManager>();
            modeManager.ChangeAppMode(modes[0], false);

            this.globalSettingManager = GlobalHelper.Default.AutofacContainerHost.Resolve<GlobalSettingManager>();
            this.commandHub = GlobalHelper.Default.AutofacContainerHost.Resolve<CommandHub>();
            this.vsPortManager = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortManager>();
            this.vsPortCloudManager = GlobalHelper.Default.AutofacContainerHost.Resolve<VsPortCloudManager>();
            this.autoLoginManager = GlobalHelper.Default.AutofacContainerHost.Resolve<AutoLoginManager>();
        }

        private async Task StartComponent()
        {
            // Global channel settings load first, then the command hub starts, then the port
            // managers for the current mode; an exception at any step skips the rest and reaches
            // Start's catch.
            await this.globalSettingManager.Start();
            GlobalHelper.Default.AutofacContainerHost.Logger.Information("Start commandHub");
            await this.commandHub.Start();
            // If neither LAN mode nor cloud mode is reported, no port manager is started.
            if (this.modeManager.CheckLanMode())
            {
                GlobalHelper.Default.AutofacContainerHost.Logger.Information("Start vsPortManager");
                await this.vsPortManager.Start();
            }
            else if (this.modeManager.CheckCloudMode())
            {
                GlobalHelper.Default.AutofacContainerHost.Logger.Information("Start vsPortManager");
                await this.vsPortManager.Start();
                GlobalHelper.Default.AutofacContainerHost.Logger.Information("Start vsPortCloudManager");
                await this.vsPortCloudManager.Start();
            }
            // The result is discarded; resolving here creates the single UpdateManager instance
            // once the other components are running.
            GlobalHelper.Default.AutofacContainerHost.Resolve<UpdateManager>();
        }
    }
}
