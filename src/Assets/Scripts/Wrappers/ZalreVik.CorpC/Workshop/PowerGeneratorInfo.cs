/*
 * A building type whose instances are created with the PowerGeneratorCC component type.
 */
using System;



[Documentation("Building used to generate power.", DocumentationAttribute.EInfoType.Building)]
public class PowerGeneratorInfo : BuildingInfo
{
    public override Type InstantiationType
    {
        get { return typeof(PowerGeneratorCC); }
    }
}
