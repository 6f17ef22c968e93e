using System;

/// <summary>
/// Building data for the recycling workshop: it creates RecyclingWorkshopCC instances and holds a
/// crafting sound name that defaults to "Construct".
/// </summary>
[Documentation("A workshop operated by your colonists.", DocumentationAttribute.EInfoType.Building)]
public class RecyclingWorkshopInfo : AbstractWorkshopInfo
{
    public override Type InstantiationType => typeof(RecyclingWorkshopCC);
    [Documentation("The sound it makes when crafting.", DocumentationAttribute.EInfoType.Unspecified)]
    public string CraftingSound = "Construct";
}
