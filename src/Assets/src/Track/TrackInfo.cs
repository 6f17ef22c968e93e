/*
 * Defines a track building type. It holds the relative points trains follow, the two tile
 * connections, whether a semaphore may go above it and whether it is a curve; placed pieces are
 * created as TrackCC.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Documentation("A track piece.", DocumentationAttribute.EInfoType.Building)]
public class TrackInfo : BuildingInfo
{
    [NotNull]
    [CheckInjection]
    [Documentation("Relative points along which the trains will move.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3[] Points;

    [NotNull]
    [Documentation("Relative position of two tiles which this track connects.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3[] Connections;

    [Documentation("Can place a semaphore above this track.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool CanPlaceSemaphore;

    [Documentation("Is a curve.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Curve;

    public override Type InstantiationType => typeof(TrackCC);
}
