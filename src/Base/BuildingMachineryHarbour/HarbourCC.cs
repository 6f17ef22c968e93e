/*
 * Runs a harbour building whose crane moves goods between its storage and a supplying ship. When
 * the ship is in its export state, exportable stored items are loaded onto ship tiles, and each
 * sale credits money. Otherwise ordinary exit jobs run, and entry jobs draw from the ship's import
 * cargo while it is importing. The ship helper is created in OnFinalize and shared through
 * supplyingShip, and its cargoShip lists are read and changed here as jobs are made. Stockpile
 * collections are saved as JSON strings, and export items are reserved again one frame after
 * loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

[Serializable]
public class HarbourCC : PickerCC<HarbourInfo>, IInputStockpiles, IOutputStockpiles
{
	[Inject] [NotNull] private ItemInfoTool itemInfoTool;
	[Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
	[Inject] [NotNull] private DiContainer diContainer;
	[Inject] [NotNull] private GlobalInfo globalInfo;
	[Inject] [NotNull] private NextFrameManager nextFrameManager;
	[Inject] [NotNull] public StockpileCollection outputStockpiles;
	[Inject] [NotNull] public StockpileCollection inputStockpiles;
	public SupplyingShip supplyingShip;
	/// <summary>
	/// Height offset for ship cargo: added to the y of the put target, passed as the end bias of
	/// export jobs, and as the start bias of the base exit job.
	/// </summary>
	private const float shipHeightBias = 0.25f;

	[NotNull]
	public IEnumerable<Tile> ExportTiles => storage.allTiles.Take(this.type.ExportTiles);

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		itemInfoTool = injectionFastPath.itemInfoTool ?? throw new NullReferenceException("itemInfoTool");
		objectTypeRepo = injectionFastPath.objectTypeRepo;
		diContainer = injectionFastPath.diContainer;
		nextFrameManager = injectionFastPath.nextFrameManager;
		globalInfo = injectionFastPath.globalInfo;

		// Collections are created only when missing, so ones already injected or restored from
		// JSON are kept.
		if (this.outputStockpiles == null)
		{
			this.outputStockpiles = new StockpileCollection();
		}

		if (this.inputStockpiles == null)
		{
			this.inputStockpiles = new StockpileCollection();
		}
	}


	public override void OnFinalize()
	{
		base.OnFinalize();
		// The ship is built through the DI container so its own injections are filled, then bound
		// to this harbour; until this runs supplyingShip is null and ShipUnloaded reports true.
		supplyingShip = diContainer.Instantiate<SupplyingShip>();
		supplyingShip.Init(this);
	}


	/// <summary>
	///     Gets all items from this storage that are ready to be exported.
	/// </summary>
	/// <returns>The ready items.</returns>
	[NotNull]
	[Pure]
	public IEnumerable<GameObject> ItemsForExport()
	{
		// Items without meta are skipped because their object type is needed for the export check.
		return storage.StoredItems().Where(i => i != null && i.HasMeta() && itemInfoTool.CanBeExported(i.GetObjectType()));
	}

	/// <exception cref="NullReferenceException"><paramref name="transform"/> is <see langword="null" />.</exception>
	internal Vector3 DockingPoint()
	{
		if (this.transform == null) throw new NullReferenceException(nameof(transform));
		// The type's docking offset is rotated with the building, so it keeps the same place
		// relative to the harbour at any facing.
		return this.transform.position + this.transform.rotation * this.type.DockingPoint;
	}

	/// <summary>
	///     Gets the tiles the ship is on.
	/// </summary>
	/// <exception cref="NullReferenceException"><paramref name="transform"/> is <see langword="null" />.</exception>
	[NotNull]
	[ItemNotNull]
	[Pure]
	public IEnumerable<Tile> GetShipTiles()
	{
		if (this == null || this.transform == null) throw new NullReferenceException(nameof(transform));
		// Samples a grid in local space: x takes -2 to 2 (five values) and y takes -2 and -1,
		// giving up to ten positions, x outermost; positions with no tile are skipped, so later
		// tiles move up in the sequence.
		for (var x = -2f; x <= 2f; x++)
		for (var y = -2f; y < 0f; y++)
		{
			var position = this.transform.position + this.transform.rotation * new Vector3(x, 0, y);
			var tile = TileManager.Get(position);
			if (tile != null) yield return tile;
		}
	}


	/// <summary>
	///     Determines whether the cargoShip is gone.
	/// </summary>
	public bool ShipUnloaded()
	{
		if (supplyingShip == null || supplyingShip.cargoShip == null)
		{
			return true;
		}

		// The ship counts as unloaded once its import list is empty; entries are removed in
		// GenerateEntryJob.
		return supplyingShip.cargoShip.importCargo.Count == 0;
	}

	/// <summary>
	///     Create a new job.
	/// </summary>
	/// <returns>The job to execute or null, if no job should be passed to a bot.</returns>
	[CanBeNull]
	protected override Depot.AbstractCraneJob CreateJob()
	{
		// Exit jobs take priority, and among them ship exports come first (see GenerateExitJob).
		return GenerateExitJob() ?? GenerateEntryJob();
	}

	protected override Depot.DepotCraneTransportJob GenerateEntryJob()
	{
		var job = base.GenerateEntryJob();
		if (job != null)
		{
			// Removing the item from importCargo as its job is made keeps ItemsWaitingForEntry
			// from offering it again and lets ShipUnloaded turn true once every item is taken; the
			// type is recorded in alreadyImported.
			var shipped = job.itemToTransport;
			if (shipped != null && supplyingShip != null && supplyingShip.cargoShip != null &&
				supplyingShip.cargoShip.importCargo.Contains(shipped))
			{
				{
					supplyingShip.cargoShip.importCargo.Remove(shipped);
					supplyingShip.cargoShip.alreadyImported.Add(shipped.GetObjectType());
				}
			}
		}

		return job;
	}


	protected override Depot.DepotCraneTransportJob GenerateExitJob(float startbias = 0.0f, float endbias = 0.0f)
	{
		// The passed biases are not used: a ship export job is tried first, else the base exit job
		// runs with shipHeightBias as its start bias.
		return ShipExportJobGenerate() ?? base.GenerateExitJob(HarbourCC.shipHeightBias);
	}

	/// <summary>
	/// Returns the first exportable item, the first ship tile whose slot can take one more of its
	/// type, and the put position; or all defaults when the ship is not exporting or nothing fits.
	/// With reserve set, the item is added to that tile's export slot, so the next call sees the
	/// slot as fuller.
	/// </summary>
	private (GameObject, Tile, Vector3?) ShipExportJob(bool reserve = false)
	{
		if (this != null && crane != null && supplyingShip != null &&
		    supplyingShip.shipState == SupplyingShip.ShipState.Export && this.transform != null)
		{
			var mg = ItemsForExport().FirstOrDefault();
			if (mg != null && mg.HasMeta())
			{
				// Only the first eight yielded ship tiles get an index into exportCargo; for
				// example, if the tile at (-2,-2) is missing, the tile at (-2,-1) becomes index 0.
				var (item, tileindex) = GetShipTiles()
				    .Zip(Enumerable.Range(0, 8), (tile, tileindex) => (tile, tileindex)).FirstOrDefault(t =>
					    ShipCanTakeOneMoreOf(mg.GetObjectType(), t.tileindex));
				if (reserve && item != null && supplyingShip.cargoShip != null)
				{
					supplyingShip.cargoShip.exportCargo[tileindex]?.Add(mg);
				}

				// The offset is rotated with the harbour, and its y raises the target by
				// shipHeightBias.
				var putTarget = (Vector3)item + this.transform.rotation * new Vector3(-0.1875f, HarbourCC.shipHeightBias, 0.5f);

				if (item != null)
				{
					return (mg, item, putTarget);
				}
			}
		}

		return default;
	}

	/// <summary>
	/// A slot accepts an item when it is empty, or when its first item has meta, is of the same
	/// type and the slot holds fewer than the type's StackCount; for example, with StackCount 4,
	/// three matching items give true and four give false. A null slot, a first item without meta,
	/// a different type or missing itemInfo gives false; with no ship or cargo ship it gives true.
	/// </summary>
	[Pure]
	private bool ShipCanTakeOneMoreOf([NotNull] ObjectType objectTypeItem, int argTileindex)
	{
		if (supplyingShip != null && supplyingShip.cargoShip != null)
		{
			var list = supplyingShip.cargoShip.exportCargo[argTileindex];
			if (list == null)
				return false;
			if (!list.Any()) return true;
			var first = list.First();
			if (first == null)
				return false;
			if (!first.HasMeta())
				return false;

			if (first.GetObjectType() != objectTypeItem)
				return false;
			if (objectTypeItem.itemInfo == null)
				return false;
			if (list.Count >= objectTypeItem.itemInfo.StackCount)
				return false;
		}

		return true;
	}

	[CanBeNull]
	private Depot.DepotCraneTransportJob ShipExportJobGenerate()
	{
		// Reserves a ship slot at once, so repeated calls fill slots in turn.
		var (mg, item, putTarget) = ShipExportJob(true);
		if (mg != null && crane != null)
		{
			// The export price is credited as soon as the job is created, before the crane has
			// moved the item.
			globalInfo.Money += itemInfoTool.Price(mg.GetObjectType());

			return new Depot.DepotCraneTransportJob(crane, mg, item, putTarget, endbias: shipHeightBias);
		}

		return null;
	}


	public bool ShipLoaded()
	{
		// Asks without reserving, so the check leaves export slots unchanged; loaded means nothing
		// more can be placed and the crane has no current job.
		return storage.initialized && ShipExportJob().Item1 == null && currentJob == null;
	}

	/// <summary>
	///     Gets the items waiting for entry.
	/// </summary>
	/// <returns>The items waiting for entry.</returns>
	[ItemNotNull]
	public override IEnumerable<GameObject> ItemsWaitingForEntry()
	{
		// While importing with cargo left, the ship's import list itself replaces the base's
		// waiting items, and GenerateEntryJob shrinks that same list.
		if (supplyingShip != null && supplyingShip.cargoShip != null && supplyingShip.shipState == SupplyingShip.ShipState.Import &&
			supplyingShip.cargoShip.importCargo.Any())
		{
			return supplyingShip.cargoShip.importCargo;
		}

		return base.ItemsWaitingForEntry();
	}

	private void OnDestroy()
	{
		if (supplyingShip != null)
		{
			supplyingShip.Abort();
		}
	}


	[SerializeField] private string _outputstockpiles;
	[SerializeField] private string _inputstockpiles;

	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		// JsonUtility keeps the collections as strings in serialized fields.
		this._outputstockpiles = JsonUtility.ToJson(outputStockpiles);
		this._inputstockpiles = JsonUtility.ToJson(inputStockpiles);
	}

	public override void OnAfterDeserialize()
	{
		base.OnAfterDeserialize();
		// Inject runs before restoring, so the injected collections are replaced when saved JSON
		// exists and kept when the string is empty.
		this.Inject();
		if (!string.IsNullOrEmpty(this._outputstockpiles))
		{
			this.outputStockpiles = JsonUtility.FromJson<StockpileCollection>(this._outputstockpiles).NN("outputstockpiles");
		}

		if (!string.IsNullOrEmpty(this._inputstockpiles))
		{
			this.inputStockpiles = JsonUtility.FromJson<StockpileCollection>(this._inputstockpiles).NN("inputstockpiles");
		}
	}

	public override void OnDelayedDeserialize()
	{
		base.OnDelayedDeserialize();
		// Reserving is put off to the next frame through nextFrameManager instead of being done
		// during deserialization.
		this.nextFrameManager.Register(ReserveAfterLoad);
	}

	private void ReserveAfterLoad()
	{
		// Unity's overloaded null check skips the work if the harbour was destroyed before the
		// frame came; otherwise each exportable stored item is reserved again after a load.
		if (this != null)
		{
			foreach (var o in this.ItemsForExport())
			{
				Debug.Log($"o = {o}");
				this.Reserve(o);
			}
		}
	}

    public StockpileCollection InputStockpiles => inputStockpiles;

    public StockpileCollection OutputStockpiles => outputStockpiles;

    public void PropagateToOutputs(IGoodContainer stockpileZoneCc)
    {
    }

	public IEnumerable<ObjectType> DeliveringTypes()
	{
		// Offers every known object type that the item tool marks as importable, not only what the
		// ship carries.
		return this.objectTypeRepo.All.Where(this.itemInfoTool.CanBeImported);
	}

	Vector3 IOutputStockpiles.GetCenter()
	{
		// Returns Vector3.zero when the component or its transform is gone.
		return this != null && this.transform != null ? this.transform.SafePosition() : Vector3.zero;
	}

	Transform IOutputStockpiles.GetTransform()
	{
		return this != null ? this.transform : null;
	}

	Vector3 IInputStockpiles.GetCenter()
	{
		return this != null && this.transform != null ? this.transform.SafePosition() : Vector3.zero;
	}

	Transform IInputStockpiles.GetTransform()
	{
		return this != null ? this.transform : null;
	}
}
