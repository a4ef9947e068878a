/*
 * Holds IO handlers keyed by a sort number from 1000 to 2000 and rebuilds them into a singly
 * linked chain in ascending order after every add or remove. The lowest-sorted handler becomes the
 * header. Start casts the header to VirtualPortHandler to read its COM port, so that handler type
 * must sit at the lowest sort. Start and Stop go through the header only and do nothing when the
 * chain is empty.
 */
using ServiceCore.Utils;
using ServiceCore.VsPortIO.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ServiceCore.VsPortIO
{
    internal class DynamicLinkableIoChannel
    {
        private Dictionary<int, IHandler> handlers;

        private IHandler header;
        private IHandler tail;

        public DynamicLinkableIoChannel()
        {
            this.handlers = new Dictionary<int, IHandler>();
        }

        public void AddHandler(int sort, IHandler handler)
        {
            // Bounds are inclusive, so 1000 and 2000 pass while 999 or 2001 throw; a sort that is
            // already present makes Dictionary.Add throw before the chain changes.
            if (sort > 2000 || sort < 1000)
            {
                throw new ArgumentOutOfRangeException("sort", "range(1000,2000)");
            }
            this.AddHandlerCore(sort, handler);
        }

        public void RemoveHandler(int sort)
        {
            if (sort > 2000 || sort < 1000)
            {
                throw new ArgumentOutOfRangeException("sort", "range(1000,2000)");
            }
            this.RemoveHandlerCore(sort);
        }

        private VirtualPortHandler InternalHeader => (VirtualPortHandler)this.header;

        public async Task Start()
        {
            if (this.header != null)
            {
                var context = new StartContext(new StartParams(InternalHeader.ComPort));
                await this.header.Start(context);
                context.ThrowIfError();
            }
        }
        public Task Stop()
        {
            if (this.header != null)
            {
                return this.header.Stop();
            }
            return Task.CompletedTask;
        }

        public T GetHandler<T>(int sort) where T : IHandler
        {
            return (T)this.handlers[sort];
        }

        #region Core

        private void AddHandlerCore(int sort, IHandler handler)
        {
            this.handlers.Add(sort, handler);

            this.RebuildHandlersLink();
        }

        private void RemoveHandlerCore(int sort)
        {
            // An unknown sort throws here; the removed handler is unlinked in both directions, and
            // its Stop task is not awaited.
            IHandler handler = this.handlers[sort];
            this.handlers.Remove(sort);

            handler.SetPrev(null);
            handler.AddNext(null);
            handler.Stop();

            this.RebuildHandlersLink();
        }

        private void RebuildHandlersLink()
        {
            this.header = null;
            IHandler prev = null;
            // Example: sorts 1500, 1000 and 1200 give header 1000 -> 1200 -> 1500, with tail 1500
            // and its next set to null; with no handlers, header and tail are both null.
            foreach (var s in this.handlers.Keys.OrderBy(i => i))
            {
                var handler = this.handlers[s];
                if (this.header == null)
                {
                    this.header = handler;
                }
                else
                {
                    prev.AddNext(handler);
                }
                prev = handler;
            }
            if (prev != null)
            {
                prev.AddNext(null);
            }
            this.tail = prev;
        }

        #endregion
    }
}
