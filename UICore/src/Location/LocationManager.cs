/*
 * Keeps weak references to language-aware components. ChangeLocation calls ChangeLang on each one
 * still alive, then publishes SettingChangedEvent with the same args so other subscribers follow.
 */
using Prism.Events;
using System;
using System.Collections.Concurrent;
using UICore.Events;
using UICore.Wpf.Abstractions;

namespace UICore.Location
{
    public class LocationManager
    {
        /// <summary>
        /// Weak references let registered components be collected; dead entries stay in the bag but
        /// are skipped.
        /// </summary>
        private readonly ConcurrentBag<WeakReference> changeLocationObjs = new ConcurrentBag<WeakReference>();

        private readonly SettingChangedEvent eventType;

        public LocationManager(IEventAggregator eventAggregator)
        {
            eventType = eventAggregator.GetEvent<SettingChangedEvent>();
        }

        public void AddChangeLocationComponent(IChangeLang service)
        {
            changeLocationObjs.Add(new WeakReference(service));
        }

        public void ChangeLocation()
        {
            SettingChangedEventArgs args = new SettingChangedEventArgs();
            foreach (var wr in changeLocationObjs)
            {
                if (wr.IsAlive)
                {
                    ((IChangeLang)wr.Target).ChangeLang(args);
                }
            }

            eventType.Publish(args);
        }
    }
}
