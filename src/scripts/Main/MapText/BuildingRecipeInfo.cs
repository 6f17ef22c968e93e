/*
 * Data record for a buildable object, holding its ingredients, placement rules, multi-build count
 * and recommendation weights. The attributes carry the text of each field's documentation and mark
 * the class as building info.
 */
using System;

[Serializable]
[DocumentationAttribute("Things that can be built.", DocumentationAttribute.EInfoType.Building)]
public class BuildingRecipeInfo : ComponentInfo {
    [DocumentationAttribute("List of items needed to build it.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Ingredients;
    
    [DocumentationAttribute("Is built instantly (e.g. roads).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool InstaBuild;
    
    [DocumentationAttribute("Building twice removes previous instance.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool ToggleBuild;
    
    [DocumentationAttribute("Can be built outside of your territory, e.g. outpost bonfires.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool CanBuildOutsideTerritory;
    
    [DocumentationAttribute("Can be built on sand and other solid tiles.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool CanBuildOnAllSolidGround;
    
    [DocumentationAttribute("Can only be built on fertile tiles.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool RequireFertileGround;
    
    [DocumentationAttribute("Colonists can build multiple instances in one go.", DocumentationAttribute.EInfoType.Unspecified)]
    public int MultiBuild;

    [DocumentationAttribute("Build above resource (o.g. oil well).", DocumentationAttribute.EInfoType.Unspecified)]
    public string BuildAbove;
    
    [DocumentationAttribute("Building placement like harbors.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool HarborPlacement;

    [DocumentationAttribute("Proportion with which this building is recommended. 0 to disable in recommentations.", DocumentationAttribute.EInfoType.Unspecified)]
    public float RecommendationFactor = 0.02f;

    [DocumentationAttribute("Base count of this building that will be recommended. 0 to disable in recommentations.", DocumentationAttribute.EInfoType.Unspecified)]
    public float RecommendationBase = 0.4f;
}
