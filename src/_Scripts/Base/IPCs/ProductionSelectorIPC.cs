/*
 * Shows a paged list of recipes for a production selection, five per page, plus a header button
 * that propagates a manual workshop's setting to all its outputs. Each row maps its row number
 * through GetItemIndex to a recipe and reads its icon, name, tooltip and state through getters
 * that re-run on productionChanged. Clicking a row toggles that recipe. Page changes and toggles
 * both fire the signal, so all rows refresh together.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public sealed class ProductionSelectorIPC : AbstractMultiPageIPC
{
    public IProductionSelection thing;
    [Inject][NotNull] private Signal.ProductionChanged productionChanged;
    [Inject][NotNull] private IconParser iconParser;

    /// <summary>
    /// This page size sets both the number of rows and the size of the container built in
    /// RecipieContainer.
    /// </summary>
    protected override int GetItemsPerPage() { return 5; }

    public override void Initialize(object o)
    {
        this.thing = o as IProductionSelection;
        // Starts each new selection at page index 0.
        SetPage(0);
    }

    public override void UpdateUI()
    {
        var headerContainer = this.CreateHeadLine(localization.Get("UI.SelectProduct") + ":", 1);
        // Enabled only for a ManualWorkshopCC whose type is a ManualWorkshopInfo with
        // AllowsPropagateToStockpiles set; any other selection leaves the button disabled.
        uiRepo.ButtonMiniIcon(headerContainer).UIIcon("road")
            .UIAction(PropagateToStockpile)
           .UITooltip("UI.PropagateToAll")
           .UIEnabled(() => thing is ManualWorkshopCC { type: ManualWorkshopInfo { AllowsPropagateToStockpiles: true } }, infoPanelNewSelection)
           .UIActive(true)
           .UIIconSize(20);

        RecipieContainer();
    }

    private void PropagateToStockpile()
    {
        // Clicks while another kind of production selection is shown are ignored.
        if (thing != null)
            if(thing is ManualWorkshopCC workshop)
                workshop.PropagateToAllOutputs();
    }

    protected override void OnPageChanged() { productionChanged.Fire(); }

    private void RecipieContainer()
    {
        var bg = uiRepo.VerticalContainer(gameObject, GetItemsPerPage());
        for (var i = 0; i < GetItemsPerPage(); i++)
        {
            // Copies the loop counter so each closure keeps its own row number instead of the
            // loop's final value.
            var i1 = i;
            // A row stays active only while its recipe is either active or possible. Rows past the
            // list end return false for both checks.
            uiRepo.ButtonLabelIcon(bg).UIIcon(GetRecipieTexture(i1))
                  .UIIconTex(() => GetRecipieTexture(i1), productionChanged)
                  .UIText(() => GetRecipieName(i1), productionChanged)
                  .UITextWidth(500f, false)
                  .UITooltip(() => GetTooltip(i1), TooltipPosition, TooltipPivot, TooltipAnchor)
                  .UIHighlighted(() => GetHighlight(i1), productionChanged)
                  .UIActive(() => GetHighlight(i1) || GetPossible(i1), productionChanged)
                  .UIAction(() => { SetProduction(i1); });
        }
    }

    protected override int NumberOfItems()
    {
        return thing.Real()?.GetPossibleRecipes().Count() ?? 0;
    }

    private void SetProduction(int _n)
    {
        var itemIndex = GetItemIndex(_n);
        var count = thing.Real()?.GetPossibleRecipes().Count() ?? 0;
        if (itemIndex < count)
        {
            var recipe = thing.Real()?.GetPossibleRecipes().ElementAt(GetItemIndex(_n));
            // Passes the recipe to ToggleRecipe, then fires the signal so that highlight and
            // active state are re-read.
            thing.Real()?.ToggleRecipe(recipe);
            productionChanged.Fire();
        }
    }

    [CanBeNull]
    private Texture2D GetRecipieTexture(int _n)
    {
        if (thing.IsNull())
            return IconTextureBuffer.Get("Empty");
        if (GetItemIndex(_n) < thing.GetPossibleRecipes().Count())
        {
            // Uses the icon of the recipe's first output; a recipe with no outputs yields null.
            return thing.GetPossibleRecipes().ElementAt(GetItemIndex(_n))?.outputs.FirstOrDefault()?.GetIcon();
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
        if (GetItemIndex(_n) < thing.GetPossibleRecipes().Count())
        {
            var recipe = thing.GetPossibleRecipes().ElementAt(GetItemIndex(_n));
            // True when more than one possible recipe shares the same first output, for example
            // two recipes that both list the same item first. The result is passed to
            // GetOutputString.
            var isRelevant = thing.GetPossibleRecipes()
                                  .Count(r => r.outputs.SafeGetByIndex(0) == recipe.outputs.SafeGetByIndex(0))
                             > 1;
            return iconParser.Parse(recipe?.GetOutputString(isRelevant));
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
        if (itemIndex < (thing.Real()?.GetPossibleRecipes().Count() ?? 0))
        {
            var stuff = thing.Real()?.GetPossibleRecipes().ElementAt(GetItemIndex(_n));
            if (stuff != null)
                return new ToolTipInfo(stuff);
        }

        return null;
    }

    private bool GetHighlight(int _n)
    {
        if (thing.IsNull())
            return false;
        var itemIndex = GetItemIndex(_n);
        // Rows past the list end count as not highlighted.
        if (itemIndex >= (thing.Real()?.GetPossibleRecipes().Count() ?? 0))
            return false;
        return thing.IsRecipeActive(thing.Real()?.GetPossibleRecipes().ElementAt(GetItemIndex(_n)));
    }

    private bool GetPossible(int _n)
    {
        if (thing.IsNull())
            return false;
        var itemIndex = GetItemIndex(_n);
        // Rows past the list end count as not possible, so together with GetHighlight they leave
        // the row inactive.
        if (itemIndex >= (thing.Real()?.GetPossibleRecipes().Count() ?? 0))
            return false;
        return thing.IsRecipePossible(thing.Real()?.GetPossibleRecipes().ElementAt(GetItemIndex(_n)));
    }
}
