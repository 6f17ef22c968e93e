/*
 * Data for decorations: each enabled one adds Value to the total within Range.
 */
using System;

[Documentation("A decoration object.", DocumentationAttribute.EInfoType.Building)]
public class DecorationInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(DecorationCC);
    
    [Documentation("Beauty value of the object.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Value = 1f;
    
    [Documentation("Range of effect value of the object.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Range = 8;
}

[Serializable]
public class DecorationCC : BuildingCC<DecorationInfo>
{
}
