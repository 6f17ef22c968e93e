/*
 * Creates static GameObjects from VoxTemplates. When the template has a shadow mesh, it also adds
 * a child named "ShadowCaster" that only casts shadows. Each such pair is recorded in
 * shadowObjects, which SetBuildProgress reads later to update the shadow as well.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class VoxelInitializer
{
    [Inject, NotNull]
    private UniversalVoxelModelUpdater universalVoxelModelUpdater;

    [NotNull]
    public Dictionary<GameObject, GameObject> shadowObjects = new Dictionary<GameObject, GameObject>();
        
    [NotNull]
    public GameObject Instantiate([NotNull] VoxTemplate voxTemplate)
    {
        if (voxTemplate == null) throw new ArgumentNullException(nameof(voxTemplate));
        ObjectMaterialCombiner.CheckPresent(voxTemplate);
        var gameObject = new GameObject
        {
            name = voxTemplate.name
        };
        gameObject.AddComponent<MeshFilter>();
        var meshRenderer = gameObject.AddComponentNotNull<MeshRenderer>();

        GameObject shadowCaster = null;
        if (voxTemplate.shadowMesh != null)
        {
            // The main renderer stops casting shadows so that shadows come only from the shadow
            // mesh.
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;

            shadowCaster = new GameObject("ShadowCaster");
            // The child's name "ShadowCaster" is the name VoxelModel.Init searches for to find the
            // shadow object again.
            shadowCaster.SetParent(gameObject, false);
            shadowCaster.AddComponent<MeshFilter>();
            var meshRendererS = shadowCaster.AddComponentNotNull<MeshRenderer>();
            meshRendererS.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
            shadowCaster.isStatic = true;
            // The key is a new object, so Add cannot meet a duplicate; entries are not removed
            // here.
            shadowObjects.Add(gameObject, shadowCaster);
        }
        
        // Meshes and material are assigned only after both objects exist, through the same path
        // that later frame changes use.
        universalVoxelModelUpdater.Apply(gameObject, shadowCaster, voxTemplate);
        gameObject.isStatic = true;
        return gameObject;
    }
}
