/*
 * Builds an IO chain whose header is a VirtualPortHandler created from the given port and channel
 * parameters. Extra handlers are appended at the tail in the order they are added. AddHandler and
 * ClearHandler share an Interlocked state flag, so a second call made while one is running throws
 * instead of waiting. Start and Stop act from the header, including the port; the ExcludePort
 * variants act from the first added handler and leave the port alone.
 */
using Common.Abstractions;
using Common.Rpc.Grpc.Device;
using Prism.Events;
using ServiceCore.Abstractions;
using ServiceCore.DataStoreage;
using ServiceCore.Utils;
using ServiceCore.VsPortIO.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceCore.VsPortIO
{
    internal class StandardIoChannel
    {
        private readonly ISimpleLogger logger;
        private readonly HandlerContextPool hcPool;

        private int state;

        private int handlerCount;

        private IHandler header;
        private IHandler tail;

        private List<IHandler> handlers;

        public StandardIoChannel(VsPortCreator vsPortCreator, VsPortParams vsPortParams, ChannelParams globalChannelParams, ISimpleLogger logger, HandlerContextPool hcPool, IoChannelStatusManager ioChannelStatusManager, IEventAggregator eventAggregator, IDispatcher dispatcher)
        {
            if (vsPortCreator == null)
            {
                throw new ArgumentNullException("vsPortCreator");
            }
            this.handlers = new List<IHandler>();
            this.logger = logger ?? throw new ArgumentNullException("logger");
            this.hcPool = hcPool ?? throw new ArgumentNullException("hcPool");

            this.header = new VirtualPortHandler(vsPortCreator, vsPortParams, globalChannelParams, logger, eventAggregator, hcPool, ioChannelStatusManager, dispatcher);
            // With no handlers yet, header and tail are the same object, so the first AddHandler
            // links directly after the port handler.
            this.tail = this.header;
        }

        /// <summary>
        /// Used only by Copy; it skips the null checks and leaves state and handlerCount at 0.
        /// </summary>
        private StandardIoChannel(IHandler header,IHandler tail, ISimpleLogger logger, HandlerContextPool hcPool, List<IHandler> handlers)
        {
            this.header = header;
            this.tail = tail;
            this.logger = logger;
            this.hcPool = hcPool;
            this.handlers = handlers;
        }

        private VirtualPortHandler InternalHeader => (VirtualPortHandler)this.header;

        public void AddHandler(IHandler handler)
        {
            if (Interlocked.Exchange(ref state, 1) == 0)
            {
                try
                {
                    this.handlers.Add(handler);

                    // Example: adding A and then B gives header -> A -> B with tail B, and the
                    // list keeps the same order for the ExcludePort methods.
                    this.tail.AddNext(handler);
                    this.tail = handler;

                    this.handlerCount++;
                }
                finally
                {
                    Interlocked.Exchange(ref state, 0);
                }
            }
            else
            {
                throw new InvalidOperationException("IO channel is adding handler.");
            }
        }

        public void ClearHandler()
        {
            if (Interlocked.Exchange(ref state, 1) == 0)
            {
                try
                {
                    // The list, tail and count are reset and the header lets go of the old
                    // handlers, so what the port reads goes nowhere until AddHandler links anew.
                    this.header.AddNext(null);
                    this.handlers.Clear();
                    this.tail = this.header;
                    this.handlerCount = 0;
                }
                finally
                {
                    Interlocked.Exchange(ref state, 0);
                }
            }
            else
            {
                throw new InvalidOperationException("IO channel is adding handler.");
            }
        }

        public async Task Start()
        {
            var context = new StartContext(new StartParams(this.InternalHeader.ComPort));
            await this.header.Start(context);
            // Errors the handlers recorded in the context are thrown together as one
            // AggregateException once the start call returns.
            context.ThrowIfError();
        }

        public async Task StartExcludePort()
        {
            var first = this.handlers.FirstOrDefault();
            if (first != null)
            {
                var context = new StartContext(new StartParams(this.InternalHeader.ComPort));
                await first.Start(context);
                context.ThrowIfError();
            }
        }

        public void RebuildHandlersLink()
        {
            var first = this.handlers.FirstOrDefault();
            // Relinks the header to the first listed handler; with an empty list, the header's
            // next link is left unchanged.
            if (first != null)
            {
                this.header.AddNext(first);
            }
        }

        public Task Stop()
        {
            return this.header.Stop();
        }

        public Task StopExcludePort()
        {
            var first = this.handlers.FirstOrDefault();
            if (first != null)
            {
                return first.Stop();
            }
            return Task.CompletedTask;
        }

        public StandardIoChannel Copy()
        {
            // The handler list is copied, but header and tail are the same objects, so AddHandler
            // on either copy links onto the shared tail handler.
            return new StandardIoChannel(this.header, this.tail, this.logger, this.hcPool, this.handlers.ToList());
        }

        internal void ChangeGlobalChannelParams(ChannelParams globalParams)
        {
            // Only the header receives the new parameters.
            this.header.ChangeGlobalChannelParams(globalParams);
        }
    }
}
