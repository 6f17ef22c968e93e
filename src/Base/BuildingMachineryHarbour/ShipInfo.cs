/*
 * Building info describing the player ship, whose instances are created as ShipCC.
 */
using System;
using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;


[Documentation("Player ship.", DocumentationAttribute.EInfoType.Vehicle)]
public class ShipInfo : BuildingInfo
{ 
    public override Type InstantiationType => typeof(ShipCC);
}
