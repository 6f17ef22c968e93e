/*
 * Holds a locomotive's data: the type of its wagons, its acceleration, deceleration and top speed,
 * all with documentation text, and it is instantiated as a LocomotiveCC.
 */
using System;

[Documentation("A locomotive for a train.", DocumentationAttribute.EInfoType.Vehicle)]
[Serializable]
public class LocomotiveInfo : ComponentInfo
{
	[Documentation("The type of the wagon that belongs to this locomotive.", DocumentationAttribute.EInfoType.Unspecified)]
	public string WagonType = "TrainWagon";
	[Documentation("Deceleration force of the locomotive in t/s².", DocumentationAttribute.EInfoType.Unspecified)]
	public float Deacceleration;
	[Documentation("Acceleration force of the locomotive in t/s².", DocumentationAttribute.EInfoType.Unspecified)]
	public float Acceleration;
	[Documentation("Maximum speed of the train in t/s.", DocumentationAttribute.EInfoType.Unspecified)]
	public float MaxSpeed;

	public override Type InstantiationType => typeof(LocomotiveCC);
}
