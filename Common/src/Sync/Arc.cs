using System;
using System.Threading;

namespace Common.Sync
{
    /// <summary>
    /// Shared ownership of a disposable value: each Clone adds an owner, each Dispose releases
    /// one, and the last release disposes the value.
    /// </summary>
    public class Arc<T> : IDisposable where T : IDisposable
    {
        private class Counter
        {
            public int Count = 1;
        }

        private readonly Counter counter;
        private int disposed;

        private Arc(T value, Counter counter)
        {
            Value = value;
            this.counter = counter;
        }

        public static Arc<T> CreateNew(T value) => new Arc<T>(value, new Counter());

        public T Value { get; }

        public Arc<T> Clone()
        {
            Interlocked.Increment(ref counter.Count);
            return new Arc<T>(Value, counter);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref disposed, 1) == 0 && Interlocked.Decrement(ref counter.Count) == 0)
            {
                Value?.Dispose();
            }
        }
    }
}
