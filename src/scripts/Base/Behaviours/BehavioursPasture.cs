using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class BehavioursPasture
{
	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<PastureZoneCC> pastureZones;

	[Inject]
	[NotNull]
	private List<PastureAnimalCC> pastureAnimals;

	[Inject]
	[NotNull]
	private ObjectTypeRepo objectTypeRepo;

	[Inject]
	[NotNull]
	private TaskFactory taskFactory;

	/// <summary>
	/// tames a visible untamed animal of the type a pasture asks for, while the pasture has room for it
	/// </summary>
	[CanBeNull]
	public Task Tame([NotNull] ActorCC actor)
	{
		if (actor.faction != Faction.Player)
			return null;

		foreach (PastureZoneCC pasture in pastureZones
			.AvailableElements()
			.Where(p => p.animalType != null && p.CanAcceptMoreAnimals && p.tiles.Any(actor.CanAccess)))
		{
			PastureAnimalCC animal = pastureAnimals
				.Where(a => a != null && a.pasture == null && a.objectType == pasture.animalType)
				.AvailableElements()
				.Where(a => a.GetTile()?.visible == true)
				.OrderByDistanceTo(actor)
				.FirstOrDefault();
			if (animal != null)
				return taskFactory.Task()
					.Init(taskFactory.Goto().Init(animal.gameObject),
						taskFactory.Tame().Init(animal, pasture)
					).SetTexts(animal.objectType.localizedName);
		}

		return null;
	}

	/// <summary>
	/// collects the yield of a tamed animal that is ready, if an output stockpile of its pasture has room for it
	/// </summary>
	[CanBeNull]
	public Task YieldAnimal([NotNull] ActorCC actor)
	{
		if (actor.faction != Faction.Player)
			return null;

		foreach (PastureAnimalCC animal in pastureAnimals
			.Where(a => a != null && a.pasture != null && a.CanBeYielded && !String.IsNullOrEmpty(a.type.Yield))
			.AvailableElements()
			.Where(a => a.pasture.tiles.Any(actor.CanAccess))
			.OrderByDistanceTo(actor))
		{
			ObjectType yieldType = objectTypeRepo.Get(animal.type.Yield);
			Tile outputPlace = animal.pasture.outputStockpiles.FreeTile(yieldType);
			if (outputPlace != null)
				return taskFactory.Task()
					.Init(taskFactory.Goto().Init(animal.gameObject),
						taskFactory.YieldAnimal().Init(animal, outputPlace)
					).SetTexts(yieldType.localizedName);
		}

		return null;
	}
}
