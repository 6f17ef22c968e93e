/*
 * Settings for a train wagon; through InstantiationType, objects with this info are created as
 * TrainWagonCC.
 */
using System;

[Documentation("A wagon of a train (also the part of a locomotive that is coupled to its wagons).", DocumentationAttribute.EInfoType.Vehicle)]
[Serializable]
public class TrainWagonInfo : ComponentInfo
{
	[Documentation("Can carry one item as cargo (no for locomotives).", DocumentationAttribute.EInfoType.Unspecified)]
	public bool Cargo = true;

	public override Type InstantiationType => typeof(TrainWagonCC);
}
