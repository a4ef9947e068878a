/*
 * Prism pub/sub event whose args hold a version string and an UpdateAdvice, both read-only and set
 * once in the constructor.
 */
using Prism.Events;

namespace UICore.Events
{
    internal class UpdateCheckedEvent : PubSubEvent<UpdateCheckedEventArgs>
    {
    }

    internal class UpdateCheckedEventArgs
    {
        public UpdateCheckedEventArgs(string version, UpdateAdvice advice)
        {
            Version = version;
            Advice = advice;
        }

        public string Version { get; }

        public UpdateAdvice Advice { get; }
    }
}
