using System;
using System.Threading.Tasks;

namespace ServiceCore.Abstractions
{
    /// <summary>
    /// The service's STA thread, on which the virtual ports are made and used.
    /// </summary>
    public interface IDispatcher : IDisposable
    {
        void Run();
        void Stop();
        void Invoke(Action action);
        TResult Invoke<TResult>(Func<TResult> func);
        Task InvokeAsync(Action action);
        Task<TResult> InvokeAsync<TResult>(Func<TResult> func);
    }
}
