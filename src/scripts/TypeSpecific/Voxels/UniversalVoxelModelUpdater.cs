/*
 * Puts a VoxTemplate's meshes and material onto a model's renderers. Before its first use, a
 * template's mesh is updated once through ObjectMaterialCombiner. One Apply overload uses
 * renderers already cached in VoxelModelInfo; the other looks them up on the GameObjects.
 * SetBuildProgress maps a 0..1 progress to a build frame and applies that frame, finding the
 * shadow object through VoxelInitializer.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class UniversalVoxelModelUpdater
{
    [NotNull]
    private readonly ObjectMaterialCombiner objectMaterialCombiner;

    /// <summary>
    /// VoxelInitializer injects this class in turn, so this dependency arrives by field injection,
    /// not through the constructor.
    /// </summary>
    [Inject, NotNull]
    private VoxelInitializer voxelInitializer;

    public UniversalVoxelModelUpdater([NotNull] ObjectMaterialCombiner objectMaterialCombiner)
    {
        this.objectMaterialCombiner = objectMaterialCombiner;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Apply(
        VoxelModelInfo vmi,
        [NotNull] VoxTemplate voxTemplate)
    {
        // UpdateMesh runs only for templates whose meshUpdated flag is false.
        if (!voxTemplate.meshUpdated)
        {
            objectMaterialCombiner.UpdateMesh(voxTemplate);
        }
        vmi.meshFilter.mesh = voxTemplate.mesh;
        // The main and shadow renderers both get material 0 from the combiner.
        vmi.meshRenderer.material = objectMaterialCombiner.GetMaterial(0);
        
        if (vmi.hasShadow)
        {
            vmi.meshFilterS.mesh = voxTemplate.shadowMesh;
            vmi.meshRendererS.material = objectMaterialCombiner.GetMaterial(0);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Apply(
        [NotNull]GameObject gameObject,
        [CanBeNull]GameObject shadowGameObject,
        [NotNull]VoxTemplate voxTemplate)
    {
        if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));
        if (!voxTemplate.meshUpdated)
        {
            objectMaterialCombiner.UpdateMesh(voxTemplate);
        }
        gameObject.GetComponentNotNull<MeshFilter>().mesh = voxTemplate.mesh;
        gameObject.GetComponentNotNull<MeshRenderer>().material = objectMaterialCombiner.GetMaterial(0);
        
        if (shadowGameObject != null)
        {
            shadowGameObject.GetComponentNotNull<MeshFilter>().mesh = voxTemplate.shadowMesh;
            shadowGameObject.GetComponentNotNull<MeshRenderer>().material = objectMaterialCombiner.GetMaterial(0);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetBuildProgress([NotNull] GameObject gameObject, float progress, int variation)
    {
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
        var mi = gameObject.Meta().type.modelInfo;
        // The 0.99 factor keeps progress 1 inside the range: with BuildFrames 10, progress 1.0
        // gives floor(9.9) = 9, the last frame, and 0.5 gives floor(4.95) = 4.
        var frameIndex = Mathf.FloorToInt(progress * 0.99f * mi.BuildFrames);
        var prefabs = mi.GetPrefabs(variation);
        if (prefabs.Length <= frameIndex)
        {
            // An out-of-range frame is logged, and the object keeps its current mesh.
            Debug.LogError($"Invalid frame {frameIndex} for {gameObject.name}");
            return;
        }

        var a = gameObject.GetComponent<AnimationCC>();
        if (a != null)
        {
            // Keeps an AnimationCC component, if there is one, on the same frame as the mesh being
            // shown.
            a.currentFrame = frameIndex;
        }
        
        var voxTemplate = prefabs[frameIndex];
        if (voxTemplate == null) throw new ArgumentNullException("voxTemplate");
        GameObject shadowget = null;

        // Only objects created by VoxelInitializer with a shadow mesh are in this map; for any
        // other object the shadow stays null and only the main object is updated.
        if (voxelInitializer.shadowObjects.ContainsKey(gameObject))
        {
            shadowget = voxelInitializer.shadowObjects[gameObject];
        }
        Apply(gameObject, shadowget, voxTemplate);
    }
}
