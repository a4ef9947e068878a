using System;

namespace Common.Abstractions
{
    /// <summary>
    /// Bytes received on a socket or topic, with the handle of what received them.
    /// </summary>
    public interface ISocketData : IDisposable
    {
        ReadOnlyMemory<byte> Memory { get; }
        byte[] RawData { get; }
        long Handle { get; }
        long? ClientHandle { get; }
    }
}
