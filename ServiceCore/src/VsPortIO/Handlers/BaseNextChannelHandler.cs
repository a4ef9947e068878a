/*
 * Forwards queued values, each paired with an optional long, to the next handler in arrival order.
 * Subclasses enqueue with WriteToChannel. A background loop started in OnStarted takes a pooled
 * context for each item, lets PrepareNextContext fill it, and awaits ExecNext before reading the
 * next item. OnStopped completes the queue, so the loop ends once the remaining items are drained.
 */
using System;
using System.Threading.Channels;
using System.Threading.Tasks;
using Common.Abstractions;

namespace ServiceCore.VsPortIO.Handlers
{
    internal abstract class BaseNextChannelHandler<T> : BaseHandler
    {
        private Channel<(T, long?)> nextDataChannel;

        protected BaseNextChannelHandler(ISimpleLogger logger, HandlerContextPool hcPool)
            : base(logger, hcPool)
        {
            // The queue is unbounded, so writes never wait. The SingleWriter flag assumes
            // WriteToChannel calls never overlap, and this loop is the one reader.
            nextDataChannel = Channel.CreateUnbounded<(T, long?)>(new UnboundedChannelOptions()
            {
                SingleReader = true,
                SingleWriter = true,
            });
        }

        protected abstract Task OnChannelStarted(StartContext context);

        protected abstract Task OnChannelStopped();

        protected override Task OnStarted(StartContext context)
        {
            // The task is not awaited, so OnStarted returns the subclass start task while this
            // loop keeps running.
            var _ = Task.Run(async () =>
            {
                var reader = nextDataChannel.Reader;

                while (await reader.WaitToReadAsync())
                {
                    if (reader.TryRead(out var item))
                    {
                        var c = hcPool.GetNextContext();
                        PrepareNextContext(c, item);

                        try
                        {
                            await ExecNext(c);
                        }
                        catch (Exception e)
                        {
                            // A failure is logged rather than rethrown, so one bad item does not
                            // stop delivery of later ones.
                            logger.Error("ExecNext failed", e, log_group);
                        }
                    }
                }
            });

            return OnChannelStarted(context);
        }

        protected abstract void PrepareNextContext(NextHandlerContext context, (T, long?) data);

        protected override async Task OnStopped()
        {
            // Once completed, WaitToReadAsync returns false after the buffered items are read, and
            // later TryWrite calls return false without queuing.
            nextDataChannel.Writer.TryComplete();

            await OnChannelStopped();
        }

        protected void WriteToChannel(T data, long? clientHandler)
        {
            nextDataChannel.Writer.TryWrite((data, clientHandler));
        }
    }
}
