using System;
using JetBrains.Annotations;
using UnityEngine;

[Documentation(DocumentationAttribute.EInfoType.Building, "A semaphore for train tracks.")]
public class SemaphoreInfo : BuildingInfo {
    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "Type to use as gate.")]
    public string GateType;

    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "Relative position of gate.")]
    public Vector3 GatePosition;

    public override Type InstantiationType => typeof(SemaphoreCC);

    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "How many segments to look ahead (used for pre-signals).")]
    public int LookAhead = 1;
}
