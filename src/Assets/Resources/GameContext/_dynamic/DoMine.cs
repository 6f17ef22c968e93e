/*
 * Marks mineable objects on player-owned tiles with a mining job and queues an undo that strips
 * those jobs again. A normal drag marks every mineable object inside the selection. With alt held,
 * the first mineable object found in the selection sets a type, and every mineable object of that
 * type on player tiles without a zone is marked, wherever it is on the map. MarkToMine is static
 * and adds a job only once per object.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once ClassTooBig
public class DoMine : AbstractDo {
    // ReSharper disable once MethodTooLong
    public override Texture2D CursorIcon() {
        return cursorRepo.mine;
    }

    public override string IconName() {
        return "Mine";
    }

    public override string ButtonID() {
        return "Mine";
    }


    public override void OnSelect(GameObject _go, IEnumerable<Tile> tiles) {
        // This query is lazy, so its filter runs again on every Contains call below.
        var tilesInTerritory = tiles.Where(t => t != null && t.faction == Faction.Player);
        
        // trees and stones
        soundEvent.Fire("PlaceZone", null);
        if (inputUtil.alt()) {
            // The alt path uses the selection only to choose a type; the objects it marks are then
            // taken from the whole map.
            var firstObject = tagRepo.AllObjects.Where(ExtMetaGameObject.CanBeMined).FirstOrDefault(go =>
                go!=null && tilesInTerritory.Contains(TileManager.Get(go)));
            if (firstObject != null) {
                var type = ExtMetaGameObject.GetObjectType(firstObject);
                // Objects on zoned tiles are left out, as are tiles not owned by the player.
                var objectsToMine = tagRepo.AllObjects.Where(ExtMetaGameObject.CanBeMined)
                    .Where(go => go != null && ExtMetaGameObject.GetObjectType(go) == type && TileManager.Get(go)?.zone == null && TileManager.Get(go)?.faction == Faction.Player)
                    .ToList();
                foreach (var objectToMine in objectsToMine) {
                    MarkToMine(objectToMine);
                }

                if (undoQueue != null) {
                    undoQueue.Enqueue(() => {
                        UndoMine(objectsToMine);
                    });
                }
            }
        } else {
            // Each call is snapshotted with ToList, so the undo closure refers to exactly the
            // objects marked here.
            var objectsToMine = tagRepo.AllObjects.Where(ExtMetaGameObject.CanBeMined)
                .Where(go => go != null && tilesInTerritory.Contains(TileManager.Get(go))).ToList();
            foreach (var objectToMine in objectsToMine) {
                MarkToMine(objectToMine);
            }

            if (undoQueue != null) {
                undoQueue.Enqueue(() => {
                    UndoMine(objectsToMine);
                });
            }
        }
    }

    /// <summary>
    /// Objects destroyed since marking are skipped; the rest lose their MiningJobCC.
    /// </summary>
    private void UndoMine([NotNull] List<GameObject> objectsToMine) {
        foreach (var o in objectsToMine.Where(o => o!=null)) {
            o.SafeRemoveComponent<MiningJobCC>();
        }
    }

    public static void MarkToMine(
        // ReSharper disable once RedundantNameQualifier
        [NotNull] GameObject go)
    {
        if (go == null) {
            throw new ArgumentNullException(nameof(go));
        }
        // An existing job is kept, so marking twice is harmless. Types without mineableInfo are
        // ignored.
        if (go.GetComponent<MiningJobCC>() == null) {
            var mineableInfo = ExtMetaGameObject.GetObjectType(go).mineableInfo;
            if (mineableInfo != null) {
                go.AddComponentInject<MiningJobCC>().Init(mineableInfo, ExtMetaGameObject.GetObjectType(go));
            }
        }
    }
}
