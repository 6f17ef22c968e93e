/*
 * Building data for roads, instantiated as RoadCC, with a movement speed bonus defaulting to 0.2.
 */
using System;

[Documentation("A road.", DocumentationAttribute.EInfoType.Building)]
public class RoadInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(RoadCC);
      
    [Documentation("Relative movement speed bonus.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpeedBonus = 0.2f;
}
