/*
 * Fills the info panel for a selected house with a title, an occupancy label, a fixed grid of six
 * inhabitant icons and a line saying who may live there. Each widget is bound to a getter that
 * rereads the house through selectedHouse. The label and icons refresh on a new selection or an
 * inhabitants change, while the allowed-inhabitants line refreshes only on a new selection.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/**
 * When a house is selected in the InfoPanel,
 * it will show how many live there, who they are and who may live there
 */
public class HouseIPC : AbstractIPC
{
    private const int MaxShownInhabitants = 6;

    [CanBeNull]
    private HouseCC selectedHouse;

    [Inject][NotNull] private SelectionController selectionController;
    [Inject][NotNull] private CameraTarget cameraTarget;
    [Inject][NotNull] private Signal.HouseInhabitantsChanged houseInhabitantsChanged;

    /// <summary>
    /// A selection that is not a HouseCC leaves selectedHouse null, so the getters fall back to "?"
    /// or empty slots.
    /// </summary>
    public override void Initialize(object o) { selectedHouse = o as HouseCC; }

    public override void UpdateUI()
    {
        uiRepo.Title(gameObject).UIText(localization.Get("UI.House")).UITooltip("UI.House");
        uiRepo.Label(gameObject)
              .UIText(Occupancy, infoPanelNewSelection, houseInhabitantsChanged)
              .UITooltip(() => new ToolTipInfo("UI.House.Desc"), TooltipPosition, TooltipPivot, TooltipAnchor);

        // The grid has exactly MaxShownInhabitants slots. Inhabitants past the sixth are counted
        // in the occupancy label but get no icon.
        var grid = uiRepo.IconGridContainer(gameObject, 1, MaxShownInhabitants);
        for (var i = 0; i < MaxShownInhabitants; i++)
        {
            // Copying i gives each closure its own index. Capturing the loop variable itself would
            // make every slot see the final value, 6.
            var _i = i;
            uiRepo.LabelIcon(grid)
                  .UIIconTex(() => InhabitantIcon(_i), infoPanelNewSelection, houseInhabitantsChanged)
                  .UIEnabled(() => Inhabitant(_i) != null, infoPanelNewSelection, houseInhabitantsChanged)
                  .UITooltip(() => InhabitantTooltip(_i), TooltipPosition, TooltipPivot, TooltipAnchor)
                  .UIAction(() => FollowInhabitant(_i));
        }

        uiRepo.Label(gameObject).UIText(AllowedInhabitants, infoPanelNewSelection);
    }

    [NotNull]
    private string Occupancy()
    {
        var house = selectedHouse.Real();
        if (house == null) return "?";
        // Null entries are not counted. For example, two actors and one null in a house with
        // capacity 4 pass "2" and "4".
        return localization.Get("UI.House.Inhabitants", house.inhabitants.Count(a => a != null).ToString(), house.type.HousingCapacity.ToString());
    }

    [NotNull]
    private string AllowedInhabitants()
    {
        var house = selectedHouse.Real();
        if (house == null) return "?";
        // A type that allows neither colonists nor animals falls through to the colonists text.
        if (house.type.AllowColonists && house.type.AllowAnimals) return localization.Get("UI.House.ForColonists") + ", " + localization.Get("UI.House.ForAnimals");
        if (house.type.AllowAnimals) return localization.Get("UI.House.ForAnimals");
        return localization.Get("UI.House.ForColonists");
    }

    [CanBeNull]
    private ActorCC Inhabitant(int i)
    {
        var house = selectedHouse.Real();
        if (house == null) return null;
        // Index i counts only non-null inhabitants, so occupied slots fill from the left. Past the
        // end, ElementAtOrDefault gives null, which disables that slot.
        return house.inhabitants.Where(a => a != null).ElementAtOrDefault(i);
    }

    [CanBeNull]
    private Texture InhabitantIcon(int i)
    {
        var inhabitant = Inhabitant(i);
        // An empty slot or an actor without meta shows the "Empty" icon instead of no texture.
        if (inhabitant == null || !inhabitant.gameObject.HasMeta()) return IconTextureBuffer.Get("Empty");
        return inhabitant.Meta().Icon;
    }

    [CanBeNull]
    private ToolTipInfo InhabitantTooltip(int i)
    {
        var inhabitant = Inhabitant(i);
        if (inhabitant == null || !inhabitant.gameObject.HasMeta()) return null;
        var meta = inhabitant.Meta();
        return new ToolTipInfo(meta.givenname, meta.type.localizedName);
    }

    private void FollowInhabitant(int i)
    {
        var inhabitant = Inhabitant(i);
        if (inhabitant == null) return;
        cameraTarget.Follow(inhabitant.gameObject);
        selectionController.SelectObject(inhabitant.gameObject);
    }
}
