// Stand-in for Phoenix's collection extensions: AddRange for any collection.
using System.Collections.Generic;

namespace Pelco.Phoenix.Common.Extensions.CollectionExtensions
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
        }
    }
}
