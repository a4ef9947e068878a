/*
 * Hosts the service's six gRPC services on one Grpc.Core server. The constructor binds the service
 * implementations once, Start reads the host and port from the rpcport JSON config and starts
 * listening, and Dispose kills the server.
 */
using Common.Abstractions;
using Common.Configurations;
using Common.Rpc.Grpc.Command;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using Grpc.Core;
using System;
using System.Threading.Tasks;

namespace ServiceCore.Rpc
{
    /// <summary>
    /// The service's gRPC server on the host and port of rpcport.json; it shuts down with the
    /// container.
    /// </summary>
    internal class CommandHub : IDisposable
    {
        private readonly ISimpleLogger logger;
        private readonly ConfigHelper configHelper;
        private readonly ServerServiceDefinition[] services;
        private Server server;

        public CommandHub(ISimpleLogger logger, ConfigHelper configHelper, OperationService operation, LanDeviceCommandService lanDeviceCommand, CloudDeviceCommandService cloudDeviceCommand, UserCommandService userCommand, EventStreamService eventStream, StatusService status)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
            services = new[]
            {
                Operation.BindService(operation),
                LanDeviceCommand.BindService(lanDeviceCommand),
                CloudDeviceCommand.BindService(cloudDeviceCommand),
                Common.Rpc.Grpc.User.UserCommand.BindService(userCommand),
                EventStream.BindService(eventStream),
                Common.Rpc.Grpc.Status.ServiceStatus.BindService(status)
            };
        }

        public async Task Start()
        {
            // A missing config falls back to RpcPortConfig's defaults instead of failing start-up.
            var config = await configHelper.GetJsonFileConfigAsync<RpcPortConfig>("rpcport") ?? new RpcPortConfig();
            // The server is created here, not in the constructor, so nothing listens until Start
            // runs, and a Dispose before Start does nothing.
            server = new Server();
            foreach (var service in services)
            {
                server.Services.Add(service);
            }
            server.Ports.Add(new ServerPort(config.Host, config.Port, ServerCredentials.Insecure));
            server.Start();
            logger.Information($"rpc listening on {config.Host}:{config.Port}", nameof(CommandHub));
        }

        public void Dispose()
        {
            // KillAsync cancels calls still in flight, such as open event streams, and Wait blocks
            // until shutdown completes; clearing the field makes a second Dispose do nothing.
            server?.KillAsync().Wait();
            server = null;
        }
    }
}
