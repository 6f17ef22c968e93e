/*
 * Manages a stockpile zone's tiles as a storage point for the logistics system. A type filter of
 * (type, quality) pairs decides what the zone requests and accepts. Stored counts come from
 * scanning every item on the zone's tiles. Free-tile lookups serve both player-facing checks,
 * which respect the filter, and logistics deliveries, which bypass it. Priority, request toggling
 * and warnings are plain state that other systems read through the implemented interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

public class StockpileZoneCC : ZoneCC, IGoodContainer, ILogisticsClient, IWarningFlagTarget, ITypeFilterOwner, IPriorityOwner, INameOwner
{
	[NonSerialized] [NotNull] public List<ILogisticsClient> logisticsTargets = new List<ILogisticsClient>();

	public bool UseTypeFilterToRequest = true;

	public int priority = 2;

	[Inject] [NotNull] public LogisticsSystemStatusUtil statusUtil;

	[Inject] [NotNull] private ObjectPositionManager objectPositionManager;
	[Inject] [NotNull] public ObjectTypeFilter typeFilter;
	[Inject] [NotNull] public BuildabilityChecker buildabilityChecker;

	public bool ForbidUsage;


	public float FillState()
	{
		// Gives the share of tiles holding at least one item, so 4 tiles with 1 occupied gives
		// 0.25. A zone without tiles reports 1.
		return !tiles.Any() ? 1 : tiles.Average(t => t.itemsOnTile.Any() ? 1f : 0f);
	}

	public int GetPriority()
	{
		return priority;
	}

	public void SetPriority(int val)
	{
		priority = val;
	}

	public Type BaseType()
	{
		return typeof(StockpileZoneCC);
	}

	public bool CanRequestFromLogisticsSystem()
	{
		return true;
	}


	public bool RequestingFromLogisticsSystem()
	{
		return UseTypeFilterToRequest;
	}

	public void ToggleRequestingFromLogisticsSystem()
	{
		UseTypeFilterToRequest = !UseTypeFilterToRequest;
	}

	public ObjectTypeFilter GetTypeFilter()
	{
		return typeFilter;
	}

	public string GetGameObjectName()
	{
		return this != null && gameObject != null ? gameObject.name : null;
	}

	public IEnumerable<(ObjectType type, int quality)> RequestedTypes()
	{
		return typeFilter.acceptedtypes;
	}
	

	public string GetTypeFilterText(ObjectType otype, int quality)
	{
		if (otype is null) throw new ArgumentNullException(nameof(otype));
		var amount = GetStoredAmount(otype, quality);
		// A single space, not an empty string, stands for zero stored.
		return amount != 0 ? amount.ToString() : " ";
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool _TileValid(Tile t)
	{
		if (t is null) throw new ArgumentNullException(nameof(t));
		return t.type.Walkable && t.IsBuildable && t.faction == Faction.Player && t.CanPlaceZone;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override bool TileValid(Tile t)
	{
		return buildabilityChecker.CanBuildStockpile(t);
	}

	public int GetStoredAmount(ObjectType ot)
	{
		if (ot is null) throw new ArgumentNullException(nameof(ot));
		return tiles.SelectMany(t => t.itemsOnTile).Count(t => t != null && t.HasMeta() && t.GetObjectType() == ot);
	}
	
	public int GetStoredAmount(ObjectType ot, int quality)
	{
		if (ot is null) throw new ArgumentNullException(nameof(ot));
		// Quality is only compared for tool types. For other types, every stored item of that type
		// counts whatever its quality.
		return tiles.SelectMany(t => t.itemsOnTile).Count(t => t != null && t.HasMeta() && t.GetObjectType() == ot && (ot.toolInfo == null || t.GetObjectQuality() == quality));
	}

	public bool CanTakeMoreOf(ObjectType output, int quality = 0, bool logisticsSystem = false)
	{
		if (output is null) throw new ArgumentNullException(nameof(output));
		// Goes through the filter, so a type the zone refuses reports false even when tiles are
		// empty.
		return GetFreeTiles(output, quality).Any();
	}

	protected override void AddTile(Tile t)
	{
		base.AddTile(t);
		// Items already lying on a newly added tile are re-placed so their height and position fit
		// the zone.
		foreach (var g in t.itemsOnTile)
		{
			objectPositionManager.UpdateHeightAndPosition(t, g);
		}
	}

	public List<ILogisticsClient> GetLogisticsTargets()
	{
		return logisticsTargets;
	}

	public IEnumerable<GameObject> ProvidedItems()
	{
		return tiles.SelectMany(t => t.itemsOnTile);
	}

	public Tile AvailableTileForLogisticsSystem(GameObject go, ILogisticsClient logisticsClient = null)
	{
		if (go == null || !go.HasMeta())
		{
			Debug.LogError($"No meta for {go}");
			return null;
		}

		var type = go.GetObjectType();

		// Non-tool items count as quality 0, matching how the filter stores them.
		var quality = 0;

		var toll = go.GetComponent<ToolCC>();
		if (toll != null)
		{
			quality = toll.Quality;
		}

		// The filter is ignored here, so a logistics delivery can place any type that fits a tile.
		return GetFreeTiles(type, quality, true).FirstOrDefault();
	}

	public IEnumerable<Tile> GetFreeTiles(ObjectType otype, int quality = 0, bool ignoreFilter = false)
	{
		// A null type asks for completely empty tiles. Otherwise, unless ignoreFilter is set, a
		// type the filter refuses yields no tiles at all.
		return otype == null
			? tiles.AvailableElements().Where(t => t.itemsOnTile.Count() == 0)
			: ignoreFilter || typeFilter.AcceptsType(otype, quality) ? tiles.AvailableElements().Where(t => t.CanTakeOneMoreOf(otype)) : Array.Empty<Tile>();
	}

	public bool WantsToHave(GameObject item, bool logisticsSystem = false)
	{
		var (type, quality) = item.GetTypeAndQuality();
		return type != null && typeFilter.AcceptsType(type, quality);
	}

	public bool WantsToHave(ObjectType _type, int quality, bool logisticsSystem)
	{
		return typeFilter.AcceptsType(_type, quality);
	}

	public bool WantsToHaveAnything()
	{
		return typeFilter.acceptedtypes.Count > 0;
	}

	public override (bool, string) Warning()
	{
		return statusUtil.Warning(this, false);
	}
}
