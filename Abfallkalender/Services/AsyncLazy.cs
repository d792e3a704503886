/*
 * Defers an object's creation until it is first awaited. The factory runs once on a thread-pool
 * task kept in a Lazy, and GetAwaiter lets every await share that task and its result or
 * exception.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Abfallkalender.Services
{
    public class AsyncLazy<T>
    {
        readonly Lazy<Task<T>> instance;

        public AsyncLazy(Func<T> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public AsyncLazy(Func<Task<T>> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return instance.Value.GetAwaiter();
        }
    }
}
