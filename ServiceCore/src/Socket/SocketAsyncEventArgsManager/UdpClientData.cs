/*
 * Carries one datagram received by a UDP client: the client handle, a rented array and the count
 * of bytes received. Disposing returns the array to BufferManager's pool once, and the data must
 * not be read afterwards.
 */
using Common.Abstractions;
using ServiceCore.Socket.SocketAsyncEventArgsManager.Internal;
using System;
using System.Buffers;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    public class UdpClientData : ISocketData, IDisposable
    {
        public UdpClientData(long handle, byte[] memory, int bytesTransferred, BufferManager bufferManager)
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
        /// Limited to bytesTransferred; RawData is the whole rented array, which can be longer than
        /// the datagram.
        /// </summary>
        public ReadOnlyMemory<byte> Memory => memory.AsMemory(0, bytesTransferred);

        public byte[] RawData => memory;

        public long Handle => handle;

        public long? ClientHandle => null;

        public override string ToString()
        {
            // For example, handle 4 with bytes 48 and 69 gives "4 [48-69]".
            return string.Format("{0} [{1}]", handle, BitConverter.ToString(Memory.ToArray()));
        }

        #region IDispose

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // Stops a second Dispose from returning the array again.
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
