using System;
using System.Threading.Tasks;

namespace Common.Utils
{
    /// <summary>
    /// Runs delegates on the thread pool. Exceptions surface only through the returned Task.
    /// </summary>
    public static class AsyncExtension
    {
        /// <summary>
        /// void func() { }
        /// </summary>
        public static Task Async(this Action action) => Task.Run(action);

        /// <summary>
        /// T func() { }
        /// </summary>
        public static Task<T> Async<T>(this Func<T> func) => Task.Run(func);
    }
}
