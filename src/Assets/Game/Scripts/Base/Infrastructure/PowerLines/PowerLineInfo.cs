/*
 * Building data for power lines, instantiated as PowerLineCC.
 */
using System;

[Documentation("A power line.", DocumentationAttribute.EInfoType.Building)]
public class PowerLineInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(PowerLineCC);
}
