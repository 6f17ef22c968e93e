/*
 * Parses a per-cell penalty grid for a building footprint from comma-separated text and looks
 * values up by a position relative to the building centre. The grid measures sizex by sizey, taken
 * from the type's Size and SizeWidth.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class ObstacleMap
{
  [NotNull] public int[,] matrix;
  public int sizey;
  public int sizex;

  public ObstacleMap([NotNull] string obstacleMap, [NotNull] BuildingInfo buildingInfo, [NotNull] ObjectType type)
  {
    if (obstacleMap == null) throw new ArgumentNullException(nameof(obstacleMap));
    if (buildingInfo == null) throw new ArgumentNullException(nameof(buildingInfo));
    if (type == null) throw new ArgumentNullException(nameof(type));
    sizex = type.baseInfo.Size;
    // A SizeWidth of 0 means a square footprint.
    sizey = type.baseInfo.SizeWidth == 0 ? type.baseInfo.Size : type.baseInfo.SizeWidth;
    matrix = new int[sizex, sizey];
    // On a wrong line count, wrong token count or parse error the constructor logs and stops,
    // leaving cells not yet parsed at 0.
    var lines = obstacleMap.Trim().Split('\n');
    if (lines.Count() != sizey)
    {
      Debug.LogError($"Invalid obstacle map line count: {lines.Count()} != {sizey}");
      return;
    }

    var j = 0;
    foreach (var line in lines)
    {
      var tokens = line.Trim().Split(',');
      if (tokens.Count() != sizex)
      {
        Debug.LogError($"Invalid obstacle map element count: {tokens.Count()} != {sizex}");
        return;
      }

      var i = 0;
      foreach (var tok in tokens)
      {
        try
        {
          var painting = tok.ToInt();
          // The text is mirrored on both axes: in a 3×2 grid the first token of the first line
          // lands in matrix[2,1].
          matrix[sizex - i - 1, sizey - j - 1] = painting;
        }
        catch (Exception e)
        {
          Debug.LogError($"Error parsing obstacle map element {tok} {i} {j} {sizex} {sizey}: {e}");
          return;
        }

        i++;
      }

      j++;
    }
  }

  public int GetPenalty(Vector3 relpos)
  {
    // Shifts the centre-relative position to a cell index, e.g. with sizex 3, x values of -1, 0
    // and 1 give cells 0, 1 and 2.
    var x = Mathf.RoundToInt(relpos.x + sizex / 2f - 0.1f);
    var y = Mathf.RoundToInt(relpos.z + sizey / 2f - 0.1f);
    try
    {
      return matrix[x, y];
    }
    catch (Exception e)
    {
      Debug.LogError($"{relpos} => {x},{y} not in ({sizex}x{sizey}): {e}");
      return 0;
    }
  }
}
