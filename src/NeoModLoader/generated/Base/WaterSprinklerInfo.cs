/*
 * Describes a building type whose instances are created as WaterSprinklerCC and that waters farm
 * land within Area tiles.
 */
using System;

[Serializable]
[Documentation("Waters the farm land around it.", DocumentationAttribute.EInfoType.Building)]
public class WaterSprinklerInfo : BuildingInfo
{
    [Documentation("Range in tiles around the sprinkler that get watered.")]
    public int Area = 1;

    public override Type InstantiationType => typeof(WaterSprinklerCC);
}
