/*
 * Replaces the child models of its game object with combined "Batch n" meshes, spreading the work
 * over resumptions of a coroutine registered with WelmeraThreadDispatcher. InjectFrom must supply
 * the dependencies before BeginCombinationProcess is called. GetGroupedMeshes sorts every child
 * MeshFilter into 16-unit square cells by x and z. Within each cell, filters closer than 3 units
 * to a seed filter form a group. Each group becomes one child with a single merged mesh and one
 * material. The original children, collected before any batch is added, are then destroyed, and
 * the component removes itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;
using Object = UnityEngine.Object;

public class ObjectMeshCombiner : MonoBehaviour
{
    private const int MaxGroupDistance = 3;
    /// <summary>
    /// Squared so grouping can compare sqrMagnitude without square roots: 9 means strictly closer
    /// than 3 units.
    /// </summary>
    private const int MaxGroupDistance2 = MaxGroupDistance * MaxGroupDistance;
    /// <summary>
    /// Static, so the yield every 50 batches counts batches across all combiners, not per object.
    /// </summary>
    private static int processCounter;
    [NotNull] private ObjectMaterialCombiner objectMaterialCombiner;
    [NotNull] private ObjectTypeRepo objectTypeRepo;
    [NotNull] private ObjectDestroyer objectDestroyer;
    [NotNull] private MapSizeInfo mapSize;

    public void InjectFrom([NotNull] InjectionFastPath injectionFastPath)
    {
        objectMaterialCombiner = injectionFastPath.objectMaterialCombiner;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        objectDestroyer = injectionFastPath.objectDestroyer;
        // Of the four dependencies, only mapSize is checked for null here.
        mapSize = injectionFastPath.mapSize ?? throw new NullReferenceException(nameof(mapSize));
    }

    private CombineInstance ToCombineInstance([NotNull] MeshFilter mf)
    {
        if (mf == null) throw new ArgumentNullException(nameof(mf));
        // Each source mesh is baked with its own local-to-world matrix, so all parts of a batch
        // share one coordinate space.
        return new CombineInstance {mesh = mf.sharedMesh, transform = mf.transform.NN("?").localToWorldMatrix};
    }

    public void BeginCombinationProcess()
    {
        WelmeraThreadDispatcher.Register(ExecuteCombine());
    }

    private IEnumerator ExecuteCombine()
    {
        // Yields before and after grouping so the work is split across separate resumptions of the
        // coroutine.
        yield return null;
        var MeshFilters = GetGroupedMeshes();
        yield return null;

        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException("gameObject");

        // The object type is looked up by the game object's name.
        var type = objectTypeRepo.Get(gameObject.name);
        var oldmodels = new List<GameObject>();
        // Collected before any batch is created, so only the original models are destroyed later.
        foreach (Transform child in gameObject.transform.NN("?"))
        {
            oldmodels.Add(child.gameObject);
        }

        var i = 0;

        foreach (var f in MeshFilters)
        {
            i = CombineMesh(i: i, batch: f, type: type);
            processCounter++;
            // Yields once for every 50 batches combined.
            if (processCounter % 50 == 0) yield return null;
        }

        var oldmodel = oldmodels.FirstOrDefault();
        // Whether the first old model has a meta entry decides how all old models are destroyed:
        // through objectDestroyer or with a plain Destroy.
        var isOldObject = oldmodel != null && MetaRepository.Dict.ContainsKey(oldmodel);
        if (isOldObject)
        {
            Debug.LogError("Should not have meta info " + gameObject.name);
        }

        foreach (var child in oldmodels)
        {
            if (isOldObject)
                objectDestroyer.Destroy(child, true);
            else
                Destroy(child);
        }

        // Removes only this component; the batch objects remain.
        Destroy(this);
    }

    private int CombineMesh(int i, [NotNull] MeshFilter[] batch,
        [NotNull] ObjectType type)
    {
        // Post-increment: with i = 0 the batch is named "Batch 0" and 1 is returned for the next
        // batch.
        var go = new GameObject($"Batch {i++}");
        if (go == null) throw new NullReferenceException(nameof(go));
        if (this == null) throw new NullReferenceException("this");
        go.SetParent(gameObject);

        if (!type.modelInfo.DrawShadows)
        {
            if (go.gameObject != null) go.gameObject.layer = 9;
            go.layer = 9; //no shadows
        }

        var f = go.AddComponentNotNull<MeshFilter>();
        f.mesh = new Mesh();
        var x = batch.Select(ToCombineInstance)
            .ToArray();
        // Merging submeshes leaves a single submesh, so the one material set below renders the
        // whole batch.
        f.mesh.CombineMeshes(combine: x, mergeSubMeshes: true);

        var meshRenderer = go.AddComponentNotNull<MeshRenderer>();
        // Shadow casting is turned off for every batch; DrawShadows only decides the layer above.
        meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
        // A custom material name is loaded from Resources; otherwise the shared material from
        // objectMaterialCombiner is used.
        if (!string.IsNullOrEmpty(type.modelInfo.CustomMaterial))
        {
            meshRenderer.material = Resources.Load<Material>(type.modelInfo.CustomMaterial);
        }
        else
        {
            meshRenderer.material = objectMaterialCombiner.GetMaterial();
        }

        go.isStatic = true;

        return i;
    }


    [NotNull]
    private List<MeshFilter[]> GetGroupedMeshes()
    {
        var GroupedMeshes = new List<MeshFilter[]>();

        var meshlistsize = 16;
        // A map size of 100 gives ceil(6.25) = 7 cells per side.
        var gridCount = Mathf.CeilToInt((int) mapSize / (float) meshlistsize);
        var MeshLists = new List<MeshFilter>[gridCount, gridCount];
        for (var x = 0; x < gridCount; x++)
        {
            for (var y = 0; y < gridCount; y++)
            {
                MeshLists[x, y] = new List<MeshFilter>();
            }
        }

        //all meshfilters sorted into separate Lists
        //not EXACTLY distance based, as some meshes close to each other would end up in different groups, but close enough
        var meshFilters = this.GetComponentsInChildren<MeshFilter>();
        for (var i = 0; i < meshFilters.Length; i++)
        {
            var filter = meshFilters[i];
            if (filter == null) throw new NullReferenceException("filter");
            var currentpos = filter.transform.position;
            // A filter at x = 40, z = 5 goes into cell [2, 0]. Filters must lie between 0 and
            // gridCount × 16 on x and z to get a valid index.
            MeshLists[
                    Mathf.FloorToInt(currentpos.x / meshlistsize),
                    Mathf.FloorToInt(currentpos.z / meshlistsize)]
                .Add(filter);
        }

        // Visits every cell, and empty cells produce no groups.
        foreach (var remaining in MeshLists)
        {
            TroToGroupTheseMeshes(remaining, GroupedMeshes);
        }

        return GroupedMeshes;
    }

    private static void TroToGroupTheseMeshes([NotNull] List<MeshFilter> remaining,
        [NotNull] List<MeshFilter[]> GroupedMeshes)
    {
        // Positions are read once per filter and reused for every distance check.
        var Positions = remaining.ToDictionary(e => e, e => e.SafePosition());
        while (remaining.Any())
        {
            // Greedy grouping: the first remaining filter is the seed, and every other filter
            // closer than 3 units joins it, nearest first, with the seed appended last. The group
            // is taken out of the list and the loop repeats. For filters at x = 0, 2 and 5, the
            // seed 0 takes 2 (4 < 9), and 5 (25) starts its own group.
            var start = remaining.First();
            if (start == null) throw new NullReferenceException("start");
            var startPos = Positions[start];
            var group = remaining.Skip(1)
                .Where(m => m != null && m.transform != null && (Positions[m] - startPos)
                    .sqrMagnitude < MaxGroupDistance2)
                .OrderBy(m => (Positions[m] - startPos).sqrMagnitude)
                .Append(start).ToArray();
            GroupedMeshes.Add(group.NN("?"));
            remaining.RemoveAll(group);
        }
    }
}
