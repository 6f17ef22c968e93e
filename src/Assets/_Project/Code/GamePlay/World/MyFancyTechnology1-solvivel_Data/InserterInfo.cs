/*
 * Configuration for an inserter building: grab and drop spots relative to the building, offsets
 * and prefab type names for the base and the arm, arm angle and delivery times. InserterCC is the
 * component it creates.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
[Documentation("Inserter behavior.", DocumentationAttribute.EInfoType.Building)]
public class InserterInfo : BuildingInfo
{
    [Documentation("Relative position of from where to grab items.")]
    public Vector3 InputSpot;
    [Documentation("Relative position of to where to deliver items.")]
    public Vector3 OutputSpot;
    [Documentation("Position offset of inserter part 1 (base)")]
    public float Part1Offset = 0.25f*1.5f;
    [Documentation("Position offset of inserter part 2 (arm)")]
    public float Part2Offset = 1.15f * 5 / 6f;
    [Documentation("Type name of inserter part 1 (base)")]
    public string Part1Prefab;
    [Documentation("Type name of inserter part 2 (arm)")]
    public string Part2Prefab;
    [Documentation("At what angle does the arm extend per cycle?")]
    public float AngleExtent;
    [Documentation("Time to deliver from - to.")]
    public float TransportDurationFull;
    [Documentation("Time to deliver from - middle or middle - to.")]
    public float TransportDurationHalf;

    public override Type InstantiationType
    {
        get { return typeof(InserterCC); }
    }
}
