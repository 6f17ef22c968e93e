/*
 * Builds an inserter's two-piece arm and then sets it to angle zero. A container is placed under
 * the inserter and holds part one. A second container is placed under part one and holds part two.
 * Each container is raised by its part's offset while the part inside is lowered by the same
 * amount, so the container's origin becomes the joint that UpdateAngle rotates. It is bound as a
 * single shared instance.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class InserterPartFactory
{
    [Inject] [NotNull] private ObjectFactory objectFactory;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;


    public void CreatePartObjects([NotNull] InserterCC inserter)
    {
        // Part1 must run first, because part two's container is attached to part one.
        var part1 = Part1(inserter);
        Part2(inserter, part1);
        // Applies the starting rotations: 0° on the first container and 180° on the second.
        inserter.UpdateAngle(0);
    }

    private void Part2([NotNull] InserterCC inserter, GameObject part1)
    {
        if (part1 == null) throw new NullReferenceException(nameof(part1));
        inserter.part2Cont = new GameObject();
        if (inserter.part2Cont == null) return;
        var part2ContTransform = inserter.part2Cont.transform;
        if (part2ContTransform == null)
            throw new ArgumentNullException(nameof(part2ContTransform));
        part2ContTransform.SetParent(part1.transform);
        // Places the joint at Part2Offset above part one.
        part2ContTransform.localPosition = Vector3.up * inserter.type.Part2Offset;
        part2ContTransform.localRotation = Quaternion.identity;

        var typePart2Prefab = inserter.type.Part2Prefab;
        if (typePart2Prefab == null) throw new ArgumentNullException(nameof(typePart2Prefab));
        // Takes the object type for the prefab from objectTypeRepo and creates it, then parents it
        // explicitly to the container.
        var part2 = objectFactory.Create(objectTypeRepo.Get(typePart2Prefab), inserter.part2Cont);
        if (part2 == null) return;
        var part2Transform = part2.transform;
        if (part2Transform == null) throw new ArgumentNullException(nameof(part2Transform));
        part2Transform.SetParent(inserter.part2Cont.transform);
        // Moves the part back down by the same offset, so at rest it sits where it would without
        // the container.
        part2Transform.localPosition = -Vector3.up * inserter.type.Part2Offset;
        part2Transform.localRotation = Quaternion.identity;
    }


    private GameObject Part1([NotNull] InserterCC inserter)
    {
        inserter.part1Cont = new GameObject();
        var part1ContTransform = inserter.part1Cont.transform;
        if (part1ContTransform == null) throw new ArgumentNullException(nameof(part1ContTransform));
        part1ContTransform.SetParent(inserter.gameObject.transform);
        // Raises the first joint by Part1Offset above the inserter's origin.
        part1ContTransform.localPosition = Vector3.up * inserter.type.Part1Offset;
        part1ContTransform.localRotation = Quaternion.identity;

        var typePart1Prefab = inserter.type.Part1Prefab;
        if (typePart1Prefab == null) throw new ArgumentNullException(nameof(typePart1Prefab));
        var part1 = objectFactory.Create(objectTypeRepo.Get(typePart1Prefab), inserter.part1Cont);
        var part1Transform = part1.transform;
        if (part1Transform == null) throw new ArgumentNullException(nameof(part1Transform));
        part1Transform.SetParent(inserter.part1Cont.transform);
        // Undoes the container's offset, so rotation turns the part around the joint.
        part1Transform.localPosition = -Vector3.up * inserter.type.Part1Offset;
        part1Transform.localRotation = Quaternion.identity;
        return part1;
    }
}
