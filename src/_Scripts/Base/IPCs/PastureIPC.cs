/*
 * Shows an animal-selection panel for a pasture zone: a headline, a column of six buttons paged
 * through the pasture's possible animals, and a capacity label. Each button maps its row number
 * through GetItemIndex to an animal index. It reads its icon, name, tooltip, enabled and
 * highlighted state through getters that re-run whenever the productionChanged signal fires.
 * Initialize, page changes and a chosen animal all fire that signal, so every row refreshes
 * together after any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public sealed class PastureIPC : AbstractMultiPageIPC
{
    /// <summary>
    /// Number of button rows UpdateUI builds. Rows whose index runs past the animal list show the
    /// Empty icon, no name and no tooltip.
    /// </summary>
    private int lineCount = 6;
    public PastureZoneCC thing;
    [Inject][NotNull] private Signal.ProductionChanged productionChanged;
    /// <summary>
    /// Injected actor list that Enabled scans for neutral actors of a given animal type.
    /// </summary>
    [Inject][NotNull] private List<ActorCC> actors;

    protected override void OnPageChanged() { productionChanged.Fire(); }

    protected override int NumberOfItems()
    {
        // Gives the base paging the animal count; a missing pasture counts as zero items.
        return thing.Real()?.GetPossibleAnimals().Count() ?? 0;
    }

    public override void Initialize(object o)
    {
        thing = o as PastureZoneCC;
        // Fired after the new target is stored, so every row getter re-reads from it.
        productionChanged.Fire();
    }

    public override void UpdateUI()
    {
        this.CreateHeadLine(localization.Get("UI.SelectAnimal") + ":", 0);

        var bg = uiRepo.VerticalContainer(gameObject, 5);
        for (var i = 0; i < lineCount; i++)
        {
            // Copies the loop counter because a for loop shares one variable across iterations;
            // without the copy every closure would see the final value 6.
            var i1 = i;
            uiRepo.ButtonLabelIcon(bg)
                  .UIIcon(GetRecipieTexture(i1))
                  .UIIconTex(() => GetRecipieTexture(i1), productionChanged)
                  .UIText(() => GetRecipieName(i1), productionChanged)
                  .UITooltip(() => GetTooltip(i1), TooltipPosition, TooltipPivot, TooltipAnchor)
                  .UIEnabled(() => Enabled(i1), productionChanged)
                  .UIHighlighted(() => Highlighted(i1), productionChanged)
                  .UIAction(() => { SetProduction(i1); });
        }
        uiRepo.HR(gameObject);
        // The capacity text does not follow productionChanged, so it is polled every second and
        // again on a new selection.
        uiRepo.Label(gameObject).UIText(CapacityString, everySecond, infoPanelNewSelection);
    }

    private string CapacityString()
    {
        if (thing == null)
            return "?";
        // With 3 of 10 places used, the localized text receives "3" and "10" as its arguments.
        return localization.Get("UI.PastureCapacity", 
                                thing.CapacityUsed.ToString(),
                                thing.CapacityTotal.ToString());
    }

    private bool IsPlantType([CanBeNull] ObjectType t)
    {
        // True only when the type is non-null and the pasture reports it as an active animal; a
        // missing pasture gives false.
        return t != null && thing.Real()?.IsAnimalActive(t) == true;
    }

    private void SetProduction(int _n)
    {
        var itemIndex = GetItemIndex(_n);
        // Clicks on rows past the end of the list do nothing. Otherwise the animal is looked up
        // again by position and set, and the signal is fired so the highlights update.
        if (itemIndex < (thing.Real()?.GetPossibleAnimals().Count() ?? -1))
        {
            var objectType = thing.Real()?.GetPossibleAnimals().ElementAt(GetItemIndex(_n));
            thing.Real()?.SetAnimal(objectType);
            productionChanged.Fire();
        }
    }

    [CanBeNull]
    private Texture2D GetRecipieTexture(int _n)
    {
        if (thing.IsNull())
            return IconTextureBuffer.Get("Empty");
        if (GetItemIndex(_n) < thing.GetPossibleAnimals().Count())
        {
            return thing.GetPossibleAnimals().ElementAt(GetItemIndex(_n))?.GetIcon();
        }
        else
        {
            return IconTextureBuffer.Get("Empty");
        }
    }

    [CanBeNull]
    private string GetRecipieName(int _n)
    {
        if (thing.IsNull())
            return null;
        if (GetItemIndex(_n) < thing.GetPossibleAnimals().Count())
        {
            return thing.GetPossibleAnimals().ElementAt(GetItemIndex(_n))?.localizedName;
        }
        else
        {
            return null;
        }
    }

    [CanBeNull]
    private ToolTipInfo GetTooltip(int _n)
    {
        if (thing.IsNull())
            return null;
        var itemIndex = GetItemIndex(_n);
        if (itemIndex < (thing.Real()?.GetPossibleAnimals().Count() ?? 0))
        {
            var stuff = thing.Real()?.GetPossibleAnimals().ElementAt(GetItemIndex(_n));
            if (stuff != null)
                return new ToolTipInfo(stuff, 0);
        }

        return null;
    }

    private bool Enabled(int _n)
    {
        if (thing.IsNull())
            return false;

        var itemIndex = GetItemIndex(_n);
        // A row is enabled only if the injected list holds a live, neutral actor with this
        // animal's type. If no such actor exists, the row stays disabled.
        if (itemIndex < (thing.Real()?.GetPossibleAnimals().Count() ?? 0)
            && thing != null)
        {
            var type = thing.Real()?.GetPossibleAnimals().SafeGetByIndex(itemIndex);
            if (type != null)
                if (actors.Any(a => a != null && a.gameObject != null && a.faction == Faction.Neutral && a.GetObjectType() == type))
                    return true;
        }

        return false;
    }

    private bool Highlighted(int _n)
    {
        if (thing.IsNull())
            return false;
        
        var itemIndex = GetItemIndex(_n);
        // Highlights the row of the currently active animal, using IsPlantType.
        if (itemIndex < (thing.Real()?.GetPossibleAnimals().Count() ?? 0)
            && thing != null) return IsPlantType(thing.GetPossibleAnimals().ElementAt(GetItemIndex(_n)));
        return false;
    }
}
