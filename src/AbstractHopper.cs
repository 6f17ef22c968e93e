/*
 * Hoppers attach themselves at startup to a storage depot and an auto farm whose covered tiles
 * include the hopper's own tile. InjectFrom must supply the depot list, farm list and tile
 * enumerator before Start runs, because Start searches them once and never again. When nothing
 * matches, depot or farm simply stays null.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public abstract class AbstractHopper : BuildingCC<DepotInfo>
{
    public DepotStorageCC depot;
    public AutoFarmCC farm;

    [NotNull, ItemNotNull]
    private List<IDepot> depots;

    [NotNull]
    [ItemNotNull]
    private List<AutoFarmCC> autoFarmCollection;

    [NotNull]
    private TileEnumerator tileEnumerator;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        depots = injectionFastPath.depots;
        autoFarmCollection = injectionFastPath.autoFarmCollection;
        tileEnumerator = injectionFastPath.tileEnumerator;
    }

    /// <summary>
    /// Hoppers never take part in logistics requests: both queries return false and the toggle does
    /// nothing.
    /// </summary>
    public bool CanRequestFromLogisticsSystem()
    {
        return false;
    }

    public bool RequestingFromLogisticsSystem()
    {
        return false;
    }

    public void ToggleRequestingFromLogisticsSystem()
    {
    }


    private void Start()
    {
        RegisterAtDepotWhenPossible();
        RegisterAtFarmWhenPossible();
    }


    private void RegisterAtDepotWhenPossible()
    {
        // A match that is some other IDepot type becomes null here, so the hopper stays
        // unregistered even if a storage depot also covers the tile.
        depot = FindStorageDepotOnSameTile() as DepotStorageCC;
        if (depot != null)
        {
            depot.RegisterHopper(this);
        }
    }

    private void RegisterAtFarmWhenPossible()
    {
        farm = FindAutoFarmOnSameTile();
        if (farm != null)
        {
            farm.RegisterHopper(this);
        }
    }

    [CanBeNull]
    private IDepot FindStorageDepotOnSameTile()
    {
        // The cast to Component makes Unity's null check skip destroyed depots; the first depot
        // whose zero-margin footprint contains this tile wins.
        return depots.FirstOrDefault(s => (Component) s != null && tileEnumerator.GetCoveredTiles(((Component) s).gameObject, 0).Contains(TileManager.Get(this)));
    }

    [CanBeNull]
    private AutoFarmCC FindAutoFarmOnSameTile()
    {
        return autoFarmCollection.FirstOrDefault(s => s != null && tileEnumerator.GetCoveredTiles(s.gameObject, 0).Contains(TileManager.Get(this)));
    }
}
