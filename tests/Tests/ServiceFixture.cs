/*
 * Builds the single service container of the test process and starts its gRPC server on a free
 * loopback port. The static constructor runs once, the first time any test touches Service. It
 * clears old database files, registers the service's parts and the inline dispatcher, builds the
 * container, then writes the port and language and starts the managers in order. ShutdownLast
 * orders the test collections so the one that stops this container runs after all the others.
 */
using Autofac;
using Common.Abstractions;
using Common.AutoUpdate;
using Common.Configurations;
using Common.DependencyInjection;
using Common.DevicesIO.DependencyInjection;
using Grpc.Core;
using ServiceCore;
using ServiceCore.Abstractions;
using ServiceCore.Configurations;
using ServiceCore.DependencyInjection;
using ServiceCore.Rpc;
using ServiceCore.Socket.SocketAsyncEventArgsManager;
using ServiceCore.Utils;
using ServiceCore.VsPortIO;
using System;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.ShutdownLast", "Tests")]

namespace Tests
{
    /// <summary>
    /// The service's container, built in GlobalHelper.Default's host with the service's own
    /// registrations as LanrabexTownCrier makes them, a test-only inline dispatcher in place of
    /// the WPF one, and its gRPC server started on a free loopback port in LAN mode.
    /// </summary>
    internal static class Service
    {
        /// <summary>
        /// This is the same host GlobalHelper.Default exposes, so code that resolves through
        /// GlobalHelper reaches this container.
        /// </summary>
        public static readonly AutofacContainerHost Host = GlobalHelper.Default.AutofacContainerHost;
        public static readonly Channel Channel;

        static Service()
        {
            // Runs before anything opens the databases, so each test run starts with empty stores.
            new TestEnvOption().ClearData();
            Host.RegisterDefault();
            Host.RegisterEnvConfig<InternalOption>(c => new InternalOption());
            Host.RegisterSerilogWrapperConfiger();
            Host.RegisterServiceDefault();
            Host.RegisterPubSubEvent();
            Host.RegisterGrpc();
            Host.RegisterDBStoreage();
            Host.RegisterVsportIO(c => new SAEAManagerOption() { DefaultSAEACount = 1000 }, c => new HandlerContextPoolOption() { DefaultContextCount = 1000 });
            Host.RegisterTransaction();
            Host.RegisterUserManagement();
            Host.RegisterDeviceManagement();
            Host.RegisterMQTTManagement((c, o) => { o.AppNameForAppTag = "LANRABEX_SERVICE"; });
            Host.RegisterLiteDBImOrExManager();
            Host.Register(b =>
            {
                b.RegisterType<UpdateManager>().SingleInstance();
                b.RegisterType<UpdateServiceAPI>();
                b.RegisterType<AutoLoginManager>().SingleInstance();
                b.RegisterType<ModeManager>().As<IModeManager>().SingleInstance();
                b.RegisterType<InlineDispatcher>().As<IDispatcher>().SingleInstance();
            });
            // Resolve only works after Build, so every start-up step below depends on this line.
            Host.Build();

            var port = TestHost.FreePort();
            // The port has to be in rpcport before CommandHub starts, because the channel below
            // dials that same port.
            Host.Resolve<ConfigHelper>().Set("rpcport", new RpcPortConfig { Port = port }).Set("config", new InternalConfig { Lang = "en" });
            Host.Resolve<IModeManager>().ChangeAppMode("lan", false);
            // The three managers are started in this order and blocked on, so the server is
            // listening before the first test uses Channel.
            Host.Resolve<GlobalSettingManager>().Start().GetAwaiter().GetResult();
            Host.Resolve<CommandHub>().Start().GetAwaiter().GetResult();
            Host.Resolve<VsPortManager>().Start().GetAwaiter().GetResult();
            Channel = new Channel("127.0.0.1", port, ChannelCredentials.Insecure);
        }
    }

    /// <summary>
    /// The service shutdown test stops the one container of the process, so it runs last.
    /// </summary>
    public class ShutdownLast : ITestCollectionOrderer
    {
        /// <summary>
        /// OrderBy puts false before true and keeps the original order among equal keys. Only the
        /// "service shutdown" collection moves to the end.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<ITestCollection> testCollections) =>
            testCollections.OrderBy(c => c.DisplayName == "service shutdown");
    }
}
