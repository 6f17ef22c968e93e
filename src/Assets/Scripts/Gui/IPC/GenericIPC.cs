/*
 * Fills two info panel rows for the selected object: its icon and name, and its type's
 * description. Each value comes from a getter that reads the selection again on every call. When
 * there is no selection or it has no meta, the getters return placeholders: the "Empty" icon, "?",
 * an empty string, or no tooltip.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/**
 * When any object with an object type is selected in the InfoPanel,
 * it will show its icon, its name and the description of its type
 */
public class GenericIPC : AbstractIPC
{
    [CanBeNull]
    private GameObject selectedObject;

    [Inject] [NotNull] private Signal.NameChanged nameChanged;

    public override void Initialize([CanBeNull] object o)
    {
        selectedObject = o as GameObject;
    }

    public override void UpdateUI()
    {
        // This row refreshes on a new selection. Its name text also refreshes on NameChanged, so a
        // rename shows without selecting again.
        uiRepo.ButtonLabelIcon(gameObject)
            .UIIconTex(GetIcon, infoPanelNewSelection)
            .UIText(GetName, infoPanelNewSelection, nameChanged)
            .UITooltip(GetTooltip, TooltipPosition, TooltipPivot, TooltipAnchor);

        uiRepo.Label(gameObject)
            .UIText(GetDesc, infoPanelNewSelection)
            .UITextEnableWrapping()
            .UIOverrideHeight(60);
    }

    [CanBeNull]
    private Texture GetIcon()
    {
        // The result of Real() is checked for null and meta before Meta() is used, so the getters
        // never read meta from a missing object.
        var go = selectedObject.Real();
        if (go == null || !go.HasMeta()) return IconTextureBuffer.Get("Empty");
        return go.Meta().Icon;
    }

    [NotNull]
    private string GetName()
    {
        var go = selectedObject.Real();
        if (go == null || !go.HasMeta()) return "?";
        return go.Meta().givenname;
    }

    [NotNull]
    private string GetDesc()
    {
        var go = selectedObject.Real();
        if (go == null || !go.HasMeta()) return "";
        // The description comes from the object's type, not its meta, so every object of one type
        // shows the same text.
        return go.GetObjectType().localizedDesc;
    }

    [CanBeNull]
    private ToolTipInfo GetTooltip()
    {
        var go = selectedObject.Real();
        if (go == null || !go.HasMeta()) return null;
        return new ToolTipInfo(go.GetObjectType());
    }
}
