/*
 * Data of an overhead conveyor rail; objects built from it are run by OverheadConveyorCC.
 */
using System;

[Serializable]
[Documentation("Overhead conveyor rail along which carts carry goods.", DocumentationAttribute.EInfoType.Building)]
public class OverheadConveyorInfo : BuildingInfo
{
    /// <summary>
    /// A cart looks for loads only on rails with this flag that are linked to other stations.
    /// </summary>
    [Documentation("Is a station where carts load and unload and which can be linked to other stations.")]
    public bool Station;

    public override Type InstantiationType => typeof(OverheadConveyorCC);
}
