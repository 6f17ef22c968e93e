/*
 * Implements farm zones. FarmBuildabilityChecker decides which tiles a zone may include.
 * FarmZoneCC sorts each tile into a work state, and that state drives the work lists, the status
 * warning and product selection. The chosen planttype determines the output goods. ToggleProduct
 * pushes those goods into the filter of every output stockpile, and Warning checks them against
 * the same stockpiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class FarmBuildabilityChecker
{
    /// <summary>
    /// A tile qualifies only if it is walkable, fertile, owned by the player faction and open to
    /// zone placement.
    /// </summary>
    public bool TileValid([NotNull] Tile t)
    {
        // walkable belegbar und nicht town
        return t.type.Walkable
               && t.faction == Faction.Player
               && t.CanPlaceZone
               && t.type.Fertile;
    }
}

public class FarmZoneCC : ZoneCC, IProductionStatus, IWarningFlagTarget, IFarmProductionSelection, IOutputStockpiles, IPriorityOwner
{
    public ObjectType planttype;

    [Inject, NotNull] protected ObjectTypeRepo objectTypeRepo;

    [Inject, NotNull] private ObjectDestroyer objectDestroyer;

    [Inject, NotNull] public  StockpileCollection  outputStockpiles;
    [Inject, NotNull] private FactionUtil          factionUtil;
    [Inject, NotNull] private FarmBuildabilityChecker farmBuildabilityChecker;

    public int priority = 2;

    public int GetPriority() => priority;

    public void SetPriority(int val)
    {
        priority = val;
    }

    /// <summary>
    /// Subclasses turn these off to skip the TILL and WATER states in GetState.
    /// </summary>
    public virtual bool NeedsTilling => true;
    public virtual bool NeedsWatering => true;

    public Recipe CurrentRecipe => null;

    public float CurrentCompletion => 0;

    /// <summary>
    /// Output goods are parsed from the MinesTo recipe string of planttype, with duplicates
    /// collapsed. Without a plant type or mineable info the result is empty.
    /// </summary>
    public IEnumerable<ObjectType> DeliveringTypes()
    {
        var result = new List<ObjectType>();
        var mineableInfo = planttype?.mineableInfo;
        if (mineableInfo != null)
        {
            result.AddRange(Util.ParseRecipieString(mineableInfo.MinesTo).Select(objectTypeRepo.Get));
        }

        return result.Distinct();
    }

    public override bool TileValid([NotNull] Tile t)
    {
        return farmBuildabilityChecker.TileValid(t);
    }

    public virtual bool PlantOnTile([CanBeNull] Tile t)
    {
        return true;
    }

    public StockpileCollection OutputStockpiles => outputStockpiles;

    /// <summary>
    /// Returns only the first type parsed from MinesTo, or null when no plant type or recipe is
    /// set.
    /// </summary>
    [CanBeNull]
    private ObjectType GetOutputType()
    {
        var recipeString = planttype?.mineableInfo?.MinesTo;
        if (recipeString == null)
        {
            return null;
        }

        return Util.ParseRecipieString(recipeString).Select(objectTypeRepo.Get).FirstOrDefault();
    }

    public enum TileState
    {
        TILL, WATER, PLANT, GROW, HARVEST, IGNORE
    }

    /// <summary>
    /// The first matching check wins. A null or excluded tile is IGNORE, an untilled one TILL, one
    /// whose farmLand needs water WATER, an empty one PLANT, an unripe plant GROW and a ripe plant
    /// HARVEST. A tilled, watered tile with an unripe plant therefore gives GROW.
    /// </summary>
    public TileState GetState([CanBeNull] Tile t)
    {
        if (t == null)
        {
            return TileState.IGNORE;
        }

        if (!PlantOnTile(t))
        {
            return TileState.IGNORE;
        }

        if (NeedsTilling && !t.IsTilled())
        {
            return TileState.TILL;
        }

        if (NeedsWatering && t.farmLand != null)
        {
            if (t.farmLand.NeedsWater)
            {
                return TileState.WATER;
            }
        }

        var plant = t.plant;
        if (plant == null)
        {
            return TileState.PLANT;
        }
        var pc = plant.GetComponent<PlantCC>();
        if (pc == null)
        {
            throw new ArgumentNullException(nameof(pc));
        }

        if (!pc.IsGrown)
        {
            return TileState.GROW;
        }

        return TileState.HARVEST;
    }

    /// <summary>
    /// Removing a tile from the zone also destroys its farmland and plant objects.
    /// </summary>
    public override void RemoveTile(Tile t)
    {
        if (t == null)
        {
            throw new ArgumentNullException(nameof(t));
        }

        base.RemoveTile(t);
        if (t.farmLand != null)
        {
            objectDestroyer.Destroy(t.farmLand.gameObject, true);
        }

        if (t.plant != null)
        {
            objectDestroyer.Destroy(t.plant.gameObject, true);
        }
    }

    /// <summary>
    /// Blocking problems come first and set the flag to true. The later results only describe
    /// current work, in the order harvest, plant, till, water, then idle.
    /// </summary>
    public override (bool, string) Warning()
    {
        if (planttype == null)
        {
            return (true, "Farm.Status.Paused");
        }

        if (!outputStockpiles.NotNull().Any())
        {
            return (true, "Farm.Status.NoOutput");
        }

        // Raised when no output stockpile's filter accepts the product. If the plant has no output
        // type, every stockpile passes and this warning is skipped.
        if (outputStockpiles.NotNull().None(sp =>
        {
            var type = GetOutputType();
            return type == null || sp != null && sp.GetTypeFilter().AcceptsType(type, 0);
        }))
        {
            return (true, "Farm.Status.NoOutputForProduct");
        }

        if (InvalidTerrain())
        {
            return (true, "Farm.Status.InvalidTerrain");
        }

        if (Split)
        {
            return (true, "Status.ZoneSplit");
        }

        if (NoFarmWorkers())
        {
            return (true, "Farm.Status.NoWorkers");
        }

        if (ToHarvest().Any())
        {
            return (false, "Farm.Status.Harvest");
        }

        if (ToPlant().Any())
        {
            return (false, "Farm.Status.Plant");
        }

        if (ToTill().Any())
        {
            return (false, "Farm.Status.Till");
        }

        if (this.tiles.Any(t => t.farmLand != null && t.farmLand.NeedsWater))
        {
            return (false, "Farm.Status.Water");
        }

        return (false, "Farm.Status.Idle");
    }

    /// <summary>
    /// True when no player actor has Agriculture priority and can reach the zone's first tile. An
    /// empty zone always counts as having no workers.
    /// </summary>
    private bool NoFarmWorkers()
    {
        return !factionUtil.All(Faction.Player).Any(ac
            => ac != null && ac.workSystem.preference.GetTaskPriority("Agriculture") && tiles.Any() && ac.CanAccess(tiles.FirstOrDefault().NN("tiles.FirstOrDefault()")));
    }

    /// <summary>
    /// Flags a crop restricted by GrowsOnTile when no tile type name in the zone appears in that
    /// string. This is a substring test, whereas ToPlant splits the list on commas and matches
    /// whole names.
    /// </summary>
    public bool InvalidTerrain()
    {
        return planttype != null
               && planttype.plantInfo != null
               && !string.IsNullOrEmpty(planttype.plantInfo.GrowsOnTile)
               && tiles.None(t => t != null && planttype.plantInfo.GrowsOnTile.Contains(t.type.name));
    }

    /// <summary>
    /// After the base toggle, the actor's task group is set to Agriculture.
    /// </summary>
    public override void ToggleWorker([CanBeNull] ActorCC ac)
    {
        if (ac != null)
        {
            base.ToggleWorker(ac);
            if (ac != null)
            {
                ac.workSystem.preference.SetTaskGroup("Agriculture");
            }
        }
    }


    public void PropagateToOutputs([CanBeNull] IGoodContainer stockpileZoneCc)
    {
        if (planttype?.mineableInfo != null)
        {
            foreach (var s in Util.ParseRecipieString(planttype.mineableInfo.MinesTo))
            {
                foreach (var o in outputStockpiles.NotNull())
                {
                    o.GetTypeFilter().AddType(objectTypeRepo.Get(s), 0);
                }
            }
        }
    }

    [NotNull]
    public IEnumerable<Tile> ToTill()
    {
        // Tiles that still hold items are left out. ItemsInTheWay lists those items for untilled
        // tiles.
        return tiles.Where(t => GetState(t) == TileState.TILL).Where(TileExt.FreeOfItems);
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<Tile> ToPlant()
    {
        var planttiles = planttype?.plantInfo?.GrowsOnTile;
        return tiles.Where(t => GetState(t) == TileState.PLANT)
            .Where(t => string.IsNullOrEmpty(planttiles) || planttiles.CommaSplit().Contains(t.type.name))
            .Where(TileExt.FreeOfItems);
    }

    [NotNull]
    public IEnumerable<Tile> ToHarvest()
    {
        return tiles.Where(t => GetState(t) == TileState.HARVEST);
    }

    public virtual IEnumerable<ObjectType> GetPossibleProducts()
    {
        return objectTypeRepo.All.Where(t => t.plantInfo?.IsCrop == true);
    }

    public bool IsProductActive([CanBeNull] ObjectType t)
    {
        return planttype == t;
    }

    /// <summary>
    /// A null type is never buildable. A type without a GrowsOnTile restriction always is;
    /// otherwise some tile type name must occur in that string.
    /// </summary>
    public bool IsProductBuildable([CanBeNull] ObjectType o)
    {
        if (o == null)
        {
            return false;
        }

        return string.IsNullOrEmpty(o.plantInfo?.GrowsOnTile)
               || tiles.Any(t => o.plantInfo.GrowsOnTile.Contains(t.type.name));
    }

    /// <summary>
    /// Switching product also updates the output stockpile filters. Choosing null leaves the
    /// filters unchanged, and Warning then reports the farm as paused.
    /// </summary>
    public void ToggleProduct([CanBeNull] ObjectType t)
    {
        planttype = t;
        this.PropagateToOutputs(null);
    }

    [ItemNotNull]
    public IEnumerable<GameObject> ItemsInTheWay()
    {
        return tiles.Where(t => !t.IsTilled()).SelectMany(t => t.itemsOnTile);
    }
}
