/*
 * LocationManager.ChangeLocation publishes this event after notifying its registered components;
 * the args carry no data.
 */
using Prism.Events;

namespace UICore.Events
{
    public class SettingChangedEvent : PubSubEvent<SettingChangedEventArgs>
    {
    }

    public class SettingChangedEventArgs
    {
    }
}
