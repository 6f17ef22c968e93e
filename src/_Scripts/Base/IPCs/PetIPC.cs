/*
 * Shows one label with the selected pet owner's given name, or "?" when the owner has none. The
 * label is recomputed on each new selection and is empty when the pet or its owner is missing.
 */
using JetBrains.Annotations;

public class PetIPC : AbstractIPC
{
    [CanBeNull]
    public PetCC pet;

    public override void Initialize(object o) { pet = o as PetCC; }

    [CanBeNull]
    private string PetInfo()
    {
        if (pet == null)
            return null;
        var owner = pet.owner;
        if (owner == null)
            return null;
        return localization.Get("UI.Pet.Owner") + ": " + (owner.Meta().givenname ?? "?");
    }

    public override void UpdateUI()
    {
        uiRepo.Label(gameObject).UIText(PetInfo, infoPanelNewSelection);
    }
}
