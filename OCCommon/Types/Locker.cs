/*
 * Async mutual exclusion: await Lock() inside a using statement, and disposing the returned Locker
 * frees the one-slot semaphore. It is not reentrant, and each Dispose must follow a Lock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace OCCommon.Types
{
    public class Locker : IDisposable
    {
        private readonly SemaphoreSlim _sem;

        public Locker()
        {
            _sem = new SemaphoreSlim(1, 1);
        }

        public async Task<Locker> Lock()
        {
            await _sem.WaitAsync();
            return this;
        }

        public void Dispose()
        {
            _sem.Release();
        }
    }
}
