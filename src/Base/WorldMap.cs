/*
 * Holds the campaign's islands, links each one to its nearest neighbours, and decides which
 * islands show on the map.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

public class WorldMap
{
    [NotNull, ItemNotNull] public List<Island> islands = new List<Island>();

    [Inject, NotNull] private GlobalInfo globalInfo;

    [NotNull]
    private IEnumerable<Island> NearestIslands([NotNull] Island a)
    {
        return islands.Where(i => i != a).OrderBy(i => (a.position - i.position).sqrMagnitude);
    }

    public bool Visible(Island i)
    {
        // Unlike Island.CanBeReached, visibility ignores tier progress and the override.
        return i.visited || i.num==0 || i.linkedIslands.Any(j => j.visited);
    }

    public void GenerateIslandLinks()
    {
        foreach (var island in islands)
        {
            // Links go both ways to the three nearest islands by squared distance, so an island
            // can end up with more than three links.
            foreach (var nearestIsland in NearestIslands(island).Take(3))
            {
                island.linkedIslands.SafeAdd(nearestIsland);
                nearestIsland.linkedIslands.SafeAdd(island);
            }
        }
    }
}
