/*
 * Shows a title and four labels for a selected plant: grow time, growth rate, extrapolated growth
 * and the water level of its tile. Each label is polled every second and on a new selection, and a
 * missing plant reads as 0.
 */
using UnityEngine;

public class PlantIPC : AbstractIPC
{
    public PlantCC selectedObject;

    public override void Initialize(object o) { selectedObject = o as PlantCC; }

    public override void UpdateUI()
    {
        uiRepo.Title(gameObject).UIText(localization.Get("UI.PlantTitle"));
        uiRepo.Label(gameObject)
              .UIText(() => localization.Get("UI.PlantGrowthTime", Mathf.Round(selectedObject.Real()?.type.GrowTime ?? 0).ToString()), everySecond, infoPanelNewSelection);
        // Growth values are fractions scaled to percent and rounded, so 0.456 shows as 46.
        uiRepo.Label(gameObject)
              .UIText(() => localization.Get("UI.PlantGrowthRate", Mathf.Round((selectedObject.Real()?.GrowthRate() ?? 0) * 100).ToString()), everySecond, infoPanelNewSelection);
        uiRepo.Label(gameObject)
              .UIText(() => localization.Get("UI.PlantGrowth", Mathf.Round((selectedObject.Real()?.ExtrapolatedGrowth ?? 0) * 100).ToString()), everySecond, infoPanelNewSelection);
        uiRepo.Label(gameObject)
              .UIText(() => localization.Get("UI.WaterState", Water()), everySecond, infoPanelNewSelection);
    }

    private string Water()
    {
        if (selectedObject == null)
            return "-";
        Tile selectedTile = selectedObject.GetTile();
        if (selectedTile == null)
            return "-";
        // Only tiles with farmland carry a water value. Otherwise a dash is shown, as it is for a
        // missing plant or tile.
        if (selectedTile.farmLand == null)
            return "-";
        return Mathf.RoundToInt(selectedTile.farmLand.water * 100) + "%";
    }
}
