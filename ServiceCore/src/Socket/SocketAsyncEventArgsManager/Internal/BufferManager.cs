/*
 * Rents receive buffers from the shared byte ArrayPool for SocketAsyncEventArgs and returns them.
 * Each rented array is also kept on the event args' AsyncUserToken, so it can be handed back
 * either through the event args or by the array itself.
 */
using System;
using System.Buffers;
using System.Net.Sockets;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager.Internal
{
    public class BufferManager
    {
        private System.Buffers.ArrayPool<byte> buffers = System.Buffers.ArrayPool<byte>.Shared;

        public BufferManager()
        {
        }

        /// <summary>
        /// Assigns a buffer from the buffer block to
        /// the specified SocketAsyncEventArgs object
        /// </summary>
        /// <param name="saea"> EventArgs instance to receive buffer</param>
        internal void SetBuffer(SocketAsyncEventArgs saea, int size = 256)
        {
            // Nothing is rented unless the UserToken is already an AsyncUserToken, so the token
            // must be assigned before this call.
            if (saea.UserToken is AsyncUserToken token)
            {
                // Rent may return an array longer than size, but SetBuffer exposes only the first
                // size bytes to the socket.
                var memory = buffers.Rent(size);
                saea.SetBuffer(memory,0, size);
                token.Memory = memory;
            }
        }

        internal void ReturnBuffer(SocketAsyncEventArgs saea)
        {
            if (saea.UserToken is AsyncUserToken token)
            {
                var memory = token.Memory;
                if (memory != null)
                {
                    ReturnBuffer(memory);
                }
            }
        }

        internal void ReturnBuffer(byte[] memory)
        {
            buffers.Return(memory);
        }
    }
}
