/*
 * Computes an actor's effective task-group and workshop levels, and the success and crit chances
 * it gets from the equipped tool or weapon. It can also drop that item back into the world. Each
 * level multiplies a base from ActorLevel by a tool modifier and the actor's state modifier, and
 * is clamped to at least 1. An item counts only when its type's TaskType equals the task group
 * name, or "Crafting" for workshops; otherwise fixed defaults apply. The public equipped field is
 * the shared state that TryUnequip clears.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New)]
public class ActorWorkSkillEvaluator {
	[NotNull] private ActorCC actor;
	[NotNull] private ActorLevel levels;
	[CanBeNull] public ToolCC equippedToolOrWeapon;

	[Inject]
	[NotNull]
	private TileEnumerator tileEnumerator;

	[Inject]
	[NotNull]
	private GameObjectManager gameObjectManager;

	public ActorWorkSkillEvaluator([NotNull] ActorCC actor, [NotNull] ActorLevel levels) {
		this.actor = actor;
		this.levels = levels;
	}

	public int GetTaskGroupLevelToolModifier([NotNull] TaskGroupInfo tg) {
		// Combat without a matching item starts from the actor's unarmed attack, while every other
		// group starts at 1.
		int num = ((!(tg.name == "Combat")) ? 1 : actor.type.UnarmedMeleeAttack);
		if (equippedToolOrWeapon != null && tg.name == equippedToolOrWeapon.type.TaskType) {
			num = equippedToolOrWeapon.Effect;
		}
		// Combat values are quartered and rounded up: an Effect of 10 gives 3, and an unarmed
		// value of 1 stays 1.
		if (tg.name == "Combat") {
			num = Mathf.CeilToInt((float)num * 0.25f);
		}
		return num;
	}

	private float GetTaskGroupSuccessToolFactor([NotNull] TaskGroupInfo tg) {
		if (equippedToolOrWeapon != null && tg.name == equippedToolOrWeapon.type.TaskType) {
			return equippedToolOrWeapon.SuccessChance();
		}
		// Without a matching item the success chance is a flat 0.5.
		return 0.5f;
	}

	private float GetTaskGroupCritToolFactor([NotNull] TaskGroupInfo tg) {
		if (equippedToolOrWeapon != null && tg.name == equippedToolOrWeapon.type.TaskType) {
			return equippedToolOrWeapon.CritChance();
		}
		return 0f;
	}

	[Pure]
	public float GetTaskGroupLevel([NotNull] TaskGroupInfo tg) {
		// Base 4, tool modifier 3 and state 0.5 give 6; a product of 0 still yields 1.
		return Mathf.Max(1f, (float)levels.GetTaskGroupLevelBase(tg) * (float)GetTaskGroupLevelToolModifier(tg) * actor.GetActorStateModifier());
	}

	[Pure]
	public float GetTaskGroupSuccessChance([NotNull] TaskGroupInfo tg) {
		return GetTaskGroupSuccessToolFactor(tg);
	}

	[Pure]
	public float GetTaskGroupCritChance([NotNull] TaskGroupInfo tg) {
		return GetTaskGroupCritToolFactor(tg);
	}

	public float GetWorkshopLevelToolModifier() {
		// Only a Crafting item changes workshop levels; anything else leaves the modifier at 1.
		if (!(equippedToolOrWeapon != null) || !("Crafting" == equippedToolOrWeapon.type.TaskType)) {
			return 1f;
		}
		return equippedToolOrWeapon.Effect;
	}

	public float GetWorkshopLevel([NotNull] ObjectType wt) {
		return Mathf.Max(1f, (float)levels.GetWorkshopLevelBase(wt) * GetWorkshopLevelToolModifier() * actor.GetActorStateModifier());
	}

	public void TryUnequip() {
		if (!(equippedToolOrWeapon != null)) {
			return;
		}
		// The actor's reservation on the item is freed before the item is dropped.
		ExtGameObjectReservation.Free(actor, equippedToolOrWeapon.gameObject);
		// Falls back to the actor's own tile, and throws when neither tile exists.
		Tile tile = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(actor, 1) ?? ExtGameObject.GetTile(actor);
		if (tile == null) {
			throw new System.NullReferenceException("tile");
		}
		ObjectType objectType = ExtMetaGameObject.GetObjectType(equippedToolOrWeapon);
		GameObject parent = null;
		if (objectType != null) {
			parent = gameObjectManager.GetParentFor(objectType);
		}
		// The item is reparented under its type's container, or under no parent when it has no
		// type.
		ExtGameObjectComponents.SetParent(equippedToolOrWeapon.gameObject, parent, true);
		BoxCollider component = equippedToolOrWeapon.GetComponent<BoxCollider>();
		if (component != null) {
			component.enabled = true;
		}
		GameObject gameObject = equippedToolOrWeapon.gameObject;
		Vector3? exactPosition = null;
		tile.ProcessDrop(in gameObject, in exactPosition, true);
		// Owner and field are cleared last because the earlier steps still read the item through
		// the field.
		equippedToolOrWeapon.owner = null;
		equippedToolOrWeapon = null;
	}
}
