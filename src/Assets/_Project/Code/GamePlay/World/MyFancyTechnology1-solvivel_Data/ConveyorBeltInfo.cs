/*
 * Settings for a conveyor belt; objects with it are created as ConveyorBeltCC.
 */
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

    [Documentation("Takes items from every neighbouring belt leading into it and hands them in turn to every other neighbouring belt, instead of passing them straight on.")]
    public bool Distributor;

    public override Type InstantiationType => typeof(ConveyorBeltCC);
}
