/*
 * Backs the settler UI prefab bindings with queries and toggles for one settler's task groups,
 * workshops and needs. All dependencies arrive as injected fields. Most query methods return
 * false, an empty string, null or the "impossible" colour when the actor is null or cannot do the
 * thing. The two toggle methods read modifier keys. Alt raises a level, control enables the entry
 * for player-faction settlers, and a plain click flips this actor's preference. They then fire a
 * priority-changed signal so listeners can refresh.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Provides functions to be used in Settler UI Prefab bindings.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class SettlerUIFunctions
{
	[Inject, NotNull] UIRepo uiRepo;
	[Inject, NotNull] Localization localization;

	[Inject, NotNull]
#pragma warning disable CS0649 // Field '...' is never assigned to, and will always have its default value null
	Signal.TaskPriorityChanged settlerTaskPriorityChanged;
	[Inject, NotNull] Signal.WorkshopPriorityChanged settlerWorkshopPriorityChanged;
	[Inject, NotNull] InputUtil inputUtil;
	[Inject, NotNull] FactionUtil factionUtil;
#pragma warning restore CS0649 // Field '...' is never assigned to, and will always have its default value null

	/// <summary>
	/// Resolves the actor through Real() and checks whether its type lists tg.name among its task
	/// groups. A null result gives false. The other task group methods use this as their gate.
	/// </summary>
	public bool ActorCanPerformTaskGroup([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg)
	{
		var a = actor.Real();
		if (a is null) return false;

		return a.type.TaskGroups.Contains(tg.name);
	}

	/// <summary>
	/// One branch runs per click. Alt raises this actor's level in the group by one. Control turns
	/// the group on for each player-faction settler able to do it. A plain click flips only this
	/// actor's preference, and only if it can do the group. TaskPriorityChanged fires after
	/// whichever branch ran, as long as actor was non-null.
	/// </summary>
	public void TaskGroupToggle([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg)
	{
		if (actor == null) return;

		if (inputUtil.alt())
		{
			actor.workSystem.levels.taskgroup[tg]++;
		}
		else if (inputUtil.control())
		{
			foreach (var settler in factionUtil.All(Faction.Player))
			{
				if (ActorCanPerformTaskGroup(settler, tg))
				{
					settler.workSystem.preference.SetTaskGroup(tg, true);
				}
			}
		}
		else if (ActorCanPerformTaskGroup(actor, tg))
		{
			var actorWorkSystem = actor.workSystem;

			var toggle = !actorWorkSystem.preference.GetTaskPriority(tg);
			actorWorkSystem.preference.SetTaskGroup(tg, toggle);

			// When the group is switched off while the current task belongs to it, the work system
			// is reset so the settler stops that task.
			if (!toggle &&
				actorWorkSystem.currentTask != null &&
				actorWorkSystem.currentTask.taskGroup == tg) actor.ResetWorkSystem();
		}

		settlerTaskPriorityChanged.Fire();
	}

	[CanBeNull]
	public ToolTipInfo TaskGroupTooltip([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg)
	{
		if (actor != null && ActorCanPerformTaskGroup(actor, tg))
		{
			var toolWeight = actor.workSystem.skillEvaluator.GetTaskGroupLevelToolModifier(tg);
			// The skill line shows the floored unprocessed base level, then the base level rounded
			// to one decimal. For example, 3.46 becomes Round(34.6) = 35, divided by 10 gives 3.5.
			var skillLevel = Mathf.FloorToInt(actor.workSystem.levels.GetTaskGroupLevelBaseUnprocessed(tg));
			return new ToolTipInfo(tg.LocalizedName,
				tg.LocalizedDesc,
				"##Tool: " + toolWeight,
				$"##Skill: {skillLevel} (x{Mathf.Round(actor.workSystem.levels.GetTaskGroupLevelBase(tg) * 10f) / 10f})",
				$"##Happiness: {actor.stateCollection.Sum} (x{actor.stateCollection.Score})",
				$"#stats {localization.Get("UI.TaskGroupTotal")}: {Mathf.Round(actor.workSystem.skillEvaluator.GetTaskGroupLevel(tg) * 10f) / 10f}");
		}

		return null;
	}

	public bool TaskGroupActive([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg)
	{
		return actor != null && actor.workSystem.preference.GetTaskPriority(tg);
	}

	[NotNull]
	public string TaskGroupLevel([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg)
	{
		if (actor == null) return "";
		if (!ActorCanPerformTaskGroup(actor, tg)) return "";

		return Mathf.RoundToInt(actor.workSystem.skillEvaluator.GetTaskGroupLevel(tg)).ToString();
	}

	public bool TaskGroupPossible([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg)
	{
		return ActorCanPerformTaskGroup(actor, tg);
	}

	[CanBeNull]
	public ToolTipInfo WorkshopTooltip([CanBeNull] ActorCC actor, [NotNull] ObjectType wt)
	{
		if (actor == null) return null;
		if (!actor.TypeCanCraft()) return null;

		var toolWeight = actor.workSystem.skillEvaluator.GetWorkshopLevelToolModifier();
		return new ToolTipInfo(wt.localizedName,
			wt.localizedDesc,
			"##Tool: " + toolWeight,
			"##Skill: " + Mathf.RoundToInt(actor.workSystem.levels.GetWorkshopLevelBase(wt)),
			$"##Happiness: {actor.stateCollection.Sum} (x{actor.stateCollection.Score})",
			$"#stats {localization.Get("UI.TaskGroupTotal")}: {Mathf.Round(actor.workSystem.skillEvaluator.GetWorkshopLevel(wt) * 10f) / 10f}");
	}

	/// <summary>
	/// The alt check is not exclusive here. With alt held, the level rises and the control or plain
	/// branch still runs afterwards. WorkshopPriorityChanged fires only from the plain branch.
	/// </summary>
	public void WorkshopToggle([CanBeNull] ActorCC actor, [NotNull] ObjectType tg)
	{
		if (actor == null) return;

		if (inputUtil.alt()) actor.workSystem.levels.workshop[tg.name]++;
		if (inputUtil.control())
		{
			foreach (var settler in factionUtil.All(Faction.Player))
			{
				if (settler.TypeCanCraft())
				{
					settler.workSystem.preference.SetWorkshopPriority(tg.name, true);
				}
			}
		}
		else if (actor.TypeCanCraft())
		{
			var toggle = !actor.workSystem.preference.GetWorkshopPriority(tg.name);
			actor.workSystem.preference.SetWorkshopPriority(tg.name, toggle);
			settlerWorkshopPriorityChanged.Fire();
		}
	}

	public bool WorkshopActive([CanBeNull] ActorCC actor, [NotNull] ObjectType wt)
	{
		if (actor == null) return false;
		return actor.workSystem.preference.GetWorkshopPriority(wt.name);
	}

	[NotNull]
	public string WorkshopLevel([CanBeNull] ActorCC actor, [NotNull] ObjectType wt)
	{
		if (actor == null) return "";
		if (!actor.TypeCanCraft()) return "";

		return Mathf.RoundToInt(actor.workSystem.skillEvaluator.GetWorkshopLevel(wt)).ToString();
	}

	public bool WorkshopPossible([CanBeNull] ActorCC actor)
	{
		var a = actor.Real();
		if (a is null) return false;

		return a.TypeCanCraft();
	}

	public Color NeedColor([CanBeNull] ActorCC actor, [NotNull] NeedType nt)
	{
		// A non-null actor without this need gets the impossible colour before any need lookup
		// happens.
		if (actor != null && !actor.needCollection.HasNeed(nt.name))
		{
			return uiRepo.colorImpossible;
		}

		var need = actor.Real()?.needCollection.Get(nt.name);
		if (need is null) return uiRepo.colorImpossible;

		// Fulfilled is tested first, so a fulfilled need shows green even if it is also low. A
		// need that is low and critical, or neither fulfilled nor low, falls through to red.
		if (need.IsFulfilled) return new Color(0.38f, 0.6f, 0.38f);
		if (need.IsLow && !need.IsCritical) return new Color(0.6f, 0.6f, 0.36f);
		return new Color(0.8f, 0.5f, 0.5f);
	}

	/// <summary>
	/// The third tooltip line is the state collection's text. It is null when Real() yields no
	/// actor.
	/// </summary>
	[NotNull]
	public ToolTipInfo NeedTooltip([CanBeNull] ActorCC selectedActor, [NotNull] NeedType nt)
	{
		return new ToolTipInfo(nt.localizedName,
			nt.localizedDesc,
			selectedActor.Real()?.stateCollection.ToString());
	}
}
