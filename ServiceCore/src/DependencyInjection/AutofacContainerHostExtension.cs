using Autofac;
using Autofac.Features.AttributeFilters;
using Common.Abstractions;
using Common.CloudAPIs;
using Common.DependencyInjection;
using Prism.Events;
using ServiceCore.Abstractions;
using ServiceCore.Authorization;
using ServiceCore.DataStoreage;
using ServiceCore.Logging;
using ServiceCore.Rpc;
using ServiceCore.Socket.SocketAsyncEventArgsManager;
using ServiceCore.Threading;
using ServiceCore.Utils;
using ServiceCore.VsPortIO;
using System;

namespace ServiceCore.DependencyInjection
{
    /// <summary>
    /// The service's registrations, in the order LanrabexTownCrier makes them.
    /// </summary>
    public static class AutofacContainerHostExtension
    {
        private static System.Reflection.ConstructorInfo[] AllConstructors(Type type) => type.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

        public static AutofacContainerHost RegisterSerilogWrapperConfiger(this AutofacContainerHost host)
        {
            host.Register(b => b.RegisterType<SerilogWrapperConfiger>().As<ISerilogWrapperConfiger>().SingleInstance());
            return host;
        }

        /// <summary>
        /// The STA dispatcher of the virtual ports, the byte counters and the port states.
        /// </summary>
        public static AutofacContainerHost RegisterServiceDefault(this AutofacContainerHost host)
        {
            host.Register(b =>
            {
                b.RegisterType<Dispatcher>().As<IDispatcher>().SingleInstance();
                b.RegisterType<BytesCounterManager>().SingleInstance();
                b.RegisterType<IoChannelStatusManager>().SingleInstance();
            });
            return host;
        }

        public static AutofacContainerHost RegisterPubSubEvent(this AutofacContainerHost host)
        {
            host.Register(b => b.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance());
            return host;
        }

        /// <summary>
        /// The gRPC server and the services it hosts.
        /// </summary>
        public static AutofacContainerHost RegisterGrpc(this AutofacContainerHost host)
        {
            host.Register(b =>
            {
                b.RegisterType<CommandHub>().SingleInstance();
                b.RegisterType<InvokeCommandExecutor>().SingleInstance();
                b.RegisterType<OperationService>().SingleInstance();
                b.RegisterType<LanDeviceCommandService>().SingleInstance();
                b.RegisterType<CloudDeviceCommandService>().SingleInstance();
                b.RegisterType<EventStreamService>().SingleInstance();
                b.RegisterType<StatusService>().SingleInstance();
                b.RegisterType<UserCommandService>().SingleInstance();
            });
            return host;
        }

        public static AutofacContainerHost RegisterDBStoreage(this AutofacContainerHost host)
        {
            host.Register(b =>
            {
                b.RegisterType<GlobalLiteDbStoreage>().Keyed<IDBStoreage>("global").SingleInstance();
                b.RegisterType<LiteDbStoreage>().Keyed<IDBStoreage>("local").SingleInstance();
                b.RegisterType<CloudLiteDbStoreage>().Keyed<IDBStoreage>("cloud").SingleInstance();
                b.RegisterType<GlobalSettingManager>().WithAttributeFiltering().SingleInstance();
            });
            return host;
        }

        public static AutofacContainerHost RegisterVsportIO(this AutofacContainerHost host, Func<IComponentContext, SAEAManagerOption> saeaOption, Func<IComponentContext, HandlerContextPoolOption> contextOption)
        {
            host.Register(b =>
            {
                b.Register(saeaOption).SingleInstance();
                b.Register(contextOption).SingleInstance();
                b.RegisterType<SAEAManager>().SingleInstance();
                b.RegisterType<HandlerContextPool>().SingleInstance();
                // Their constructors take the service's internal parts, so they are not public.
                b.RegisterType<VsPortManager>().FindConstructorsWith(AllConstructors).WithAttributeFiltering().SingleInstance();
                b.RegisterType<VsPortCloudManager>().FindConstructorsWith(AllConstructors).WithAttributeFiltering().SingleInstance();
            });
            return host;
        }

        /// <summary>
        /// Nothing that the service resolves comes from here.
        /// </summary>
        public static AutofacContainerHost RegisterTransaction(this AutofacContainerHost host)
        {
            return host;
        }

        public static AutofacContainerHost RegisterUserManagement(this AutofacContainerHost host)
        {
            host.Register(b =>
            {
                b.RegisterType<UserManager>().As<IUserManager>().SingleInstance();
                b.RegisterType<CertAPI>().SingleInstance();
                b.RegisterType<CCLoginAPI>().SingleInstance();
                b.RegisterType<LoginHelper>().SingleInstance();
                b.RegisterType<LoginHelper2>().SingleInstance();
            });
            return host;
        }

        public static AutofacContainerHost RegisterLiteDBImOrExManager(this AutofacContainerHost host)
        {
            host.Register(b => b.RegisterType<LiteDBImOrExManager>().As<ILiteDBImOrExManager>().SingleInstance());
            return host;
        }
    }
}
