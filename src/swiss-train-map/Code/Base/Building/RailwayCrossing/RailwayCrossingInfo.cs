using System;
using JetBrains.Annotations;
using UnityEngine;

[Documentation(DocumentationAttribute.EInfoType.Building, "A railway crossing. Closes when a train passes.")]
public class RailwayCrossingInfo : BuildingInfo {
    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "Type to use as gate.")]
    public string GateType;

    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "Relative position of gate.")]
    public Vector3 GatePosition;

    public override Type InstantiationType => typeof(RailwayCrossingCC);
}
