/*
 * Tile helpers: one removes a tile from its zone and destroys its auto-removed scenery, the other
 * tests whether a component stands on a tile.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
internal class TileUtil {
    [Inject] [NotNull] ObjectDestroyer objectDestroyer;

    public void Clear([NotNull] Tile tile) {
        if (tile.zone != null) {
            tile.zone.RemoveTile(tile);
        }

        if (tile.autoRemoveScenery != null) {
            objectDestroyer.Destroy(tile.autoRemoveScenery);
        }
    }


    public bool OnTile([NotNull] Tile t, [NotNull] Component c) {
        if (c == null) {
            throw new System.ArgumentNullException(nameof(c));
        }

        var transform = c.transform;
        if (transform == null) {
            return false;
        }
            
        var pos     = transform.position;

        // Positions are rounded to the nearest integer, so a component at (3.4, 7.6) counts as on
        // tile (3, 8).
        return t.x == Mathf.RoundToInt(pos.x) && t.y == Mathf.RoundToInt(pos.y);
    }
}
