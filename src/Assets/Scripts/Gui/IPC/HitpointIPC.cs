/*
 * Shows the selected HitpointCC's hit points as text, a coloured label and a progress bar. Each
 * refreshes when the selection changes or HitpointsChanged fires. With no selection or no type,
 * the text is "?" and health counts as 0.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/**
 * When something with hit points is selected in the InfoPanel,
 * it will show its hit points and its health as a bar
 */
public class HitpointIPC : AbstractIPC
{
    [CanBeNull]
    private HitpointCC selectedObject;

    [Inject] [NotNull] private Signal.HitpointsChanged hitpointsChanged;

    public override void Initialize([CanBeNull] object o)
    {
        selectedObject = o as HitpointCC;
    }

    public override void UpdateUI()
    {
        uiRepo.ButtonLabelIcon(gameObject)
            .UIIcon("Fight")
            .UIText(Hitpoints, infoPanelNewSelection, hitpointsChanged)
            .UIColorText(HealthColor, infoPanelNewSelection, hitpointsChanged)
            .UIProgressBar(Health, infoPanelNewSelection, hitpointsChanged)
            .UITooltip(() => new ToolTipInfo("UI.Hitpoints"), TooltipPosition, TooltipPivot, TooltipAnchor);
    }

    private float Health()
    {
        var hp = selectedObject.Real();
        if (hp == null || hp.type == null) return 0;
        // The value is clamped to 0..1 for the progress bar, so values above 1 show as a full bar.
        return Mathf.Clamp01(hp.Health);
    }

    [NotNull]
    private string Hitpoints()
    {
        var hp = selectedObject.Real();
        if (hp == null || hp.type == null) return "?";
        // The localized text takes the current and the maximum hit points as its two arguments.
        return localization.Get("UI.Hitpoints", hp.hitpoints.ToString(), hp.type.MaxHitpoints.ToString());
    }

    private Color HealthColor()
    {
        var health = Health();
        // For example, health 0.2 gives ColorDiffHard, 0.5 gives ColorDiffNormal, and 0.75 or more
        // gives ColorDiffEasy. A missing selection counts as 0, so it shows as hard.
        if (health < 0.25f) return UIRepo.ColorDiffHard;
        if (health < 0.75f) return UIRepo.ColorDiffNormal;
        return UIRepo.ColorDiffEasy;
    }
}
