/*
 * Builds a Mesh and a Texture2D for one animation frame of a voxel file. Every Get call loads the
 * file again and makes a new mesh, and nothing is kept between calls.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Voxel2Unity;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class VoxelModelFileCache
{
    [Inject, NotNull]
    private PathLibrary pathLibrary;
    
    [NotNull]
    private VoxData FileToChunk([NotNull]string filename, int animationframe)
    {
        return VoxFile.LoadVoxel(filename, animationframe);
    }
    
    private (Mesh, Texture2D) ChunkToModel([NotNull] VoxData _chunk)
    {
        if (_chunk == null) throw new ArgumentNullException(nameof(_chunk));
        Mesh[] mesh = null;
        Texture2D texture = null;
        // The mesh is built at a scale of 0.083333336 (one twelfth) with a fixed offset; only the
        // first mesh of the result array is returned.
        new VoxelMesh().CreateVoxelMesh(_chunk, 0.083333336f,new Vector3(0.5f,0.00f,0.5f), ref mesh,ref texture);
        return (mesh[0], texture);
    }

    public (Mesh mesh, Texture2D texture2D) Get([NotNull] string file, int animationframe)
    {
        if (file == null) throw new ArgumentNullException(nameof(file));
        var (mesh, texture2D) = ChunkToModel(FileToChunk(file,animationframe));
        return (mesh, texture2D);
    }
}
