/*
 * Shows a logistics button labelled with the localized status of the cargo ship given to
 * Initialize, re-read on each cargo-ship-mode signal.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class CargoShipIPC : AbstractIPC {
    [CanBeNull] public CargoShipCC ship;
    [Inject, NotNull] private Signal.CargoShipModeChanged cargoShipModeChanged;

    public override void Initialize([CanBeNull] object o)
    {
        // Any other object leaves ship null, so the label is empty.
        ship = o as CargoShipCC;
    }

    public override void UpdateUI()
    {
        uiRepo.ButtonLabelIcon(gameObject)
            .UIIcon("Logistics")
            .UIText(() => ship == null ? "" : localization.Get(ship.GetStatus()),
                cargoShipModeChanged)
            .UITooltip(() => new ToolTipInfo("UI.LogisticsSystem"),
                TooltipPosition, (Vector3) TooltipPivot, TooltipAnchor);
    }
}
