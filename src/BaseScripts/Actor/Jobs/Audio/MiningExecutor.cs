/*
 * Takes one unit of mineable content from a world object, spawns it as an item on a drop tile, and
 * either hands it to an actor or creates a transport job for it. Mine is the entry point. It
 * checks that content remains and that the object is not an ungrown plant, calls MineOneUnit to
 * make the item, fires the mining signal, and calls CleanUp once no content is left. CleanUp
 * destroys the object and any soil-attached objects on its tile, and can spawn a follow-up object
 * named in the object's meta info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

[Bind(Bind.From.New)]
public class MiningExecutor
{
    [Inject] private ObjectFactory objectFactory;
    [Inject] private ObjectDestroyer objectDestroyer;
    [Inject] private TransportJobFactory transportJobFactory;
    [Inject] private ObjectTypeRepo objectTypeRepo;
    [Inject] private UnlockChecker unlockChecker;
    [Inject] private TileEnumerator tileEnumerator;
    [Inject] private Signal.MiningTaskExecuted miningTaskExecuted;

    [CanBeNull]
    public Actions.Task Mine([NotNull] GameObject gameObject, [CanBeNull] Actions.Task originaltask = null, [CanBeNull] ActorCC actor = null, [CanBeNull] Tile stockpiletile = null, [CanBeNull] Tile droptile = null, bool critical = false, bool registerType = true)
    {
        if (gameObject == null) throw new ArgumentNullException("gameObject");
        List<string> mineable = gameObject.AccessMineableContent();
        // If the content list is empty or CanMineFrom refuses, the else branch runs CleanUp and no
        // item is produced.
        if (mineable.Any() && CanMineFrom(gameObject))
        {
            GameObject o = MineOneUnit(gameObject, actor, mineable, droptile, critical, registerType);
            miningTaskExecuted.Fire();
            // The content is read again after the unit was taken, so the object is removed as soon
            // as its last entry has been mined.
            mineable = gameObject.AccessMineableContent();
            if (mineable.Count == 0) CleanUp(gameObject);
            
            if (o != null)
            {
                // A stockpile tile wins and keeps the original task. Without one, an actor gets a
                // transport job with no original task. With neither, null is returned and the item
                // stays where it was dropped.
                if (stockpiletile != null) return transportJobFactory.Create(stockpiletile, o, originaltask);
                if (actor != null) return transportJobFactory.Create(actor, o, null);
            }
        }
        else
        {
            CleanUp(gameObject);
        }

        return null;
    }

    private static bool CanMineFrom([NotNull] GameObject gameObject)
    {
        if (gameObject == null) throw new ArgumentNullException("gameObject");
        
        // Only a PlantCC that is not yet grown blocks mining, so objects without one can always be
        // mined.
        PlantCC plant = gameObject.GetComponent<PlantCC>();
        if (plant != null && !plant.IsGrown) return false;
        
        return true;
    }

    private void CleanUp([NotNull] GameObject gameObject)
    {
        if (gameObject == null) throw new ArgumentNullException("gameObject");
        Tile tile = TileManager.Get(gameObject);
        // Objects on the same tile whose type is marked AttachToSoil are destroyed along with this
        // one. Without a tile, the list stays null and this step is skipped.
        List<GameObject> attached = tile?.stuffOnTile.Where(s => s.GetObjectType().mineableInfo?.AttachToSoil ?? false).ToList();
        if (attached != null)
        {
            foreach (GameObject a in attached) objectDestroyer.Destroy(a);
        }

        if (gameObject.HasMeta())
        {
            MetaInfo meta = gameObject.Meta();
            // The rotation is 0, 90, 180 or 270 degrees, because the integer Random.Range excludes
            // its upper bound of 4.
            if (!string.IsNullOrEmpty(meta.SpawnOnMine) && tile != null) objectFactory.Create(objectTypeRepo.Get(meta.SpawnOnMine), tile.x, tile.y, null, 0f, Random.Range(0, 4) * 90, -1, Faction.Neutral, true);
        }
        else
        {
            Debug.LogError("No meta for " + gameObject.name);
        }

        objectDestroyer.Destroy(gameObject);
    }

    /// <param name="gameObject">used to judge this.</param>
    /// <param name="actor">if null, don't pick up.</param>
    [NotNull]
    private GameObject MineOneUnit([NotNull] GameObject gameObject, [CanBeNull] ActorCC actor, [NotNull] List<string> typesLeft, [CanBeNull] Tile dropontile, bool critical, bool registerType)
    {
        if (gameObject == null) throw new ArgumentNullException("gameObject");
        if (typesLeft == null) throw new ArgumentNullException("typesLeft");
        // When no drop tile is given, the nearest free tile within 20 is used, falling back to the
        // object's own tile.
        dropontile ??= tileEnumerator.NearestTileWhere(gameObject, TileExt.Free, 20) ?? TileManager.Get(gameObject); // fill next to mined object

        if (dropontile == null || dropontile.Equals(null)) throw new NullReferenceException("dropontile");

        // In critical mode the first entry of the shuffled list is taken, otherwise Pop picks it.
        // Remove then deletes one occurrence of that name, so ["ore","ore"] still holds one "ore"
        // afterwards.
        string good = critical ? typesLeft.Shuffle().FirstOrDefault() : typesLeft.Shuffle().Pop();
        typesLeft.Remove(good);
        ObjectType ot = objectTypeRepo.Get(good);
        GameObject goodgo = objectFactory.Create(ot, dropontile);
        // MiningJobCC passes false when the content came from random loot, so those items are not
        // registered with the unlock checker.
        if (registerType) unlockChecker.RegisterType(ot, goodgo);
        // Equals(null) also treats a destroyed Unity actor as absent, and the item is then left on
        // the drop tile.
        if (actor != null && !actor.Equals(null))
        {
            CarryCC carryCc = actor.GetComponent<CarryCC>();
            if (carryCc == null) throw new ArgumentNullException(nameof(carryCc));
            carryCc.Pickup(goodgo);
        }

        return goodgo;
    }
}
