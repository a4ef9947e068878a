/*
 * Base for the handlers of a channel, linked both ways: AddNext sets next and makes this handler
 * the next one's prev. Start, Stop and global params run each handler's hook and then pass on
 * forward. ExecNext goes forward and ExecPrev goes backward. The handler at the end of either
 * direction returns the context to hcPool. A hook that throws returns the context at once and
 * rethrows, so no further handler sees it. Subclasses supply only the hooks.
 */
using Common.Abstractions;
using ServiceCore.DataStoreage;
using System;
using System.Threading.Tasks;

namespace ServiceCore.VsPortIO.Handlers
{
    /// <summary>
    /// A link of the doubly linked chain. Start, Stop and global params go down the chain; a
    /// context that reaches an end of the chain goes back to the pool.
    /// </summary>
    internal abstract class BaseHandler : IHandler
    {
        protected readonly ISimpleLogger logger;
        protected readonly HandlerContextPool hcPool;
        protected readonly string log_group;

        private IHandler next;
        private IHandler prev;

        protected BaseHandler(ISimpleLogger logger, HandlerContextPool hcPool)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.hcPool = hcPool ?? throw new ArgumentNullException(nameof(hcPool));
            // Log lines carry the runtime subclass name, not BaseHandler.
            this.log_group = GetType().Name;
        }

        public void AddNext(IHandler next)
        {
            this.next = next;
            // A null next ends the chain here.
            next?.SetPrev(this);
        }

        public void SetPrev(IHandler prev) => this.prev = prev;

        /// <summary>
        /// A failing handler is recorded in the context, and the handlers after it still start.
        /// </summary>
        public async Task Start(StartContext context)
        {
            try
            {
                await OnStarted(context);
            }
            catch (Exception ex)
            {
                logger.Error("start handler failed", ex, log_group);
                // Start errors are collected in the context for the caller to inspect.
                context.AddException(ex);
            }
            if (next != null)
            {
                await next.Start(context);
            }
        }

        public async Task Stop()
        {
            try
            {
                await OnStopped();
            }
            catch (Exception ex)
            {
                // Stop errors are only logged, so every later handler is still stopped.
                logger.Error("stop handler failed", ex, log_group);
            }
            if (next != null)
            {
                await next.Stop();
            }
        }

        public void ChangeGlobalChannelParams(ChannelParams globalParams)
        {
            OnChangeGlobalChannelParams(globalParams);
            // An exception from the hook is not caught, so the handlers after this one keep their
            // old params.
            next?.ChangeGlobalChannelParams(globalParams);
        }

        public async Task ExecNext(NextHandlerContext context)
        {
            try
            {
                await OnExecNext(context);
            }
            catch
            {
                // Each context is returned exactly once: here on failure or by the last handler.
                // After passing it on, this handler no longer touches it.
                hcPool.ReturnNextContext(context);
                throw;
            }
            if (next != null)
            {
                await next.ExecNext(context);
            }
            else
            {
                hcPool.ReturnNextContext(context);
            }
        }

        public async Task ExecPrev(PrevHandlerContext context)
        {
            try
            {
                await OnExecPrev(context);
            }
            catch
            {
                hcPool.ReturnPrevContext(context);
                throw;
            }
            if (prev != null)
            {
                await prev.ExecPrev(context);
            }
            else
            {
                hcPool.ReturnPrevContext(context);
            }
        }

        protected abstract Task OnStarted(StartContext context);

        protected abstract Task OnStopped();

        protected abstract Task OnExecNext(NextHandlerContext context);

        protected abstract Task OnExecPrev(PrevHandlerContext context);

        protected virtual void OnChangeGlobalChannelParams(ChannelParams globalParams)
        {
        }
    }
}
