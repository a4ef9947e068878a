/*
 * Carries one receive from a client accepted by a TCP server: the server handle, the accepted
 * client's handle, a rented array and the byte count received into it. Disposing returns the array
 * to BufferManager's pool, and the data must not be read afterwards.
 */
using Common.Abstractions;
using ServiceCore.Socket.SocketAsyncEventArgsManager.Internal;
using System;
using System.Buffers;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    public class TcpServerData : ISocketData, IDisposable
    {
        public TcpServerData(long handle, long clientHandle, byte[] memory, int bytesTransferred, BufferManager bufferManager)
        {
            this.handle = handle;
            this.clientHandle = clientHandle;

            this.memory = memory;
            this.bytesTransferred = bytesTransferred;
            this.bufferManager = bufferManager;
        }

        private readonly long handle; 
        private readonly long clientHandle;

        private byte[] memory;
        private readonly int bytesTransferred;
        private readonly BufferManager bufferManager;

        public ReadOnlyMemory<byte> Memory => memory.AsMemory(0, bytesTransferred);

        public byte[] RawData => memory;

        public long Handle => handle;

        /// <summary>
        /// Non-null here, unlike the TCP client and UDP data types, so consumers can tell which
        /// accepted client sent the bytes.
        /// </summary>
        public long? ClientHandle => clientHandle;

        public override string ToString()
        {
            // The client handle comes first, then the server handle, e.g. client 7 on server 3
            // with bytes 0A FF gives "7@3 [0A-FF]".
            return string.Format("{0}@{1} [{2}]", clientHandle, handle, BitConverter.ToString(Memory.ToArray()));
        }

        #region IDispose

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return the array only once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    bufferManager.ReturnBuffer(memory);
                }
                this.memory = null;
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
