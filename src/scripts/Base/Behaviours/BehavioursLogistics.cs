/*
 * Builds hauling tasks for player-faction actors. Each public method looks for one job, such as a
 * logistics-system segment, a ship unload, a harbour export or import, or a loose item to
 * stockpile. It returns a Task that chains goto, pickup or unload, and drop steps, or null when
 * nothing fits. The first match in the method's search order wins. The injected zone, depot,
 * locomotive and harbour lists and the LogisticsJobManager reservations are shared by all methods.
 * AccessibleForActor is the item filter that Stockpile relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class BehavioursLogistics
{
	[Inject]
	[NotNull]
	private ZoneManager zoneManager;

	[Inject]
	[NotNull]
	private TagRepo tagRepo;

	[Inject]
	[NotNull]
	private TileEnumerator tileEnumerator;

	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<StockpileZoneCC> stockpileZones;

	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<DepotStorageCC> storageCcs;

	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<LocomotiveCC> locomotives;

	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<HarbourCC> harbours;

	[Inject]
	[NotNull]
	private LogisticsJobManager logisticsJobManager;

	[InjectOptional]
	[CanBeNull]
	private ItemInfoTool itemInfoTool;

	[Inject]
	[NotNull]
	private TaskFactory taskFactory;

	[CanBeNull]
	public Task Clean([CanBeNull] ActorCC actor)
	{
		return null;
	}

	/// <summary>
	/// True only for an available item on a tile the actor can access that is not a belt, a harbour
	/// building or an automatic workshop's input tile. The item must also not be train cargo or
	/// held by an active logistics job. An item inside a stockpile zone or depot must also not be
	/// reported by zoneManager as stored there for its type and quality, so goods already in place
	/// are not picked up again.
	/// </summary>
	public bool AccessibleForActor([NotNull] ActorCC actor, [NotNull] GameObject item, [NotNull] List<GameObject> cargoOnTrains)
	{
		if (!item.Available())
			return false;
		Tile tile = item.GetTile();
		if (tile == null)
			return false;
		if (!actor.CanAccess(tile))
			return false;
		if (tile.belt != null)
			return false;
		if (tile.building != null)
		{
			if (tile.automaticWorkshop != null && tile.automaticWorkshop.InputTiles.Contains(tile))
				return false;
			if (tile.harbour != null)
				return false;
		}
		if (cargoOnTrains.Contains(item))
			return false;
		if (!NotReservedByLogisticsSystem(item))
			return false;
		if (tile.zone is StockpileZoneCC || tile.depotStorage != null)
		{
			(ObjectType type, int quality) = item.GetTypeAndQuality();
			// An item with no type cannot be checked against the zone and is rejected.
			if (type == null)
				return false;
			if (zoneManager.Stored(tile, type, quality))
				return false;
		}
		return true;
	}

	/// <summary>
	/// An item counts as reserved while logisticsJobManager returns an active job for it.
	/// </summary>
	private bool NotReservedByLogisticsSystem([NotNull] GameObject arg)
	{
		return this.logisticsJobManager.GetActiveJob(arg) == null;
	}

	[CanBeNull]
	public Task LogisticsSystem([CanBeNull] ActorCC actor)
	{
		if (!actor || !actor.gameObject)
			return null;
		if (actor.faction != Faction.Player)
			return null;
		// Takes the first available segment that is travelled on foot, has a source with a
		// transform, and has an item the actor can access.
		LogisticsJobSegment segment = this.logisticsJobManager
			.RequestAvailableSegments()
			.FirstOrDefault(s => s != null && s.from != null && s.from.GetTransform() != null && s.ByFoot && s.job.item != null && s.from.GetTransform() != null && actor.CanAccess(s.job.item));
		if (segment != null)
		{
			// When Begin fails, the whole job is cancelled rather than only this segment.
			if (!segment.Begin())
			{
				// the cancelled job no longer holds its item (it does from its previous segment on)
				segment.job.Free(segment.job.item);
				this.logisticsJobManager.CancelJob(segment.job);
				return null;
			}

			Tile segmentTargettile = segment.targettile;
			if (segmentTargettile == null)
				throw new ArgumentNullException(nameof(segmentTargettile));
			segment.job.Free(segment.job.item);
			segment.reserved = true;

			// Walks to the item, picks it up, walks to the segment's target tile and drops it
			// there, passing true as Drop's last argument, unlike Export, which passes false.
			return taskFactory.Task()
				.Init(taskFactory.Goto().Init(segment.job.item),
					taskFactory.Pickup().Init(segment.job.item),
					taskFactory.Goto().Init(segmentTargettile),
					taskFactory.Drop().Init(segmentTargettile, segment.job.item, null, true)
				).SetTexts(segment.job.item.GetObjectType().localizedName, null);
		}

		return null;
	}

	[CanBeNull]
	public Task Unload([NotNull] ActorCC actor)
	{
		if (actor.faction != Faction.Player)
			return null;
		ShipCC ship = ShipCC.instance;
		if (!ship)
			return null;

		// The goal tile depends only on the ship and actor, so the first marked storage for which
		// both tiles are found is unloaded.
		foreach (ItemStorage itemstorage in ship.cargoHold.ItemsMarkedForUnload())
		{
			if (itemstorage == null)
				throw new NullReferenceException(nameof(itemstorage));
			Tile tileNearShip = this.TileNearShip(ship);
			// The unload destination is the nearest free, solid, unreserved tile around the ship
			// that the actor can access.
			Tile tile = tileEnumerator.NearestTileWhere(ship.gameObject, t => t != null && actor.CanAccess(t) && t.IsFreeSolidUnreservedTile());
			if (tileNearShip != null && tile != null)
			{
				ObjectType itemstorageType = itemstorage.objectType;
				if (itemstorageType == null)
					throw new ArgumentNullException(nameof(itemstorageType));
				return taskFactory.Task().Init(
					taskFactory.Goto().Init(tileNearShip),
					taskFactory.Unload().Init(itemstorageType, tile, itemstorage.quality)
				).SetTexts(itemstorageType.localizedName, null);
			}
		}

		return null;
	}

	[CanBeNull]
	private Tile TileNearShip([NotNull] ShipCC ship)
	{
		if (!ship)
			throw new ArgumentNullException(nameof(ship));
		// Picks a random walkable tile around the ship with 2 as the range argument, so repeated
		// calls can return different standing spots, or null.
		return tileEnumerator.RandomTileAroundWhere(ship.gameObject, t => t != null && t.IsWalkable(), 2);
	}

	[CanBeNull]
	public Task UnloadAuto([NotNull] ActorCC actor)
	{
		if (actor.faction != Faction.Player)
			return null;
		ShipCC ship = ShipCC.instance;
		if (!ship)
			return null;
		if (!actor.CanAccess(ship))
			return null;
		// Tries every pair of ship output stockpile and unloadable cargo storage, and uses the
		// first free tile the stockpile offers for that type and quality.
		foreach (IGoodContainer sp in ship.outputStockpiles)
		{
			foreach (ItemStorage itemstorage in ship.cargoHold.storages)
			{
				if (itemstorage.objectType == null || !itemstorage.CanUnload())
					continue;
				ObjectType itemType = itemstorage.objectType;
				if (!sp.CanTakeMoreOf(itemType) || !sp.CanTakeMoreOf(itemType))
					continue;
				Tile tileNearShip = TileNearShip(ship);
				Tile to = sp.GetFreeTiles(itemType, itemstorage.quality).FirstOrDefault();
				if (tileNearShip is null || to is null)
					continue;
				// Counts the pending unload on the storage before the task is handed out.
				itemstorage.tounload++;
				return taskFactory.Task().Init(taskFactory.Goto().Init(tileNearShip), taskFactory.Unload().Init(itemType, to, itemstorage.quality)).SetTexts(itemType.localizedName, null);
			}
		}

		return null;
	}

	[CanBeNull]
	public Task Export([NotNull] ActorCC actor)
	{
		if (actor.faction != Faction.Player)
			return null;
		// Only enabled harbours are searched, and only accessible, available items in their input
		// stockpiles.
		foreach (HarbourCC harbour in this.harbours.Where(h => h != null && h.enabled))
		{
			foreach (GameObject item in harbour.inputStockpiles.AllItems().NotNull().Where(actor.CanAccess).AvailableElements())
			{
				ObjectType type = item.GetObjectType();
				// Without an ItemInfoTool every type is treated as exportable.
				if (this.itemInfoTool == null || this.itemInfoTool.CanBeExported(type))
				{
					// The destination is the first export tile that can take one more item of this
					// type. The final HarbourRegister step links the dropped item to the harbour.
					Tile to = harbour.ExportTiles.FirstOrDefault(t => t != null && t.CanTakeOneMoreOf(type));
					if (to != null)
					{
						Tile from = item.GetTile();
						if (from != null)
							return taskFactory.Task()
								.Init(taskFactory.Goto().Init(from),
									taskFactory.Pickup().Init(item),
									taskFactory.Goto().Init(to),
									taskFactory.Drop().Init(to, item, null, false),
									taskFactory.HarbourRegister().Init(item, harbour.gameObject)
								).SetTexts(type.localizedName);
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Carries an imported item from the storage of a harbour to one of its output stockpiles.
	/// </summary>
	[CanBeNull]
	public Task Import([NotNull] ActorCC actor)
	{
		if (actor.faction != Faction.Player)
			return null;
		foreach (HarbourCC harbour in this.harbours.Where(h => h != null && h.enabled))
		{
			// Items the harbour lists for export are excluded, so only the remaining stored goods
			// are moved out.
			foreach (GameObject item in harbour.storage.StoredItems().NotNull().Except(harbour.ItemsForExport()).Where(actor.CanAccess).AvailableElements())
			{
				(ObjectType type, int quality) = item.GetTypeAndQuality();
				if (type == null)
					continue;
				Tile to = harbour.outputStockpiles.FreeTile(type, Array.Empty<Tile>(), quality);
				if (to != null)
					return Carry(item, to, type);
			}
		}

		return null;
	}

	/// <summary>
	/// Carries a loose item to a stockpile zone or depot that wants it and has room for it.
	/// </summary>
	[CanBeNull]
	public Task Stockpile([NotNull] ActorCC actor)
	{
		if (actor.faction != Faction.Player)
			return null;
		// Enabled depots are merged with all non-null stockpile zones and sorted ascending by
		// Util.Priority. The first container in that order that wants an item and has an
		// accessible free tile receives it.
		List<IGoodContainer> containers = this.stockpileZones
			.Concat<IGoodContainer>(this.storageCcs.Where(d => d != null && d.enabled))
			.Where(c => c != null)
			.OrderBy(Util.Priority)
			.ToList();
		if (containers.Count == 0)
			return null;
		// Train cargo is gathered once per call so that AccessibleForActor can skip items riding
		// on trains.
		List<GameObject> cargoOnTrains = this.locomotives
			.Where(l => l != null && l.train != null)
			.SelectMany(l => l.train.Cargo)
			.ToList();

		// Items are tried nearest first, so the closest movable item with a willing container
		// wins.
		foreach (GameObject item in this.tagRepo.Items.NotNull().Where(i => this.AccessibleForActor(actor, i, cargoOnTrains)).OrderByDistanceTo(actor))
		{
			(ObjectType type, int quality) = item.GetTypeAndQuality();
			if (type == null)
				continue;
			foreach (IGoodContainer container in containers.Where(c => c.WantsToHave(type, quality, false)))
			{
				Tile to = container.GetFreeTiles(type, quality).FirstOrDefault(actor.CanAccess);
				if (to != null)
					return Carry(item, to, type);
			}
		}

		return null;
	}

	[NotNull]
	private Task Carry([NotNull] GameObject item, [NotNull] Tile to, [NotNull] ObjectType type) =>
		taskFactory.Task()
			.Init(taskFactory.Goto().Init(item),
				taskFactory.Pickup().Init(item),
				taskFactory.Goto().Init(to),
				taskFactory.Drop().Init(to, item)
			).SetTexts(type.localizedName);
}
