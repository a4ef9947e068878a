/*
 * Buffers received values and passes each one, in order, back toward the previous handler.
 * WriteToChannel enqueues a value. A loop launched in OnStarted takes a pooled prev context per
 * value, has PreparePrevContext fill it, and awaits ExecPrev before reading the next. OnStopped
 * completes the writer, so the loop exits after the remaining values are handled.
 */
using System;
using System.Threading.Channels;
using System.Threading.Tasks;
using Common.Abstractions;

namespace ServiceCore.VsPortIO.Handlers
{
    internal abstract class BaseRecvChannelHandler<T> : BaseHandler
    {
        private Channel<T> recvChannel;

        protected BaseRecvChannelHandler(ISimpleLogger logger, HandlerContextPool hcPool)
            : base(logger, hcPool)
        {
            // Because the queue is unbounded, writes never block. The SingleWriter flag expects
            // WriteToChannel calls not to overlap.
            recvChannel = Channel.CreateUnbounded<T>(new UnboundedChannelOptions()
            {
                SingleReader = true,
                SingleWriter = true,
            });
        }

        protected abstract Task OnChannelStarted(StartContext start);

        protected abstract Task OnChannelStopped();

        protected override Task OnStarted(StartContext context)
        {
            // This loop is left running on the thread pool, and OnStarted returns the subclass
            // start task instead of waiting on it.
            var _ = Task.Run(async () =>
            {
                var reader = recvChannel.Reader;

                while (await reader.WaitToReadAsync())
                {
                    if (reader.TryRead(out var data))
                    {
                        var c = hcPool.GetPrevContext();

                        PreparePrevContext(c, data);

                        try
                        {
                            await ExecPrev(c);
                        }
                        catch (Exception e)
                        {
                            // An exception from ExecPrev is only logged, so later values are still
                            // delivered.
                            logger.Error("ExecPrev failed", e, log_group);
                        }
                    }
                }
            });

            return OnChannelStarted(context);
        }

        protected abstract void PreparePrevContext(PrevHandlerContext c, T data);

        protected override async Task OnStopped()
        {
            recvChannel.Writer.TryComplete();

            await OnChannelStopped();
        }

        protected void WriteToChannel(T data)
        {
            // This returns false and drops the value once OnStopped has completed the writer.
            recvChannel.Writer.TryWrite(data);
        }
    }
}
