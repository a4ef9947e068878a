/*
 * Carries one TCP client receive: a rented array, the count of bytes received into it and the
 * connection handle, with no client handle. Disposing returns the array to BufferManager's pool,
 * and the data must not be read afterwards.
 */
using Common.Abstractions;
using ServiceCore.Socket.SocketAsyncEventArgsManager.Internal;
using System;
using System.Buffers;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    public class TcpClientData : ISocketData, IDisposable
    {
        public TcpClientData(long handle, byte[] memory, int bytesTransferred, BufferManager bufferManager)
        {
            this.handle = handle;
            this.memory = memory;
            this.bytesTransferred = bytesTransferred;
            this.bufferManager = bufferManager;
        }

        private readonly long handle;

        private byte[] memory;
        private readonly int bytesTransferred;
        private readonly BufferManager bufferManager;

        /// <summary>
        /// Only the received bytes: with a 256-byte array and 10 bytes received, Memory has length
        /// 10 while RawData has length 256 or more.
        /// </summary>
        public ReadOnlyMemory<byte> Memory => memory.AsMemory(0, bytesTransferred);

        public byte[] RawData => memory;

        public long Handle => handle;

        public long? ClientHandle => null;

        public override string ToString()
        {
            // Bytes are shown in hex joined by dashes, e.g. handle 5 with bytes 01 and A0 gives "5
            // [01-A0]".
            return string.Format("{0} [{1}]", handle, BitConverter.ToString(Memory.ToArray()));
        }

        #region IDispose

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // Stops the same array from being returned to the pool twice.
            if (!disposedValue)
            {
                if (disposing)
                {
                    bufferManager.ReturnBuffer(memory);
                }
                memory = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
