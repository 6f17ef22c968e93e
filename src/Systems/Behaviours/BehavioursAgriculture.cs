/*
 * Builds agriculture tasks for actors: clearing items out of zones, watering, tilling, planting
 * and harvesting in farm and grove zones. Each public method returns a task for the given actor,
 * or null when nothing applies. Actors outside the player faction always get null. Tasks are
 * chains of goto, pickup, drop, water, plant, till or harvest actions from the injected
 * TaskFactory. Candidates are filtered by the actor's access and by AvailableElements before one
 * is picked. Grove zones go through the same private helpers as farm zones, which compiles because
 * GroveZoneCC converts to FarmZoneCC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, scene: 9)]
public class BehavioursAgriculture
{
    [Inject][NotNull][ItemNotNull] private List<FarmZoneCC> farmZones;
    [Inject][NotNull][ItemNotNull] private List<GroveZoneCC> groveZones;
    [Inject][NotNull] private TagRepo tagRepo;
    [Inject][NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject][NotNull] private TileEnumerator tileEnumerator;
    [Inject][NotNull] private TaskFactory taskFactory;

    [CanBeNull]
    public Actions.Task GroveClear([NotNull] ActorCC actor)
    {
        return Clear(actor, groveZones);
    }

    [CanBeNull]
    public Actions.Task FarmClear([NotNull] ActorCC actor)
    {
        return Clear(actor, farmZones);
    }

    [CanBeNull]
    private Actions.Task Clear([NotNull] ActorCC actor, [NotNull][ItemNotNull] IEnumerable<FarmZoneCC> zonelist)
    {
        if (actor.faction != Faction.Player) return null;
        // Items blocking any zone are tried nearest first. An item with no free drop tile is
        // skipped, so the first item that has one wins.
        foreach (var element in zonelist.SelectMany(z => z.ItemsInTheWay()).AvailableElements().Where(actor.CanAccess).OrderByDistanceTo(actor))
        {
            var tile = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(element, actor);
            // The task carries the item from its spot to the chosen tile, is labelled with the
            // item's name and grants no experience.
            if (tile != null) return taskFactory.Task().Init(taskFactory.Goto().Init(element), taskFactory.Pickup().Init(element), taskFactory.Goto().Init(tile), taskFactory.Drop().Init(tile, element)).SetTexts(element.GetObjectType().localizedName).GivesNoXP();
        }
        return null;
    }
    
    [CanBeNull]
    public Actions.Task FarmWater([NotNull] ActorCC actor)
    {
        return Water(actor, farmZones);
    }

    [CanBeNull]
    private Actions.Task Water([NotNull] ActorCC actor, [NotNull] IEnumerable<FarmZoneCC> zonelist)
    {
        if (actor.faction != Faction.Player) return null;
        // Only the nearest accessible, available bucket is used. With no bucket, or no tile for
        // it, no watering task is made.
        var waterBuckets = tagRepo.Items.Where(i => i.GetObjectType().name == "WaterBucket" && actor.CanAccess(i)).AvailableElements().OrderByDistanceTo(actor);
        var waterBucket = waterBuckets.FirstOrDefault();
        if (waterBucket == null) return null;
        
        var waterTile = waterBucket.GetTile();
        if (waterTile == null) return null;

        // Zones are tried in order of distance from the bucket's tile to each zone's first tile.
        // Empty zones are left out so that First always has an element.
        foreach (var z in zonelist.Where(z => z != null && z.tiles.Any()).OrderBy(z => waterTile.Dist2(z.tiles.First().NN())))
        {
            // A zone qualifies only if some tile needs water. The trip then takes up to ten tiles
            // that can be watered, lowest GetWater first.
            if (z.tiles.Any(t => t.farmLand != null && t.IsTilled() && t.farmLand.Available() && t.farmLand.NeedsWater && actor.CanAccess(t)))
            {
                var list = z.tiles.Where(t => t.farmLand != null && t.IsTilled() && t.farmLand.Available() && t.farmLand.CanBeWatered && actor.CanAccess(t)).OrderBy(t => t.farmLand.GetWater()).Take(10);
                if (list.Count() != 0)
                {
                    var task = taskFactory.Task().Init();
                    task.Add(taskFactory.Goto().Init(waterBucket));
                    task.Add(taskFactory.Pickup().Init(waterBucket));
                    foreach (var t in list)
                    {
                        task.Add(taskFactory.Goto().Init(t));
                        // The last argument is true only for the final tile of the trip.
                        task.Add(taskFactory.Water().Init(t.farmLand.NN("farmland"), waterBucket, t == list.Last()));
                    }
                    
                    return task.GivesNoXP();
                }
            }
        }

        return null;
    }
    
    [CanBeNull] 
    public Actions.Task HarvestCrop([NotNull] ActorCC actor) => Harvest(actor, farmZones);
    [CanBeNull] 
    public Actions.Task HarvestTree([NotNull] ActorCC actor) => Harvest(actor, groveZones);

    [CanBeNull] public Actions.Task PlantCrop([NotNull] ActorCC actor) => Plant(actor, farmZones);
    [CanBeNull] public Actions.Task PlantTree([NotNull] ActorCC actor) => Plant(actor, groveZones);

    [CanBeNull] private Actions.Task Plant([NotNull] ActorCC actor, [NotNull][ItemNotNull] in IEnumerable<FarmZoneCC> zonelist)
    {
        if (actor.faction != Faction.Player) return null;
        foreach (var zone in zonelist.Where(f => f.planttype != null))
        {
            // A tile qualifies when the zone needs no tilling or the tile has farmland, and when
            // the zone needs no watering or the farmland doesn't need water. The first available
            // tile is returned at once.
            foreach (var element in zone.ToPlant().Where(t => (!zone.NeedsTilling || t.farmLand != null) && (!zone.NeedsWatering || (t.farmLand != null && !t.farmLand.NeedsWater)) && actor.CanAccess(t)).AvailableElements())
            {
                // The experience tier comes from the plant type's base info and defaults to 1.
                return taskFactory.Task().Init(taskFactory.Goto().Init(element),taskFactory.Plant().Init(element)).SetTexts(zone.planttype?.localizedName).SetExperienceFactorTier(zone.planttype?.baseInfo.Tier ?? 1);
            }
        }

        return null;
    }

    [CanBeNull]
    public Actions.Task Till([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player) return null;
        foreach (var zone in farmZones)
        {
            // The first zone that has an accessible, available tile to till wins.
            var tile = zone.ToTill().Where(actor.CanAccess).FirstOrDefault(ExtGameObjectReservation.Available);
            if (tile != null)
            {
                return taskFactory.Task().Init(taskFactory.Goto().Init(tile), taskFactory.Till().Init(tile));
            }
        }
        return null;
    }

    [CanBeNull]
    private Actions.Task Harvest([NotNull] ActorCC actor, [ItemNotNull][NotNull] IEnumerable<FarmZoneCC> zonelist)
    {
        if (actor.faction != Faction.Player) return null;
        foreach (var zone in zonelist.Where(f => f.planttype != null))
        {
            // Only grown plants on the tiles the zone lists for harvest count.
            var plants = from tile in zone.ToHarvest() select tile.plant into plant where plant != null && plant.IsGrown select plant.gameObject;
            foreach (var element in plants.Where(actor.CanAccess).AvailableElements())
            {
                var yieldName = element.AccessMineableContent().FirstOrDefault();
                // The first mineable content name picks a free tile in the output stockpiles. A
                // plant with no yield or no free tile is skipped.
                var stockpiletile = yieldName != null ? zone.outputStockpiles.FreeTile(objectTypeRepo.Get(yieldName)) : null;
                if (stockpiletile == null) continue;
                return taskFactory.Task().Init(taskFactory.Goto().Init(element), taskFactory.Harvest().Init(element, stockpiletile)).SetTexts(zone.planttype?.localizedName).SetExperienceFactorTier(zone.planttype?.baseInfo.Tier ?? 1);
            }
        }

        return null;
    }
}
