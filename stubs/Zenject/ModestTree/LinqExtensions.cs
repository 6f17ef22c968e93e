// Stand-in for ModestTree.LinqExtensions (Zenject's collection helpers): the ones the game uses.
using System.Collections.Generic;
using System.Linq;

namespace ModestTree
{
    public static class LinqExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
        {
            return !enumerable.Any();
        }

        // All items but the given one.
        public static IEnumerable<T> Except<T>(this IEnumerable<T> list, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            return list.Where(x => !comparer.Equals(x, item));
        }
    }
}
