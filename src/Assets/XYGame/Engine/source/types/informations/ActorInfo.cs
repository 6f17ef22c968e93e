/*
 * Serializable description of an actor type, read by ActorCC for things such as names in Init and
 * loot in Kill. InstantiationType makes ActorCC the component created for it. CanDrink and CanEat
 * filter items by their object type name.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable]
[DocumentationAttribute("Behavior information for colonists, enemies and animals.", DocumentationAttribute.EInfoType.Actor)]
public class ActorInfo : ComponentInfo {
	[DocumentationAttribute("How long is the actor idle after movement. (e.g. spiders)",
		DocumentationAttribute.EInfoType.Unspecified)]
	public float WaitAfterMovement = 0;

	[DocumentationAttribute("Probability (0-1) to wander towards other actors of the same type.",
		DocumentationAttribute.EInfoType.Unspecified)]
	public float HerdingBehavior = 0;

	[DocumentationAttribute("Deterministic loot to drop when killed.",
		DocumentationAttribute.EInfoType.Unspecified)]
	public string DeterministicLoot;

	/// <summary>
	/// Kill makes this many random loot draws; 0 drops none.
	/// </summary>
	[DocumentationAttribute("How many pieces of loot when killed?",
		DocumentationAttribute.EInfoType.Unspecified)]
	public int RandomLootAmount = 0;

	/// <summary>
	/// Init picks a random entry from this list, and a single "inheritfrom:" entry redirects to
	/// another type's names in the repository.
	/// </summary>
	[NotNull]
	[DocumentationAttribute("List of possible names. Use inheritsfrom:xxx to inherit names from another type (used for backer names).", DocumentationAttribute.EInfoType.Unspecified)]
	public string[] Names = new string[0];

	[DocumentationAttribute("How much damage per punch does actor do when unarmed.",
		DocumentationAttribute.EInfoType.Unspecified)]
	public int UnarmedMeleeAttack = 5;

	[DocumentationAttribute("Movement speed in tiles per second.", DocumentationAttribute.EInfoType.Unspecified)]
	public float Speed = 1f;

	[DocumentationAttribute("By which factor does mood affect movement speed?",
		DocumentationAttribute.EInfoType.Unspecified)]
	public float SpeedMoodFactor = 0.1f;

	[CanBeNull]
	[DocumentationAttribute("Drink only a certain item (e.g. robots => oil barrel). Empty = all drinks.", DocumentationAttribute.EInfoType.Unspecified)]
	public string[] Drinks;
	
	[CanBeNull]
	[DocumentationAttribute("Eats only a certain item (e.g. robots => oil barrel). Empty = all food.", DocumentationAttribute.EInfoType.Unspecified)]
	public string[] Eats;
	
	[DocumentationAttribute("Animals have less needs and inhabit barns instead of houses.",
		DocumentationAttribute.EInfoType.Unspecified)]
	public bool Animal = true;

	/// <summary>
	/// Derived rather than stored: because Animal defaults to true, an actor type is not a colonist
	/// unless Animal is set to false.
	/// </summary>
	public bool Colonist => !Animal;

	/// <summary>
	/// A null or empty Drinks list allows everything. Otherwise the item's object type name must
	/// equal a non-null entry exactly and case-sensitively, so Drinks {"Water"} rejects both "Beer"
	/// and "water".
	/// </summary>
	public bool CanDrink([NotNull] GameObject go) {
		return Drinks == null 
		       || Drinks.Length == 0 
		       || Drinks.Any(d => d != null && string.Equals(d, go.GetObjectType().name));
	}

	/// <summary>
	/// Applies the same rule as CanDrink, using the Eats list.
	/// </summary>
	public bool CanEat([NotNull] GameObject go) {
		return Eats == null 
		       || Eats.Length == 0 
		       || Eats.Any(d => d != null && string.Equals(d, go.GetObjectType().name));
	}

	[DocumentationAttribute("Gets better at what it does.",
		DocumentationAttribute.EInfoType.Unspecified)]
	public bool GainsExperience = true;

	[NotNull]
	[DocumentationAttribute("List of possible tasks (see DataInfo/TaskGroup).", DocumentationAttribute.EInfoType.Unspecified)]
	public string[] TaskGroups = new string[0];

	[NotNull]
	[DocumentationAttribute("List of needs (see DataInfo/Needs).",
		DocumentationAttribute.EInfoType.Unspecified)]
	public string[] Needs = {"Food", "Drink", "Social", "Housing", "Sleep", "Health"};

	[DocumentationAttribute("Relative position of carried items.", DocumentationAttribute.EInfoType.Unspecified)]
	public Vector3 CarryPosition = new Vector3(0, 0.5f, 0.45f);

	public override Type InstantiationType => typeof(ActorCC);
}
