/*
 * Holds the ship on the map as a building with a cargo hold, filled once from either the map's
 * cargo overrides or the global cargo list. Actors unload one unit at a time, and each unit
 * becomes a carried item with a transport job. The last ship to initialize or deserialize is
 * exposed through the static instance. The cargo hold and stockpiles are kept as JSON strings, and
 * the serialized initialized flag keeps a loaded ship from being filled again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;

/// <summary>
///     Represents the ship on the map.
/// </summary>
[Serializable]
public class ShipCC : BuildingCC<ShipInfo>, IOutputStockpiles
{
	[NotNull] private ObjectFactory objectFactory;
	[NotNull] private TransportJobFactory transportJobFactory;
	[NotNull] private Signal.ShipCargoChanged shipCargoChanged;
	[CanBeNull] private MapInfo mapInfo;
	[CanBeNull] private ProductionTargetCalculator productionTargetCalculator;
	/// <summary>
	/// Set to the ship each time Init or OnAfterDeserialize runs, so with several ships it refers
	/// to the last one.
	/// </summary>
	[CanBeNull] public static ShipCC instance;

	/// <summary>
	/// Not serialized directly; OnBeforeSerialize and OnAfterDeserialize carry it through
	/// _cargoHold.
	/// </summary>
	[NotNull] [NonSerialized] public CargoHold cargoHold;
	[SerializeField] private string _cargoHold;
	[NotNull] public StockpileCollection outputStockpiles;
	[SerializeField] private string _outputstockpiles;
	/// <summary>
	/// Serialized, so Init fills the cargo hold only while this is false and a loaded ship that was
	/// already filled keeps its restored hold.
	/// </summary>
	[SerializeField] private bool initialized;
	/// <summary>
	/// Set once any unit has been unloaded by TryUnloadCargo; nothing here resets it.
	/// </summary>
	public bool anythingUnloaded;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);

		objectFactory = injectionFastPath.objectFactory;
		objectDestroyer = injectionFastPath.objectDestroyer;
		transportJobFactory = injectionFastPath.transportJobFactory ?? throw new NullReferenceException(nameof(injectionFastPath.transportJobFactory));
		shipCargoChanged = injectionFastPath.shipCargoChanged;
		mapInfo = injectionFastPath.mapInfo;
		productionTargetCalculator = injectionFastPath.productionTargetCalculator;
		if (this.outputStockpiles == null)
		{
			this.outputStockpiles = new StockpileCollection();
		}
		// Init reads mapInfo, productionTargetCalculator and shipCargoChanged assigned above, so
		// it must come last.
		this.Init(injectionFastPath.globalInfo, injectionFastPath.diContainer);
	}

	public override GameObject DeconstuctableObject()
	{
		return null;
	}

    public StockpileCollection OutputStockpiles => outputStockpiles;

    public void PropagateToOutputs([CanBeNull] IGoodContainer stockpileZoneCc)
    {

    }

    public IEnumerable<ObjectType> DeliveringTypes()
    {
	    // Lists the types currently loaded in the hold, dropping the second element of each tuple.
	    return this.cargoHold.GetLoadedTypes().Select(t => t.Item1);
    }

    public Transform GetTransform()
	{
		return this != null ? this.transform : null;
	}

	private void Init([NotNull] GlobalInfo globalInfo, [NotNull] DiContainer diContainer)
	{
		instance = this;
		if (!this.initialized)
		{
			this.cargoHold = diContainer.Instantiate<CargoHold>();
   
            // Overrides are used only when the map has at least one OverrideCargoInfo and both map
            // info and a target calculator are present; otherwise the global cargo list applies.
            if (this.mapInfo != null && this.productionTargetCalculator != null && this.mapInfo.CI<OverrideCargoInfo>() != null)
            {

	            foreach (var overrideCargoInfo in this.mapInfo.CIs<OverrideCargoInfo>())
	            {
		            // Each target maps a type to a unit count for the override's tier and
		            // progress; for example, a count of 3 adds three units at quality 0, and
		            // counts from several overrides add up.
		            foreach (var target in this.productionTargetCalculator.GetTargetsForTier(overrideCargoInfo.Tier, overrideCargoInfo.Progress))
		            {
			            for (var i = 0; i < target.Value; i++)
			            {
				            this.cargoHold.Get(target.Key.NN(nameof(target.Key)), 0).AddUnit();
			            }
		            }
	            }
            }
            else
            {
	            // Each entry is a type and quality pair that adds one unit; entries with a null
	            // type are skipped.
	            foreach (var entry in globalInfo.GetCargo().Where(e=>e.Item1 != null)) this.cargoHold.Get(entry.Item1, entry.Item2).AddUnit();
            }
			// Listeners are told the cargo changed only when the hold has just been filled.
			this.shipCargoChanged.Fire();
			this.initialized = true;
		}
	}

	[CanBeNull]
	public Actions.Task TryUnloadCargo([NotNull] ActorCC actor, [NotNull] ObjectType otype, int quality,
		[CanBeNull] Tile unloadTile, [CanBeNull] Actions.Task task)
	{
		// Equals(null) also catches destroyed Unity objects that are not reference-null.
		if(actor == null || actor.Equals(null)) throw new NullReferenceException(nameof(actor));
		if(otype == null || otype.Equals(null)) throw new NullReferenceException("type");
		// The hold entry for the type and quality decides whether a unit can be taken; if not,
		// nothing is created and null is returned.
		if (cargoHold.Get(otype, quality).TryExecuteUnload())
		{
			if(this == null) throw new NullReferenceException("this");
			if(gameObject == null) throw new NullReferenceException(nameof(gameObject));
			// Spawned from the ship's game object; only tool items take the requested quality.
			var unload = this.objectFactory.Create(otype, this.gameObject);
			var tool = unload.GetComponent<ToolCC>();
			if (tool != null)
			{
				tool.Quality = quality;
			}

			var carryCc = actor.GetComponent<CarryCC>();
			if (carryCc == null) throw new ArgumentNullException(nameof(carryCc));
			// The actor holds the new item before the transport job to unloadTile is built.
			carryCc.Pickup(unload);
            this.anythingUnloaded = true;
			return this.transportJobFactory.Create(actor, unload, unloadTile, task);
		}

		return null;
	}


	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		this._cargoHold = JsonUtility.ToJson(this.cargoHold);
		this._outputstockpiles = JsonUtility.ToJson(outputStockpiles);
	}

	public override void OnAfterDeserialize()
	{
		base.OnAfterDeserialize();
		instance = this;
		if (!string.IsNullOrEmpty(this._cargoHold))
		{
			this.cargoHold = JsonUtility.FromJson<CargoHold>(this._cargoHold).NN("cargohold");
		}

		if (!string.IsNullOrEmpty(this._outputstockpiles))
		{
			this.outputStockpiles = JsonUtility.FromJson<StockpileCollection>(this._outputstockpiles).NN("outputstockpiles");
		}
	}
}
