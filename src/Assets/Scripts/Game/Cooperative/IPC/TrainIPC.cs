/*
 * Shows a panel for a selected locomotive. It has a run/pause toggle button, a status line with a
 * tooltip, a fixed five-slot schedule list whose slots remove their stop when clicked, and a
 * destroy button. Initialize stores the locomotive and fires the status, schedule and name
 * signals. Each element is bound to getter delegates plus the signals that make it refresh; the
 * status elements also refresh every second. UpdateUI adds the elements in display order, with
 * separators around the schedule.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class TrainIPC : AbstractIPC
{
	/// <summary>
	/// Static, so it is shared by every instance; the last Initialize call sets it for all of them.
	/// </summary>
	private static LocomotiveCC? selectedLocomotive;

	[Inject]
	[NotNull]
	private SelectionController selectionController;

	[Inject]
	[NotNull]
	private Signal.TrainStatusChanged trainStatusChanged;

	[Inject]
	[NotNull]
	private Signal.TrainScheduleChanged trainScheduleChanged;

	[Inject]
	[NotNull]
	private Signal.NameChanged nameChanged;

	[Inject]
	[NotNull]
	private Signal.ArrowUpdateRequest arrowUpdateRequest;

	public override void Initialize([CanBeNull] object? o)
	{
		selectedLocomotive = o as LocomotiveCC;
		trainStatusChanged.Fire();
		trainScheduleChanged.Fire();
		nameChanged.Fire();
	}

	public override void UpdateUI()
	{
		ExtGameObjectUIImages.UIIconName(ExtGameObjectUIMisc.UIAction(ExtGameObjectUIText.UIText(uiRepo.ButtonLabelIcon(gameObject), TrainStatus, trainStatusChanged), (UnityAction)TrainToggle), TrainStatusIcon, trainStatusChanged, trainScheduleChanged, everySecond);
		ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIText.UIText(uiRepo.Label(gameObject), StatusText, trainStatusChanged, trainScheduleChanged, everySecond), GetStatusTooltip, TooltipPosition, TooltipPivot, TooltipAnchor);
		uiRepo.HR(gameObject);
		ScheduleUI();
		uiRepo.HR(gameObject);
		ExtGameObjectUIImages.UIIcon(ExtGameObjectUIMisc.UIAction(ExtGameObjectUIText.UIText(uiRepo.ButtonLabelIcon(gameObject), localization.Get("UI.Train.Destroy")), (UnityAction)DestroyTrain), "Close");
	}

	[CanBeNull]
	private ToolTipInfo GetStatusTooltip()
	{
		if (selectedLocomotive != null)
		{
			// The second item of Warning() is passed to the tooltip as is, while StatusText uses
			// it as a localization key.
			return new ToolTipInfo(selectedLocomotive!.Warning().Item2);
		}
		return null;
	}

	private string StatusText()
	{
		if (selectedLocomotive != null)
		{
			return localization.Get(selectedLocomotive!.Warning().Item2);
		}
		return "?";
	}

	private void ScheduleUI()
	{
		ExtGameObjectUIText.UIText(uiRepo.Label(gameObject), localization.Get("Train.Schedule"));
		// Always five slots, whatever the schedule length; slots past the end show "Empty" and do
		// nothing when clicked.
		for (int i = 0; i < 5; i++)
		{
			// The loop variable is copied so each closure keeps its own index instead of all
			// seeing the final value 5.
			int _i = i;
			ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIMisc.UIAction(ExtGameObjectUIText.UIText(ExtGameObjectUIImages.UIIconName(uiRepo.ButtonLabelIcon(gameObject), () => GetScheduleIcon(_i), trainScheduleChanged), () => GetScheduleText(_i), trainScheduleChanged, nameChanged), delegate
			{
				RemoveScheduleItem(_i);
			}), "Train.Schedule.UI");
		}
	}

	private void RemoveScheduleItem(int i)
	{
		if (selectedLocomotive != null && selectedLocomotive!.train != null)
		{
			List<TrainStationCC> schedule = selectedLocomotive!.train!.GetSchedule();
			// The bounds check makes clicks on empty slots do nothing.
			if (schedule.Count > i)
			{
				// Edits the list GetSchedule returns, then signals the slot labels and the route
				// arrows to refresh.
				schedule.RemoveAt(i);
				trainScheduleChanged.Fire();
				arrowUpdateRequest.Fire();
			}
		}
	}

	private string GetScheduleText(int i)
	{
		if (!(selectedLocomotive != null) || selectedLocomotive!.train == null || selectedLocomotive!.train!.GetSchedule().Count <= i)
		{
			return "Empty";
		}
		// A null station entry shows as blank text, not "Empty".
		return selectedLocomotive!.train!.GetSchedule()[i]?.GetName() ?? "";
	}

	private string GetScheduleIcon(int i)
	{
		if (!(selectedLocomotive != null) || selectedLocomotive!.train == null || selectedLocomotive!.train!.GetSchedule().Count <= i)
		{
			return "Empty";
		}
		return "Right";
	}

	private void DestroyTrain()
	{
		if (selectedLocomotive != null)
		{
			selectedLocomotive!.train?.Destroy();
		}
		// Selection is cleared even when no locomotive is held, so the panel always closes.
		selectionController.ClearSelection();
	}

	[NotNull]
	private string TrainStatusIcon()
	{
		if (!(selectedLocomotive == null))
		{
			if (!selectedLocomotive!.active)
			{
				return "Pause";
			}
			return "Right";
		}
		return "Empty";
	}

	private void TrainToggle()
	{
		if (selectedLocomotive != null)
		{
			// The signal updates the button label and the pause/run icon.
			selectedLocomotive!.active = !selectedLocomotive!.active;
			trainStatusChanged.Fire();
		}
	}

	[NotNull]
	private string TrainStatus()
	{
		if (!(selectedLocomotive == null))
		{
			return localization.Get(selectedLocomotive!.active ? "UI.Train.Go" : "UI.Train.Stop");
		}
		return "?";
	}
}
