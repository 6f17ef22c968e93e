/*
 * Declares a path search between two tiles that avoids excluded tiles and may yield null.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace BuildTools
{
    public interface IPathFinder<T>
    {
        [CanBeNull]
        List<T> FindWay([NotNull] Tile start, [NotNull] Tile targetTile, [NotNull] IEnumerable<Tile> except);
    }
}
