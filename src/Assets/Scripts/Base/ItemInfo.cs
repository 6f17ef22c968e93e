/*
 * Plain data for one kind of item: weight, stacking layout, recommendation amounts, food and drink
 * flags and trade overrides. Each public field has a default and a DocumentationAttribute text.
 */
using UnityEngine;

[DocumentationAttribute("Things that can be produced/mined.", DocumentationAttribute.EInfoType.Items)]
public class ItemInfo : ComponentInfo
{
    [DocumentationAttribute("How heavy is an item. (Decreases colonist speed while carrying.) Should be 0.5 (light), 1 (normal) or 2 (heavy)", DocumentationAttribute.EInfoType.Unspecified)]
    public float Weight = 1;
    [DocumentationAttribute("How many of this item can be stacked in one tile.", DocumentationAttribute.EInfoType.Unspecified)]
    public int StackCount = 1;
    [DocumentationAttribute("How many of this item are to be unloaded in assisted mode.", DocumentationAttribute.EInfoType.Unspecified)]
    public int AssistUnload;
    [DocumentationAttribute("Stacking: Cross, Beside, EndlessStack or Pyramid.", DocumentationAttribute.EInfoType.Unspecified)]
    public string StackType;
    [DocumentationAttribute("Stacking: vertical distance between stacked items.", DocumentationAttribute.EInfoType.Unspecified)]
    public float StackHeight = 3.25f;
    [DocumentationAttribute("Stacking: horizontal distance between stached items.", DocumentationAttribute.EInfoType.Unspecified)]
    public float StackDist = 2.5f;
    [DocumentationAttribute("Proportion with which this item is recommended. 0 to disable in recommentations.", DocumentationAttribute.EInfoType.Unspecified)]
    public float RecommendationFactor = 0.05f;
    [DocumentationAttribute("Base count of this item that will be recommended. 0 to disable in recommentations.", DocumentationAttribute.EInfoType.Unspecified)]
    public float RecommendationBase = 10;
    [DocumentationAttribute("Can be produced or mined on all biomes.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IsAvailableOnAllTiers;

    [DocumentationAttribute("Can be eaten.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IsFood;
    [DocumentationAttribute("Can be drunk.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IsDrink;
    [DocumentationAttribute("Set to not exportable.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool OverrideExportFalse;
    [DocumentationAttribute("Set to exportable.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool OverrideExportTrue;
    [DocumentationAttribute("Set to not importable.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool OverrideImportFalse;
    [DocumentationAttribute("Set to importable.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool OverrideImportTrue;
}
