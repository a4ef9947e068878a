/*
 * Wraps one Autofac ContainerBuilder and the container built from it. Callers queue registrations
 * with Register and instance handlers with RegisterResolvedHandler, then call Build once. After
 * that, Resolve and ResolveNamed read from the container, and StopAsync disposes it. Each
 * component registered on the builder gets an activation step that passes every newly made
 * instance to the resolved handlers.
 */
using Autofac;
using Autofac.Core;
using Autofac.Core.Resolving.Pipeline;
using Common.Abstractions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.DependencyInjection
{
    /// <summary>
    /// The program's one container: registrations are queued until Build, and StopAsync disposes
    /// the container with every disposable instance it made.
    /// </summary>
    public class AutofacContainerHost
    {
        private readonly ContainerBuilder builder = new ContainerBuilder();
        private readonly List<Action<IComponentContext, object>> resolvedHandlers = new List<Action<IComponentContext, object>>();
        private readonly Action<AutofacContainerHost> onBuilt;
        private IContainer container;
        private ILogger logger = new LoggerConfiguration().WriteTo.Console(outputTemplate: GlobalConstant.SERILOG_TEMPLATE).CreateLogger();

        public AutofacContainerHost() : this(null)
        {
        }

        public AutofacContainerHost(Action<AutofacContainerHost> onBuilt)
        {
            this.onBuilt = onBuilt;
            // Each registration gets a middleware at the end of its activation phase as it is
            // added. The middleware calls next first, so handlers see the finished instance. The
            // handler list is read at activation time, so handlers added after Build still run.
            builder.ComponentRegistryBuilder.Registered += (s, e) => e.ComponentRegistration.PipelineBuilding += (s2, pipeline) =>
                pipeline.Use(PipelinePhase.Activation, MiddlewareInsertionMode.EndOfPhase, (context, next) =>
                {
                    next(context);
                    foreach (var handler in resolvedHandlers)
                    {
                        handler(context, context.Instance);
                    }
                });
        }

        /// <summary>
        /// A console logger until Build, then the program's own logger.
        /// </summary>
        public ILogger Logger => logger;

        public void Register(Action<ContainerBuilder> register) => register(builder);

        public void RegisterResolvedHandler(Action<IComponentContext, object> handler) => resolvedHandlers.Add(handler);

        public void Build()
        {
            container = builder.Build();
            // The resolved logger is discarded, and Log.Logger is read only afterwards. Whatever
            // the ISimpleLogger's construction sets as the static logger therefore becomes Logger.
            if (container.IsRegistered<ISimpleLogger>())
            {
                container.Resolve<ISimpleLogger>();
                logger = Log.Logger;
            }
            onBuilt?.Invoke(this);
        }

        public T Resolve<T>() => container.Resolve<T>();

        public T Resolve<T>(params Parameter[] parameters) => container.Resolve<T>(parameters);

        public T ResolveNamed<T>(string name) => container.ResolveNamed<T>(name);

        public async Task StopAsync()
        {
            // Does nothing when Build was never called.
            if (container != null)
            {
                await container.DisposeAsync();
            }
        }
    }
}
