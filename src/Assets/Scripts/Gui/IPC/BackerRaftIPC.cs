/*
 * Info panel for a selected BackerRaftCC. It shows two labels that refresh on a new selection: the
 * object type's localized description, and a fixed localized text formatted with a constant
 * argument.
 */
using JetBrains.Annotations;
using UnityEngine;

public class BackerRaftIPC : AbstractIPC
{

    [CanBeNull]
    public BackerRaftCC selectedObject;


    public override void Initialize([CanBeNull] object o)
    {
        selectedObject = o as BackerRaftCC;
    }

    [CanBeNull]
    private string Desc()
    {
        // The null-conditional chain yields null when nothing is selected or no object type is
        // found.
        return ExtGameObject.Real(selectedObject)?.GetObjectType()?.localizedDesc;
    }

    [NotNull]
    private string MoreInfo()
    {
        // An empty string without a selection keeps the second label blank.
        if (selectedObject != null)
        {
            return localization.Get("Text.BackerRaft.Desc", "[your name here]");
        }
        else
        {
            return "";
        }
    }

    public override void UpdateUI()
    {

        uiRepo.Label(gameObject).UIText(Desc, infoPanelNewSelection).UIOverrideHeight(60);
        uiRepo.Label(gameObject).UIText(MoreInfo, infoPanelNewSelection).UIOverrideHeight(60);


    }
}
