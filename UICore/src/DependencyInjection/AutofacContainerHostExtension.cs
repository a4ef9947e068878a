/*
 * Extension methods on AutofacContainerHost, each queuing one registration callback with Register
 * and returning the same host so startup can chain them. Most services are singletons. The
 * RpcClientManager from RegisterGrpc is one shared instance that the RPC API and manager classes
 * take in their constructors, so RegisterGrpc must be part of the chain for those to resolve.
 * Types registered without SingleInstance follow Autofac's default of a new instance per resolve.
 */
using Autofac;
using Common.Abstractions;
using Common.DependencyInjection;
using Prism.Events;
using UICore.Abstractions;
using UICore.AutoSP;
using UICore.Authorization;
using UICore.CloudAPIs;
using UICore.DevicesIO;
using UICore.Location;
using UICore.Wpf.Internals;
using UICore.Rpc;
using UICore.Utils;
using UICore.VsPortIO;
using UICore.Wpf.Abstractions;

namespace UICore.DependencyInjection
{
    internal static class AutofacContainerHostExtension
    {
        public static AutofacContainerHost RegisterSerilogWrapperConfiger(this AutofacContainerHost autofacContainerHost)
        {
            autofacContainerHost.Register(containerBuilder =>
            {
                containerBuilder.RegisterType<SerilogWrapperConfiger>()
                    .As<ISerilogWrapperConfiger>()
                    .SingleInstance();
            });
            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterPubSubEvent(this AutofacContainerHost autofacContainerHost)
        {
            autofacContainerHost.Register(containerBuilder =>
            {
                containerBuilder.RegisterType<EventAggregator>()
                    .As<IEventAggregator>()
                    .SingleInstance();
            });
            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterServiceManager(this AutofacContainerHost autofacContainerHost)
        {
            autofacContainerHost.Register(containerBuilder =>
            {
                // Registered as its own concrete type only, so consumers must depend on
                // ServiceManager itself rather than on an interface.
                containerBuilder.RegisterType<ServiceManager>()
                    .SingleInstance();
            });
            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterGrpc(this AutofacContainerHost autofacContainerHost)
        {
            autofacContainerHost.Register(containerBuilder =>
            {
                // One instance for the process, shared by every class that takes RpcClientManager
                // in its constructor.
                containerBuilder.RegisterType<RpcClientManager>()
                    .SingleInstance();
            });

            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterUserManagement(this AutofacContainerHost autofacContainerHost)
        {
            autofacContainerHost.Register(containerBuilder =>
            {
                // The two login APIs and RpcLoginHelper get a fresh instance per resolve; only
                // RpcUserManager, exposed as IUserManager, is shared.
                containerBuilder.RegisterType<RpcCertAPI>();
                containerBuilder.RegisterType<RpcCCLoginAPI>();
                containerBuilder.RegisterType<RpcLoginHelper>();
                containerBuilder.RegisterType<RpcUserManager>()
                    .As<IUserManager>()
                    .SingleInstance();
            });
            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterDeviceManagement(this AutofacContainerHost autofacContainerHost)
        {
            autofacContainerHost.Register(containerBuilder =>
            {
                // RpcCloudAPI is created per resolve. RpcDeviceManager is exposed only as
                // IRpcDeviceManager, so resolving the concrete class itself fails in Autofac.
                containerBuilder.RegisterType<RpcCloudAPI>();
                containerBuilder.RegisterType<RpcDeviceManager>()
                    .As<IRpcDeviceManager>()
                    .SingleInstance();
            });
            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterVsPortCloudManagement(this AutofacContainerHost autofacContainerHost)
        {
            autofacContainerHost.Register(containerBuilder =>
            {
                containerBuilder.RegisterType<RpcVsPortCloudManager>()
                    .SingleInstance();
            });

            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterLocationManagement(this AutofacContainerHost autofacContainerHost)
        {
            // Every resolved object implementing IChangeLang is handed to the LocationManager,
            // which keeps a weak reference to it so it can be told of later language changes.
            autofacContainerHost.RegisterResolvedHandler((container, service) =>
            {
                if (service is IChangeLang changeLangService)
                {
                    container.Resolve<LocationManager>().AddChangeLocationComponent(changeLangService);
                }
            });

            autofacContainerHost.Register(containerBuilder =>
            {
                // SingleInstance matters here: the handler above and every caller of
                // ChangeLocation must reach the same list of components.
                containerBuilder.RegisterType<LocationManager>().SingleInstance();
            });
            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterBroadcast(this AutofacContainerHost autofacContainerHost)
        {
            // One shared instance, reachable only through IBroadcastManager; the UDP socket and
            // AutoSP managers below follow the same pattern.
            autofacContainerHost.Register(containerBuilder =>
                containerBuilder.RegisterType<BroadcastManager>().As<IBroadcastManager>().SingleInstance());
            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterUdpSocketManager(this AutofacContainerHost autofacContainerHost)
        {
            autofacContainerHost.Register(containerBuilder =>
                containerBuilder.RegisterType<UdpSocketDeviceManager>().As<IUdpSocketDeviceManager>()
                    .SingleInstance());
            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterAutoSPManager(this AutofacContainerHost autofacContainerHost)
        {
            autofacContainerHost.Register(containerBuilder =>
                containerBuilder.RegisterType<AutoSPManager>().As<IAutoSPManager>().SingleInstance());
            return autofacContainerHost;
        }
    }
}
