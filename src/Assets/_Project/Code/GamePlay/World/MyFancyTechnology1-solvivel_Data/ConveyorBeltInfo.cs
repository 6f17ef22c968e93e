using System;

[Serializable]
[Documentation("Conveyor belt behavior.", DocumentationAttribute.EInfoType.Building)]
public class ConveyorBeltInfo : BuildingInfo
{
    [Documentation("Height at which items enter the belt.")]
    public float HeightIn;

    [Documentation("Height at which items leave the belt.")]
    public float HeightOut;

    [Documentation("Items on the belt are registered to its tile (no for belts raised above the ground).")]
    public bool CanRegisterToTile = true;

    public override Type InstantiationType => typeof(ConveyorBeltCC);
}
