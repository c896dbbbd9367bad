/*
 * Runs an action or async function over every item with at most maxParallel calls in flight, using
 * a semaphore that each call's continuation releases; the returned task ends after all calls
 * finish and faults if any threw.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace OCCommon.Extensions
{
    public static class EnumerableExtensions
    {
        public static async Task ForEachAsync<T>(this IEnumerable<T> items, Action<T> action, ushort maxParallel = 10)
        {
            // A maxParallel of 0 makes the SemaphoreSlim constructor throw.
            using (SemaphoreSlim sem = new SemaphoreSlim(maxParallel, maxParallel))
            {
                List<Task> tasks = new List<Task>();
                foreach (T item in items)
                {
                    await sem.WaitAsync();
                    // The continuation releases the slot even if the action threw, then rethrows
                    // so Task.WhenAll still sees the exception.
                    Task task = Task.Run(() => action(item)).ContinueWith(t => { sem.Release(); t.GetAwaiter().GetResult(); });
                    tasks.Add(task);
                }

                await Task.WhenAll(tasks);
            }
        }

        public static async Task ForEachAsync<T>(this IEnumerable<T> items, Func<T, Task> func, ushort maxParallel = 10)
        {
            using (SemaphoreSlim sem = new SemaphoreSlim(maxParallel, maxParallel))
            {
                List<Task> tasks = new List<Task>();
                foreach (T item in items)
                {
                    // With maxParallel 10, the eleventh item waits here until one earlier call
                    // finishes.
                    await sem.WaitAsync();
                    // Use .ContinueWith() rather than await to release semaphore in case func handles errors internally
                    Task task = Task.Run(async () => { await func(item); }).ContinueWith(t => { sem.Release(); t.GetAwaiter().GetResult(); });
                    tasks.Add(task);
                }

                await Task.WhenAll(tasks);
            }
        }
    }
}
