/*
 * Scatters spawn points over a size×size area by splitting it into square cells and filling each
 * cell with best-candidate sampling. For the editor gizmo, it plots the points as yellow pixels on
 * a cached texture. GetSpawns stores its result and flags the texture for redraw, and OnDrawGizmos
 * picks that flag up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class SpawnPointGenerator : MonoBehaviour
{
    public int size = 128;

    public int ntry = 20;

    public int mindist = 4;
    public float frequency = 0.01f;
    public bool drawgizmo = false;

    private Texture2D texture;

    private bool requiresupdate;
    private List<Vector2> spawnpoints;

    [NotNull]
    public List<Vector2> GetSpawns()
    {
        List<Vector2> points = new List<Vector2>();
        // Cells are at most 32 units wide. For size 128, maxsize is 32 and n is 4, so each cell
        // covers a quarter of each axis.
        int maxsize = Mathf.Min(size, 32);
        int n = Mathf.CeilToInt(size / (float) maxsize);
        float cellsize = 1f / n;
        for (int i = 0; i < n; i++)
        {
            for (int k = 0; k < n; k++)
            {
                List<Vector2> local = new List<Vector2>();
                // Points per cell are frequency × maxsize², truncated. For example, 0.01 × 32 × 32
                // = 10.24 gives 10.
                for (int m = 0; m < (int) (frequency * maxsize * maxsize); m++)
                {
                    Vector2? bestpos = null;
                    Vector2 pos = new Vector2();
                    float bestscore = 0;
                    for (int j = 0; j < ntry; j++)
                    {
                        pos.Set(cellsize * (i + UnityEngine.Random.value) * size, 
                                cellsize * (k + UnityEngine.Random.value) * size);
                        // The score is the squared distance to the nearest point already in this
                        // cell. Points in other cells are not considered.
                        float score = getScore(pos, local);
                        // The first try always wins, and with no points yet every score is 0, so a
                        // cell's first point is simply random.
                        if (bestpos == null || score > bestscore)
                        {
                            bestscore = score;
                            bestpos = pos;
                        }
                    }

                    if (bestpos != null)
                    {
                        local.Add(bestpos.Value);
                    }
                }
                points.AddRange(local);
            }
        }
        requiresupdate = true;
        spawnpoints = points;
        return points;
    }

    private float getScore(Vector2 v, [NotNull] List<Vector2> points)
    {
        if (!points.Any())
        {
            return 0;
        }

        return points.Select((b) => (v - b).sqrMagnitude).Min();
    }

    private void UpdateTexture()
    {
        if (spawnpoints == null)
        {
            spawnpoints = GetSpawns();
        }
        if (texture == null)
        {
            texture = new Texture2D(size, size, TextureFormat.ARGB32, false);
            texture.name = "Spawn Point";
        }

        foreach (Vector2 v in spawnpoints)
        {
            texture.SetPixel(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y), Color.yellow);
        }
        texture.Apply();
        requiresupdate = false;
    }

    private void OnDrawGizmos()
    {
        if (drawgizmo)
        {
            // Redraws when no texture exists yet, or when GetSpawns has run since the last draw.
            if (texture == null || requiresupdate)
            {
                UpdateTexture();
            }
            Gizmos.DrawGUITexture(new Rect(0f, 0f, 50f, 50f), texture);
        }
    }
}
