/*
 * Empties a ConcurrentQueue by dequeuing until it is empty, including items added meanwhile.
 */
using System.Collections.Concurrent;

namespace OCCommon.Extensions
{
    public static class QueueExtensions
    {
        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            while (queue.TryDequeue(out T item))
            {
                // Do nothing
            }
        }
    }
}
