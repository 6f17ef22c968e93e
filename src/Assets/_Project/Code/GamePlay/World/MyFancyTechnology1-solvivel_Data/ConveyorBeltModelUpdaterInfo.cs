/*
 * Settings for the component that fits a belt's model to its neighbours; objects with it are
 * created as ConveyorBeltModelUpdaterCC.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Updates the model of a conveyor belt to its neighbours and shows the moving belt effect.", DocumentationAttribute.EInfoType.Building)]
public class ConveyorBeltModelUpdaterInfo : BuildingInfo
{
    [Documentation("Height of the belt effect above the ground.")]
    public float Height;

    [NotNull]
    [Documentation("Resources path of the moving belt effect prefab.")]
    public string Effect;

    public override Type InstantiationType => typeof(ConveyorBeltModelUpdaterCC);
}
