/*
 * Gives the four-way look processor the injected list of power lines, so a power line's shape
 * depends only on neighbouring power lines.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll)]
public class FourWayLookProcessorPowerLine : FourWayLookProcessor<PowerLineCC>
{
    [NotNull]
    [ItemNotNull]
    [Inject] List<PowerLineCC> roads = null!;


    public override IEnumerable<PowerLineCC> GetCollection()
    {
        return roads;
    }
}
