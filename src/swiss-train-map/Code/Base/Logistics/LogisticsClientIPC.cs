/*
 * Shows a logistics status row for the selected client. Initialize keeps the object only if it is
 * an ILogisticsClient and stores null otherwise. UpdateUI builds an icon button whose warning
 * state and localized text both come from the status util's Warning result, using the per-second
 * and new-selection triggers.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;
using Zenject;

public class LogisticsClientIPC : AbstractIPC {
    public ILogisticsClient selectedStation;
    [Inject, NotNull] private LogisticsSystemStatusUtil logisticsSystem;

    public override void Initialize([CanBeNull] object o) {
        selectedStation = o as ILogisticsClient;
    }

    public override void UpdateUI() {
        bool Warning() {
            return logisticsSystem.Warning(selectedStation).Item1;
        }

        var ui1 = uiRepo.ButtonLabelIcon(gameObject)
            .UIIcon("Logistics")
            .UIWarning(Warning, everySecond, infoPanelNewSelection)
            .UIText(() => localization.Get(logisticsSystem.Warning(selectedStation).Item2), everySecond, infoPanelNewSelection);
        ui1
            .UITooltip(() => new ToolTipInfo("UI.LogisticsSystem"))
            .UITextEnableWrapping()
            .UIOverrideHeight(40);
    }
}
