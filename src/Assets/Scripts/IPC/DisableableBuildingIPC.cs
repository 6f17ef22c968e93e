/*
 * Shows the building-mode title and a toggle button for a building that can be disabled; the label
 * and icon re-read its enabled flag every second, on a new selection, or when the activation
 * signal fires, and clicking flips it.
 */
using JetBrains.Annotations;
using Zenject;

public class DisableableBuildingIPC : AbstractIPC {
    [Inject, NotNull] private Signal.BuildingActivationChanged buildingActivationChanged;
    private IDisableableBuilding selectedBuilding;

    public override void Initialize([CanBeNull] object o)
    {
        selectedBuilding = o as IDisableableBuilding;
    }

    public override void UpdateUI()
    {
        uiRepo.Title(gameObject).UIText(localization.Get("Building.Mode")).UITooltip("Building.Mode");
        uiRepo.ButtonLabelIcon(gameObject)
            .UIText(GetText, everySecond, buildingActivationChanged, infoPanelNewSelection)
            .UITooltip("Building.Mode")
            .UIIconName(GetIcon, everySecond, buildingActivationChanged, infoPanelNewSelection)
            .UIAction(ToggleMode);
    }

    private void ToggleMode()
    {
        selectedBuilding?.ToggleBuildingEnabled();
        // Fired even with no building selected, which only makes the button re-read its state.
        buildingActivationChanged.Fire();
    }

    [CanBeNull]
    private string GetIcon()
    {
        if (selectedBuilding == null)
        {
            return null;
        }

        if (!selectedBuilding.IsBuildingEnabled())
        {
            return "Pause";
        }

        return "Right";
    }

    [NotNull]
    private string GetText()
    {
        if (selectedBuilding == null)
        {
            return "?";
        }

        // The key suffix follows the flag, e.g. an enabled building reads "Building.Mode.Enabled".
        return localization.Get("Building.Mode." + (selectedBuilding.IsBuildingEnabled() ? "Enabled" : "Disabled"));
    }
}
