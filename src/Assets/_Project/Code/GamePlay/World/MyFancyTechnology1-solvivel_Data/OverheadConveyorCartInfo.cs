/*
 * Data of an overhead conveyor cart; objects built from it are run by OverheadConveyorCartCC.
 */
using System;

[Serializable]
[Documentation("A cart running on overhead conveyors.", DocumentationAttribute.EInfoType.Vehicle)]
public class OverheadConveyorCartInfo : ComponentInfo
{
    public override Type InstantiationType => typeof(OverheadConveyorCartCC);
}
