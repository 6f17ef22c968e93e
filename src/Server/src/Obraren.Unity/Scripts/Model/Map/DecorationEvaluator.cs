/*
 * Sums the Value of every enabled decoration within its Range of a tile or an actor.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class DecorationEvaluator
{
    [Inject] [NotNull] [ItemNotNull] List<DecorationCC> decorations;

    public float GetTotalDecoration([NotNull] Tile tile)
    {
        // Squared distance is compared to Range squared and the test is strict: with Range 8,
        // Dist2 63 counts but 64 does not.
        return decorations
            .Where(d => d.enabled && d.Dist2(tile) < d.type.Range * d.type.Range)
            .Sum(d => d.type.Value);
    }

    public float GetTotalDecoration([NotNull] Component actor)
    {
        return decorations
            .Where(d => d.enabled && d.Dist2(actor) < d.type.Range * d.type.Range)
            .Sum(d => d.type.Value);
    }
}
