/*
 * Shows the selected robot's mode as a title and a button whose text and icon refresh on each
 * mode-change signal; clicking cycles the robot's mode.
 */
using System;
using UnityEngine.Events;
using JetBrains.Annotations;
using Zenject;
using static ExtGameObjectUIImages;
using static ExtGameObjectUIMisc;
using static ExtGameObjectUIText;

public class RobotIPC : AbstractIPC
{
	private RobotCC selectedRobot;
	[NotNull] [Inject] private Signal.RobotModeChanged modeChanged;

	public override void Initialize([CanBeNull] object o)
	{
		selectedRobot = o as RobotCC;
		// Firing the signal right after storing the robot makes the bound text and icon redraw for
		// the new selection.
		modeChanged.Fire();
	}

	public override void UpdateUI()
	{
		uiRepo.Title(gameObject)
			.UIText(localization.Get("Robot.Mode"))
			.UITooltip("Robot.Mode");
		uiRepo.ButtonLabelIcon(gameObject)
			.UIText(GetText, modeChanged)
			.UITooltip("Robot.Mode")
			.UIIconName(GetIcon, modeChanged)
			.UIAction(ToggleMode);
	}

	private void ToggleMode()
	{
		if (selectedRobot == null) return;
		selectedRobot.Cycle();
	}

	[CanBeNull]
	private string GetIcon()
	{
		if (selectedRobot == null) return null;

		// Each mode maps to an icon name; any unlisted value throws.
		switch (selectedRobot.mode)
		{
			case ERobotMode.NORMAL     : return "Right";
			case ERobotMode.ECO        : return "Help";
			case ERobotMode.OVERCLOCKED: return "FastForward";
			case ERobotMode.OFF        : return "Pause";
			default: throw new Exception($"Invalid value {selectedRobot.mode}");
		}
	}

	private string GetText()
	{
		if (selectedRobot == null) return "?";
		// The localization key is built from the enum name, so NORMAL reads Robot.Mode.NORMAL.
		return localization.Get("Robot.Mode." + selectedRobot.mode);
	}
}
