/*
 * Builds one A* grid graph sized to the map, with an RVO simulator, and keeps each grid node in
 * step with its game tile. Init is the injection hook and must run first: it adds and initializes
 * AstarPath, then CreateGraph adds, sizes, centers and scans the graph. The graph lives in a
 * static field, so the static UpdateTile can work without an instance, and it does nothing until
 * the graph exists. For each tile it writes the node height, walkability and a penalty chosen from
 * road, building obstacle map, zone or contents, then recalculates the node's connections.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Bind(
    bindFrom: Bind.From.NewComponentOnNewGameObject,
    bindAs: Bind.As.Single)]
public class NavGraphMaster : MonoBehaviour
{
    [Inject, NotNull] private MapSizeInfo mapSizeInfo;
    /// <summary>
    /// Static so that the static UpdateTile and the instance GetNode share one graph, and each
    /// CreateGraph call replaces it.
    /// </summary>
    private static GridGraph graph;
    private AstarPath astarPath;

    [Inject]
    private void Init()
    {
        astarPath = gameObject.AddComponentNotNull<AstarPath>();
        // Scanning is deferred because the graph is only added and sized in CreateGraph, which
        // scans explicitly at its end.
        astarPath.scanOnStartup = false;
        astarPath.Init();
        var rvoSimulator = gameObject.AddComponentNotNull<Pathfinding.RVO.RVOSimulator>();
        rvoSimulator.symmetryBreakingBias = 0.2f;
        rvoSimulator.desiredSimulationFPS = 10;
        rvoSimulator.doubleBuffering = true;
        // Must come after astarPath is assigned above, since CreateGraph throws when astarPath is
        // null.
        CreateGraph();
    }

    private void CreateGraph()
    {
        if (astarPath == null)
        {
            throw new NullReferenceException(nameof(astarPath));
        }
        astarPath.debugMode = GraphDebugMode.Penalty;
        astarPath.logPathResults = PathLog.OnlyErrors;
        // AddGraph returns the base graph type, and the as-cast yields null if it is not a
        // GridGraph, which the next check turns into an exception.
        graph = astarPath.data.NN("astarPath.data").AddGraph(typeof(GridGraph)) as GridGraph;
        if (graph == null)
        {
            throw new NullReferenceException(nameof(graph));
        }
        // Centering on half the map size minus half a cell puts node centers on integer
        // coordinates. With a map size of 64 the center is 31.5, so the graph spans -0.5 to 63.5
        // and the nodes sit at 0 through 63, matching tile x and y.
        graph.center = new Vector3((int) mapSizeInfo / 2f - 0.5f, 0f, (int) mapSizeInfo / 2f - 0.5f);
        // Width and depth equal the map size with a node size of 1, so there is one node per tile.
        graph.SetDimensions((int) mapSizeInfo, (int) mapSizeInfo, 1);
        // When connections are calculated, neighbors whose heights differ by more than 1 world
        // unit are left unconnected.
        graph.maxClimb = 1f;
        if (graph == null)
        {
            throw new NullReferenceException(nameof(graph));
        }
        Debug.Log("graph created");
        astarPath.Scan();
    }

    [CanBeNull]
    public GridNodeBase GetNode(int x, int y)
    {
        // Returns null while no graph has been created.
        return graph?.GetNode(x, y);
    }

    public static void UpdateTile([CanBeNull] Tile tile, float height)
    {
        if (tile == null) return;
        if (graph == null) return;
        // Silently skips the update while no A* instance is active.
        if (AstarPath.active == null) return;
        try
        {
            var node = graph.GetNode(tile.x, tile.y) as GridNode;
            if (node == null)
            {
                throw new NullReferenceException($"node for tile {tile}");
            }

            // Only the node's Y changes, in the thousandths that Int3 uses, so a height of 1.5
            // becomes 1500.
            node.position = new Int3(node.position.x, (int) (1000 * height), node.position.z);

            //walkable for all tiles with terrain and no mountains
            var walkable = (tile.type.Walkable || tile.foundation != null) && !tile.hasMountain;

            if (tile.road != null)
            {
                // Roads get a fixed 100, far below the 2000 an empty tile gets in the last branch,
                // so paths favour them.
                node.Penalty = 100;
            }
            else if (tile.building != null && tile.building.HasMeta() && !tile.building.HasComponent<ConstructionJobCC>())
            {
                var info = tile.building.GetObjectType();
                if (info.buildingInfo != null)
                {
                    var obsmap = info.buildingInfo.ProcessedObstacleMap(info);
                    if (obsmap != null)
                    {
                        var angle = tile.building.SafeRotation().eulerAngles.y;
                        // Moves the tile's offset from the building origin back by the building's
                        // yaw, so the obstacle map is sampled in the building's own unrotated
                        // frame.
                        var rotatedTilePos = Quaternion.Euler(0f, -angle, 0f) *
                                             ((Vector3)tile - tile.building.SafePosition());

                        int tilePosHeight = obsmap.GetPenalty(rotatedTilePos);

                        //use high penalties, so AI Paths don't go near walls
                        node.Penalty = (uint) (tilePosHeight * 1000 + 1000);
                    }
                    else
                    {
                        // A building with info but no processed obstacle map gets the same 8000 as
                        // a building without info.
                        node.Penalty = 8000;
                    }
                }
                else
                {
                    // Blocked
                    node.Penalty = 8000;
                }
            }
            //pasture should be penalized only in ai paths, but
            //they would not use different graphs without wall and stuff on tile do rebuild the graph
            else if (tile.zone != null && !(tile.zone is PastureZoneCC))
            {
                // Pastures fall through to the contents-based branch below.
                node.Penalty = 3500;
            }
            else
            {
                // Each thing in stuffOnTile adds 10 to the factor and each item subtracts 5. An
                // empty tile gives 2000, and two stuff entries with no items give 2000 × 21 =
                // 42000.
                node.Penalty = (uint) (2000 * (1 + 10 * tile.stuffOnTile.Count() - 5 * tile.itemsOnTile.Count()));
            }

            // Set after every penalty branch, so a road on a mountain still ends up unwalkable.
            node.Walkable = walkable;

            // Rebuilds this node's links to its neighbors so the new height and walkability take
            // effect.
            graph.CalculateConnections(node);
        }
        catch (Exception e)
        {
            // Any failure, including a missing node, is logged rather than thrown, so callers
            // never see it.
            Debug.LogError($"Error in navgraph update for {tile}: {e}");
        }
    }
}
