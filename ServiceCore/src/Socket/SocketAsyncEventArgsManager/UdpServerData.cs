/*
 * Carries one datagram received by a UDP server, together with the sender's endpoint, the server
 * handle, a rented array and the received byte count. Disposing returns the array to
 * BufferManager's pool once, and the data must not be read afterwards.
 */
using Common.Abstractions;
using ServiceCore.Socket.SocketAsyncEventArgsManager.Internal;
using System;
using System.Buffers;
using System.Net;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    public class UdpServerData : ISocketData, IDisposable
    {
        readonly long handle;

        /// <summary>
        /// Read only by ToString; no property exposes it, and ClientHandle stays null.
        /// </summary>
        readonly EndPoint remoteEp;
        byte[] memory;
        readonly int bytesTransferred;

        readonly BufferManager bufferManager;

        public UdpServerData(long handle, EndPoint remoteEp, byte[] memory, int bytesTransferred, BufferManager bufferManager)
        {
            this.handle = handle;
            this.remoteEp = remoteEp;
            this.memory = memory;
            this.bytesTransferred = bytesTransferred;
            this.bufferManager = bufferManager;
        }

        public ReadOnlyMemory<byte> Memory => memory.AsMemory(0, bytesTransferred);

        public byte[] RawData => memory;

        public long Handle => handle;

        public long? ClientHandle => null;

        public override string ToString()
        {
            // Shows the endpoint text, then @ and the server handle, then the bytes in hex, e.g.
            // handle 2 with bytes 41 42 ends in "@2 [41-42]".
            return string.Format("{0}@{1} [{2}]", remoteEp, handle, BitConverter.ToString(Memory.ToArray()));
        }

        #region IDispose

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // Returns the array at most once.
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
