/*
 * Keeps running totals of bytes received on the serial side and on the network side for each COM
 * port name. Once a second it publishes a snapshot of every total as a ServiceEvent with code 2.
 * Totals live in a ConcurrentDictionary of Counter objects updated with Interlocked.Add, so
 * callers on many threads can add without a lock. The publishing loop starts in the constructor
 * and ends after Dispose cancels its token.
 */
using Common.Events;
using Common.Rpc;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceCore.VsPortIO
{
    public class BytesCounterManager : IDisposable
    {
        private CancellationTokenSource cts;
        private ConcurrentDictionary<string, Counter> counters;
        private readonly ServiceEvent serviceEvent;

        public BytesCounterManager(IEventAggregator eventAggregator)
        {
            this.cts = new CancellationTokenSource();
            this.counters = new ConcurrentDictionary<string, Counter>();
            this.serviceEvent = eventAggregator.GetEvent<ServiceEvent>();

            this.UpdateTimer();
        }

        public void Clear()
        {
            var p = this.counters.Keys.ToRpcList();
            this.counters.Clear();
        }

        public void Clear(params string[] comPorts)
        {
            foreach(var i in comPorts)
            {
                this.counters.TryRemove(i, out var v);
            }
        }

        public void AddSerialReceived(string comPort, long length)
        {
            // The first report for a port creates its Counter with this length, and later reports
            // add to it. Example: 10 and then 5 serial bytes leave serialReceived at 15 and
            // netReceived at 0.
            this.counters.AddOrUpdate(comPort,
                (k) => { return new Counter() { serialReceived = length }; },
                (k, v) => { Interlocked.Add(ref v.serialReceived, length); return v; });
        }

        public void AddNetReceived(string comPort, long length)
        {
            this.counters.AddOrUpdate(comPort,
                (k) => { return new Counter() { netReceived = length }; },
                (k, v) => { Interlocked.Add(ref v.netReceived, length); return v; });
        }

        public (long serialReceived, long netReceived) GetCounter(string comPort)
        {
            if (this.counters.TryGetValue(comPort, out var ct))
            {
                return (ct.serialReceived, ct.netReceived);
            }
            else
            {
                // A port with no reports yet, or one removed by Clear, reads as zero on both
                // sides.
                return (0, 0);
            }
        }

        public void UpdateTimer()
        {
            _ = Task.Factory.StartNew(async () =>
            {
                // The token is checked only between rounds and Task.Delay does not observe it, so
                // the loop can keep running for up to about a second after Dispose.
                while (!this.cts.IsCancellationRequested)
                {
                    var publishObj = new CounterCurrentOriginalData();
                    foreach(var kv in this.counters)
                    {
                        // A snapshot is published every round; when no port has counters, its Data
                        // is empty.
                        publishObj.Data.Add(kv.Key, new CounterData() { SerialReceived = kv.Value.serialReceived, NetReceived = kv.Value.netReceived });
                    }
                    this.serviceEvent.Publish(new ServiceEventArgs(2, publishObj));
                    await Task.Delay(1000);
                }
            }, TaskCreationOptions.LongRunning);

        }

        #region IDisposable Support
        private bool disposedValue = false; // 要检测冗余调用

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this.cts.Cancel();
                }

                this.disposedValue = true;
            }
        }

        // 添加此代码以正确实现可处置模式。
        public void Dispose()
        {
            // 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        private class Counter
        {
            /// <summary>
            /// These are plain fields rather than properties, because Interlocked.Add needs a ref
            /// to them.
            /// </summary>
            public long serialReceived;
            public long netReceived;
        }
    }


}
