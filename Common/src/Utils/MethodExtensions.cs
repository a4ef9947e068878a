/*
 * Runs an action and discards any exception it throws, so callers get no sign that it failed.
 */
using System;

namespace Common.Utils
{
    public static class MethodExtensions
    {
        public static void TryDo(this Action action)
        {
            try
            {
                action();
            }
            catch
            {

            }
        }
    }
}
