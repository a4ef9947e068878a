/*
 * Hands out SocketAsyncEventArgs set up for one kind of operation and takes them back, returning
 * receive buffers to BufferManager and reporting send outcomes to SendDispatcher. SendTo event
 * args are created fresh and disposed on return, while the other kinds come from an ObjectPool and
 * go back into it. Each Return must get the same SaeaGetFlag and Completed handler that were
 * passed to Get, because the cleanup is chosen by the flag and the handler is unsubscribed by
 * reference.
 */
using Microsoft.Extensions.ObjectPool;
using System;
using System.Net;
using System.Net.Sockets;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager.Internal
{
    class SaeaPool
    {
        private readonly BufferManager bufferManager;
        private readonly SendDispatcher sendDispatcher;
        /// <summary>
        /// Keeps at most maximumRetained idle instances; Get creates a new one when the pool is
        /// empty.
        /// </summary>
        ObjectPool<SocketAsyncEventArgs> saeaPool;
        public SaeaPool(int maximumRetained, BufferManager bufferManager,SendDispatcher sendDispatcher)
        {
            var provider = new DefaultObjectPoolProvider()
            {
                MaximumRetained = maximumRetained
            };
            saeaPool = provider.Create<SocketAsyncEventArgs>();
            this.bufferManager = bufferManager ?? throw new ArgumentNullException(nameof(bufferManager));
            this.sendDispatcher = sendDispatcher ?? throw new ArgumentNullException(nameof(sendDispatcher));
        }

        public SocketAsyncEventArgs Get(
            EventHandler<SocketAsyncEventArgs> completed,
            SaeaGetFlag saeaFlag,
            AsyncUserToken userToken = null,
            EndPoint remoteEp = null)
        {
            // SendTo event args bypass the pool: each call allocates a new instance that Return
            // disposes.
            if (SaeaGetFlag.SendTo == saeaFlag)
            {
                var e = new SocketAsyncEventArgs();
                e.Completed += completed;
                e.RemoteEndPoint = remoteEp;
                
                // The caller's token must be non-null; its copy keeps the Socket and receives a
                // fresh send handle that Return later completes.
                e.UserToken = userToken.Copy();
                (e.UserToken as AsyncUserToken).SendHandle = sendDispatcher.AddSend();
                return e;
            }
            else
            {
                var saea = GetCore();
                // Return removes this handler; if it were not removed, a pooled instance would
                // raise it again on its next use.
                saea.Completed += completed;

                if (SaeaGetFlag.Accept == saeaFlag)
                {
                    saea.UserToken = new AsyncUserToken();
                }
                else if (SaeaGetFlag.Recv == saeaFlag)
                {
                    saea.UserToken = new AsyncUserToken();
                    // Receives get a 256-byte window from the shared pool, and the array is
                    // recorded on the new token.
                    bufferManager.SetBuffer(saea);
                }
                else if (SaeaGetFlag.Send == saeaFlag)
                {
                    saea.UserToken = userToken.Copy();
                    (saea.UserToken as AsyncUserToken).SendHandle = sendDispatcher.AddSend();
                }
                else if (SaeaGetFlag.Connect == saeaFlag)
                {
                    // Connect event args get no UserToken, so their Completed handler cannot rely
                    // on one.
                    saea.RemoteEndPoint = remoteEp;
                }
                else if (SaeaGetFlag.RecvForm == saeaFlag)
                {
                    saea.UserToken = new AsyncUserToken();
                    // Receive-from uses a 1500-byte window, so at most 1500 bytes of a datagram
                    // arrive per receive.
                    bufferManager.SetBuffer(saea,1500);
                }
                else if (SaeaGetFlag.SendTo == saeaFlag)
                {
                    saea.RemoteEndPoint = remoteEp;
                    saea.UserToken = userToken.Copy();
                    (saea.UserToken as AsyncUserToken).SendHandle = sendDispatcher.AddSend();
                }

                return saea;
            }
        }

        public void Return(SocketAsyncEventArgs saea, EventHandler<SocketAsyncEventArgs> ioCompleted, SaeaGetFlag saeaFlag)
        {
            if (SaeaGetFlag.SendTo == saeaFlag)
            {
                saea.RemoteEndPoint = null;

                if (saea.UserToken is AsyncUserToken token)
                {
                    // Completes the waiting send task before the instance is disposed; the handle
                    // must still be registered or SetResult throws.
                    sendDispatcher.SetResult(token.SendHandle, saea.SocketError);
                }

                saea.UserToken = null;

                saea.Dispose();
            }
            else
            {
                saea.AcceptSocket = null;
                saea.Completed -= ioCompleted;
                // Detaching the buffer does not lose the array, because the token still holds it
                // for the ReturnBuffer calls below.
                saea.SetBuffer(null, 0, 0);

                if (SaeaGetFlag.Accept == saeaFlag)
                {
                    bufferManager.ReturnBuffer(saea);
                }
                else if (SaeaGetFlag.Send == saeaFlag)
                {
                    if (saea.UserToken is AsyncUserToken token)
                    {
                        // The waiting sender gets true only when SocketError is Success.
                        sendDispatcher.SetResult(token.SendHandle, saea.SocketError);
                    }
                }
                else if (SaeaGetFlag.Connect == saeaFlag)
                {
                    saea.RemoteEndPoint = null;
                }
                else if (SaeaGetFlag.RecvForm == saeaFlag)
                {
                    saea.RemoteEndPoint = null;
                    bufferManager.ReturnBuffer(saea);
                }
                else if (SaeaGetFlag.SendTo == saeaFlag)
                {
                    saea.RemoteEndPoint = null;
                    if (saea.UserToken is AsyncUserToken token)
                    {
                        sendDispatcher.SetResult(token.SendHandle, saea.SocketError);
                    }

                    
                }
                else if (SaeaGetFlag.Recv == saeaFlag)
                {
                    bufferManager.ReturnBuffer(saea);
                }

                // The token is cleared last so that every branch above can still read it.
                saea.UserToken = null;
                saeaPool.Return(saea);
            }
        }

        private SocketAsyncEventArgs GetCore()
        {
            var saea = saeaPool.Get();
            return saea;
        }
    }
}
