/*
 * Extension methods that queue the registrations shared by every program on an
 * AutofacContainerHost; each returns the host so calls can be chained before Build.
 */
using Autofac;
using Common.Abstractions;
using Common.Configurations;
using Common.Logging;
using Common.Utils;
using System;

namespace Common.DependencyInjection
{
    public static class AutofacContainerHostExtension
    {
        /// <summary>
        /// The settings, the logger and the cache files every program uses.
        /// </summary>
        public static AutofacContainerHost RegisterDefault(this AutofacContainerHost autofacContainerHost)
        {
            autofacContainerHost.Register(containerBuilder =>
            {
                containerBuilder.RegisterType<ConfigHelper>().SingleInstance();
                // A single SerilogWrapper serves as ISimpleLogger; AutofacContainerHost.Build
                // resolves it when it is registered.
                containerBuilder.RegisterType<SerilogWrapper>().As<ISimpleLogger>().SingleInstance();
                containerBuilder.RegisterType<CacheFilesHelper>().SingleInstance();
            });
            return autofacContainerHost;
        }

        public static AutofacContainerHost RegisterEnvConfig<T>(this AutofacContainerHost autofacContainerHost, Func<IComponentContext, T> create)
        {
            autofacContainerHost.Register(containerBuilder =>
            {
                // The factory runs once, when IEnvOption<T> is first resolved. Its result is kept
                // for the container's life, and every Get returns that same value.
                containerBuilder.Register(c => new EnvOption<T>(create(c))).As<IEnvOption<T>>().SingleInstance();
            });
            return autofacContainerHost;
        }

        private class EnvOption<T> : IEnvOption<T>
        {
            private readonly T value;

            public EnvOption(T value) => this.value = value;

            public T Get() => value;
        }
    }
}
