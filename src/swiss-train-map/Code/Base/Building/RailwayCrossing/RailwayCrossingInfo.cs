/*
 * Configuration for a railway crossing: the gate model type and the pivot offset that
 * RailwayCrossingCC reads. InstantiationType names RailwayCrossingCC as the component to create.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Documentation("A railway crossing. Closes when a train passes.", DocumentationAttribute.EInfoType.Building)]
public class RailwayCrossingInfo : BuildingInfo {
    [Documentation("Type to use as gate.", DocumentationAttribute.EInfoType.Unspecified)]
    public string GateType;

    [Documentation("Relative position of gate.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3 GatePosition;

    public override Type InstantiationType => typeof(RailwayCrossingCC);
}
