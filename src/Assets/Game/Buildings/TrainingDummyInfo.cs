/*
 * Building data for the training dummy; its instances are created as TrainingDummyCC.
 */
using System;

[Documentation("Used by colonists to practice fighting.", DocumentationAttribute.EInfoType.Building)]
public class TrainingDummyInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(TrainingDummyCC);
}
