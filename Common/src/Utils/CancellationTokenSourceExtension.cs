/*
 * Builds cancellation tokens that cancel after a timeout, five seconds by default. They can be
 * linked to a caller's token so that either source cancels them.
 */
using System;
using System.Threading;

namespace Common.Utils
{
    public static class CancellationTokenSourceExtension
    {
        public static CancellationTokenSource CreateDelay(TimeSpan? delay = default) 
            => new CancellationTokenSource(delay ?? TimeSpan.FromSeconds(5));

        public static CancellationTokenSource CreateDelay(CancellationToken token, TimeSpan? delay = default) 
            => CancellationTokenSource.CreateLinkedTokenSource(CreateDelay(delay).Token, token);

        public static CancellationToken CreateDelayToken(TimeSpan? delay = default) 
            => CreateDelay(delay).Token;

        public static CancellationToken CreateDelayToken(this CancellationToken token, TimeSpan? delay = default) 
            => CreateDelay(token, delay).Token;

        /// <summary>
        /// This token has no timeout and its source is not kept anywhere, so nothing can cancel it.
        /// </summary>
        public static CancellationToken CreateInfinteToken() => new CancellationTokenSource().Token;
    }
}
