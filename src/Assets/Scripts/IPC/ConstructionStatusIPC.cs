/*
 * Shows one construction-status button for a construction job, whose text, icon, warning state and
 * tooltip are each derived from the same job checks and refreshed every second or on a new
 * selection. Clicking it selects and follows the colonist that ProducedBy returns. The button is
 * disabled once the job is null.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class ConstructionStatusIPC : AbstractIPC {
    private ConstructionJobCC cj;
    [Inject, NotNull] private SelectionController selectionController;
    [Inject, NotNull] private CameraTarget cameraTarget;

    public override void Initialize([CanBeNull] object o)
    {
        // Non-job objects leave cj null, which the text reads as construction complete.
        cj = o as ConstructionJobCC;
    }

    public override void UpdateUI()
    {
        uiRepo.ButtonLabelIcon(gameObject)
            .UIText(GetText, everySecond, infoPanelNewSelection)
            .UITooltip(() => new ToolTipInfo(GetTooltipString()),
                TooltipPosition, (Vector3) TooltipPivot, TooltipAnchor)
            .UIEnabled(Enabled, infoPanelNewSelection, everySecond)
            .UIWarning(Warning, infoPanelNewSelection, everySecond)
            .UIIconTex(GetIcon, infoPanelNewSelection, everySecond)
            .UITextEnableWrapping()
            .UIOverrideHeight(50)
            .UIAction(FocusColonist);
    }

    private void FocusColonist()
    {
        if (cj != null)
        {
            var c = cj.ProducedBy();
            if (c != null)
            {
                selectionController.SelectObject(c.gameObject);
                cameraTarget.Follow(c.gameObject);
            }
        }
    }

    [CanBeNull]
    private Texture2D GetIcon()
    {
        // Unity's overloaded equality makes this true for a destroyed component, so a callback
        // running after the panel is destroyed still returns an icon.
        if (this == null)
        {
            return IconTextureBuffer.Get("Empty");
        }

        if (cj == null)
        {
            return IconTextureBuffer.Get("Empty");
        }

        // In progress wins over a missing worker here, whereas GetText checks the worker first: an
        // in-progress job with no worker shows the Build icon but the NoWorker text.
        if (cj.InProgress())
        {
            return IconTextureBuffer.Get("Build");
        }

        if (cj.IngredientsPresent() && cj.ConstructionWorkerExists())
        {
            return IconTextureBuffer.Get("Build");
        }

        return IconTextureBuffer.Get("Warning");
    }

    private string GetText()
    {
        if (this == null)
        {
            return "1";
        }

        if (cj == null)
        {
            return localization.Get("UI.Build.ConstructionComplete");
        }

        if (!cj.ConstructionWorkerExists())
        {
            return localization.Get("UI.Build.NoWorker");
        }

        if (cj.InProgress())
        {
            return localization.Get("UI.Build.InProgress");
        }

        if (cj.IngredientsPresent())
        {
            return localization.Get("UI.Build.AwaitingConstruction");
        }

        // Reached only when not in progress, a worker exists and ingredients are absent; a null
        // missing ingredient falls back to the awaiting text.
        var missing = cj.MissingIngredient();
        if (missing == null)
        {
            return localization.Get("UI.Build.AwaitingConstruction");
        }

        return localization.Get("UI.Build.MissingMaterials.Explicit", missing.localizedName);
    }

    [NotNull]
    private string GetTooltipString()
    {
        // Returns keys, not localized text, following GetText's order of checks without the
        // missing-ingredient name.
        if (this == null || cj == null)
        {
            return "";
        }

        if (!cj.ConstructionWorkerExists())
        {
            return "UI.Build.NoWorker";
        }

        if (cj.InProgress())
        {
            return "UI.Build.InProgress";
        }

        if (cj.IngredientsPresent())
        {
            return "UI.Build.AwaitingConstruction";
        }

        return "UI.Build.MissingMaterials";
    }

    private bool Enabled()
    {
        return cj != null;
    }

    private bool Warning()
    {
        // For a non-null job this is true exactly when GetIcon returns Warning: not in progress
        // and either ingredients or the worker missing.
        return cj != null && !cj.InProgress() && (!cj.IngredientsPresent() || !cj.ConstructionWorkerExists());
    }
}
