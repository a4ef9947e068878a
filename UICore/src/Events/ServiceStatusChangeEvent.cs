/*
 * Prism pub/sub event reporting a status change. Each args object pairs a StatusType from
 * UICore.Utils with a plain int status, both fixed at construction.
 */
using Prism.Events;
using UICore.Utils;

namespace UICore.Events
{
    internal class ServiceStatusChangeEvent : PubSubEvent<ServiceStatusChangeEventArgs>
    {
    }

    internal class ServiceStatusChangeEventArgs
    {
        private readonly StatusType statusType;
        private readonly int status;

        public ServiceStatusChangeEventArgs(StatusType statusType, int status)
        {
            this.statusType = statusType;
            this.status = status;
        }

        public StatusType StatusType => statusType;

        public int Status => status;
    }
}
