/*
 * Disposes an object if it is not null and swallows any exception Dispose throws.
 */
using System;

namespace Common.Utils
{
    public static class DisposeExtension
    {
        public static void TryDispose(this IDisposable action) => MethodExtensions.TryDo(() => action?.Dispose());
    }
}
