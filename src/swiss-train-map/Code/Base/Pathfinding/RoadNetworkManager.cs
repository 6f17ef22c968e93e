/*
 * Keeps one road per tile: if a tile already holds another road, a blueprint occupant is destroyed
 * and replaced, otherwise the current road is destroyed; a tile with no road takes the current
 * one.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class RoadNetworkManager {
    [Inject, NotNull, ItemNotNull]
    private List<RoadCC> roads;
    
    [Inject, NotNull] private ObjectDestroyer objectDestroyer;

    public void CleanDuplicateRoads() {
        // Iterates over a list copy taken before any road is destroyed.
        foreach (RoadCC r in roads.NotNull().ToList()) {
            Tile t = r.GetTile();
            if (t == null) {
                continue;
            }
            if (objectDestroyer == null) throw new System.Exception(nameof(objectDestroyer));

            if (t.road != null && t.road.gameObject != null && t.road != r) {
                if (t.road.gameObject.HasComponent<IsBlueprint>()) {
                    objectDestroyer.Destroy(t.road.gameObject, true);
                    t.road = r;
                }
                else {
                    // The tile keeps its road.
                    objectDestroyer.Destroy(r.gameObject, true);
                }
            }
            else if (t.road == null) {
                t.road = r;
            }
        }
    }
}
