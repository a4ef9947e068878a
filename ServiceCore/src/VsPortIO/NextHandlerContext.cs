/*
 * Pooled payload of bytes plus an optional client handle, recycled by HandlerContextPool.
 */
namespace ServiceCore.VsPortIO
{
    internal class NextHandlerContext
    {
        public byte[] VsPortData { get; set; }

        public long? clientHandle { get; set; }
    }

}
