/*
 * Adds the cloud device and MQTT registrations to an AutofacContainerHost, each as a single
 * instance, and returns the host for chaining.
 */
using Autofac;
using Common.Abstractions;
using Common.CloudAPIs;
using Common.DependencyInjection;
using Common.DevicesIO.Configurations;
using System;

namespace Common.DevicesIO.DependencyInjection
{
    public static class AutofacContainerHostExtension
    {
        public static AutofacContainerHost RegisterDeviceManagement(this AutofacContainerHost autofacContainerHost)
        {
            autofacContainerHost.Register(containerBuilder =>
            {
                containerBuilder.RegisterType<CloudAPI>().SingleInstance();
                containerBuilder.RegisterType<DeviceManager>().As<IDeviceManager>().SingleInstance();
            });
            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterMQTTManagement(this AutofacContainerHost autofacContainerHost, Action<IComponentContext, MqttManagerOption> configure)
        {
            autofacContainerHost.Register(containerBuilder =>
            {
                // configure receives the context and a fresh MqttManagerOption on first resolution
                // only. MqttManager reads AppTag from this same instance.
                containerBuilder.Register(c =>
                {
                    var option = new MqttManagerOption();
                    configure(c, option);
                    return option;
                }).SingleInstance();
                containerBuilder.RegisterType<Common.Mqtt.MqttManager>().As<IMqttManager>().SingleInstance();
            });
            return autofacContainerHost;
        }
    }
}
