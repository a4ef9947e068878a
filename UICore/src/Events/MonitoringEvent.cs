/*
 * Prism pub/sub event carrying a group id through IEventAggregator; the args cannot change once
 * built.
 */
using Prism.Events;

namespace UICore.Events
{
    internal class MonitoringEvent : PubSubEvent<MonitoringEventArgs>
    {
    }

    internal class MonitoringEventArgs
    {
        private readonly int groupId;

        public MonitoringEventArgs(int groupId)
        {
            this.groupId = groupId;
        }

        public int GroupId => groupId;
    }
}
