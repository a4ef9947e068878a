namespace Common.Events
{
    /// <summary>
    /// The client's names for the ServiceEventArgs.EventType codes, compared with that int.
    /// </summary>
    public static class ServiceEventType
    {
        /// <summary>Port fields changed (IoChannelChangedOriginalData).</summary>
        public const int IoChannelChanged = ServiceEventArgs.STATUS_CHANGED_EVENT_TYPE;
        /// <summary>Counter snapshot of every port (CounterCurrentOriginalData).</summary>
        public const int CounterChanged = ServiceEventArgs.COUNTER_CHANGED_ALL_EVENT_TYPE;
        public const int IoChannelReceiveCounterChanged = ServiceEventArgs.COUNTER_CHANGED_ALL_EVENT_TYPE;
        /// <summary>Cloud device status changed (IoChannelChangedOriginalData keyed by device id).</summary>
        public const int DeviceChanged = ServiceEventArgs.STATUS_CHANGED_EVENT2_TYPE;
        public const int ExceptionCatch = ServiceEventArgs.STATUS_CHANGED_EVENT2_TYPE;
        /// <summary>Update check result (UpdateCheckedOriginalData).</summary>
        public const int UpdateChecked = ServiceEventArgs.UPDATE_CHECKED_EVENT_TYPE;
        /// <summary>Device lease renewed or lapsed (ChangeDevRenewalData).</summary>
        public const int DevRenewalChanged = ServiceEventArgs.CHANGE_RENEWAL_EVENT_TYPE;
    }

    /// <summary>
    /// The same codes as an enum, for callers that cast EventType.
    /// </summary>
    public enum EnumServiceEventType
    {
        ReadIoChannelChanged = ServiceEventType.IoChannelChanged,
        CommandIoInvoking = ServiceEventType.DeviceChanged,
        DeviceCounterChanged = ServiceEventType.CounterChanged,
        ChangeRenewal = ServiceEventType.DevRenewalChanged
    }

    public static class EventTypes
    {
        public const int Test = ServiceEventArgs.TEST_EVENT_TYPE;
    }
}
