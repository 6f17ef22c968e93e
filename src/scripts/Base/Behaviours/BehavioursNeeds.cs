/*
 * Creates need-driven tasks for an actor: drinking, eating, equipping or unequipping tools, moving
 * into a house, sleeping and socializing. Each method filters candidates by availability and
 * access, orders them by preference and distance, and returns a task for the first match or null.
 * Food and drink lying in a stockpile zone with ForbidUsage set are passed over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class BehavioursNeeds
{
	[Inject]
	[NotNull]
	private TagRepo tagRepo;

	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<SocialBuildingCC> socialBuildings;

	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<ToolCC> tools;

	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<HouseCC> houseCollection;

	[Inject]
	[NotNull]
	private TileEnumerator tileEnumerator;

	[Inject]
	[NotNull]
	private TaskFactory taskFactory;

	[CanBeNull]
	public Task Drink([NotNull] ActorCC actor)
	{
		// If the actor type defines Drinks, all tagged items are screened through CanDrink;
		// otherwise only the Drink tag is searched. Items with the highest consumedDrinks value
		// come first, then the nearest by squared distance. An item without a tile gets distance
		// 0.
		foreach (GameObject item in (actor.type.Drinks != null ? tagRepo.Items : tagRepo.Drink).Where(i => i != null).Where(actor.type.CanDrink).AvailableElements().AvailableElements().Where(actor.CanAccess).OrderByDescending(actor.consumedDrinks.GetValue).ThenBy(f => f && f.GetTile() is Tile tile ? actor.Dist2(tile) : 0f))
			if (item.GetTile()?.zone is not StockpileZoneCC container || !container.ForbidUsage)
				return taskFactory.Task().Init(taskFactory.Goto().Init(item), taskFactory.Eat().Init(item)).SetTexts(item.GetObjectType().localizedName);
		return null;
	}

	[CanBeNull]
	public Task Eat([NotNull] ActorCC actor)
	{
		// Same ordering as Drink, with consumedFood as the preference score and only food-tagged
		// items.
		foreach (GameObject item in this.tagRepo.Food.Where(f => f != null).Where(actor.type.CanEat).AvailableElements().Where(actor.CanAccess).OrderByDescending(actor.consumedFood.GetValue).ThenBy(f => f && f.GetTile() is Tile tile ? actor.Dist2(tile) : 0f))
			if (item.GetTile()?.zone is not StockpileZoneCC container || !container.ForbidUsage)
				return taskFactory.Task().Init(taskFactory.Goto().Init(item), taskFactory.Eat().Init(item)).SetTexts(item.GetObjectType().localizedName);
		return null;
	}

	[CanBeNull]
	public Task Equip([NotNull] ActorCC actor)
	{
		// The back-references are assigned before the preference filter below runs.
		actor.workSystem.actor = actor;
		actor.workSystem.preference.actor = actor;
		// Only tools without an owner that the preference wants are considered; the first valid
		// one is taken.
		foreach (ToolCC item in this.tools.AvailableElements().Where(e => e.owner == null).Where(actor.workSystem.preference.WantsToEquip))
		{
			if (item is null || !item || !item.gameObject)
				continue;
			return taskFactory.Task().Init(taskFactory.Goto().Init(item.gameObject), taskFactory.Equip().Init(item)).SetTexts(item.GetObjectType().localizedName);
		}

		return null;
	}

	[CanBeNull]
	public Task Unequip([NotNull] ActorCC actor)
	{
		// An equipped tool or weapon is removed when its TaskType differs from the task type the
		// preference asks a tool for.
		if (actor.workSystem.skillEvaluator.equippedToolOrWeapon && actor.workSystem.skillEvaluator.equippedToolOrWeapon.type.TaskType != actor.workSystem.preference.ToolTaskType())
			return taskFactory.Task().Init(taskFactory.Unequip()).SetTexts(actor.workSystem.skillEvaluator.equippedToolOrWeapon.GetObjectType().localizedName);
		return null;
	}

	private bool CanLiveIn([NotNull] ActorCC actor, [NotNull] HouseCC h)
	{
		// Since && binds tighter than ||, this is true for an animal in a house allowing animals
		// or for a colonist in a house allowing colonists.
		return actor.type.Animal && h.type.AllowAnimals ||
		       actor.type.Colonist && h.type.AllowColonists;
	}

	[Pure]
	private bool BehaviourEnabled([NotNull] Behaviour c) => c.enabled;

	[CanBeNull]
	public Task MoveIntoHouse([NotNull] ActorCC actor)
	{
		// Only actors without a house search. Houses are ordered by HousingQuality, highest first.
		// The actor walks to the entrance, or to the house tile when Entrance returns
		// Vector3.zero.
		if (actor.house == null)
			foreach (HouseCC house in this.houseCollection.Where(h => h != null).AvailableElements().Where(BehaviourEnabled).Where(actor.CanAccess).Where(h => h != null).Where(h => this.CanLiveIn(actor, h)).Where(HouseCC.Free).OrderByDescending(h => h.type.HousingQuality))
			{
				Vector3 entrance = house.Entrance();
				if (entrance != Vector3.zero)
					return taskFactory.Task().Init(taskFactory.Goto().Init(entrance), taskFactory.MoveIntoHouse().Init(house)).SetTexts(house.GetObjectType().localizedName);
				return taskFactory.Task().Init(taskFactory.Goto().Init(house.GetTileNotNull()), taskFactory.MoveIntoHouse().Init(house)).SetTexts(house.GetObjectType().localizedName);
			}

		return null;
	}

	[CanBeNull]
	public Task Sleep([NotNull] ActorCC actor)
	{
		// Any positive preventsleep value blocks sleeping.
		if (actor.needCollection.preventsleep > 0)
			return null;
		HouseCC housecc = actor.house;
		if (housecc != null)
		{
			Vector3 entrance = housecc.Entrance();
			return taskFactory.Task().Init(taskFactory.Goto().Init(entrance), taskFactory.Sleep().Init(housecc.GetTileNotNull(), housecc)).SetTexts(housecc.GetObjectType().localizedName);
		}

		// Without a house, the actor sleeps on the nearest accessible free, solid, unreserved
		// tile, and Sleep receives a null house.
		Tile tileNearby = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(actor);
		return tileNearby != null ? taskFactory.Task().Init(taskFactory.Goto().Init(tileNearby), taskFactory.Sleep().Init(tileNearby, actor.house)) : null;
	}

	[CanBeNull]
	public Task Socialize([NotNull] ActorCC actor)
	{
		// Takes the first available seat of the first enabled, accessible social building, and
		// walks to that seat's interaction spot and rotation.
		foreach (SocialBuildingCC w in this.socialBuildings.Where(w => w.enabled).Where(actor.CanAccess))
		foreach (BuildingCC<SocialBuildingInfo>.Seat r in w.Seats.AvailableElementsGeneric())
			return taskFactory.Task().Init(taskFactory.Goto().Init(w.GetInteractionSpotGlobal(r), w.GetInteractionRotationGlobal(r), true), taskFactory.Socialize().Init(w, r))
				.SetTexts(w.GetObjectType().localizedName);

		return null;
	}
}
