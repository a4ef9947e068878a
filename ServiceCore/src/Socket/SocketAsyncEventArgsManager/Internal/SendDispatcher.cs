/*
 * Tracks pending sends by numeric handle so a sender can await the outcome of an asynchronous
 * socket send. AddSend registers a handle before the send starts, SetResult completes it from the
 * completion path, and WaitSend awaits it and then removes the entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager.Internal
{
    class SendDispatcher
    {
        private long index;

        ConcurrentDictionary<long, SendSocketResult> sentDictory;

        public SendDispatcher()
        {
            sentDictory = new ConcurrentDictionary<long, SendSocketResult>();
        }

        public long AddSend()
        {
            // Handles start at 1 and are unique across callers because Increment is atomic.
            var index = Interlocked.Increment(ref this.index);

            sentDictory.TryAdd(index, new SendSocketResult());
            return index;
        }



        public void SetResult(long handle, SocketError error)
        {
            if (sentDictory.TryGetValue(handle, out var e))
            {
                e.SetResult(error);
                return;
            }
            else { throw new Exception("Not found handle in sentDictory"); }
        }

        public async Task<bool> WaitSend(long handle)
        {
            if (sentDictory.TryGetValue(handle,out var e))
            {
                // Removal is chained after completion, so SetResult, which throws on an unknown
                // handle, still finds the entry.
                e.Await.ContinueWith(t =>
                {
                    return sentDictory.TryRemove(handle, out var _);
                });
                return await e.Await;
            }
            else { throw new Exception("Not found handle in sentDictory"); }
        }

        internal async Task<bool[]> WaitSend(IEnumerable<long> shs)
        {
            if (shs == null) { return Array.Empty<bool>(); }

            var tasks = new List<Task<bool>>();

            foreach (var sh in shs)
            {
                if (sentDictory.TryGetValue(sh, out var e))
                {
                    e.Await.ContinueWith(t =>
                    {
                        return sentDictory.TryRemove(sh, out var _);
                    });
                    tasks.Add(e.Await);
                }
                else
                {
                    // An unknown handle yields false for its slot instead of throwing, and WhenAll
                    // keeps the results in input order.
                    tasks.Add(Task.FromResult(false));
                }
            }
            return await Task.WhenAll(tasks);
        }
    }

    class SendSocketResult
    {
        TaskCompletionSource<bool> task;
        public SendSocketResult()
        {
            task = new TaskCompletionSource<bool>();

        }
        public void SetResult(SocketError error)
        {
            // TrySetResult keeps the first outcome and ignores later calls; only Success maps to
            // true.
            task.TrySetResult(error == SocketError.Success);
        }

        public Task<bool> Await => task.Task;

    }
}
