/*
 * Decides whether a noise layout leaves any walkable area cut off. It samples the generator's
 * categories on a fixed 64×64 grid over the 0..1 range and flood-fills from one random walkable
 * cell. CheckForNoUnreachables seeds the fill, repeats full-grid expansion passes until one
 * changes nothing, then looks for a walkable cell that was never reached. The grid size does not
 * depend on the real map size.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// This class helps to avoid the generation of maps that contain walkable areas 
/// which cannot be reached from the rest of the walkable terrain.
/// </summary>
[Bind(
    bindFrom: Bind.From.New,
    bindAs: Bind.As.Single,
    lazy: true, prefab: null,
    arguments: null)]
public class TerrainChecker
{
    public bool CheckForNoUnreachables([NotNull] PerlinNoiseGenerator terraingenerator)
    {
        if (terraingenerator == null)
        {
            throw new ArgumentNullException(nameof(terraingenerator));
        }
        
        bool[,] connected = new bool[64, 64];
        // Needs at least one walkable cell, since the start point is retried until it lands on
        // one.
        SetStartPoint(connected, terraingenerator);
        while (ExpandConnectedArea(connected, terraingenerator))
        {
            // do nothing
        }

        for (int x = 0; x < 64; x++)
        {
            for (int y = 0; y < 64; y++)
            {
                // Returns true only if every walkable sample cell was reached from the start cell.
                if (Walk(terraingenerator, x, y) && !connected[x, y])
                {
                    return false;
                }
            }
        }
        return true;
    }

    private void SetStartPoint([NotNull] bool[,] connected, [NotNull] PerlinNoiseGenerator terraingenerator)
    {
        int x, y;
        do
        {
            x = UnityEngine.Random.Range(0, 64);
            y = UnityEngine.Random.Range(0, 64);
        } while (!Walk(terraingenerator, x, y));
        connected[x, y] = true;
    }
    
    private bool Walk([NotNull] PerlinNoiseGenerator terraingenerator, int x, int y)
    {
        // Categories above 1 count as walkable; 0 and 1 do not.
        return terraingenerator.EvaluateCategory(x / 64f, y / 64f) > 1;
    }

    private bool ExpandConnectedArea([NotNull] bool[,] connected, [NotNull] PerlinNoiseGenerator terraingen)
    {
        bool returnvalue = false;
        // Scanning in increasing x and y lets a mark travel several cells right or down within one
        // pass. Moves left or up need further passes.
        for (int x = 0; x < 64; x++)
        {
            for (int y = 0; y < 64; y++)
            {
                // A cell joins when a connected neighbour is itself walkable, so blocked cells at
                // the rim get marked too. Walk fails on them, so they never pass the mark on.
                if (!connected[x, y])
                {
                    if (x > 0 && connected[x - 1, y] && Walk(terraingen, x - 1, y))
                    {
                        connected[x, y] = true;
                        returnvalue = true;
                    }
                    if (x < 63 && connected[x + 1, y] && Walk(terraingen, x + 1, y))
                    {
                        connected[x, y] = true;
                        returnvalue = true;
                    }
                    if (y > 0 && connected[x, y - 1] && Walk(terraingen, x, y - 1))
                    {
                        connected[x, y] = true;
                        returnvalue = true;
                    }
                    if (y < 63 && connected[x, y + 1] && Walk(terraingen, x, y + 1))
                    {
                        connected[x, y] = true;
                        returnvalue = true;
                    }
                }
            }
        }
        // True when any cell joined, which tells the caller to run another pass.
        return returnvalue;
    }
}
