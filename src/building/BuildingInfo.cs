/*
 * Holds settings shared by building-like infos: whether they may overlap, a text obstacle map,
 * settler interaction spots, the build-menu category and the warning-flag offset. The obstacle
 * text is parsed into an ObstacleMap only when first requested.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Building specific information. Relevant for workshops etc. as well.
/// </summary>
[Serializable]
[Documentation("Building specific information. Relevant for workshops etc. as well.",
    DocumentationAttribute.EInfoType.Building)]
public abstract class BuildingInfo : ComponentInfo
{
    [Documentation("Can it be placed on top of other buildings?")]
    public bool CanOverlap;

    [Documentation(
        "Matrix of where colonists can go and what they should avoid. 0=no penalty, 9=avoid; separated by newline and ,")]
    public string ObstacleMap;

    [Documentation(
        "SettlerInteractionSpots are where your colonists go to, for example, sit on a table. The format is X,Y,Z and then rotation X,Y,Z - Multiple spots are separated by ;")]
    public PositionAndRotation[] SettlerInteractionSpots;

    /// <summary>
    /// Parsed form of ObstacleMap, filled on the first call to ProcessedObstacleMap that finds map
    /// text.
    /// </summary>
    private ObstacleMap _ProcessedObstacleMap;

    [CanBeNull]
    public ObstacleMap ProcessedObstacleMap([NotNull] ObjectType type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        // A null or empty map string yields null, so callers must handle buildings that have no
        // obstacle map.
        if (string.IsNullOrEmpty(ObstacleMap))
        {
            return null;
        }

        // Parsed once with the type passed on that first call; later calls return the same
        // instance.
        return _ProcessedObstacleMap ?? (_ProcessedObstacleMap = new ObstacleMap(ObstacleMap, this, type));
    }

    [Documentation("Under which category in the build menu it will show up.")]
    [NotNull]
    public string Category = "None";

    [Documentation("Position where the warning flag is placed")]
    public Vector3 WarningFlagPosition = new Vector3(-1.5f, 0, -1.5f);
}
