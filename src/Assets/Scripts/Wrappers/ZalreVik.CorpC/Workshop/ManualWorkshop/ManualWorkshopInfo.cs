/*
 * A building type whose instances use ManualWorkshopCC, with settings for crafting sound, required
 * output stockpiles and stockpile propagation.
 */
using System;



[Documentation("A workshop operated by your colonists.", DocumentationAttribute.EInfoType.Building)]
public class ManualWorkshopInfo : AbstractWorkshopInfo
{
    public override Type InstantiationType
    {
        get { return typeof(ManualWorkshopCC); }
    }

    [Documentation("The sound it makes when crafting.", DocumentationAttribute.EInfoType.Unspecified)]
    public string CraftingSound = "Construct";
    /// <summary>
    /// When false, ManualWorkshopCC treats all jobs as active and skips both output-stockpile
    /// checks in Warning.
    /// </summary>
    [Documentation("Require output stockpiles.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool RequireOutputStockpiles = true;
    [Documentation("Enables the propagate to stockpiles button.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AllowsPropagateToStockpiles = true;
}
