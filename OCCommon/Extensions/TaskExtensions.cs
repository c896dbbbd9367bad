/*
 * Bridges synchronous and asynchronous code: RunLong starts work on a long-running thread, RunSync
 * blocks until a delegate's task finishes on the thread pool, and RunAsync starts work without
 * waiting. WaitForTruth polls a condition, RunAsyncTest turns a task's outcome into a bool, and
 * ShortcutDelay makes cancellation end a delay quietly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using VxSdkNet.Results;

namespace OCCommon.Extensions
{
    public static class TaskExtensions
    {
        public static Task RunLong(Func<Task> func)
        {
            // StartNew with an async lambda yields Task<Task>; Unwrap returns the inner task, so
            // callers wait for the whole function and not just its first part.
            return Task.Factory.StartNew(async () => await func(), TaskCreationOptions.LongRunning).Unwrap();
        }

        public static Task RunLong(Action action)
        {
            return Task.Factory.StartNew(() => action(), TaskCreationOptions.LongRunning);
        }

        public static void RunSync(this Task task)
        {
            // Awaiting on a pool thread and then blocking avoids resuming on the caller's
            // synchronization context, which could deadlock a UI thread; failures surface wrapped
            // in AggregateException.
            Task.Run(async () => await task).Wait();
        }

        public static void RunSync(Action action)
        {
            Task.Run(() => action()).Wait();
        }

        public static void RunSync(Func<Task> func)
        {
            Task.Run(async () => await func()).Wait();
        }

        public static void RunSync<I1>(Func<I1, Task> func, I1 p1)
        {
            Task.Run(async () => await func(p1)).Wait();
        }

        public static T RunSync<T>(Func<Task<T>> func)
        {
            return Task.Run(async () => await func()).Result;
        }

        public static O RunSync<I1, O>(Func<I1, Task<O>> func, I1 p1)
        {
            return Task.Run(async () => await func(p1)).Result;
        }

        public static O RunSync<I1, I2, O>(Func<I1, I2, Task<O>> func, I1 p1, I2 p2)
        {
            return Task.Run(async () => await func(p1, p2)).Result;
        }

        public static O RunSync<I1, I2, I3, O>(Func<I1, I2, I3, Task<O>> func, I1 p1, I2 p2, I3 p3)
        {
            return Task.Run(async () => await func(p1, p2, p3)).Result;
        }

        public static O RunSync<I1, I2, I3, I4, O>(Func<I1, I2, I3, I4, Task<O>> func, I1 p1, I2 p2, I3 p3, I4 p4)
        {
            return Task.Run(async () => await func(p1, p2, p3, p4)).Result;
        }

        public static void RunAsync(Func<Task> func)
        {
            // The task is dropped, so exceptions from func go unobserved.
            Task.Run(func);
        }

        public static void RunAsync<T>(Func<T, Task> func, T arg)
        {
            Task.Run(async () => await func(arg));
        }

        public static void RunAsync(this Task me)
        {
        }

        public static void RunAsync(Action action)
        {
            Task.Run(action);
        }

        public static async Task<bool> WaitForTruth(Func<bool> func, TimeSpan timeout)
        {
            bool success = false;
            DateTime now = DateTime.Now;
            // Checks func at least once, then about every 60 ms until it is true or the timeout
            // passes; a zero timeout still evaluates func once.
            do
            {
                success = func();
                if (success == false)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(60));
                }
            } while (success == false && now.AddMilliseconds(timeout.TotalMilliseconds) > DateTime.Now);

            return success;
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static async Task<bool> RunAsyncTest(this Task me)
        {
            bool success = false;
            try
            {
                // A canceled or faulted task throws here, so any exception is logged at debug
                // level and yields false.
                await me;
                success = me.Status == TaskStatus.RanToCompletion;
            }
            catch (Exception e)
            {
                Log.Debug($"{me.Status}: Threw while running an async task. {e.Message}");
                // just swallow the excepion here
                // we use this to optionally test if a void return task 
                // threw when run async.
            }

            return success;
        }

        public static async Task ShortcutDelay(TimeSpan timeSpan, CancellationToken token)
        {
            // The empty continuation absorbs the cancellation exception, so cancelling the token
            // ends the delay early without throwing.
            await Task.Delay(timeSpan, token).ContinueWith(t => {/* do nothing */});
        }
    }

    internal static class VxSdkResultExtensions
    {
        public static bool IsSuccessful(this Value value)
        {
            // receiving_Metadata counts as success alongside SUCCESS.
            return value == Value.SUCCESS || value == Value.receiving_Metadata;
        }
    }
}
