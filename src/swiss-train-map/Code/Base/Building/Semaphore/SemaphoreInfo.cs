/*
 * Configuration for a track signal: a gate model type, its pivot offset, and a segment look-ahead
 * count that defaults to 1. InstantiationType names SemaphoreCC as the component to create.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Documentation("A semaphore for train tracks.", DocumentationAttribute.EInfoType.Building)]
public class SemaphoreInfo : BuildingInfo {
    [Documentation("Type to use as gate.", DocumentationAttribute.EInfoType.Unspecified)]
    public string GateType;

    [Documentation("Relative position of gate.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3 GatePosition;

    public override Type InstantiationType => typeof(SemaphoreCC);

    [Documentation("How many segments to look ahead (used for pre-signals).", DocumentationAttribute.EInfoType.Unspecified)]
    public int LookAhead = 1;
}
