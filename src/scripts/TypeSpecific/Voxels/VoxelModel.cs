/*
 * Wraps a voxel GameObject created by VoxelInitializer so its frames can be changed. Init must run
 * before anything else: it finds the ShadowCaster child and caches the renderer components in a
 * VoxelModelInfo. Apply then uses the cached components directly, while SetBuildProgress goes
 * through a component lookup. SetAnimationFrame chooses templates that come after the build
 * frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public struct VoxelModelInfo
{
    public MeshFilter meshFilter;
    public MeshFilter meshFilterS;
    public MeshRenderer meshRenderer;
    public MeshRenderer meshRendererS;
    public bool hasShadow;
    
    public VoxelModelInfo([NotNull]VoxelModel voxelModel)
    {
        if (voxelModel == null) throw new ArgumentNullException(nameof(voxelModel));
        // Components are read once; if they change on the object later, this struct keeps the old
        // references.
        meshFilter = voxelModel.gameObject.NN("go").GetComponent<MeshFilter>();
        meshRenderer = voxelModel.gameObject.NN("go").GetComponent<MeshRenderer>();
        
        if (voxelModel.shadowGameObject != null)
        {
            hasShadow = true;
            meshFilterS = voxelModel.shadowGameObject.GetComponent<MeshFilter>();
            meshRendererS = voxelModel.shadowGameObject.GetComponent<MeshRenderer>();
        }
        else
        {
            hasShadow = false;
            meshFilterS = null;
            meshRendererS = null;
        }
    }
}

public class VoxelModel
{
    [Inject, NotNull]
    private UniversalVoxelModelUpdater universalVoxelModelUpdater;
    
    private VoxelModelInfo voxelModelInfo;
    
    [CanBeNull]
    public GameObject gameObject;
    
    [CanBeNull]
    public GameObject shadowGameObject;

    [Inject, NotNull]
    public VoxelModel Init([NotNull] GameObject go)
    {
        gameObject = go;

        if (gameObject != null && gameObject.transform != null)
        {
            // Finds a shadow object only if VoxelInitializer created one; otherwise it stays null
            // and no shadow is updated.
            shadowGameObject = gameObject.transform.Find("ShadowCaster")?.gameObject;
        }
        // For a null object the info struct is left at its default, and the Apply methods below do
        // nothing.
        if (gameObject != null)
        {
            voxelModelInfo = new VoxelModelInfo(this);
        }

        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Apply([NotNull] VoxTemplate voxTemplate)
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject != null)
        {
            universalVoxelModelUpdater.Apply(voxelModelInfo, voxTemplate);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetBuildProgress(float progress, int variation)
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject != null)
        {
            universalVoxelModelUpdater.SetBuildProgress(gameObject, progress, variation);
        }
    }

    public void SetAnimationFrame(int animationframe, [NotNull] ModelInfo mi, [CanBeNull]IEnumerable<VoxTemplate> prefabs = null)
    {
        if (mi == null) throw new NullReferenceException(nameof(mi));
        // Animation frames start at the last build frame: with BuildFrames 5, animation frame 0 is
        // template 4 and frame 2 is template 6. With no build frames, the frame number is used as
        // it is.
        var frame = (mi.BuildFrames > 0 ? mi.BuildFrames - 1: 0 ) + animationframe;
        // When no list is passed, the templates of variation 0 are used.
        if (prefabs == null) prefabs = mi.Prefabs[0];
        if (prefabs == null) throw new NullReferenceException(nameof(prefabs));
        if (frame >= prefabs.Count())
        {
            Debug.LogError($"Invalid frame {frame} for {mi.name}");
            // Too high a frame is clamped to the last template; an empty sequence clamps to -1,
            // and ElementAt then throws.
            frame = prefabs.Count() - 1;
        }
        var elementAt = prefabs.ElementAt(frame);
        if (elementAt == null) throw new ArgumentNullException("elementAt");

        Apply(elementAt);
    }
}
