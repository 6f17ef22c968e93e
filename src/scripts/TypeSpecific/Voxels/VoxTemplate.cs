/*
 * Holds one animation frame: its name, texture, main mesh and an optional shadow mesh. The
 * constructor throws on null for every part except the shadow mesh. The meshUpdated flag decides
 * whether UniversalVoxelModelUpdater still has to update the mesh.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class VoxTemplate
{
    [NotNull]
    public readonly string name;

    [NotNull]
    public readonly Texture2D texture;
        
    [NotNull]
    public readonly Mesh mesh;

    [CanBeNull]
    public readonly Mesh shadowMesh;

    public Texture2D icon;
    public bool meshUpdated;

    public VoxTemplate([NotNull] string name, [NotNull] Texture2D texture, [NotNull] Mesh mesh, [CanBeNull] Mesh shadowMesh)
    {
        if (name == null) throw new ArgumentNullException(nameof(name));
        if (texture == null) throw new ArgumentNullException(nameof(texture));
        if (mesh == null) throw new ArgumentNullException(nameof(mesh));
        this.name = name;
        this.texture = texture;
        this.mesh = mesh;
        this.shadowMesh = shadowMesh;
    }
}
