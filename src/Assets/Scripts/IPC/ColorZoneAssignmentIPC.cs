/*
 * Shows five zone-colour buttons in an icon grid for the selected settler, each lit while that
 * colour is active in its colour restriction and toggling it on click; the bonfire model's
 * variations supply the icons.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class ColorZoneAssignmentIPC : AbstractIPC {
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private Signal.SettlerColorAssignmentChanged assignmentChanged;
    /// <summary>
    /// Static, so all instances share the actor set by the latest Initialize.
    /// </summary>
    [CanBeNull] private static ActorCC selectedActor;

    public override void Initialize([CanBeNull] object o)
    {
        selectedActor = o as ActorCC;
        assignmentChanged.Fire();
    }

    private void ColorToggle(int i)
    {
        selectedActor.Real()?.colorRestriction.Toggle(i);
    }

    private bool ColorSelected(int i)
    {
        // With no actor every button reads as unselected.
        return selectedActor.Real()?.colorRestriction.ColorIsActive(i) ?? false;
    }

    public override void UpdateUI()
    {
        PanelColors();
    }

    private void PanelColors()
    {
        uiRepo.Label(gameObject).UIText(localization.Get("UI.SelectAssignedZones"));
        GameObject iconGridContainer = uiRepo.IconGridContainer(gameObject, 1, 6);

        for (var c1 = 0; c1 < 5; c1 += 1)
        {
            var _i = c1;
            // Colour index _i picks the bonfire prefab set; its last entry gives the icon, and a
            // null entry aborts building the panel.
            var variation = objectTypeRepo.Get("bonfire").modelInfo.GetPrefabs(_i).Last();
            if (variation == null) throw new System.ArgumentNullException(nameof(variation));
            uiRepo.ButtonIcon(iconGridContainer)
                .UITooltip("UI.AssignZone")
                .UIIcon(variation.icon)
                .UIHighlighted(() => ColorSelected(_i), assignmentChanged)
                .UIActive(() => ColorSelected(_i), assignmentChanged)
                .UIAction(() => { ColorToggle(_i); });
        }
    }
}
