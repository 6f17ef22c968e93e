/*
 * Turns a voxel file into one VoxTemplate per animation frame. Init must be called first to set
 * the file, the optional shadow file, the name, the top-layer flag and the object type. Import
 * reads the frame count from frame 1 and builds each frame through VoxelModelFileCache, taking the
 * shadow mesh from the same frame of the shadow file. When toplayeronly is set, the main mesh is
 * cut down to its top layer.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class VoxImporter
{
    [NotNull]
    private string file;
    
    [CanBeNull]
    private string shadowFileName;
    
    [NotNull]
    private string name;
    
    private bool toplayeronly;
    
    private ObjectType objectType;

    [Inject, NotNull]
    private VoxelModelFileCache fileCache;

    public void Init([NotNull]string _file, [CanBeNull]string _shadowFileName, [NotNull]string _name, bool _toplayeronly, [CanBeNull]ObjectType _objectType)
    {
        file = _file;
        objectType = _objectType;
        toplayeronly = _toplayeronly;
        shadowFileName = _shadowFileName;
        name = _name;
    }

    public VoxTemplate[] Import()
    {
        var header = Voxel2Unity.VoxFile.LoadVoxel(file,1);
        var frames = header.modelcount;
        var voxTemplates = new VoxTemplate[frames];
        // Frames are numbered from 1, and array slots from 0: a model count of 3 loads frames 1 to
        // 3 into slots 0 to 2.
        for (var i = 1; i <= frames; i++)
        {
            try
            {
                var t = CreateVoxTemplateForAnimationFrame(i);
                voxTemplates[i - 1] = t;
            }
            catch (Exception e)
            {
                // Wraps the failure with the frame number and file name and keeps the original as
                // the inner exception, so one bad frame fails the whole import.
                throw new Exception($"Error loading model frame {i} for {file}.", e);
            }
        }
        return voxTemplates;
    }
    
    private VoxTemplate CreateVoxTemplateForAnimationFrame(int animationframe)
    {
        try
        {
            var (mainMesh, texture) = fileCache.Get(file, animationframe);
            // Without a shadow file the shadow mesh stays null, and the template then carries no
            // shadow mesh.
            var shadowMesh = shadowFileName == null ? default : fileCache.Get(shadowFileName, animationframe).mesh;
            return CreateTemplate(mainMesh, texture, shadowMesh);
        }
        catch (Exception e)
        {
            if (objectType != null && objectType.mod != null)
            {
                objectType.mod.LogError(e.ToString());
            }
            // Logs to the owning mod when there is one, then rethrows with the original stack
            // trace for Import to wrap.
            throw;
        }
    }

    private VoxTemplate CreateTemplate([NotNull] Mesh mainMesh, [NotNull] Texture2D texture, [CanBeNull] Mesh shadowMesh)
    {
        if (mainMesh == null) throw new ArgumentNullException(nameof(mainMesh));
        if (texture == null) throw new ArgumentNullException(nameof(texture));
        var vt = new VoxTemplate(name, texture, mainMesh, shadowMesh);

        if (toplayeronly)
        {
            // CutMesh changes mainMesh in place after the template is built; the template holds
            // the same Mesh object, so it sees the cut mesh.
            MeshSimplifier.CutMesh(mainMesh);
        }

        return vt;
    }
}
