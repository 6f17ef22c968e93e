/*
 * Keeps the world map's link arrows in step with the map. UpdateArrows returns every arrow it drew
 * before to the shared pool. It then draws one arrow for each link whose two islands are both
 * visible. CreateArrow sets up each pooled arrow and records it so the next update can release it.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
///     Draws the sea routes of the world map: an arrow for each link between two islands that the fog does not hide,
///     from the visited island towards the other one.
/// </summary>
[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true, null, null, Bind.SceneWorldMap)]
public class WorldMapIslandLinks : MonoBehaviour
{
    [Inject]
    [NotNull]
    private ArrowManager.ArrowPool pool;

    [NotNull]
    private readonly List<GameObject> arrows = new List<GameObject>();

    private readonly Color linkColor = new Color(.2f, .65f, .85f);

    public void UpdateArrows([NotNull] WorldMap wm)
    {
        // Pooled arrows are hidden before they are despawned, so none left over from a former
        // update stay on screen.
        foreach (var arrow in arrows)
        {
            arrow.SetActive(false);
            pool.Despawn(arrow);
        }

        arrows.Clear();

        foreach (var island in wm.islands.Where(wm.Visible))
        {
            // Only the partner with the higher num is taken, so a pair of islands that list each
            // other gets one arrow, not two.
            foreach (var linked in island.linkedIslands.Where(i => i.num > island.num && wm.Visible(i)))
            {
                // The arrow points from the visited island to the unvisited one. If both or
                // neither are visited, it points from the lower num to the higher, e.g. island 2
                // to island 5.
                if (linked.visited && !island.visited)
                {
                    CreateArrow(linked, island);
                }
                else
                {
                    CreateArrow(island, linked);
                }
            }
        }
    }

    private void CreateArrow([NotNull] Island from, [NotNull] Island to)
    {
        var arrowgo = pool.Spawn();
        arrowgo.SetParent(gameObject);
        arrows.Add(arrowgo);

        var arrowRenderer = arrowgo.GetComponentNotNull<ArrowRenderer>();
        // A pooled arrow still holds the state of its former use, so it is reset before new
        // positions are set.
        arrowRenderer.Reset();
        arrowRenderer.SetPositions(Position(from), Position(to));
        arrowRenderer.color = linkColor;
        arrowRenderer.speed = 0.3f;
        arrowgo.SetActive(true);
        // Segments are rebuilt after the positions, colour and speed are set and the object is
        // active.
        arrowRenderer.UpdateSegments();
    }

    // Where WorldMapIslandVisualizer puts the island.
    private static Vector3 Position([NotNull] Island island)
    {
        // Map cells are 8 wide and 7 deep. Island (1, 1) lands at x = 8 − 4 − 5 = −1 and z = 7 −
        // 3.5 = 3.5.
        return new Vector3(island.position.x * 8f - 4f - 5f, 0f, island.position.y * 7f - 3.5f);
    }
}
