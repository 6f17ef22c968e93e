/*
 * Builds the settler panel's two icon grids: one button per selectable task group in priority
 * order, and one per workshop type that needs a level set. Every button delegates to
 * SettlerUIFunctions with the actor stored by Initialize, and refreshes its active, highlighted,
 * enabled and text state when the matching priority signal fires. Initialize fires all four
 * signals after storing the actor so existing bindings redraw for the new selection.
 */
using Zenject;
using JetBrains.Annotations;
using System.Linq;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;
using static ExtGameObjectUIText;
using static ExtGameObjectUIImages;
using static ExtGameObjectUIMisc;

public class ToolAndTaskAndWorkshopPriorityIPC : AbstractIPC
{
	/// <summary>
	/// Public and static, so the last Initialize call on any instance sets the actor all bindings
	/// use; it is null when the passed object is not an ActorCC.
	/// </summary>
	[CanBeNull] public static ActorCC selectedActor = null;

	[NotNull] [Inject] private ObjectTypeRepo       objectTypeRepo;
	[NotNull] [Inject] private SettlerUIFunctions   settlerUIFunctions;
	[NotNull] [Inject] private TaskGroupRepo        taskGroupRepo;
	[NotNull] [Inject] Signal.TaskPriorityChanged   settlerTaskPriority;
	[NotNull] [Inject] Signal.WorkshopPriorityChanged settlerWorkshopPriority;	
	[NotNull] [Inject] Signal.ToolChanged settlerEquippedTool;
	[NotNull] [Inject] Signal.SettlerColorAssignmentChanged assignmentChanged;

	public override void Initialize([CanBeNull] object o)
	{
		selectedActor = o as ActorCC;
		settlerTaskPriority    .Fire();
		settlerWorkshopPriority.Fire();
		settlerEquippedTool    .Fire();
		assignmentChanged      .Fire();
	}

	/// <summary>
	/// Only the active check and the tooltip guard a null actor here; the other helpers pass it to
	/// SettlerUIFunctions as is.
	/// </summary>
	private bool TaskGroupActive  ([NotNull] TaskGroupInfo tg) =>        selectedActor != null &&  settlerUIFunctions.TaskGroupActive   (selectedActor, tg);
	private string TaskGroupLevel ([NotNull] TaskGroupInfo tg) =>                                  settlerUIFunctions.TaskGroupLevel    (selectedActor, tg);
	[CanBeNull]
	private ToolTipInfo TaskGroupTooltip([NotNull] TaskGroupInfo tg) => selectedActor != null ?    settlerUIFunctions.TaskGroupTooltip  (selectedActor, tg) : null;
	private void TaskGroupToggle  ([NotNull] TaskGroupInfo tg) =>                                  settlerUIFunctions.TaskGroupToggle   (selectedActor, tg);
	private bool TaskGroupPossible([NotNull] TaskGroupInfo tg) =>                                  settlerUIFunctions.TaskGroupPossible (selectedActor, tg);

	private bool   WorkshopActive([NotNull]ObjectType tg) =>                                      settlerUIFunctions.WorkshopActive  (selectedActor, tg);
	private bool   WorkshopPossible() =>                                                           settlerUIFunctions.WorkshopPossible(selectedActor);
	[CanBeNull]
	private string WorkshopLevel([NotNull] ObjectType tg) =>                                       settlerUIFunctions.WorkshopLevel   (selectedActor, tg);
	[CanBeNull]
	private ToolTipInfo WorkshopTooltip([NotNull] ObjectType tg) =>                                settlerUIFunctions.WorkshopTooltip (selectedActor, tg);
	private void   WorkshopToggle([NotNull] ObjectType tg) =>                                      settlerUIFunctions.WorkshopToggle  (selectedActor, tg);

	public override void UpdateUI()
	{
		PanelTasks();
	}

	private void PanelTasks()
	{
		//taskgroup
		uiRepo.Label(gameObject).UIText(localization.Get("TaskGroup._Name") + ":");

		var contTG = uiRepo.IconGridContainer(gameObject, 1, 6);

		// Null and non-selectable task groups are skipped; each lambda captures its own group, so
		// every button keeps acting on that group.
		foreach (var tg in taskGroupRepo.TaskGroupsByPriority.Where(t => t != null && t.Selectable))
		{
			uiRepo.ButtonIcon(contTG).UIIcon(tg.Icon)
					.UIAction(()  => TaskGroupToggle(tg))
					.UIActive(()  => TaskGroupActive(tg), settlerTaskPriority)
					.UIHighlighted(()  => TaskGroupActive(tg), settlerTaskPriority)
					.UIEnabled(  ()  => TaskGroupPossible(tg), settlerTaskPriority)
					.UIText(     ()  => TaskGroupLevel(tg), settlerTaskPriority)
					.UITooltip(  ()  => TaskGroupTooltip(tg), TooltipPosition, TooltipPivot, TooltipAnchor)
					;
		}

		//workshops
		uiRepo.Label(gameObject).UIText(localization.Get("Workshop._Name")+ ":");

		// Rows are the workshop count divided by five, rounded up: 12 workshops give three rows,
		// none give zero.
		var contWS = uiRepo.IconGridContainer(gameObject, Mathf.CeilToInt(objectTypeRepo.WorkshopsWhatNeedToBeSet.Count() / 5f), 6);

		//Workshops with real level selection
		foreach (var wt in objectTypeRepo.WorkshopsWhatNeedToBeSet)
		{
			// Starts from the Empty icon so a workshop whose icon lookup throws still gets a
			// button, with the error logged.
			var ico = IconTextureBuffer.Get("Empty");
			try
			{
				ico = wt.GetIcon();
			}
			catch (Exception e)
			{
				Debug.LogError($"Error getting icon for {wt.name}: {e}");
			}
			uiRepo.ButtonIcon(contWS).UIIcon(ico)
					.UIAction(()   => WorkshopToggle(wt))
					.UIActive(()   => WorkshopActive(wt), settlerWorkshopPriority)
					.UIHighlighted(()   => WorkshopActive(wt), settlerWorkshopPriority)
					.UIEnabled(  ()   => WorkshopPossible(), settlerWorkshopPriority)
					.UIText(     ()   => WorkshopLevel(wt),  settlerWorkshopPriority)
					.UITooltip(  ()   => WorkshopTooltip(wt), TooltipPosition, TooltipPivot, TooltipAnchor)
					;
		}
	}
}
