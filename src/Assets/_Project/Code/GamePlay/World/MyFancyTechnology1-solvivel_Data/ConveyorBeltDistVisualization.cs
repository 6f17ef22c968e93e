/*
 * Draws an arrow for each belt feeding a distributor and each belt it feeds, keeping the arrows
 * per distributor and in one flat list of all of them. Show replaces a distributor's arrows: it
 * hides the old ones, then places each new arrow midway between the two belt tiles, turned from
 * source to destination, at the type's in or out height. Hide drops the arrows from both
 * collections and destroys those not yet destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Shows the ways of the conveyor distributors: an arrow for each belt that leads into one and each belt it hands on to.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll)]
public class ConveyorBeltDistVisualization
{
    [Inject] [NotNull] private SimpleObjectCreator simpleObjectCreator;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

    /// <summary>
    /// The arrows of all distributors.
    /// </summary>
    [NotNull] [ItemNotNull]
    public readonly List<GameObject> objects = new List<GameObject>();

    [NotNull]
    private readonly Dictionary<ConveyorBeltCC, List<GameObject>> arrowsOf = new Dictionary<ConveyorBeltCC, List<GameObject>>();

    public void Show([NotNull] ConveyorBeltCC distributor)
    {
        // Clearing first keeps repeated Show calls from leaving duplicate arrows in objects and
        // orphaned ones in the scene.
        Hide(distributor);

        var arrows = new List<GameObject>();
        foreach (var partIn in distributor.ins.Where(i => i.previousBelt != null))
            arrows.Add(CreateArrow(partIn.previousBelt, distributor, distributor.type.HeightIn));
        foreach (var partOut in distributor.outs.Where(o => o.nextBelt != null))
            arrows.Add(CreateArrow(distributor, partOut.nextBelt, distributor.type.HeightOut));

        arrowsOf[distributor] = arrows;
        objects.AddRange(arrows);
    }

    public void Hide([NotNull] ConveyorBeltCC distributor)
    {
        if (!arrowsOf.TryGetValue(distributor, out var arrows))
            return;

        foreach (var arrow in arrows)
        {
            objects.Remove(arrow);
            if (arrow != null)
                Object.Destroy(arrow);
        }

        arrowsOf.Remove(distributor);
    }

    [NotNull]
    private GameObject CreateArrow([NotNull] ConveyorBeltCC from, [NotNull] ConveyorBeltCC to, float height)
    {
        Vector3 a = from.tile;
        Vector3 b = to.tile;
        var middle = (a + b) / 2;
        // Only the yaw is used; e.g. a step along +x gives 90 degrees.
        var rot = Quaternion.LookRotation(b - a, Vector3.up).eulerAngles.y;
        return simpleObjectCreator.Create(objectTypeRepo.Get("IndicationArrow"), middle.x, middle.z, height + 0.2f, rot);
    }
}
