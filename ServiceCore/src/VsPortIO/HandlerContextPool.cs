/*
 * Recycles the context objects passed between IO handlers through two
 * Microsoft.Extensions.ObjectPool pools, each keeping up to DefaultContextCount idle objects. The
 * return methods drop the payload a context carries before putting it back, so a reused context
 * starts without that data. Each get and each return is logged at Verbose.
 */
using Common.Abstractions;
using Microsoft.Extensions.ObjectPool;
using System;

namespace ServiceCore.VsPortIO
{
    internal class HandlerContextPool
    {
        private const string LOG_GROUP = "HandlerContextPool";

        private ObjectPool<PrevHandlerContext> phcPool;
        private ObjectPool<NextHandlerContext> nhcPool;

        private readonly ISimpleLogger logger;

        public HandlerContextPool(HandlerContextPoolOption option, ISimpleLogger logger)
        {
            DefaultObjectPoolProvider objectPoolProvider = new DefaultObjectPoolProvider()
            {
                MaximumRetained = option.DefaultContextCount,
            };
            this.phcPool = objectPoolProvider.Create<PrevHandlerContext>();
            this.nhcPool = objectPoolProvider.Create<NextHandlerContext>();

            this.logger = logger ?? throw new ArgumentNullException("logger");
        }

        public PrevHandlerContext GetPrevContext()
        {
            this.logger.Verbose("GetPrevContext", LOG_GROUP);

            return this.phcPool.Get();
        }

        public void ReturnPrevContext(PrevHandlerContext handler)
        {
            // SocketData must be set when this is called; the Arc is disposed and the field
            // cleared before the context goes back to the pool.
            handler.SocketData.Dispose();
            handler.SocketData = null;
            this.phcPool.Return(handler);

            this.logger.Verbose("ReturnPrevContext", LOG_GROUP);
        }

        public NextHandlerContext GetNextContext()
        {
            this.logger.Verbose("GetNextContext", LOG_GROUP);

            return this.nhcPool.Get();
        }

        public void ReturnNextContext(NextHandlerContext handler)
        {
            // Only VsPortData is cleared; clientHandle keeps the value it had when the context was
            // returned.
            handler.VsPortData = null;
            this.nhcPool.Return(handler);

            this.logger.Verbose("ReturnNextContext", LOG_GROUP);
        }
    }

    public class HandlerContextPoolOption
    {
        /// <summary>
        /// Becomes MaximumRetained; returns beyond that many idle objects are dropped by the pool.
        /// </summary>
        public int DefaultContextCount { get; set; }
    }
}
