/*
 * Fills the info panel for a selected harbour with a title and two buttons. The first shows the
 * supplying ship's state and, when clicked, selects the cargo ship and has the camera follow it.
 * The second shows how many items wait for export. Initialize must run before UpdateUI, because
 * every getter reads the harbour it stores.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/**
 * When a harbour is selected in the InfoPanel,
 * it will show where its supplying ship is, how long it takes and how many goods wait for export
 */
public class HarbourIPC : AbstractIPC
{
	[CanBeNull] private HarbourCC selectedHarbour;
	[NotNull] [Inject] private SelectionController selectionController;
	[NotNull] [Inject] private CameraTarget cameraTarget;
	[NotNull] [Inject] private Signal.CargoShipModeChanged cargoShipModeChanged;

	public override void Initialize([CanBeNull] object o)
	{
		// An object that is not a HarbourCC leaves no harbour. The texts then show "?" and the
		// ship button is disabled.
		selectedHarbour = o as HarbourCC;
	}

	public override void UpdateUI()
	{
		uiRepo.Title(gameObject).UIText(localization.Get("UI.Harbour")).UITooltip("UI.Harbour");
		uiRepo.ButtonLabelIcon(gameObject)
			.UIIcon("Logistics")
			.UIText(ShipStatus, everySecond, cargoShipModeChanged, infoPanelNewSelection)
			.UIEnabled(ShipAtHarbour, everySecond, cargoShipModeChanged, infoPanelNewSelection)
			.UITooltip(() => new ToolTipInfo("UI.Harbour.Ship"), TooltipPosition, TooltipPivot, TooltipAnchor)
			.UITextEnableWrapping()
			.UIOverrideHeight(40)
			.UIAction(FocusShip);
		uiRepo.ButtonLabelIcon(gameObject)
			.UIIcon("Unload")
			.UIText(ExportStatus, everySecond, infoPanelNewSelection)
			.UITooltip(() => new ToolTipInfo("UI.Item.Export"), TooltipPosition, TooltipPivot, TooltipAnchor);
	}

	[CanBeNull]
	private SupplyingShip Ship()
	{
		var harbour = selectedHarbour.Real();
		return harbour != null ? harbour.supplyingShip : null;
	}

	private bool ShipAtHarbour()
	{
		var ship = Ship();
		// The button is enabled only while the supplying ship has a cargo ship that can be
		// focused.
		return ship != null && ship.cargoShip != null;
	}

	[NotNull]
	private string ShipStatus()
	{
		var ship = Ship();
		if (ship == null) return "?";
		switch (ship.shipState)
		{
			case SupplyingShip.ShipState.MovingHome:
			case SupplyingShip.ShipState.Load:
			case SupplyingShip.ShipState.MovingToIsland:
				// Only the three timed states pass the remaining time, clamped at zero and rounded
				// up. For example, 2.1 seconds shows as 3 and -0.5 shows as 0.
				return localization.Get("Harbour.ShipState." + ship.shipState, Mathf.CeilToInt(Mathf.Max(0, ship.timeLeft)).ToString());
			default:
				return localization.Get("Harbour.ShipState." + ship.shipState);
		}
	}

	[NotNull]
	private string ExportStatus()
	{
		var harbour = selectedHarbour.Real();
		if (harbour == null) return "?";
		return localization.Get("UI.Harbour.ItemsForExport", harbour.ItemsForExport().Count().ToString());
	}

	private void FocusShip()
	{
		var ship = Ship();
		// Uses the same condition as ShipAtHarbour. Without a cargo ship the click does nothing.
		if (ship == null || ship.cargoShip == null) return;
		selectionController.SelectObject(ship.cargoShip.gameObject);
		cameraTarget.Follow(ship.cargoShip.gameObject);
	}
}
