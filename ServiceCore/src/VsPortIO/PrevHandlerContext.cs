/*
 * Pooled holder of an Arc of socket data, which HandlerContextPool disposes when the context is
 * returned.
 */
using Common.Abstractions;
using Common.Sync;

namespace ServiceCore.VsPortIO
{
    internal class PrevHandlerContext
    {
        public Arc<ISocketData> SocketData { get; set; }
    }
}
