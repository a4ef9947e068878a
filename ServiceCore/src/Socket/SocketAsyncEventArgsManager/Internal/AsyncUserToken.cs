using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager.Internal
{
    /// <summary>
    /// Per-operation state attached to a SocketAsyncEventArgs via UserToken.
    /// </summary>
    class AsyncUserToken
    {
        /// <summary>
        /// Tcp:Client handle
        /// UDP:remote point
        /// </summary>
        public long ClientHandle { get; internal set; }
        
        /// <summary>
        /// Accepted socket
        /// </summary>
        public System.Net.Sockets.Socket Socket { get; internal set; }

        /// <summary>
        /// recv:bytes rent from ArrayPool
        /// </summary>
        public byte[] Memory { get; internal set; }

        /// <summary>
        /// Key into SendDispatcher, through which the completion result of one send is reported.
        /// </summary>
        public long SendHandle { get; internal set; }
        public TaskCompletionSource<int> ReceiveTCS { get; internal set; }

        /// <summary>
        /// Used on accept.
        /// </summary>
        internal AsyncUserToken Copy()
        {
            // Copies only Socket and SendHandle; Memory and ClientHandle are left unset in the
            // copy.
            return new AsyncUserToken() { Socket = this.Socket ,SendHandle = this.SendHandle };
        }

    }
}
