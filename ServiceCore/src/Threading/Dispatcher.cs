/*
 * Wraps a WPF Application so work can run on its dispatcher thread, either synchronously through
 * Invoke or from async code through InvokeAsync. The thread that constructs the instance owns the
 * dispatcher and must be the one that calls Run. Run blocks that thread while it processes queued
 * work until Shutdown.
 */
using ServiceCore.Abstractions;
using System;

namespace ServiceCore.Threading
{
    internal class Dispatcher : IDispatcher, IDisposable
    {
        System.Windows.Application application;

        public Dispatcher()
        {
            // WPF allows only one Application per AppDomain, so constructing a second Dispatcher
            // throws here.
            application = new System.Windows.Application();
        }

        #region IDispose

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Invoke(() =>
                    {
                        this.application.Shutdown();
                    });
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public void Run()
        {
            application.Run();
        }

        public void Stop()
        {
            application.Shutdown();
        }

        public void Invoke(Action action)
        {
            Invoke<int>(()=>
            {
                action();
                return default;
            });
        }

        public TResult Invoke<TResult>(Func<TResult> func)
        {
            // On the dispatcher thread the delegate runs directly; on any other thread the caller
            // blocks until the dispatcher has run it.
            if (CheckAccess())
            {
                return func();
            }
            else
            {
                return application.Dispatcher.Invoke(func);
            }
        }

        private bool CheckAccess() => application.Dispatcher.CheckAccess();
        
        public async System.Threading.Tasks.Task InvokeAsync(Action action)
        {
            // A pool thread blocks in Invoke until the dispatcher runs the action, so the awaiting
            // caller itself does not block.
            await System.Threading.Tasks.Task.Run(() => Invoke(action)).ConfigureAwait(false);
        }

        public async System.Threading.Tasks.Task<TResult> InvokeAsync<TResult>(Func<TResult> func)
        {
            return await System.Threading.Tasks.Task.Run(() => Invoke(func)).ConfigureAwait(false);
        }
    }
}
