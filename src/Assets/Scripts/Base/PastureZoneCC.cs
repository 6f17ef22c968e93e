/*
 * A pasture zone that sizes its animal capacity from its tile count. It finds its animals by
 * scanning the injected shared list for entries whose pasture is this zone. It sets output
 * stockpiles to accept the yield of the chosen animal type and reports warnings in priority order.
 * SetAnimal changes the type and detaches animals of other types. RemoveTile shrinks the zone
 * through the base class and then evicts animals until the rest fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class PastureZoneCC : ZoneCC, IOutputStockpiles, IProductionStatus, IWarningFlagTarget
{
	[Inject] [NotNull] public StockpileCollection outputStockpiles;

	public StockpileCollection OutputStockpiles => outputStockpiles;

	[Inject] [NotNull] private FarmBuildabilityChecker farmBuildabilityChecker;

	public override bool TileValid([NotNull] Tile t) => farmBuildabilityChecker.TileValid(t);

	[Inject] [NotNull] private FactionUtil factionUtil;

	[Inject] [NotNull] private List<PastureAnimalCC> pastureAnimals;
	private float TilesPerAnimal = 6;
	/// <summary>
	/// Capacity is the tile count divided by 6, rounded down: 13 tiles allow 2 animals. Under 6
	/// tiles it is 0, which Warning reports as TooSmall.
	/// </summary>
	public int CapacityTotal => Mathf.FloorToInt(tiles.Count / TilesPerAnimal);
	[Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

	/// <summary>
	/// Recounted by scanning the whole shared animal list on every access.
	/// </summary>
	public int CapacityUsed => AnimalsOnPasture.Count();

	[NotNull] private IEnumerable<PastureAnimalCC> AnimalsOnPasture =>
		pastureAnimals.Where(p => p != null && p.pasture == this);

	public bool CanAcceptMoreAnimals => CapacityUsed < CapacityTotal;

	[CanBeNull] public ObjectType animalType;

	[NotNull]
	public IEnumerable<ObjectType> GetPossibleAnimals()
	{
		return objectTypeRepo.All.Where(t => t.pastureAnimalInfo != null).OrderBy(t => t.localizedName);
	}

	/// <summary>
	/// Adds the animal type's yield to the type filter of each non-null output stockpile. It does
	/// nothing when no type is chosen or the type has no yield.
	/// </summary>
	public void PropagateToOutputs([CanBeNull] IGoodContainer stockpileZoneCc)
	{
		if (animalType == null || animalType.pastureAnimalInfo == null ||
		    String.IsNullOrEmpty(animalType.pastureAnimalInfo.Yield))
			return;
		foreach (var stockpileContainer in outputStockpiles.NotNull() )
		{
			stockpileContainer.GetTypeFilter().AddType(objectTypeRepo.Get(animalType.pastureAnimalInfo.Yield));
		}
	}

	/// <summary>
	/// The list holds at most one entry, the yield of the current animal type.
	/// </summary>
	public IEnumerable<ObjectType> DeliveringTypes()
	{
		var yields = new List<ObjectType>();
		if (animalType != null && animalType.pastureAnimalInfo != null && !String.IsNullOrEmpty(animalType.pastureAnimalInfo.Yield))
		{
			yields.Add(objectTypeRepo.Get(animalType.pastureAnimalInfo.Yield));
		}
		
		return yields.Distinct();
	}

	/// <summary>
	/// A pasture has no recipe, so production status is always null with zero completion.
	/// </summary>
	public Recipe CurrentRecipe => null;
	public float CurrentCompletion => 0f;

	/// <summary>
	/// The first matching check wins, so a too-small zone hides every other warning.
	/// </summary>
	public override ValueTuple<bool, string> Warning()
	{
		if (CapacityTotal == 0)
			return new ValueTuple<bool, string>(true, "Pasture.Status.TooSmall");
		if (animalType == null)
			return new ValueTuple<bool, string>(true, "Pasture.Status.Paused");

		var outputType = animalType.CINN<PastureAnimalInfo>().Yield;
		// Warns only when the animal has a yield and no output stockpile's filter accepts that
		// yield type.
		if (!String.IsNullOrEmpty(outputType) && outputStockpiles.NotNull().None(
			sp => sp?.GetTypeFilter().AcceptsType(objectTypeRepo.Get(outputType)) ?? false))
			return new ValueTuple<bool, string>(true, "Farm.Status.NoOutputForProduct");

		if (Split)
			return new ValueTuple<bool, string>(true, "Status.ZoneSplit");

		if (NoPastureWorkers())
		{
			return new ValueTuple<bool, string>(true, "Pasture.Status.NoPastureWorkers");
		}

		return new ValueTuple<bool, string>(false, "Pasture.Status.Idle");
	}
	
	/// <summary>
	/// True when no player-faction actor has Pasture task priority and can access the zone's first
	/// tile. A zone without tiles also counts as having no workers.
	/// </summary>
	private bool NoPastureWorkers() => !factionUtil.All(Faction.Player).Any(ac => ac != null
		&& ac.workSystem.preference.GetTaskPriority("Pasture")
		&& tiles.Any()
		&& ac.CanAccess(tiles.FirstOrDefault().NN("tiles.FirstOrDefault()")));

	public void SetAnimal([CanBeNull] ObjectType objectType)
	{
		// remove old animals
		foreach (var animal in pastureAnimals.Where(p => p != null && p.pasture == this))
		{
			// Only animals with meta whose type differs from the new type lose their pasture;
			// animals already of that type stay.
			if (animal.gameObject.HasMeta() && animal.objectType != objectType)
				animal.SetPasture(null);
		}

		animalType = objectType;
	}

	public bool IsAnimalActive([CanBeNull] ObjectType objectType)
	{
		return animalType == objectType;
	}

	public override void RemoveTile(Tile t)
	{
		base.RemoveTile(t);

		var count = 0;
		// Evicts the first animal on the pasture until the used count fits capacity. The counter
		// caps this at 100 passes. Used above total implies at least one animal, so First has
		// something to return.
		while (CapacityUsed > CapacityTotal && count++ < 100)
		{
			var animal = AnimalsOnPasture.First();
			if (animal != null) animal.SetPasture(null);
		}
	}
}
