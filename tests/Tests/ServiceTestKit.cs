using Common.Abstractions;
using Common.DependencyInjection;
using Common.Events;
using Prism.Events;
using ServiceCore.Abstractions;
using ServiceCore.Configurations;
using ServiceCore.Socket.SocketAsyncEventArgsManager;
using ServiceCore.VsPortIO;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// The service's parts that a channel needs, made as the service makes them, and a way to
    /// watch its service events.
    /// </summary>
    internal class ServiceTestKit
    {
        private static readonly Lazy<ISimpleLogger> sharedLogger = new Lazy<ISimpleLogger>(() =>
        {
            var host = new AutofacContainerHost();
            host.RegisterDefault();
            host.Build();
            return host.Resolve<ISimpleLogger>();
        });

        public readonly ISimpleLogger Logger = sharedLogger.Value;
        public readonly IEventAggregator EventAggregator = new EventAggregator();
        public readonly BlockingCollection<ServiceEventArgs> Events = new BlockingCollection<ServiceEventArgs>();
        public readonly SAEAManager SaeaManager;
        public readonly HandlerContextPool HcPool;
        public readonly IoChannelStatusManager IoStatus;
        public readonly BytesCounterManager Counters;

        public ServiceTestKit()
        {
            EventAggregator.GetEvent<ServiceEvent>().Subscribe(e => Events.Add(e), ThreadOption.PublisherThread, true);
            SaeaManager = new SAEAManager(new SAEAManagerOption(), Logger);
            HcPool = new HandlerContextPool(new HandlerContextPoolOption { DefaultContextCount = 100 }, Logger);
            IoStatus = new IoChannelStatusManager(EventAggregator);
            Counters = new BytesCounterManager(EventAggregator);
        }

        /// <summary>
        /// The next service event of the given type that the filter accepts.
        /// </summary>
        public T Next<T>(int eventType, Func<T, bool> filter = null) where T : Google.Protobuf.IMessage, new()
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            while (true)
            {
                var e = Events.Take(cts.Token);
                if (e.EventType == eventType)
                {
                    var data = e.OriginalData.Unpack<T>();
                    if (filter == null || filter(data))
                    {
                        return data;
                    }
                }
            }
        }

        public static async Task<T> Within<T>(Task<T> task) => await task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Runs the dispatcher's work on the calling thread (test only: the service's own dispatcher
    /// is a WPF one).
    /// </summary>
    internal class InlineDispatcher : IDispatcher
    {
        public void Run() { }
        public void Stop() { }
        public void Dispose() { }
        public void Invoke(Action action) => action();
        public TResult Invoke<TResult>(Func<TResult> func) => func();
        public Task InvokeAsync(Action action) { action(); return Task.CompletedTask; }
        public Task<TResult> InvokeAsync<TResult>(Func<TResult> func) => Task.FromResult(func());
    }

    internal class TestEnvOption : IEnvOption<InternalOption>
    {
        private readonly InternalOption option = new InternalOption();
        public InternalOption Get() => option;

        /// <summary>
        /// Deletes the service's database files (LiteDB keeps a -log.db beside each).
        /// </summary>
        public void ClearData()
        {
            foreach (var db in System.IO.Directory.GetFiles(option.DataBaseDir, "*.db"))
            {
                System.IO.File.Delete(db);
            }
        }
    }
}
