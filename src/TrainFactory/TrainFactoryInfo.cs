/*
 * Building data for a train factory: it is instantiated as TrainFactoryCC and limits how many
 * instances can spawn.
 */
using UnityEngine;
using System;

[Documentation("Train factory.", DocumentationAttribute.EInfoType.Building)]
public class TrainFactoryInfo : BuildingInfo
{
	// Serialized fields
	[Documentation("How many instances can be spawned?", DocumentationAttribute.EInfoType.Unspecified)]
	public int Count = 1;

	public override Type InstantiationType => typeof(TrainFactoryCC);
}
